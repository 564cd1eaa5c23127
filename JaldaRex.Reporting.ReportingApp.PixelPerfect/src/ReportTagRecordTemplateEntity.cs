/*
 * Template-entity tags under a record group, each holding one cached produced value. Produce
 * passes the cache field, the tag's cacheKey and a factory that calls the subclass Produce(out) to
 * ReportTagRecordGroupHelper.GenerateChildCache. ResetProduction sets the cache field back to
 * null.
 */
using JaldaRex.Reporting.Interfaces;
using DevExpress.XtraReports.UI;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal abstract class ReportTagRecordTemplateEntity<T> : ReportTagTemplateEntity<T>
        where T : ITemplateEntity
    {
        private object cache;

        protected ReportTagRecordTemplateEntity(ReportTagRecordGroup parent, T templateEntity, string dataMember, bool bindUnderParent)
            : base(parent, templateEntity, dataMember, bindUnderParent)
        {
        }

        protected ReportTagRecordTemplateEntity(ReportTagRecordGroup parent, T templateEntity, DataType dataType, string dataMember, bool bindUnderParent)
            : base(parent, templateEntity, dataType, dataMember, bindUnderParent)
        {
        }

        protected abstract void Produce(out object cache);

        /// <summary>
        /// Narrows Parent to the record group; null if the weakly held parent is gone.
        /// </summary>
        public new ReportTagRecordGroup Parent
        {
            get
            {
                return (ReportTagRecordGroup)base.Parent;
            }
        }

        protected override void Produce()
        {
            // The cache is passed by ref, so the helper can both read and store it; the lambda
            // runs the subclass Produce(out).
            ReportTagRecordGroupHelper.GenerateChildCache(Parent, cacheKey, ref cache, () =>
            {
                object c;
                Produce(out c);
                return c;
            });
        }

        public override void ResetProduction()
        {
            cache = null;
        }
    }
}
