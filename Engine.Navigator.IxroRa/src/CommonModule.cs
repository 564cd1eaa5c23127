using System.Linq;
using Autofac;
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa
{
    public class CommonModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registers the printing module first so its services, such as IIxroRaStringCipher
            // if supplied there, are available to the lambdas below.
            builder.RegisterModule<GarvovexPrintingModule>();

            // Lower-casing yields "ixrora", the key under which every registration here is
            // named; resolving with any other casing finds nothing.
            var typeIxroRa = "IxroRa".ToLowerInvariant();
            builder.RegisterType<IxroRaConnectionString>().AsSelf().Named<ConnectionString>(typeIxroRa).Named<IxroRaConnectionString>(typeIxroRa);

            builder.RegisterType<IxroRaConnectionStringBuilderHelper>();
            // Pulls a IxroRaConnectionType from the caller's typed parameters and passes it as a
            // nullable; if none was supplied the helper receives null and throws
            // ArgumentNullException.
            builder.Register((ctx, parameters) => ctx.Resolve<IxroRaConnectionStringBuilderHelper>(
               new TypedParameter(typeof(IxroRaConnectionType?), parameters.OfType<TypedParameter>()
                   .Where(p => p.Type == typeof(IxroRaConnectionType))
                   .Select(p => p.Value)
                   .Cast<IxroRaConnectionType?>()
                   .FirstOrDefault()))
               .GetBuilder()).Named<ConnectionString.Builder>(typeIxroRa);


            // These builders are also resolvable directly, bypassing the connection-type switch.
            builder.Register((ctx, parameters) => new IxroRaConnectionString.LocalAndServerBuilder(ctx.Resolve<IIxroRaStringCipher>())).AsSelf().Named<IxroRaConnectionString.LocalAndServerBuilder>(typeIxroRa);
            builder.Register((ctx, parameters) => new IxroRaConnectionString.ClusterBuilder(ctx.Resolve<IIxroRaStringCipher>())).AsSelf().Named<IxroRaConnectionString.ClusterBuilder>(typeIxroRa);
        }

        private class IxroRaConnectionStringBuilderHelper
        {
            private readonly IxroRaConnectionType _connectionStringType;
            private readonly IIxroRaStringCipher _stringCipher;

            public IxroRaConnectionStringBuilderHelper(IxroRaConnectionType? connectionStringType, IIxroRaStringCipher stringCipher)
            {
                // Rejects a missing type here so GetBuilder never runs on a default value.
                if (!connectionStringType.HasValue) throw new System.ArgumentNullException("connectionStringType");

                _connectionStringType = connectionStringType.Value;
                _stringCipher = stringCipher;
            }

            public ConnectionString.Builder<IxroRaConnectionString> GetBuilder()
            {
                switch (_connectionStringType)
                {
                    // Local and server connections share one builder; only cluster gets its own.
                    case IxroRaConnectionType.Local:
                    case IxroRaConnectionType.Server:
                        return new IxroRaConnectionString.LocalAndServerBuilder(_stringCipher);

                    case IxroRaConnectionType.Cluster:
                        return new IxroRaConnectionString.ClusterBuilder(_stringCipher);

                    default:
                        // Any enum value added later lands here until a case is added.
                        throw new System.NotSupportedException();
                }
            }
        }
    }
}
