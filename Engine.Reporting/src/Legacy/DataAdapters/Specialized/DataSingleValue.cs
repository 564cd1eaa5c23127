/*
 * Presents the single-value content node at the cursor's current position through
 * IDataSingleValue. The cursor position comes from the SpecializedDataCursor base class's
 * CurrentNode.
 */
using System.Collections.Generic;
using Autofac;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Printing;
using Garvovex.Reporting.Reports;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
    internal class DataSingleValue<TDataEntity> : SpecializedDataCursor<TDataEntity, IDataSingleValue, SingleValueNode>, IDataSingleValue where TDataEntity : DataEntity
    {
        public DataSingleValue(IDataChild interfaceAggregator, IEnumerable<SingleValueNode> contentSingleValueNodes) : base(interfaceAggregator, contentSingleValueNodes)
        {
        }

        #region IDataSingleValue Members

        string IDataSingleValue.DisplayValue
        {
            get {
                // Both properties read CurrentNode on every access rather than caching a node, so
                // they always reflect the current position.
                return CurrentNode.DisplayValue;
            }
        }

        object IDataSingleValue.Value
        {
            get {
                return CurrentNode.Value;
            }
        }

        #endregion
    }
}
