using System;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Messages
{
    /// <summary>
    /// Publishing destination for a mail attachment. Workers will start processing a destination when they receive a mail destination.
    /// After that they'll consume attachment destinations that follow until the next mail destination (or until they run out of destinations)
    /// </summary>
    /// <seealso cref="MailPublishingDestination"/>
    public class MailPublishingAttachmentDestination : MailPublishingDestination
    {
        /// <summary>
        /// To bind an attachment with a related template token in the parent mail and to maintain the order while sending attachments to SMTP
        /// </summary>
        public int OrderIndex { get; set; }

        /// <summary>
        /// The name of the file to be attached to the message
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// If 'true', the message worker will ignore this attachment
        /// </summary>
        public bool Ignore { get; set; }

        /// <summary>
        /// Identity is OrderIndex plus MailId only, so two attachments of the same mail with the
        /// same index are equal even if FileName or Ignore differ.
        /// </summary>
        protected bool Equals(MailPublishingAttachmentDestination other)
        {
            return OrderIndex == other.OrderIndex && MailId.Equals(other.MailId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match keeps a base MailPublishingDestination from comparing equal to an
            // attachment.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((MailPublishingAttachmentDestination) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by the prime 397 spreads OrderIndex before the xor. For example,
                // index 2 gives 794 ^ MailId hash. The unchecked block lets the product wrap
                // instead of throwing.
                return (OrderIndex*397) ^ MailId.GetHashCode();
            }
        }
    }
}
