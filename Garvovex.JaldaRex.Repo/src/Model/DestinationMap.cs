/*
 * Defines the Destination base entity, tied to one PublishReportTask, and its mapping; the folder,
 * hub, SMTP and web destinations are mapped as subclasses of it.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
  public class Destination : EqualityAndHashCodeProvider<Destination, Guid>
  {
    public override Guid Id { get; set; }
    public virtual PublishReportTask PublishReportTask { get; set; }
    public virtual bool PublishToAll { get; set; }
  }

  internal class DestinationMap : ClassMap<Destination>
  {
    public DestinationMap()
    {
      Id(x => x.Id).GeneratedBy.Guid();
      References(x => x.PublishReportTask).Not.Nullable();
      Map(x => x.PublishToAll).Not.Nullable();
    }
  }
}
