/*
 * Defines an AppTask subtype that refers to one DataConnection, and maps that reference as
 * required.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
  public class GenerateConnectionCacheTask : AppTask
  {
    /// <summary>
    /// Handed to the AppTask base constructor on every construction.
    /// </summary>
    public const string TaskTypeDbName = "Garvovex.JaldaRex.Task.GenerateConnectionCacheEngineTask";

    public GenerateConnectionCacheTask()
      : base(TaskTypeDbName)
    {
    }

    public virtual DataConnection Connection { get; set; }
  }

  internal class GenerateConnectionCacheTaskMap : SubclassMap<GenerateConnectionCacheTask>
  {
    public GenerateConnectionCacheTaskMap()
    {
      References(x => x.Connection).Not.Nullable();
    }
  }
}
