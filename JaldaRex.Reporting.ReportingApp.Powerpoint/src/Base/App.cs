using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint.Base
{
#region abstract

    /// <summary>
    /// App Base class
    /// </summary>
    public abstract class App
    {
        /// <summary>
        /// App constructor
        /// </summary>
        /// <param name="processApp">The host process app</param>
        public App(Interfaces.App processApp)
        {
            // The host process app is stored once here. It cannot be reassigned from outside,
            // because the setter is private.
            ProcessApp = processApp;
        }

        /// <summary>
        /// Access to the host process app
        /// </summary>
        public Interfaces.App ProcessApp { get; private set; }
    }
#endregion abstract
}
