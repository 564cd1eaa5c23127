/*
 * Base for template entities bound to a data entity by object id. By default it fetches the data
 * object from the connected data document by that id, and it exposes that object as an IDataEntity
 * together with its id.
 */
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
	internal abstract class TemplateDataEntity<TTemplateNode, TContentNode, TTemplateNodeSettings, I> :
		TemplateDataObjIEntity<TTemplateNode, TContentNode, TTemplateNodeSettings, I>,
		ITemplateDataEntity
		where TTemplateNode : TemplateNode, ITemplateObjectNode<TTemplateNodeSettings>
		where TContentNode : ContentNode, Garvovex.Reporting.Reports.Tree.Content.IContentObjectNode<TTemplateNode>
		where TTemplateNodeSettings : TemplateObjectNodeSettings, new()
		where I : class
	{
		protected TemplateDataEntity(OfficeReport officeReport, TTemplateNodeSettings templateNodeSettings, IDataApps dataApps)
			: base(officeReport, templateNodeSettings, dataApps) { }

		protected override I RetrieveDataI()
		{
			// This is the default retrieval; TemplateColumn and TemplateFormula override it with
			// their own lookups.
			return this.GetDataIFromDoc<I>(TemplateNodeSettings.ObjectId);
		}

		#region NPODataModel

		/// <summary>
		/// The direct cast throws InvalidCastException if the retrieved data object does not
		/// implement IDataEntity.
		/// </summary>
		public IDataEntity DataEntity => (IDataEntity)DataObj;

		public string DataEntityId
		{
			get
			{
				string id;
				// Throws when the settings are not object settings or their object id is null or
				// empty.
				if (TryGetDataObjID(out id)) return id;

				throw new System.InvalidOperationException();
			}
		}
		#endregion
	}
}
