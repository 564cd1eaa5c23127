/*
 * Carries the optional priority a caller may give a task execution. A null value leaves it unset,
 * and the Swagger attributes publish its range and default.
 */
using Garvovex.JaldaRex.WebEngine.Swagger;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiTaskExecutionConfig
    {
        [SwaggerRange(Maximum = 1000, Minimum = 0)]
        [SwaggerDefault(500)]
        [SwaggerProperty("The task priority. The value provided must be in the [0, 1000] range. If it is not, the value is trimmed to 0 (if <0) or 1000 (if >1000).")]
        public int? Priority { get; set; }
    }
}
