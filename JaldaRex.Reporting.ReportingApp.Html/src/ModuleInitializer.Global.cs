/// <summary>
/// This initializer is for Garvovex.Cells.Wrapper which is not strong-named
/// </summary>
public class ModuleInitializer : JaldaRex.Reporting.ReportingApp.Html.ModuleInitializer
{
}
