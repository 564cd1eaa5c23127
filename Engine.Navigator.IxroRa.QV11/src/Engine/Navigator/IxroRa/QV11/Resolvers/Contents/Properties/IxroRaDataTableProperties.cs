/*
 * Holds table-level request settings: show totals and custom rows. It also stores each column's
 * group field for the column property wrappers, under a key built from that column's id.
 */
using System.Collections.Generic;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents.Properties
{
    class IxroRaDataTableProperties : BaseNodeRequestProperties<IxroRaObject>
    {
        public IxroRaDataTableProperties(IxroRaObject obj, Dictionary<string, object> settings)
            : base(obj, settings) { }

        public bool ShowTotal
        {
            get { return this.Values.Bools[Constants.CpTablePropertiesShowTotals]; }
            set { this.Values.Bools[Constants.CpTablePropertiesShowTotals] = value; }
        }

        public string CustomRows
        {
            // Reads never return null; a missing custom-rows value comes back as an empty string.
            get { return this.Values.Strings[Constants.CpTablePropertiesCustomRows] ?? ""; }
            set { this.Values.Strings[Constants.CpTablePropertiesCustomRows] = value; }
        }

        /// <summary>
        /// For a column whose Id is 42, the key is CpColumnPropertiesGroupField followed by ".42".
        /// Each column's group field is therefore a separate entry in this table's value list.
        /// </summary>
        private string GetGroupFieldKey(IxroRaObject garvovexColumn) { return Constants.CpColumnPropertiesGroupField + '.' + garvovexColumn.Id; }

        /// <summary>
        /// Passes null as the fallback for a column whose group field was never set.
        /// </summary>
        public string GetGroupField(IxroRaObject garvovexColumn) { return Values.GetValue<string>(GetGroupFieldKey(garvovexColumn), null); }

        public string SetGroupField(IxroRaObject garvovexColumn, string val) { return this.Values.Strings[GetGroupFieldKey(garvovexColumn)] = val; }
    }
}
