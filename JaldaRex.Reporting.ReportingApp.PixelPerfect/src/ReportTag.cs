/*
 * Abstract base for report tags. Each tag gets a unique cacheKey, a data-member path, a weakly
 * held optional parent group and a list of callbacks for the output report. Construction registers
 * the tag in its parent's tag list. Through ITag, PrepareOutput stores the output report and runs
 * the callbacks on its XtraReport in registration order, then the subclass hook. Produce is
 * forwarded to the subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal abstract class ReportTag : ReportObject, ITag, IReportTag
    {
        protected readonly string cacheKey;

        private readonly List<PrepareOutput> prepareOutputs = new List<PrepareOutput>();
        private readonly WeakReference<ReportTagGroup> parent;
        private readonly string dataMember;

        private ReportTag(ReportTagGroup parent, Report report, string dataMember, bool bindUnderParent)
            : base(report)
        {
            // The key is a new GUID, followed by "_" and the last dot-separated segment when a
            // data member is given. For example, "Orders.Lines" gives "<guid>_Lines".
            cacheKey = Guid.NewGuid().ToString() + (string.IsNullOrEmpty(dataMember) ? "" : "_" + dataMember.Split('.').Last());

            // Held weakly with resurrection tracking, so Parent returns null once the group is
            // gone.
            this.parent = new WeakReference<ReportTagGroup>(parent, true);

            if (bindUnderParent)
            {
                // When binding under the parent, the path is the parent's IDs followed by this
                // member's IDs that are not already among them; Except also drops repeats. For
                // example, parent [A, B] and own [B, C] give [A, B, C].
                var parentDataMemberIDs = Utils.StringToIDs((parent == null ? null : parent.DataMember) ?? "");
                var dataMemberIDs = Utils.StringToIDs(dataMember);
                this.dataMember = Utils.IDsToString(parentDataMemberIDs.Concat(dataMemberIDs.Except(parentDataMemberIDs)));
            }
            else
            {
                // Unbound members are used as given, with null turned into an empty string.
                this.dataMember = dataMember ?? "";
            }

            // Registration runs last, after dataMember is set. A tag with no live parent is added
            // to no list.
            if (Parent != null)
                ((ITagList)Parent.Tags).Add(this);
        }

        protected ReportTag(Report report, string dataMember, bool bindUnderParent)
            : this(null, report, dataMember, bindUnderParent)
        {
        }

        /// <summary>
        /// Parent must be non-null, because its Report is read before the private constructor runs.
        /// </summary>
        protected ReportTag(ReportTagGroup parent, string dataMember, bool bindUnderParent)
            : this(parent, parent.Report, dataMember, bindUnderParent)
        {
        }

        public ReportTagGroup Parent
        {
            get
            {
                ReportTagGroup value;
                if (!parent.TryGetTarget(out value))
                    return null;

                return value;
            }
        }

        /// <summary>
        /// Null callbacks are ignored.
        /// </summary>
        protected void AddPrepareOutput(PrepareOutput prepareOutput)
        {
            if (prepareOutput != null)
                prepareOutputs.Add(prepareOutput);
        }

        protected abstract void PrepareOutput();

        protected abstract void Produce();

        public abstract void ResetProduction();

        public Report Output
        {
            get;
            private set;
        }

        /// <summary>
        /// Needs a live parent; if none exists, reading Parent.DataSource throws
        /// NullReferenceException.
        /// </summary>
        public virtual SimpleDataSource DataSource
        {
            get
            {
                return Parent.DataSource;
            }
        }

        public virtual string DataMember
        {
            get
            {
                return dataMember;
            }
        }

        /// <summary>
        /// Output is set before the callbacks and the hook run, so both can read it. The argument
        /// must be a Report, or the cast throws.
        /// </summary>
        void ITag.PrepareOutput(IReportingFile Output)
        {
            this.Output = (Report)Output;

            foreach (var prepareOutput in prepareOutputs)
                prepareOutput(((Report)Output).XtraReport);

            PrepareOutput();
        }

        void ITag.Produce()
        {
            Produce();
        }

        void IReportTag.AddPrepareOutput(PrepareOutput prepareOutput)
        {
            AddPrepareOutput(prepareOutput);
        }

        IReportTagGroup IReportTag.Parent
        {
            get
            {
                return Parent;
            }
        }
    }
}
