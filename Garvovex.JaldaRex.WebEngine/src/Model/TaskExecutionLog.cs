/*
 * A log line of a task run, ordered by its Created time, so sorting a list of them gives
 * chronological order.
 */
using System;
using NodaTime;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class TaskExecutionLog : IComparable
    {
        public LocalDateTime Created { get; set; }
        public string Level { get; set; }
        public string Description { get; set; }

        public int CompareTo(object obj)
        {
            // Null or any other type throws ArgumentException instead of being ordered.
            if (!(obj is TaskExecutionLog other))
            {
                throw new ArgumentException("Argument must be of type TaskExecutionLog", "obj");
            }

            return this.Created.CompareTo(other.Created);
        }
    }
}
