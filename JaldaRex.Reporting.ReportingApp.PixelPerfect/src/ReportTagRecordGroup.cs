/*
 * Gives record-based tag groups a current cache record and lets child tags attach lazily created
 * caches to it. A child keeps its cache in its own field and passes it by ref. On each call the
 * helper creates the cache if needed and stores it in the group's CurrentCache under the child's
 * key.
 */
using DevExpress.XtraReports.UI;
using System;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Support;
using static JaldaRex.Reporting.ReportingApp.PixelPerfect.SimpleDataSource;


namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    abstract class ReportTagRecordGroup : ReportTagGroup
    {
        protected ReportTagRecordGroup(Report report, string dataMember, bool bindUnderParent)
            : base(report, dataMember, bindUnderParent)
        {
        }

        protected ReportTagRecordGroup(ReportTagRecordGroup parent, string dataMember, bool bindUnderParent)
            : base(parent, dataMember, bindUnderParent)
        {
        }

        public new ReportTagRecordGroup Parent { get { return (ReportTagRecordGroup)base.Parent; } }
        public abstract CacheRecord CurrentCache { get; }
    }

    static class ReportTagRecordGroupHelper
    {
        /// <summary>
        /// When group is null the cache is only created and returned; this overload lets callers
        /// keep the field typed as object.
        /// </summary>
        public static object GenerateChildCache<T>(this ReportTagRecordGroup group, string tagGuid, ref object cache, Func<T> createCache = null)
        {
            if (cache == null)
                cache = createCache();

            if (group != null)
                group.CurrentCache.AddCachedObject(tagGuid, cache);

            return cache;
        }

        public static T GenerateChildCache<T>(this ReportTagRecordGroup group, string tagGuid, ref T cache, Func<T> createCache = null)
        {
            if (cache == null)
                cache = createCache();

            if (group != null)
                group.CurrentCache.AddCachedObject(tagGuid, cache);

            return cache;
        }
    }

}
