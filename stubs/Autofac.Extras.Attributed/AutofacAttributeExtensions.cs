// Stands in for Autofac.Extras.Attributed's WithAttributeFilter registration extension; hands on to
// Autofac's own WithAttributeFiltering.
using Autofac.Builder;
using Autofac.Features.AttributeFilters;

namespace Autofac.Extras.Attributed
{
    public static class AutofacAttributeExtensions
    {
        public static IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle> WithAttributeFilter<TLimit, TReflectionActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle> builder)
            where TReflectionActivatorData : ReflectionActivatorData
        {
            return builder.WithAttributeFiltering();
        }
    }
}
