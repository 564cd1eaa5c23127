/*
 * Defines an email destination and its mapping. The constructor sets defaults for new objects:
 * empty Cc and Bcc lists, an HTML body, UTF-8 subject and body encodings stored by name, and all
 * attachments. The sender and both recipient lists cascade save-update, so new EmailAddress rows
 * are saved together with the destination. The Cc and Bcc lists are stored in separate join
 * tables.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
  public class SmtpDestination : Destination
  {
    public SmtpDestination()
    {
      ToCc = new List<EmailAddress>();
      ToBcc = new List<EmailAddress>();

      IsBodyHtml = true;
      // Stores the encoding's display name, such as Unicode (UTF-8), which fits the 40-character
      // column.
      SubjectEncoding = Encoding.UTF8.EncodingName;
      BodyEncoding = Encoding.UTF8.EncodingName;
      Attachments = Attachments.All;
    }

    public virtual EmailAddress From { get; set; }
    public virtual IList<EmailAddress> ToCc { get; set; }
    public virtual IList<EmailAddress> ToBcc { get; set; }
    public virtual string Subject { get; set; }
    public virtual string SubjectEncoding { get; set; }
    public virtual string Body { get; set; }
    public virtual string BodyEncoding { get; set; }
    public virtual bool IsBodyHtml { get; set; }
    public virtual Attachments Attachments { get; set; }

    /// <summary>
    /// Returns the Attachments enum member names in declaration order as a new list.
    /// </summary>
    public static List<string> GetAttachments()
    {
      return System.Enum.GetNames(typeof(Attachments)).ToList();
    }
  }

  internal class SmtpDestinationMap : SubclassMap<SmtpDestination>
  {
    public SmtpDestinationMap()
    {
      References(x => x.From).Nullable().Cascade.SaveUpdate();
      HasManyToMany(x => x.ToCc).AsBag().Table("smtp_destination_to_cc").Cascade.SaveUpdate();
      HasManyToMany(x => x.ToBcc).AsBag().Table("smtp_destination_to_bcc").Cascade.SaveUpdate();
      // Nullable in the schema even though new objects default to true, so rows saved elsewhere
      // may hold null.
      Map(x => x.IsBodyHtml).Nullable();
      Map(x => x.Body).CustomSqlType("text").Nullable();
      Map(x => x.BodyEncoding).Length(40).Nullable();
      Map(x => x.Subject).CustomSqlType("text").Nullable();
      Map(x => x.SubjectEncoding).Length(40).Nullable();
      Map(x => x.Attachments).Not.Nullable();
    }
  }
}
