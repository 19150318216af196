namespace VelraTro.Security.Hardware.Cldm.Abstractions
{
    /// <summary>
    /// This provider's binder factory, under which ModelBinderFactory is registered and which
    /// WireRopeService hands to the host.
    /// </summary>
    public interface IModelBinderFactory : Security.IModelBinderFactory
    {
    }
}
