namespace Garvovex.JaldaRex.Common.Task
{
    /// <summary>
    /// Marks the input of an engine task.
    /// </summary>
    public interface ITaskConfig
    {
    }
}
