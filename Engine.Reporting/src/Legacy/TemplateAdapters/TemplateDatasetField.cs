/*
 * Binds a template dataset field to the matching data field of its parent template dataset.
 * RetrieveDataI goes from the parent's DataDataset to the field named by ObjectId, returns null at
 * any missing step, and then assigns the template's KeepSourceFormats and Format to that field.
 * Both typed constructors funnel into the first one, which casts the parent to ITemplateDataset.
 */
namespace Engine.Reporting.Legacy.TemplateAdapters
{
	using ContentDatasetFieldNode = Garvovex.Reporting.Reports.Tree.Content.DatasetFieldNode;
	using TemplateDatasetFieldNode = Garvovex.Reporting.Reports.Tree.Template.DatasetFieldNode;
	
	using Garvovex.Reporting.Reports.Tree.Template;
	using Garvovex.Reporting.Reports.Tree.Template.Settings;
	using JaldaRex.Reporting;
	using JaldaRex.Reporting.Interfaces;
	using global::Engine.Reporting.Legacy.DataAdapters;

	internal class TemplateDatasetField :
		TemplateDataEntity<TemplateDatasetFieldNode, ContentDatasetFieldNode, DatasetFieldNodeSettings, IDataField>,
		ITemplateField
	{
		private readonly ITemplateDataset _templateDataset;

		/// <summary>
		/// The parent must implement ITemplateDataset, or the cast below throws
		/// InvalidCastException.
		/// </summary>
		public TemplateDatasetField(ITemplateEntityEx parentTemplateEntity, TemplateNodeSettings templateNodeSettings, IDataApps dataApps)
			: base(parentTemplateEntity.OfficeReport, (DatasetFieldNodeSettings)templateNodeSettings, dataApps)
		{
			_templateDataset = (ITemplateDataset) parentTemplateEntity;
		}

		public TemplateDatasetField(TemplateDataset templateDataset, DatasetFieldNodeSettings datasetFieldNodeSettings, IDataApps dataApps)
			: this((ITemplateEntityEx)templateDataset, datasetFieldNodeSettings, dataApps)
			{
		}

		public TemplateDatasetField(TemplateCustomDataset templateDataset, DatasetFieldNodeSettings datasetFieldNodeSettings, IDataApps dataApps)
			: this((ITemplateEntityEx)templateDataset, datasetFieldNodeSettings, dataApps)
		{
		}

		protected override IDataField RetrieveDataI()
		{
			ITemplateDataset templateDataset;
			// Asks the parent for an ITemplateDataset view through UnknownSupports and gives up
			// when none is returned.
			if (_templateDataset == null || !_templateDataset.UnknownSupports(out templateDataset))
				return null;

			var dataDataset = templateDataset.DataDataset;
			if (dataDataset == null)
				return null;

			var field = dataDataset.Fields[TemplateNodeSettings.ObjectId];
			if (field == null)
				return null;

			// On a DataField, each setter passes FilterNodesByContent a predicate on node settings
			// and the getters throw, so these values are written but never read back.
			field.KeepSourceFormats = KeepSourceFormats;
			field.Format = Format;

			return field;
		}

		#region ITemplateField Members

		public IDataField DataField => DataI;

		public bool KeepSourceFormats
		{
			get => TemplateNodeSettings.KeepSourceFormats;
			set => throw new System.NotSupportedException();
		}

		public string Format
		{
			get => TemplateNodeSettings.Format;
			set => throw new System.NotSupportedException();
		}

		public ITemplateDataset Dataset => _templateDataset;

		#endregion
	}
}
