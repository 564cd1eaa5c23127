/*
 * Abstract base that keeps the host application passed to its constructor, readable by all but
 * settable only here.
 */
using JaldaRex.Reporting.Interfaces;
using App = JaldaRex.Reporting.Interfaces.App;

namespace JaldaRex.Reporting.ReportingApp.Html.Base
{
    public abstract class App
    {
        #region " properties "

        public Interfaces.App ProcessApp { get; private set; }

        #endregion

        public App(Interfaces.App processApp)
        {
            ProcessApp = processApp;
        }

    }
}
