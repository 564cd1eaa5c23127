/*
 * Contract exposing two SimpleDataSource instances, one as Levels and one as Tables.
 */
namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    interface IDataSourcesService
    {
        SimpleDataSource Levels { get; }
        SimpleDataSource Tables { get; }
    }
}
