// Stands in for Autofac.Integration.WebApi: the Web API dependency resolver over an Autofac lifetime
// scope, and the registration of an assembly's API controllers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace Autofac.Integration.WebApi
{
    public static class RegistrationExtensions
    {
        /// <summary>
        /// Registers every concrete IHttpController whose name ends in "Controller", one instance per
        /// request scope.
        /// </summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle>
            RegisterApiControllers(this ContainerBuilder builder, params Assembly[] controllerAssemblies)
        {
            // Controllers get one instance per lifetime scope here, while the Autofac integration
            // ties them to the request-tagged scope.
            return builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IHttpController).IsAssignableFrom(t) && !t.IsAbstract
                            && t.Name.EndsWith("Controller", StringComparison.Ordinal))
                .InstancePerLifetimeScope();
        }
    }

    public class AutofacWebApiDependencyResolver : IDependencyResolver
    {
        private readonly ILifetimeScope _scope;
        private readonly bool _ownsScope;

        public AutofacWebApiDependencyResolver(ILifetimeScope container)
            : this(container, false)
        {
        }

        private AutofacWebApiDependencyResolver(ILifetimeScope scope, bool ownsScope)
        {
            _scope = scope ?? throw new ArgumentNullException(nameof(scope));
            _ownsScope = ownsScope;
        }

        public ILifetimeScope Container => _scope;

        public object GetService(Type serviceType) => _scope.ResolveOptional(serviceType);

        public IEnumerable<object> GetServices(Type serviceType)
        {
            if (!_scope.IsRegistered(serviceType))
                return Enumerable.Empty<object>();
            var enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((IEnumerable<object>)_scope.Resolve(enumerableType)).ToArray();
        }

        /// <summary>
        /// The new scope carries no request tag, unlike the scope the Autofac integration begins.
        /// </summary>
        public IDependencyScope BeginScope() => new AutofacWebApiDependencyResolver(_scope.BeginLifetimeScope(), true);

        public void Dispose()
        {
            if (_ownsScope)
                _scope.Dispose();
        }
    }
}
