// Stands in for Autofac.Extras.Attributed's WithKeyAttribute: the constructor parameter it marks is
// resolved as the keyed service of the parameter's type.
using System;
using System.Reflection;
using Autofac.Features.AttributeFilters;

namespace Autofac.Extras.Attributed
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class WithKeyAttribute : ParameterFilterAttribute
    {
        public WithKeyAttribute(object key)
        {
            Key = key;
        }

        public object Key { get; }

        public override object ResolveParameter(ParameterInfo parameter, IComponentContext context)
        {
            return context.ResolveKeyed(Key, parameter.ParameterType);
        }
    }
}
