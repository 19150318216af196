/*
 * Supplies the Cldm model binders: for any parameter, GetComplexTypeModelBinder returns a new
 * XmlComplexTypeModelBinder built with the injected logger factory, so complex parameters are read
 * as XML. AddCldmHardware registers it as scoped, and WireRopeService resolves it.
 */
using System;
using System.Reflection;
using VelraTro.Security.Hardware.Cldm.Abstractions;
using VelraTro.Security.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace VelraTro.Security.Hardware.Cldm
{
    internal class ModelBinderFactory : Security.ModelBinderFactory, Abstractions.IModelBinderFactory
    {
        private readonly IServiceProvider _provider;
        private readonly ILoggerFactory _loggerFactory;

        public ModelBinderFactory(IServiceProvider provider, ILoggerFactory loggerFactory)
        {
            _provider = provider;
            _loggerFactory = loggerFactory;
        }

        public override ComplexTypeModelBinder GetComplexTypeModelBinder(ParameterInfo parameterInfo)
        {
            return new ModelBinding.XmlComplexTypeModelBinder(parameterInfo, _loggerFactory);
        }
    }
}
