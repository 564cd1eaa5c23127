namespace Garvovex.Printing
{
    /// <summary>
    /// Where a produced report goes; each kind of destination carries its own settings.
    /// </summary>
    public abstract class ReportDestination
    {
    }
}
