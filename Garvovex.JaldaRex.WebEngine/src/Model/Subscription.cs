/*
 * Describes one subscription as a publishing task, its time-based trigger, the chosen task report
 * and an ownership flag.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class Subscription
    {
        public Guid Id { get; set; }
        public BarePublishReportTask Task { get; set; }
        public TimeBasedTrigger TaskTrigger { get; set; }
        public PublishReportTaskReport TaskReport { get; set; }
        public bool IsOwner { get; set; }
    }
}
