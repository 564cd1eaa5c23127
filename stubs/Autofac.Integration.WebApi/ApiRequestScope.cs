// Stands in for Autofac.Integration.WebApi's InstancePerApiRequest: one instance per Web API
// request, i.e. per dependency scope that the resolver begins for the request.
using Autofac.Builder;

namespace Autofac.Integration.WebApi
{
    public static class ApiRequestRegistrationExtensions
    {
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle>
            InstancePerApiRequest<TLimit, TActivatorData, TStyle>(this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration)
        {
            return registration.InstancePerLifetimeScope();
        }
    }
}
