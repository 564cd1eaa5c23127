/*
 * Defines the SelneTro kind of connection string on top of ConnectionString. It adds ProxyUrl and
 * AppId parameters, stored through the base Get and Set, and CheckValid requires them. The nested
 * Builder edits an instance created without validation, so settings can be filled in one at a
 * time, and its GetConnectionString override makes a validated instance from text. The unique id
 * is computed on a copy whose Identity is cleared.
 */
using Garvovex.Printing;
using System;

namespace Engine.Navigator.SelneTro
{
    public class SelneTroConnectionString : ConnectionString
    {
        #region inits

        public const string NavigatorType = "SelneTro";

        protected const string ParamterProxyUrl = "ProxyUrl";
        protected const string ParameterAppId = "AppId";

        /// <summary>
        /// The public constructor always passes true here; the Builder constructors pass false.
        /// </summary>
        protected SelneTroConnectionString(string connectionString, bool checkValidity) : base(connectionString, checkValidity)
        {
        }

        public SelneTroConnectionString(string connectionString) : this(connectionString, true)
        {
        }

        public override ConnectionString.Builder GetBuilder()
        {
            return new Builder(ToString());
        }

        #endregion

        #region validation

        protected override void CheckValid()
        {
            base.CheckValid();

            // Navigator

            if (Navigator != "selnetro")
                throw new ArgumentException("Invalid parameter", nameof(Navigator));

            // ProxyUrl

            if (ProxyUrl == null)
                throw new ArgumentNullException(ParamterProxyUrl, "Missing parameter");

            // AppId

            if (string.IsNullOrEmpty(AppId))
                throw new ArgumentNullException(ParameterAppId, "Missing parameter");

            // UserId

            if (string.IsNullOrEmpty(Identity))
                throw new ArgumentNullException(nameof(Identity), "Missing parameter");

            if (!IsValidIdentity(Identity))
                throw new ArgumentException("Wrong format", nameof(Identity));
        }

        #endregion

        #region accessors

        public Uri ProxyUrl
        {
            get
            {
                var proxyUrl = Get<string>(ParamterProxyUrl);
                // The value is stored as text and parsed on every read; an absent parameter gives
                // null.
                return proxyUrl == null ? null : new Uri(proxyUrl);
            }
            protected set { Set(ParamterProxyUrl, value); }
        }

        public string AppId
        {
            get { return Get<string>(ParameterAppId); }
            protected set { Set(ParameterAppId, value); }
        }

        #endregion

        #region connection string unique id

        /// <summary>
        /// Needed because base.GetConnectionStringUniqueId can be called only on this instance, not
        /// on the copy made below.
        /// </summary>
        string BaseGetConnectionStringUniqueId()
        {
            return base.GetConnectionStringUniqueId();
        }

        public override string GetConnectionStringUniqueId()
        {
            // The copy's constructor validates before the initializer clears Identity. Strings
            // that differ only in Identity therefore get the same id.
            return new SelneTroConnectionString(ToString()) { Identity = null }.BaseGetConnectionStringUniqueId();
        }

        #endregion

        #region Nested type: Builder

        public class Builder : Builder<SelneTroConnectionString>
        {
            /// <summary>
            /// Starts from only "Navigator=SelneTro". The other settings are added through the
            /// builder properties.
            /// </summary>
            public Builder() : base(new SelneTroConnectionString(string.Format("{0}={1}", 
                "Navigator", NavigatorType), false))
            {
            }
            /// <summary>
            /// Wraps the given text without validation, so an incomplete string can be edited.
            /// </summary>
            public Builder(string connectionString) : base(new SelneTroConnectionString(connectionString, false))
            {
            }

            #region accessors

            public Uri ProxyUrl
            {
                get { return ConnectionString.ProxyUrl; }
                // The nested class can reach the containing type's protected setter.
                set { ConnectionString.ProxyUrl = value; }
            }

            public string AppId
            {
                get { return ConnectionString.AppId; }
                set { ConnectionString.AppId = value; }
            }

            #endregion

            /// <summary>
            /// Uses the public constructor, so this result is validated, unlike the instance the
            /// builder edits.
            /// </summary>
            protected override SelneTroConnectionString GetConnectionString(string connectionString)
            {
                return new SelneTroConnectionString(connectionString);
            }
        }

        #endregion
    }
}
