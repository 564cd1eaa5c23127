namespace Garvovex.Printing.Producer
{
    /// <summary>
    /// Base of the settings that tell a report producer what to write; each producer derives its own.
    /// </summary>
    public abstract partial class OutputSettings
    {
    }
}
