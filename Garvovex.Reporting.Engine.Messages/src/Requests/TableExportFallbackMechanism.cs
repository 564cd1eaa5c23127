/*
 * Three options for when or how a table export falls back.
 */
namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public enum TableExportFallbackMechanism
    {
        OnSupportsFailure,
        OnSupportOrExportFailure,
        Sequence
    }
}
