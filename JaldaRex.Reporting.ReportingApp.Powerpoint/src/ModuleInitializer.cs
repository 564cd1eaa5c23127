/*
 * Makes the namespaced module initializer reachable from the global namespace through inheritance.
 */
using JaldaRex.Reporting.ReportingApp.Powerpoint;

public class ModuleInitializer : JaldaRex.Reporting.ReportingApp.Powerpoint.ModuleInitializer
{
}
