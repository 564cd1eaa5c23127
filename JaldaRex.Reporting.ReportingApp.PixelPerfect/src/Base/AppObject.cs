/*
 * Base class that keeps the owning application object, set once in the constructor and read-only
 * afterwards.
 */
namespace JaldaRex.Reporting.ReportingApp.PixelPerfect.Base
{
    internal class AppObject<A> : IAppObject<A>
        where A : App
    {
        public AppObject(A app)
        {
            App = app;
        }

        public A App
        {
            get;
            private set;
        }
    }
}
