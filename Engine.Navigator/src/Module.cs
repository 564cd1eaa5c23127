/*
 * Autofac module that pulls in the printing module and registers a factory for
 * IConnectionStringDiagnoser, picking the implementation registered under the Navigator name of a
 * ConnectionString resolved from the caller's parameters.
 */
using System.Linq;

using Autofac;
using Autofac.Core;

using Garvovex.Printing;

using Engine.Navigator;

class KeyTokens
{
    public const string Global = ", PublicKeyToken=XxxxxYysakf";
}

namespace Engine.Navigator
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<GarvovexPrintingModule>();
            builder.Register((ctx, @params) =>
            {
                // Copied to an array because the same parameters feed two resolutions: first the
                // ConnectionString, then the named diagnoser, which also receives that
                // ConnectionString as a typed parameter.
                var p = @params.ToArray();
                var connectionString = ctx.Resolve<ConnectionString>(p);
                return ctx.ResolveNamed<IConnectionStringDiagnoser>(
                    connectionString.Navigator,
                    new Autofac.TypedParameter[] { new Autofac.TypedParameter(connectionString.GetType(), connectionString) }
                    .Union<Autofac.Core.Parameter>(p)
                );
            });
        }
    }
}
