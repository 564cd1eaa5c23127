/*
 * Exposes per-column request settings for an IxroRa column. Cyclic-group columns load their
 * group's field list once, at construction. The chosen group field is read and written through the
 * shared table properties, keyed by this column.
 */
using System.Collections.Generic;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents.Properties {
    class IxroRaDataColumnProperties : BaseNodeRequestProperties<IxroRaColumn> {
        private readonly IxroRaDataTableProperties _tableProperties;

        public IxroRaDataColumnProperties(IxroRaColumn column, Dictionary<string, object> settings, IxroRaDataTableProperties tableProperties)
            : base(column, settings) {

            _tableProperties = tableProperties;

            if (column.DimensionKind == DimensionKind.CyclicGroup) {
                IxroRaGroup group = column.GetGroup();
                if (group != null) GroupFieldValueList = group.GetFields();
            }
        }

        /// <summary>
        /// Stays null unless the column is a cyclic group and GetGroup returned a group.
        /// </summary>
        public IList<string> GroupFieldValueList { get; private set; }

        public string GroupField
        {
            get { return _tableProperties.GetGroupField(Object); }
            set { _tableProperties.SetGroupField(Object, value); }
        }
    }
}
