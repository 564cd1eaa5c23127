/*
 * Plain holder for mail addresses, subject and body templates, Cc and Bcc arrays, an attachment
 * count and an HTML flag; the arrays start null.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public class MailTemplateFragment
    {
        public string To { get; set; }
        public string From { get; set; }
        public string SubjectTemplate { get; set; }
        public string BodyTemplate { get; set; }
        public string[] Cc { get; set; }
        public string[] Bcc { get; set; }
        public int AttachmentCount { get; set; }
        public bool IsBodyHtml { get; set; }
    }
}
