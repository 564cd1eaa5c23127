/*
 * Template adapter for a dataset that also serves as its own field list. At construction it builds
 * one child field entity per distinct template id, using the injected factory. Those fields are
 * exposed as children and through the list's count and indexer. The data object comes from the
 * base lookup by object id.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Autofac.Extras.Attributed;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using IDataDataset=JaldaRex.Reporting.Interfaces.IDataDataset;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
	internal class TemplateDataset : TemplateDataEntity<DatasetNode, Garvovex.Reporting.Reports.Tree.Content.DatasetNode,
		DatasetNodeSettings, IDataDataset>,
		ITemplateDataset,
		ITemplateFieldList,
		ITemplateContainingEntity
	{
		private readonly ITemplateEntity<DatasetFieldNodeSettings>[] _fieldNodes;

		public TemplateDataset(OfficeReport officeReport, TemplateNodeSettings templateNodeSettings,
			IEnumerable<TemplateContainedNodeSettings> childNodeSettingses, IDataApps dataApps,
			[WithKey(typeof(DatasetFieldNodeSettings))] ChildTemplateEntityFactory<TemplateDataset, DatasetFieldNodeSettings> templateFieldFactory)
			: this(officeReport, (DatasetNodeSettings)templateNodeSettings, childNodeSettingses.Cast<DatasetFieldNodeSettings>(), dataApps, templateFieldFactory) { }

		public TemplateDataset(OfficeReport officeReport, DatasetNodeSettings datasetNodeSettings,
			IEnumerable<DatasetFieldNodeSettings> datasetFieldNodeSettingses, IDataApps dataApps,
			[WithKey(typeof(DatasetFieldNodeSettings))] ChildTemplateEntityFactory<TemplateDataset, DatasetFieldNodeSettings> templateFieldFactory)
			: base(officeReport, datasetNodeSettings, dataApps)
		{
			// Settings that share a template id collapse into one field built from the first of
			// them; ids A, B, A give two fields, A then B, in order of first appearance.
			_fieldNodes = datasetFieldNodeSettingses.N()
				.GroupBy(n => n.TemplateId)
				.Select(g => templateFieldFactory(this, g.First()))
				.ToArray();
		}

		#region NPODataModel

		public IDataDataset DataDataset
		{
			get { return DataI; }
		}

		public ITemplateFieldList Fields
		{
			get { return this; }
		}
		#endregion

		#region Children

		IEnumerable<ITemplateEntity> ITemplateContainingEntity.GetChildren()
		{
			return _fieldNodes;
		}

		#region ITemplateFieldList

		int ITemplateFieldList.Count
		{
			get { return _fieldNodes.Length; }
		}

		ITemplateField ITemplateFieldList.this[object IndexOrID]
		{
			// Only integer indexes work: an id string fails the unboxing cast, an index out of
			// range throws, and a field that is not an ITemplateField yields null.
			get { return _fieldNodes[(int) IndexOrID] as ITemplateField; }
		}

		#endregion

		#region IBaseList

		/// <summary>
		/// Both interfaces report the same count of fields.
		/// </summary>
		int IBaseList.Count
		{
			get { return _fieldNodes.Length; }
		}

		#endregion

		#endregion

	}
}
