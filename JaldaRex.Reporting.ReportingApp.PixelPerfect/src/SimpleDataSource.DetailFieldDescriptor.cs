using System.Collections;
using System.Collections.Generic;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    partial class SimpleDataSource
    {
        private partial class Master
        {
            /// <summary>
            /// List column of a dataset: for a record it gives the dataset's rows cached on that
            /// record under cacheID, typed by the dataset's schema.
            /// </summary>
            private partial class DetailFieldDescriptor
            {
                public DetailFieldDescriptor(Master detail, System.Type TemplateEntityType, string cacheID)
                    : base(detail.Name, TemplateEntityType,
                        record => new CacheRecordTypedList(detail, cacheID == null ? null : record[cacheID] as IEnumerable<CacheRecord>))
                {
                    Detail = detail;
                }
            }
        }
    }
}
