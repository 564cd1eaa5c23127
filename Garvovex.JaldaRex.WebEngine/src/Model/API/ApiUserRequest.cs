/*
 * ApiUser carries a user's account data across the API, each property backed by its own private
 * field with no checks. ApiUserRequest extends it with a Password and a list of names a request
 * must supply. Because the password lives only on the subclass, a plain ApiUser instance has no
 * password property to serialize, while a body bound to ApiUserRequest can carry one. Locale is
 * the only property given a JSON converter; the others pass through as their own types.
 */
using NodaTime;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.WebEngine.Swagger;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiUser
    {
        private Guid id;
        private string email;
        private Instant created;
        private Instant lastUpdate;
        /// <summary>
        /// Nullable, so a request that omits it leaves null, distinct from an explicit false.
        /// </summary>
        private bool? enabled;
        private string userName;
        private string domainAccount;
        /// <summary>
        /// Timezone is free text; this class does not check it against any list of zone names.
        /// </summary>
        private string timezone;
        private UserLocale locale;
        private string folder;
        private string subFolder;

        [SwaggerProperty("The unique identifier of the user.")]
        public Guid Id
        {
            get => id;
            set => id = value;
        }

        [SwaggerProperty("The email address of the user.")]
        public string Email
        {
            get => email;
            set => email = value;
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

        [SwaggerProperty("Indicates whether the user is enabled (true) or disabled.")]
        public bool? Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        [SwaggerProperty("The name of the user.")]
        public string UserName
        {
            get => userName;
            set => userName = value;
        }

        [SwaggerProperty("The domain account of the user.")]
        public string DomainAccount
        {
            get => domainAccount;
            set => domainAccount = value;
        }

        [SwaggerProperty("The timezone of the user. Be sure to type the name as it appears in the Garvovex JaldaRex interface.")]
        public string Timezone
        {
            get => timezone;
            set => timezone = value;
        }

        /// <summary>
        /// Serialized through StringEnumConverter, so JSON carries the camel-cased enum member name,
        /// not its number. The listed codes only document the API; the UserLocale member names must
        /// match them, ignoring case, or reads and writes will disagree with the description.
        /// </summary>
        [SwaggerProperty("The locale of the user.")]
        [SwaggerEnum(new[] { "de", "en", "es", "fr", "it", "pt", "zh", "ja" })]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter), true)]
        public UserLocale Locale
        {
            get => locale;
            set => locale = value;
        }

        [SwaggerProperty("The folder of the user.")]
        public string Folder
        {
            get => folder;
            set => folder = value;
        }

        [SwaggerProperty("The subfolder of the user.")]
        public string SubFolder
        {
            get => subFolder;
            set => subFolder = value;
        }
    }

    /// <summary>
    /// Password is listed here although it exists only on this subclass. The list holds plain
    /// strings matched to property names, so a renamed property leaves a stale entry.
    /// </summary>
    [SwaggerRequired(new[] { "Email", "Password", "Enabled", "UserName", "Timezone" })]
    public class ApiUserRequest : ApiUser
    {
        // Password has no SwaggerProperty text, unlike every ApiUser property.
        private string password;

        public string Password
        {
            get => password;
            set => password = value;
        }
    }
}
