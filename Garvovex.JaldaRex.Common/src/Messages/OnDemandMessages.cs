/*
 * Defines the bodies for on-demand preview, on-demand abort and plan-monitor requests, and the
 * destinations a report can go to. Four destination kinds define value equality over their
 * identifying fields, so two instances with the same ids compare equal and hash alike. Each Equals
 * also requires the exact same runtime type. Without that check, a subclass instance could equal a
 * base instance one way but not the other.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees;
using QueueAttribute = EasyNetQ.QueueAttribute;

namespace Garvovex.JaldaRex.Common.Messages
{
    #region On Demand and Plan Monitor Messages

    /// <summary>
    /// Both constructors set Priority to 50. When Newtonsoft deserializes through the attributed
    /// constructor, a Priority present in the JSON is still applied afterwards through its setter.
    /// </summary>
    public class PlanMonitorRequest
    {
        public PlanMonitorRequest()
        {
            Priority = 50;
        }

        /// <summary>
        /// Newtonsoft matches these parameter names to JSON properties by name.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public PlanMonitorRequest(Guid planMonitorRequestId, PlanMonitorMessage planMonitorMessage)
        {
            PlanMonitorRequestId = planMonitorRequestId;
            PlanMonitorMessage = planMonitorMessage;
            Priority = 50;
        }

        public Guid PlanMonitorRequestId { get; set; }
        public PlanMonitorMessage PlanMonitorMessage { get; set; }
        public int Priority { get; set; }
    }

    public class OnDemandPreviewRequest : BaseContentNodeRequest
    {
        /// <summary>
        /// Only the execution id comes from the caller; the base receives Guid.Empty and an empty
        /// string for its other two arguments.
        /// </summary>
        public OnDemandPreviewRequest(Guid executionId) : base(Guid.Empty, string.Empty, executionId)
        {
            
        }

        #region Serializable properties

        public Guid OnDemandRequestId { get; set; }

        public Guid UserId { get; set; }

        public Guid ReportId { get; set; }

        public TemplateTree TemplateTree { get; set; }

        public string InitialBookmarkId { get; set; }

        public List<Guid> AdditionalFilters { get; set; }

        public FilterSequence Selections { get; set; }

        public byte[] TemplateFile { get; set; }

        public ReportOutputFormatId OutputFormatId { get; set; }

        public RequestSourceType SourceType { get; set; }

        public string ReportTitle { get; set; }
        #endregion
    }

    public class OnDemandRequestAbort : BaseContentNodeRequest
    {
        /// <summary>
        /// The request id goes to the base in the position OnDemandPreviewRequest uses for the
        /// execution id, and is also kept in OnDemandRequestId.
        /// </summary>
        public OnDemandRequestAbort(Guid onDemandRequestId) : base(Guid.Empty, string.Empty, onDemandRequestId)
        {
            OnDemandRequestId = onDemandRequestId;
        }

        #region Serializable properties

        public Guid OnDemandRequestId { get; set; }
        #endregion
    }

    /// <summary>
    /// Adds no members, so equality stays whatever ReportDestination defines.
    /// </summary>
    public class NewsStandDestination : ReportDestination { }

    public class OnDemandDestination : ReportDestination
    {
        public Guid OnDemandRequestId { get; set; }

        /// <summary>
        /// Only OnDemandRequestId decides equality, and GetHashCode uses the same field.
        /// </summary>
        protected bool Equals(OnDemandDestination other)
        {
            return OnDemandRequestId.Equals(other.OnDemandRequestId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            if (obj.GetType() != GetType()) { return false; }
            return Equals((OnDemandDestination) obj);
        }

        public override int GetHashCode()
        {
            return OnDemandRequestId.GetHashCode();
        }
    }

    public class FolderPublishingDestination : ReportDestination
    {
        public Guid FolderId { get; set; }

        public Guid AppFolderId { get; set; }

        public string ResolvedFolderPath { get; set; }

        /// <summary>
        /// Only FolderId is compared: two destinations with the same folder but different
        /// AppFolderId or ResolvedFolderPath are equal.
        /// </summary>
        protected bool Equals(FolderPublishingDestination other)
        {
            return FolderId.Equals(other.FolderId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            if (obj.GetType() != GetType()) { return false; }
            return Equals((FolderPublishingDestination) obj);
        }

        public override int GetHashCode()
        {
            return FolderId.GetHashCode();
        }
    }

    public class MailPublishingDestination : ReportDestination
    {
        public virtual Guid MailId { get; set; }

        public int OrderIndex { get; set; }

        public bool Ignore { get; set; }

        /// <summary>
        /// OrderIndex and MailId together decide equality; Ignore is not compared.
        /// </summary>
        protected bool Equals(MailPublishingDestination other)
        {
            return OrderIndex == other.OrderIndex && MailId.Equals(other.MailId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            if (obj.GetType() != GetType()) { return false; }
            return Equals((MailPublishingDestination) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two fields by multiply-then-XOR inside unchecked, so overflow wraps
                // instead of throwing. For example, OrderIndex 2 gives (2 * 397) ^
                // MailId.GetHashCode() = 794 ^ MailId.GetHashCode().
                var hashCode = OrderIndex;
                hashCode = (hashCode * 397) ^ MailId.GetHashCode();
                return hashCode;
            }
        }
    }

    public class HubPublishingDestination : ReportDestination
    {
        public Guid HubId { get; set; }

        /// <summary>
        /// Equality and hashing both use HubId alone.
        /// </summary>
        protected bool Equals(HubPublishingDestination other)
        {
            return HubId.Equals(other.HubId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            if (obj.GetType() != GetType()) { return false; }
            return Equals((HubPublishingDestination) obj);
        }

        public override int GetHashCode()
        {
            return HubId.GetHashCode();
        }
    }
    #endregion
}
