/*
 * Registers the legacy data adapter types with an Autofac container. DataApps gets one instance
 * per owned ComposingContext scope and the other adapters get plain registrations. Each
 * non-abstract type that IsGenericSubclassOf matches to SpecializedDataEntity<,,> is registered as
 * found, and open ones are also registered in closed forms.
 */
namespace Engine.Reporting.Legacy.DataAdapters
{
    using global::Autofac;
    using global::Autofac.Extras.Attributed;

    using global::JaldaRex.Reporting.Interfaces;

    using global::System;
    using global::System.Linq;

    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // InstancePerOwned ties DataApps to an Owned<ComposingContext> resolution, so the data
            // apps and the context they were built for share one lifetime scope.
            builder.RegisterType<DataApps>().AsImplementedInterfaces().InstancePerOwned<Support.ComposingContext>();

            builder.RegisterType<DataApp>().AsImplementedInterfaces();
            builder.RegisterType<DataDoc>().AsSelf().AsImplementedInterfaces();

            builder.RegisterType<DataObj>().As<IDataObj>();
            builder.RegisterType<DataEntity>().As<IDataEntity>();

            builder.RegisterAssemblyTypes(GetType().Assembly)
                .Where(t => !t.IsAbstract && t.IsGenericSubclassOf(typeof(SpecializedDataEntity<,,>)))
                .AsImplementedInterfaces();

            foreach (var specializedType in GetType().Assembly.GetTypes()
                .Where(t => !t.IsAbstract && t.IsGenericSubclassOf(typeof(SpecializedDataEntity<,,>))))
            {                
                if (!specializedType.ContainsGenericParameters)
                {
                    builder.RegisterType(specializedType).AsImplementedInterfaces();
                    continue;
                }

                var argumentTypes = specializedType.GetGenericArguments().Where(p => p.IsGenericParameter).ToArray();
                if (argumentTypes.Length != 1)
                {
                    continue;
                }
                // IsSubclassOf on a generic parameter tests its class constraint, so only open
                // types whose single parameter is constrained to a DataObj subtype go on to be
                // closed.
                var isSubClass = argumentTypes[0].IsSubclassOf(typeof(DataObj));
                if (!isSubClass)
                {
                    continue;
                }

                var closingTypeEn = specializedType.MakeGenericType(typeof(DataEntity));
                builder.RegisterType(closingTypeEn).AsImplementedInterfaces();

                // A parameter whose constraint derives from DataEntity gets only the DataEntity
                // closure; other DataObj-constrained parameters are also closed with DataObj
                // below.
                if (argumentTypes[0].IsSubclassOf(typeof(DataEntity)))
                {
                    continue;
                }

                var closingTypeIDataObj = specializedType.MakeGenericType(typeof(DataObj));
                builder.RegisterType(closingTypeIDataObj).AsImplementedInterfaces();
            }

        }
    }
}
