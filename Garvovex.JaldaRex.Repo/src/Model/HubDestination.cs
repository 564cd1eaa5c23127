/*
 * Defines a destination that targets a Hub, along with its mapping. Recipients is an inverse
 * many-to-many through its own join table. RemoveRecipient clears the link both here and in the
 * recipient's ActiveHubDestinations, so the in-memory objects match what the owning side saves.
 */
using System.Collections.Generic;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
  public class HubDestination : Destination
  {
    public HubDestination()
    {
      Recipients = new List<PublishReportTaskRecipient>();
    }

    public virtual Hub Hub { get; set; }
    public virtual IList<PublishReportTaskRecipient> Recipients { get; set; }

    public virtual void RemoveRecipient(PublishReportTaskRecipient recipient)
    {
      Recipients.Remove(recipient);
      recipient.ActiveHubDestinations.Remove(this);
    }
  }

  internal class HubDestinationMap : SubclassMap<HubDestination>
  {
    public HubDestinationMap()
    {
      References(x => x.Hub).Not.Nullable();
      HasManyToMany(x => x.Recipients).AsBag().Inverse().Table("publish_report_task_recipient_to_hub_destination");
    }
  }
}
