/*
 * Carries a user group across the API as a plain data object whose properties each read and write
 * one private field, with no checks; timestamps are NodaTime Instant values.
 */
using NodaTime;
using Garvovex.JaldaRex.WebEngine.Swagger;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiGroup
    {
        private Guid id;
        private string name;
        private string description;
        /// <summary>
        /// Nullable here, unlike the plain bool on ApiRole and ApiTask, so an omitted value stays
        /// null instead of becoming false.
        /// </summary>
        private bool? enabled;
        private Instant created;
        private Instant lastUpdate;

        [SwaggerProperty("The unique identifier of the group.")]
        public Guid Id
        {
            get => id;
            set => id = value;
        }

        [SwaggerProperty("The name of the group.")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [SwaggerProperty("The description of the group.")]
        public string Description
        {
            get => description;
            set => description = value;
        }

        [SwaggerProperty("Indicates whether the group is enabled (true) or disabled.")]
        public bool? Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        /// <summary>
        /// Created and LastUpdate are value types; left unset, they read as default(Instant), not
        /// null.
        /// </summary>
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
    }
}
