/*
 * Empty marker class whose type locates this assembly for type scanning.
 */
namespace VelraTro.Security.Hardware.Cldm
{
    internal class ThisAssembly
    {
    }
}
