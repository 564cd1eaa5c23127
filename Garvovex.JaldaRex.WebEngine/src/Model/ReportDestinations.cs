/*
 * Models where a report is delivered. Destination supplies an ID and a publish-to-all flag, and
 * each subclass adds folder, hub, email or web settings.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class Destination
    {
        public Guid Id { get; set; }
        public bool PublishToAll { get; set; }
    }

    public class FolderDestination : Destination
    {
        public bool CreateIfNotExist { get; set; }
        public BareFolder Folder { get; set; }
    }

    public class HubDestination : Destination
    {
        public Hub Hub { get; set; }
    }

    public class SmtpDestination : Destination
    {
        public EmailAddress From { get; set; }
        public IList<EmailAddress> ToCc { get; set; }
        public IList<EmailAddress> ToBcc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsBodyHtml { get; set; }
        /// <summary>
        /// Attachments is a single string rather than a list, unlike the recipient lists above.
        /// </summary>
        public string Attachments { get; set; }
    }

    public class WebDestination : Destination
    {
        /// <summary>
        /// Both retention limits are nullable, so either one can be left unset independently of the
        /// other.
        /// </summary>
        public int? KeepPreviousNDays { get; set; }
        public int? KeepPreviousNReports { get; set; }
    }
}
