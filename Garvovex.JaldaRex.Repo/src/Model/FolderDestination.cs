/*
 * Defines a destination that targets an AppFolder, along with its subclass mapping. Recipients is
 * an inverse many-to-many through its own join table, so changes made only on this side are not
 * written. RemoveRecipient therefore updates both this list and the recipient's
 * ActiveFolderDestinations.
 */
using System.Collections.Generic;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
  public class FolderDestination : Destination
  {
    public FolderDestination()
    {
      Recipients = new List<PublishReportTaskRecipient>();
    }

    public virtual bool CreateIfNotExist { get; set; }
    public virtual AppFolder Folder { get; set; }
    public virtual IList<PublishReportTaskRecipient> Recipients { get; set; }

    public virtual void RemoveRecipient(PublishReportTaskRecipient recipient)
    {
      Recipients.Remove(recipient);
      recipient.ActiveFolderDestinations.Remove(this);
    }
  }

  internal class FolderDestinationMap : SubclassMap<FolderDestination>
  {
    public FolderDestinationMap()
    {
      Map(x => x.CreateIfNotExist).Not.Nullable();
      References(x => x.Folder).ForeignKey("filter_id").Not.Nullable();
      HasManyToMany(x => x.Recipients).AsBag().Inverse().Table("publish_report_task_recipient_to_folder_destination");
    }
  }
}
