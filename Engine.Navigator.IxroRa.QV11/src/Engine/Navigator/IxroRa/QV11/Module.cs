/*
 * Registers the QV11 navigator pieces with Autofac. The navigator factory is registered as a
 * single instance, tagged with the host's COM coclass and Global type. Filter and content
 * resolvers found in this assembly are keyed by the types they handle. The keys match the indexes
 * the factory takes. Open generic content resolvers are then closed over each known concrete
 * object type they accept, and each closed resolver is registered under its own key.
 */
using Autofac;
using Engine.Navigator.IxroRa.QV11.Resolvers.Contents;
using Engine.Navigator.IxroRa.QV11.Resolvers.Filters;
using Garvovex.IxroRa11;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Garvovex.Reporting.Common;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Because this is a single instance, the factory's discovery of running hosts happens
            // once per container.
            builder.RegisterType<IxroRaNavigatorFactory>().As<IIxroRaNavigatorFactory>()
                .WithMetadata<IxroRaNavigatorMetadata>(m => m
                  .For(mt => mt.CoClassType, typeof(Garvovex.IxroRa11.Application).GetCoClassType())
                  .For(mt => mt.GlobalType, typeof(Garvovex.IxroRa11.Global)))
                .SingleInstance();

            // A class deriving BaseFilterRequestResolver<X> is keyed by typeof(X), matching the
            // Type index the factory receives.
            builder.RegisterAssemblyTypes(ThisAssembly).Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsClosedTypeOf(typeof(BaseFilterRequestResolver<>)))
                .Keyed<IFilterRequestResolver>(t => t.GetGenericArguments(typeof(BaseFilterRequestResolver<>)).First());

            // A class deriving BaseContentRequestResolver<X, Y> is keyed by Tuple(X, Y).
            builder.RegisterAssemblyTypes(ThisAssembly).Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsClosedTypeOf(typeof(BaseContentRequestResolver<,>)))
                .Keyed<IContentRequestResolver>(t => {
                    var genericArguments = t.GetGenericArguments(typeof(BaseContentRequestResolver<,>));
                    return Tuple.Create(genericArguments[0], genericArguments[1]);
                });

            // Single-argument resolvers get null as the second key element, so they are looked up
            // with Tuple.Create(X, (Type)null).
            builder.RegisterAssemblyTypes(ThisAssembly).Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsClosedTypeOf(typeof(BaseContentRequestResolver<>)))
                .Keyed<IContentRequestResolver>(t => {
                    var genericArguments = t.GetGenericArguments(typeof(BaseContentRequestResolver<>));
                    return Tuple.Create(genericArguments[0], (Type)null);
                });

            // Only concrete subclasses of IxroRaObject in this assembly count as candidates for
            // closing open resolvers.
            var knownObjectTypes = ThisAssembly.GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(IxroRaObject))).ToArray();
            // Unlike the registrations above, this pass keeps generic type definitions, which are
            // the open resolvers closed below.
            IEnumerable<Type> resolverTypes = ThisAssembly.GetTypes().Where(t => !t.IsAbstract && t.IsGenericSubclassOf(typeof(BaseContentRequestResolver<,>)));

            foreach (var resolverType in resolverTypes)
            {
                Type[] genericArguments = resolverType.GetGenericArguments();
                // Only resolvers with exactly one type parameter are closed. Closed classes have
                // no type parameters and were already registered above.
                if (genericArguments.Length == 1)
                {
                    Type type = genericArguments[0];
                    if (type.IsSubclassOf(typeof(IxroRaObject)))
                    {
                        // The parameter must be the base's first IxroRaObject-derived argument, so
                        // substituting it changes the key's object type.
                        Type outerType = resolverType.GetGenericArguments(typeof(BaseContentRequestResolver<,>)).First(t => t.IsSubclassOf(typeof(IxroRaObject)));
                        if (outerType == type)
                        {
                            // Each concrete IxroRaObject subclass in this assembly for which
                            // type.IsReplacebleWith returns true gets its own closed resolver.
                            Type[] otherTypes = knownObjectTypes.Where(t => type.IsReplacebleWith(t)).ToArray();

                            foreach (Type otherType in otherTypes)
                            {
                                var innerClosedType = resolverType.MakeGenericType(otherType);
                                Type[] resolverGenericArguments = innerClosedType.GetGenericArguments(typeof(BaseContentRequestResolver<,>));
                                var tuple = Tuple.Create(resolverGenericArguments[0], resolverGenericArguments[1]);
                                // The key is read back from the closed type's base. For example,
                                // R<T> : BaseContentRequestResolver<T, Y> closed with Z is keyed
                                // as (Z, Y).
                                builder.RegisterType(innerClosedType).Keyed<IContentRequestResolver>(tuple);
                            }
                        }
                    }
                }
            }
        }
    }
}
