/*
 * Carries a data connection across the web API as a mutable object. Each public property reads and
 * writes its own private field with no checks, so whatever JSON binding or mapping code sets comes
 * back unchanged. The two status properties reuse enum types nested in the repository's
 * DataConnection model, so the API output follows any change to those enums. Timestamps are
 * NodaTime Instant values.
 */
using NodaTime;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.WebEngine.Swagger;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiDataConnection
    {
        private Guid id;
        private string name;
        private string description;
        private Instant created;
        private Instant lastUpdate;
        private string appId;
        private string connectionString;
        /// <summary>
        /// Both status fields are plain enum values, so when never assigned they hold the enum
        /// value 0.
        /// </summary>
        private Repo.Model.DataConnection.CacheStatusEnum cacheStatus;
        private Repo.Model.DataConnection.DataConnectionStatus connectionStatus;

        [SwaggerProperty("The unique identifier of the connection.")]
        public Guid Id
        {
            get => id;
            set => id = value;
        }

        [SwaggerProperty("The name of the connection.")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [SwaggerProperty("The description of the connection.")]
        public string Description
        {
            get => description;
            set => description = value;
        }

        /// <summary>
        /// Instant is a value type, so an unset Created or LastUpdate reads as default(Instant),
        /// never null, and a null check cannot reveal a missing date.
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

        [SwaggerProperty("The unique identifier of the app associated with this connection.")]
        public string AppId
        {
            get => appId;
            set => appId = value;
        }

        [SwaggerProperty("The connection string of the connection.")]
        public string ConnectionString
        {
            get => connectionString;
            set => connectionString = value;
        }

        /// <summary>
        /// StringEnumConverter is used without the camel-case flag, so each member name is written
        /// exactly as declared, and renaming a member in the repository enum changes the API text.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [SwaggerProperty("The status of the cache generation task.")]
        public Repo.Model.DataConnection.CacheStatusEnum CacheStatus
        {
            get => cacheStatus;
            set => cacheStatus = value;
        }

        [SwaggerProperty("The status of the connection.")]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Repo.Model.DataConnection.DataConnectionStatus ConnectionStatus
        {
            get => connectionStatus;
            set => connectionStatus = value;
        }
    }
}
