using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Messages
{
    /// <summary>
    /// Mail template payload carried by PublishMailTemplateMessage. It holds templates rather than
    /// rendered text, so subject and body still need to be filled in by the receiver. Cc and Bcc
    /// are arrays while To is a single string. AttachmentCount is the number of attachment
    /// destinations the receiver should expect for this mail.
    /// </summary>
    public class MailTemplateFragment
    {
        /// <summary>
        /// Recipients of the email
        /// </summary>
        public string To { get; set; }
        /// <summary>
        /// Email address in the From field
        /// </summary>
        public string From { get; set; }
        /// <summary>
        /// Email subject template
        /// </summary>
        public string SubjectTemplate { get; set; }
        /// <summary>
        /// Email body template
        /// </summary>
        public string BodyTemplate { get; set; }
        /// <summary>
        /// Emails that will be added in carbon-copy of the sent email
        /// </summary>
        public string[] Cc { get; set; }
        /// <summary>
        /// Emails that will be added in blind carbon-copy of the sent email
        /// </summary>
        public string[] Bcc { get; set; }

        /// <summary>
        /// Number of the expected attachments
        /// </summary>
        public int AttachmentCount { get; set; }
        /// <summary>
        /// Whether the email body should be interpreted as html
        /// </summary>
        public bool IsBodyHtml { get; set; }
    }

    /// <summary>
    /// Message describing an attempt to publish a MailTemplatePublishDestination
    /// </summary>
    public class PublishMailTemplateMessage: PublishReportFragmentMessage<MailTemplateFragment>
    {
    }
}
