/*
 * Base for app classes that keeps the process-level Interfaces.App handed in at construction,
 * readable by subclasses and callers.
 */
using JaldaRex.Reporting.Interfaces;


namespace JaldaRex.Reporting.ReportingApp.PixelPerfect.Base
{
    abstract internal class App
    {
        public App(Interfaces.App processApp)
        {
            this.ProcessApp = processApp;
        }

        public Interfaces.App ProcessApp { get; private set; }
    }
}
