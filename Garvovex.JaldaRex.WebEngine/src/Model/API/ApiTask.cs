/*
 * Carries a task across the API as a plain data object. It holds identity, descriptive text, a
 * type string, three NodaTime timestamps, an enabled flag and the related app's id, each in its
 * own private field with no checks.
 */
using NodaTime;
using Garvovex.JaldaRex.WebEngine.Swagger;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiTask
    {
        private Guid id;
        private string name;
        private string description;
        /// <summary>
        /// Type is a free string with no listed values, so any text set here passes through
        /// unchanged.
        /// </summary>
        private string type;
        private Instant created;
        private Instant lastUpdate;
        /// <summary>
        /// LastExecution cannot be null, so a task that has never run still reports a value,
        /// default(Instant), unless mapping code sets one.
        /// </summary>
        private Instant lastExecution;
        /// <summary>
        /// Non-nullable, so an omitted enabled field deserializes as false.
        /// </summary>
        private bool enabled;
        /// <summary>
        /// AppId is a string here, not a Guid, so deserialization does not check its format.
        /// </summary>
        private string appId;

        [SwaggerProperty("The unique identifier of the task.")]
        public Guid Id
        {
            get => id;
            set => id = value;
        }

        [SwaggerProperty("The name of the task.")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [SwaggerProperty("The description of the task.")]
        public string Description
        {
            get => description;
            set => description = value;
        }

        [SwaggerProperty("The type of the task.")]
        public string Type
        {
            get => type;
            set => type = value;
        }

        [SwaggerProperty("The creation date in RFC 3339 format based on the UTC time standard.")]
        public Instant Created
        {
            get => created;
            set => created = value;
        }

        [SwaggerProperty("The date of the last update in RFC 3339 format based on the UTC time standard.")]
        public Instant LastUpdate
        {
            get => lastUpdate;
            set => lastUpdate = value;
        }

        [SwaggerProperty("The date of the last execution in RFC 3339 format based on the UTC time standard.")]
        public Instant LastExecution
        {
            get => lastExecution;
            set => lastExecution = value;
        }

        [SwaggerProperty("Indicates whether this task is enabled (true) or disabled.")]
        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        [SwaggerProperty("The ID of the related app.")]
        public string AppId
        {
            get => appId;
            set => appId = value;
        }
    }
}
