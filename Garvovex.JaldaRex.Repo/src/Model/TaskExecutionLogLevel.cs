/*
 * Log severities for task execution, numbered upward from Info at 0 to Fatal.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum TaskExecutionLogLevel
    {
        Info,
        Warn,
        Error,
        Fatal
    }
}
