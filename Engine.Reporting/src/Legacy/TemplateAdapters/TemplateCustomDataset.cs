/*
 * Template entity for a custom dataset, built from its dataset settings and the field settings
 * contained in it. The constructor turns those field settings into one field entity per distinct
 * template id. When data is requested, it asks the data document for a new custom dataset and adds
 * each data field that the field entities refer to. The field entities are also returned as
 * children, which lets the owning report register them as entities of their own.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac.Extras.Attributed;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
    internal class TemplateCustomDataset : TemplateDataObjIEntity<
        CustomDatasetNode, 
        Garvovex.Reporting.Reports.Tree.Content.CustomDatasetNode, CustomDatasetNodeSettings, IDataCustomDataset>, ITemplateContainingEntity, ITemplateEntityEx, ITemplateCustomDataset, ITemplateCustomFieldList
    {
        private readonly TemplateDatasetField[] _fieldEntities;

        /// <summary>
        /// Overload matching the generic factory signature; the casts throw InvalidCastException if
        /// the settings are of another type.
        /// </summary>
        public TemplateCustomDataset(
            OfficeReport officeReport, TemplateNodeSettings templateNodeSettings, IEnumerable<TemplateContainedNodeSettings> childNodeSettingses, IDataApps dataApps, [WithKey(typeof(DatasetFieldNodeSettings))] ChildTemplateEntityFactory<TemplateCustomDataset, DatasetFieldNodeSettings> templateFieldFactory)
            : this(officeReport, (CustomDatasetNodeSettings) templateNodeSettings, childNodeSettingses.Cast<DatasetFieldNodeSettings>(), dataApps, templateFieldFactory)
        {
        }

        public TemplateCustomDataset(OfficeReport officeReport, CustomDatasetNodeSettings customDatasetNodeSettings, IEnumerable<DatasetFieldNodeSettings> datasetFieldNodeSettingses, IDataApps dataApps, [WithKey(typeof(DatasetFieldNodeSettings))] ChildTemplateEntityFactory<TemplateCustomDataset, DatasetFieldNodeSettings> templateFieldFactory) : base(officeReport, customDatasetNodeSettings, dataApps)
        {
            // Settings sharing a template id collapse to the first one, so each field entity is
            // created once.
            var fieldEntities = datasetFieldNodeSettingses
                .N()
                .GroupBy(n => n.TemplateId)
                .Select(g => templateFieldFactory(this, g.First()));

            // ToArray runs the deferred query once; without it every enumeration would call the
            // factory again and create new field objects.
            _fieldEntities = fieldEntities
                .Cast<TemplateDatasetField>()
                .ToArray();
        }

        protected override IDataCustomDataset RetrieveDataI()
        {
            // Throws when the document cannot create custom datasets.
            IDataDocCustomDataset docCustomDataset = GetDataDoc().UnknownAs<IDataDocCustomDataset>();
            if (docCustomDataset == null)
            {
                throw new System.InvalidOperationException($"Document does not support custom datasets");
            }

            var dataCustomDataset = docCustomDataset
                .CreateCustomDataset();            

            // Distinct means a data field referenced by several field entities is looked up and
            // added only once.
            foreach(var field in 
                _fieldEntities
                .NotNull(fieldEntity => fieldEntity.DataEntityId)
                .Distinct()
                .NotNull(dataEntityId => docCustomDataset.Objects[dataEntityId].UnknownAs<IDataField>()))
            {
                dataCustomDataset.AddField(field);
            }

            // A dataset with no resolved fields is reported as no data (null), not as an empty
            // dataset.
            if (dataCustomDataset.Fields.Count <= 0)
            {
                return null;
            }

            return dataCustomDataset;
        }

        public IDataCustomDataset DataCustomDataset => DataI;

        IDataDataset ITemplateCustomDataset.DataDataset => DataCustomDataset;

        IDataDataset ITemplateDataset.DataDataset => DataCustomDataset;

        ITemplateFieldList ITemplateCustomDataset.Fields => CustomFields;

        ITemplateFieldList ITemplateDataset.Fields => CustomFields;

        public ITemplateCustomFieldList CustomFields => this;

        /// <summary>
        /// These are the same field objects exposed through the field-list indexers.
        /// </summary>
        IEnumerable<ITemplateEntity> ITemplateContainingEntity.GetChildren()
        {
            return _fieldEntities;
        }

        ITemplateField ITemplateCustomFieldList.NewDataField(IDataField DataField)
        {
            throw new System.NotImplementedException();
        }

        void ITemplateCustomFieldList.Remove(ITemplateField TemplateField)
        {
            throw new System.NotSupportedException();
        }

        int ITemplateCustomFieldList.Count
        {
            get { return _fieldEntities.Length; }
        }

        ITemplateField this[object IndexOrID]
        {
            // The key must be a boxed int: a string or a long throws InvalidCastException, and an
            // index past the end throws IndexOutOfRangeException; there is no name lookup here.
            get { return _fieldEntities[(int) IndexOrID]; }
        }

        int ITemplateFieldList.Count
        {
            get { return _fieldEntities.Length; }
        }

        ITemplateField ITemplateFieldList.this[object IndexOrID]
        {
            get { return _fieldEntities[(int) IndexOrID]; }
        }

        int IBaseList.Count
        {
            get { return _fieldEntities.Length; }
        }
    }
}
