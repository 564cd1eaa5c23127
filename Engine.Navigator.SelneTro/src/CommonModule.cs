/*
 * Registers the SelneTro connection string and its builder with Autofac after loading the printing
 * module. Each is registered by its own type and also under the lowercased navigator name, so a
 * caller resolving ConnectionString or ConnectionString.Builder by that name gets the SelneTro
 * variant.
 */
using Garvovex.Printing;
using Autofac;
using Engine.Navigator.SelneTro;

namespace Engine.Navigator.SelneTro
{
    public class CommonModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<GarvovexPrintingModule>();

            // Lowercased so the key is "selnetro", the same value CheckValid expects in the
            // Navigator parameter.
            var navigatorName = SelneTroConnectionString.NavigatorType.ToLowerInvariant();

            builder
                .RegisterType<SelneTroConnectionString>()
                .AsSelf()
                .Named<ConnectionString>(navigatorName)
                .Named<SelneTroConnectionString>(navigatorName);

            builder
                .Register((ctx, @params) => new SelneTroConnectionString.Builder())
                .AsSelf()
                .Named<ConnectionString.Builder>(navigatorName)
                .Named<SelneTroConnectionString.Builder>(navigatorName);
        }
    }
}
