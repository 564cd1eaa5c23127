/*
 * Adds a typed data object to the template adapter. DataI retrieves it through the subclass's
 * RetrieveDataI, pushes the template's custom property values into it, and filters its content
 * nodes to those whose template has the same settings. While the report is producing, the result
 * is cached and reused. DataObj and GetDataI both go through DataI.
 */
using Engine.Reporting.Legacy.DataAdapters;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using IDataObj=JaldaRex.Reporting.Interfaces.IDataObj;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
	internal abstract class TemplateDataObjIEntity<TTemplateNode, TContentNode, TTemplateNodeSettings, I> :
		TemplateDataObjEntity<TTemplateNode, TContentNode, TTemplateNodeSettings>
		where TTemplateNode : TemplateNode, ITemplateNode<TTemplateNodeSettings>
		where TContentNode : ContentNode, Garvovex.Reporting.Reports.Tree.Content.IContentNode<TTemplateNode>
		where TTemplateNodeSettings : TemplateNodeSettings, new()
		where I : class
	{
		private I _dataI;

		protected abstract I RetrieveDataI();

		protected TemplateDataObjIEntity(
			OfficeReport officeReport,
			TTemplateNodeSettings templateNodeSettings,
			IDataApps dataApps)
			:base(officeReport, templateNodeSettings, dataApps) { }

		public sealed override IDataObj DataObj
		{
			get { return DataI.UnknownCast<IDataObj>(); }
		}

		public I DataI
		{
			get
			{
				// The cache is used only while producing and only once a non-null object is
				// stored; outside production every access retrieves again.
				if (OfficeReport.IsProducing && _dataI != null)
					return _dataI;
				
				var dataObj = RetrieveDataI();

				var customPropertiesEntity = dataObj.UnknownAs<IDataCustomPropertiesEntity>();
				// A null result or an object without custom properties skips this step, as does
				// the filter step below.
				customPropertiesEntity?.SetCustomPropertiesValues(PropertyValueList);

				// Filter the nodes by their template settings.
				var specializedDataEntity = dataObj.UnknownAs<ISpecializedDataEntity<TContentNode>>();
				specializedDataEntity?.FilterNodesByContent(MatchesTemplateSettings);

				// Outside production the cache is cleared, so a later production run starts from a
				// fresh retrieval; a null result is also not cached and is retried.
				_dataI = OfficeReport.IsProducing ? dataObj : default(I);
				return dataObj;
			}
		}

		protected sealed override object GetDataI()
		{
			return DataI;
		}

		#region Content
		// Only content nodes whose template node has the same settings pass this filter.
		private bool MatchesTemplateSettings(TContentNode node)
		{
			// The cast throws InvalidCastException if a content node's template node is not of the
			// expected template type.
			var templateNode = (TTemplateNode)node.TemplateNode;
			return templateNode.HasSameSettingsOf<TTemplateNodeSettings>(TemplateNodeSettings);
		}
		#endregion
	}
}
