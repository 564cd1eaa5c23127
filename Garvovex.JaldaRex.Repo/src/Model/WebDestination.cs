/*
 * Defines a web destination with two optional retention limits, both defaulting to 1 for new
 * objects; the columns are nullable so that null can be stored.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
  public class WebDestination : Destination
  {
    public const int DefaultKeepPreviousNDays = 1;
    public const int DefaultKeepPreviousNReports = 1;

    /// <summary>
    /// These defaults apply only when the object is constructed; values loaded from the database,
    /// including null, replace them.
    /// </summary>
    public WebDestination()
    {
      KeepPreviousNDays = DefaultKeepPreviousNDays;
      KeepPreviousNReports = DefaultKeepPreviousNReports;
    }

    public virtual int? KeepPreviousNDays { get; set; }
    public virtual int? KeepPreviousNReports { get; set; }
  }

  internal class WebDestinationMap : SubclassMap<WebDestination>
  {
    public WebDestinationMap()
    {
      Map(x => x.KeepPreviousNDays).Nullable();
      Map(x => x.KeepPreviousNReports).Nullable();
    }
  }
}
