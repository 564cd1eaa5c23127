/*
 * Registers the legacy report adapters with Autofac under their implemented interfaces:
 * OfficeReport, every concrete TemplateDataObjEntity<,,> subclass in its assembly, template entity
 * types keyed by their data type, and DataApp and DataDoc.
 */
namespace Engine.Reporting.Legacy
{
	using System;
	using System.Dynamic;
	using System.Linq;
	using System.Reflection;
	using Autofac;
	using Autofac.Extras.Attributed;
	using Engine.Reporting.Legacy.DataAdapters;
	using global::Engine.Reporting.Legacy.TemplateAdapters;
	using JaldaRex.Reporting.Interfaces;

	/// <summary>
	/// Registers *something* component
	/// </summary>
	public class Module : Autofac.Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			builder.RegisterType<OfficeReport>().AsImplementedInterfaces();
			builder.RegisterAssemblyTypes(typeof (OfficeReport).Assembly)
				.Where(t => !t.IsAbstract && t.IsGenericSubclassOf(typeof (TemplateDataObjEntity<,,>)))
				.AsImplementedInterfaces();

			var typesInfos = from type in ThisAssembly.GetTypes()
				where !type.IsAbstract && type.IsClosedTypeOf(typeof (ITemplateEntity<>))
				let typeArguments = type.GetGenericArguments(typeof (ITemplateEntity<>))
				select new {type, genericArgument = typeArguments[0]};

			// Types whose ITemplateEntity argument is still an open generic parameter are skipped.
			// Any other type, say one closing ITemplateEntity<X>, is keyed by typeof(X) both as
			// ITemplateEntity and as its closed base interface.
			foreach (var typeInfo in typesInfos.Where(typeInfo => !typeInfo.genericArgument.IsGenericParameter))
				builder.RegisterType(typeInfo.type)
					.WithAttributeFilter()
					.Keyed<ITemplateEntity>(typeInfo.genericArgument)
					.Keyed(typeInfo.genericArgument, typeInfo.type.GetBaseClosedTypeOf(typeof (ITemplateEntity<>)));

			builder.RegisterType<DataApp>().AsImplementedInterfaces();
			builder.RegisterType<DataDoc>().AsImplementedInterfaces();
		}
	}
}
