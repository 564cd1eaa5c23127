/*
 * Contract for objects that expose the App instance they belong to.
 */
namespace JaldaRex.Reporting.ReportingApp.PixelPerfect.Base
{
    interface IAppObject<A> where A : App
    {
        A App { get; }
    }
}
