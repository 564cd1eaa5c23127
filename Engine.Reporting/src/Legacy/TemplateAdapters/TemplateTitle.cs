/*
 * Exposes a template title node's data as ITemplateSingleValue. Its constructor overloads take
 * general or title settings, and the general one casts before forwarding.
 */
namespace Engine.Reporting.Legacy.TemplateAdapters
{
	using global::Engine.Reporting.Legacy.DataAdapters;
	using Garvovex.Reporting.Reports.Tree.Template;
	using Garvovex.Reporting.Reports.Tree.Template.Settings;
	using JaldaRex.Reporting.Interfaces;
	using ContentTitleNode = Garvovex.Reporting.Reports.Tree.Content.TitleNode;
	using TemplateTitleNode = Garvovex.Reporting.Reports.Tree.Template.TitleNode;

	internal class TemplateTitle :
		TemplateDataEntity<TemplateTitleNode, ContentTitleNode, TitleNodeSettings, IDataTitle>,
		ITemplateSingleValue
	{
		public TemplateTitle(OfficeReport officeReport, TemplateNodeSettings templateNodeSettings, IDataApps dataApps)
			: this(officeReport, (TitleNodeSettings)templateNodeSettings, dataApps)
		{
		}

		public TemplateTitle(OfficeReport officeReport, TitleNodeSettings titleNodeSettings, IDataApps dataApps)
			: base(officeReport, titleNodeSettings, dataApps)
		{
		}

		#region ITemplateSingleValue Members

		/// <summary>
		/// DataI is typed IDataTitle and is returned as IDataSingleValue through an implicit
		/// conversion. Because the member is explicit, it is visible only through an
		/// ITemplateSingleValue reference.
		/// </summary>
		IDataSingleValue ITemplateSingleValue.DataSingleValue => DataI;

		#endregion
	}
}
