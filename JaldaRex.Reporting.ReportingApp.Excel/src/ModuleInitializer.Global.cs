/*
 * Makes the namespaced ModuleInitializer available under the same name in the global namespace.
 */
using JaldaRex.Reporting.ReportingApp.Excel;

// ReSharper disable once CheckNamespace
public class ModuleInitializer : JaldaRex.Reporting.ReportingApp.Excel.ModuleInitializer
{
    public ModuleInitializer()
    {
    }
}
