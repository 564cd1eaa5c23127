/*
 * Formats a table export can produce, with Unknown as the last member.
 */
namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public enum TableExportedFormat
    {
        Xlsx,
        Csv,
        Biff,
        Pivot,
        Straight,
        Unknown
    }
}
