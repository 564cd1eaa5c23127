/*
 * Maps AppTask as a subclass whose App reference must not be null.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
  internal class AppTaskMap : SubclassMap<AppTask>
  {
    public AppTaskMap()
    {
      References(x => x.App).Not.Nullable();
    }
  }
}
