/*
 * Copy modes; the last two names alias Range and Rows and add no new values.
 */
namespace Garvovex.Cells.Wrapper
{
    public enum AsposeRangeCopyMethod
    { 
        Range,
        Rows,
        Columns,
        Values,
        NpfAsposeRangeCopyMethodFormattingOnly,
        NpfAsposeRangeCopyMethodNormal = Range,
        Idioms = Rows
    }
}
