/*
 * Shapes a task execution as the public API reports it: the ids of the execution and its task, UTC
 * Instant timestamps, progress, status, result text and priority. Status uses the
 * TaskExecutionStatus enum nested in the repository TaskExecution model, brought in through using
 * static. StringEnumConverter serializes it as its name.
 */
using NodaTime;
using Garvovex.JaldaRex.Repo.Model;
using static Garvovex.JaldaRex.Repo.Model.TaskExecution;
using Garvovex.JaldaRex.WebEngine.Swagger;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiTaskExecution
    {
        [SwaggerProperty("The unique identifier of the task execution.")]
        public Guid Id { get; set; }

        [SwaggerEnum("publish")]
        [SwaggerProperty("The type of the task.")]
        public string Type { get; set; }

        [SwaggerProperty("The unique identifier of the task in this task execution.")]
        public Guid Task { get; set; }

        [SwaggerProperty("The creation date in RFC 3339 format based on the UTC time standard.")]
        public Instant Created { get; set; }

        [SwaggerProperty("The date of the last update in RFC 3339 format based on the UTC time standard.")]
        public Instant LastUpdate { get; set; }

        [SwaggerProperty("The completion date in RFC 3339 format based on the UTC time standard.")]
        public Instant? Completed { get; set; }

        [SwaggerProperty("The completion progress (min. 0, max. 1).")]
        public float Progress { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [SwaggerProperty("The status of the task execution.")]
        public TaskExecutionStatus Status { get; set; }

        [SwaggerProperty("The result of the task execution.")]
        public string Result { get; set; }

        /// <summary>
        /// Priority is a float here, while ApiTaskExecutionConfig accepts it as a nullable int.
        /// </summary>
        public float Priority { get; set; }
    }
}
