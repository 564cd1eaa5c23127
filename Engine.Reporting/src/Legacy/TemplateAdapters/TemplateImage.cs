/*
 * Exposes a template image node's data image as ITemplateImage. Unlike the cell and field
 * templates, it defines no RetrieveDataI of its own, so DataI comes from the base class.
 */
namespace Engine.Reporting.Legacy.TemplateAdapters
{
	using System.Security.Permissions;
	using ContentImageNode = Garvovex.Reporting.Reports.Tree.Content.ImageNode;
	using TemplateImageNode = Garvovex.Reporting.Reports.Tree.Template.ImageNode;

	using global::Engine.Reporting.Legacy.DataAdapters;
	using Garvovex.Reporting.Reports.Tree.Template;
	using Garvovex.Reporting.Reports.Tree.Template.Settings;
	using JaldaRex.Reporting.Interfaces;

	internal class TemplateImage :
		TemplateDataEntity<TemplateImageNode, ContentImageNode, ImageNodeSettings, IDataImage>,
		ITemplateImage
	{
		/// <summary>
		/// Casts general settings to ImageNodeSettings, throwing InvalidCastException for any other
		/// type, and forwards them to the typed constructor.
		/// </summary>
		public TemplateImage(OfficeReport officeReport, TemplateNodeSettings templateNodeSettings, IDataApps dataApps)
			: this(officeReport,(ImageNodeSettings)templateNodeSettings, dataApps)
		{
		}

		public TemplateImage(OfficeReport officeReport, ImageNodeSettings imageNodeSettings, IDataApps dataApps)
			: base(officeReport, imageNodeSettings, dataApps)
		{
		}

		#region ITemplateImage Members

		public IDataImage DataImage => DataI;

		#endregion
	}
}
