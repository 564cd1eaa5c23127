/*
 * Base for tags whose output is one value. Optimize stores the data-side single value, and Produce
 * later reads its Value into the cache.
 */
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    abstract class ReportTagSingleValue<T>: ReportTagRecordTemplateEntity<T> where T: ITemplateEntity
    {
        IDataSingleValue singleValue;

        #region constructors

        public ReportTagSingleValue(ReportTagRecordGroup parent, T templateEntity, string dataMember, bool bindUnderParent)
            : base(parent, templateEntity, dataMember, bindUnderParent)
        {
        }

        #endregion

        /// <summary>
        /// Yields null when no single value was set or when reading Value throws, so a failing
        /// value leaves an empty cell and production goes on.
        /// </summary>
        protected sealed override void Produce(out object cache)
        {
            if (SingleValue != null)
                try {
                    cache = SingleValue.Value;
                }
                catch { cache = null; }
            else cache = null;
        }

        protected IDataSingleValue SingleValue
        {
            get { return this.singleValue; }
        }

        protected void Optimize(IDataSingleValue optimizedSingleValue)
        {
            this.singleValue = optimizedSingleValue;
        }
    }
}
