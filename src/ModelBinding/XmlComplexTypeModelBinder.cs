/*
 * Binds a complex parameter by deserializing XML into the parameter's declared type. The
 * constructor builds the XmlSerializer once per binder, and each bind reuses it. Both overloads
 * report any exception as a failed binding instead of throwing.
 */
using VelraTro.Security.ModelBinding;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace VelraTro.Security.Hardware.Cldm.ModelBinding
{
    public class XmlComplexTypeModelBinder : ComplexTypeModelBinder
    {
        private readonly ParameterInfo _parameterInfo;

        private readonly XmlSerializer _serializer;

        private readonly ILogger _logger;

        public XmlComplexTypeModelBinder(ParameterInfo parameterInfo, ILoggerFactory loggerFactory)
            : base(parameterInfo, null)
        {
            _parameterInfo = parameterInfo;
            _serializer = new XmlSerializer(_parameterInfo.ParameterType);
            _logger = loggerFactory.CreateLogger<XmlComplexTypeModelBinder>();
        }

        public override Task<ModelBindingResult> BindModelAsync(string content)
        {
            try
            {
                object model;
                // The text is encoded as UTF-8 before the serializer reads it. Null or empty
                // content makes encoding or deserializing throw, which ends as Failed.
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                {
                    model = _serializer.Deserialize(stream);
                }

                return Task.FromResult(ModelBindingResult.Success(model));
            }
            catch (Exception)
            {
                return Task.FromResult(ModelBindingResult.Failed());
            }
        }

        public override Task<ModelBindingResult> BindModelAsync(Stream stream, Encoding encoding)
        {
            try
            {
                // The stream is read as given and not disposed here; the caller keeps ownership of
                // it.
                return Task.FromResult(ModelBindingResult.Success(_serializer.Deserialize(stream)));
            }
            catch (Exception)
            {
                return Task.FromResult(ModelBindingResult.Failed());
            }
        }

        public override (string, byte[]) ConvertStream(byte[] buffer, Encoding encoding)
        {
            throw new NotImplementedException();
        }
    }
}
