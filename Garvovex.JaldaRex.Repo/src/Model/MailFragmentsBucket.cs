/*
 * Collects everything needed to build one mail: its template fragment and the outcome of each
 * attachment, keyed by the attachment's order index. Results are filed in three dictionaries:
 * rendered fragments, errors, and attachments skipped because their condition was false. IsReady
 * compares their combined size with the template's AttachmentCount. The protected dictionaries
 * carry JsonProperty so the bucket can round-trip through JSON, while the computed IsReady and
 * CacheKey are left out of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class MailFragmentsBucket : ICacheItem
    {
        public Guid MailId { get; protected set; }
        public MailTemplateFragment TemplateFragment { get; set; }

        [JsonProperty]
        protected Dictionary<int, ReportFragment> AttachmentFragments { get; set; }
        [JsonProperty]
        protected Dictionary<int, ReportFragment> AttachmentErrors { get; set; }
        [JsonProperty]
        protected Dictionary<int, string> AttachmentIgnoredForConditionEval { get; set; }

        private static readonly TimeSpan DefaultExpireAfter = TimeSpan.FromDays(7);
        /// <summary>
        /// Zero marks the value as unset, and the getter then falls back to DefaultExpireAfter,
        /// which is seven days.
        /// </summary>
        private TimeSpan _expireAfter = TimeSpan.Zero;

        public MailFragmentsBucket(Guid mailId)
        {
            MailId = mailId;
            AttachmentFragments = new Dictionary<int, ReportFragment>();
            AttachmentErrors = new Dictionary<int, ReportFragment>();
            AttachmentIgnoredForConditionEval = new Dictionary<int, string>();
        }

        /// <summary>
        /// Ready when the three counts add up to AttachmentCount and at least one attachment was
        /// rendered or failed. For example, with 3 attachments all skipped, 0+0+3 equals 3, but the
        /// bucket is still not ready.
        /// </summary>
        [JsonIgnore]
        public bool IsReady => TemplateFragment != null &&
            TemplateFragment.AttachmentCount == AttachmentFragments.Count + AttachmentErrors.Count + AttachmentIgnoredForConditionEval.Count &&
            AttachmentFragments.Count + AttachmentErrors.Count > 0;

        [JsonIgnore]
        public Guid CacheKey => MailId;

        /// <summary>
        /// True when the index was filed under any of the three outcomes.
        /// </summary>
        public bool IsFragmentHandled(int orderIndex)
        {
            return AttachmentFragments.ContainsKey(orderIndex) ||
                AttachmentErrors.ContainsKey(orderIndex) ||
                AttachmentIgnoredForConditionEval.ContainsKey(orderIndex);
        }

        public void SetFragment(int orderIndex, ReportFragment fragment)
        {
            AttachmentFragments[orderIndex] = fragment;
        }

        public void SetError(int orderIndex, ReportFragment fragment)
        {
            AttachmentErrors[orderIndex] = fragment;
        }

        public void SetConditionFalse(int orderIndex, string message)
        {
            AttachmentIgnoredForConditionEval[orderIndex] = message;
        }

        public ReportFragment GetFragment(int orderIndex)
        {
            // Yields null when the index has no rendered fragment, including when it was stored as
            // an error or a skip.
            AttachmentFragments.TryGetValue(orderIndex, out var result);
            return result;
        }

        public int CountErrors()
        {
            return AttachmentErrors.Count;
        }

        public List<ReportFragment> GetErrors()
        {
            // ToList builds a new list, so changing the result leaves the bucket untouched.
            return AttachmentErrors.Values.ToList();
        }

        public TimeSpan ExpireAfter
        {
            get => _expireAfter == TimeSpan.Zero ? DefaultExpireAfter : _expireAfter;
            set => _expireAfter = value;
        }
    }
}
