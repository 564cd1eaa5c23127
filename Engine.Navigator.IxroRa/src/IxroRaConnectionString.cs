/*
 * Reads, checks and writes connection strings for the IxroRa navigator, where the scheme of the
 * DocumentPath URI picks the connection type: qms or qmss for a cluster, qvp for a server, and
 * file for a local document. For clusters, SetClusterParts packs a QMS address, a cluster id and a
 * document path into that one URI, and GetClusterParts unpacks it. A random host and id, made once
 * per process, mark parts not yet given. Passwords are stored encrypted through the cipher, and
 * ToString(format) rewrites them for each output format. The nested builders start from an
 * unchecked copy and edit it through typed properties.
 */
using System;
using System.Linq;
using Garvovex.Printing;
using Engine.Navigator.IxroRa.Exceptions;

namespace Engine.Navigator.IxroRa
{
    public class IxroRaConnectionString : ConnectionString
    {
        public const string NavigatorType = "IxroRa";

        protected const string ParamterDocumentPath = "DocumentPath";
        protected const string ParameterUsername = "Username";
        protected const string ParameterPassword = "Password";
        protected const string ParameterEncryptedPassword = "EncryptedPassword";
        protected const string ParameterOptionalIdentityGroups = "OptionalIdentityGroups";

        /// <summary>
        /// Random hex host and id, new in each process, stand in for unset cluster parts, and
        /// GetClusterParts reads them back as null.
        /// </summary>
        protected static readonly Uri DummyQmsUrl;
        protected static readonly string DummyClusterId;

        private readonly IIxroRaStringCipher _stringCipher;

        static IxroRaConnectionString()
        {
            DummyQmsUrl = new UriBuilder("qms", Guid.NewGuid().ToString("N"), 4799, "/QMS/Service").Uri;
            DummyClusterId = Guid.NewGuid().ToString("N");

            // HttpStyleUriParser makes Uri split these schemes into host, port and path as it does
            // for http, and records 4799 and 4747 as their default ports; the static constructor
            // runs once, so each scheme is registered once.
            UriParser.Register(new HttpStyleUriParser(), "qms", 4799);
            UriParser.Register(new HttpStyleUriParser(), "qvp", 4747);
        }

        /// <summary>
        /// Passing checkValidity as false lets builders start from an incomplete string such as
        /// "Navigator=IxroRa" with no DocumentPath.
        /// </summary>
        protected IxroRaConnectionString(string connectionString, IIxroRaStringCipher stringCipher, bool checkValidity)
            : base(connectionString, checkValidity)
        {
            // The cipher is required, and builders hand it on to every copy they make.
            if (stringCipher == null)
                throw new ArgumentNullException("stringCipher");

            _stringCipher = stringCipher;
        }

        public IxroRaConnectionString(string connectionString, IIxroRaStringCipher stringCipher)
            : this(connectionString, stringCipher, true)
        {
        }

        public string DocumentPath
        {
            get { return Get<string>(ParamterDocumentPath); }
            protected set { Set(ParamterDocumentPath, value); }
        }

        public string Username
        {
            get { return Get<string>(ParameterUsername, null); }
            protected set { Set(ParameterUsername, value); }
        }

        public string Password
        {
            get
            {
                // An encrypted password takes precedence over a plain one when both are present.
                string encPassword = Get<string>(ParameterEncryptedPassword, null);
                if (encPassword != null)
                {
                    if (_stringCipher != null)
                        return _stringCipher.Decrypt(encPassword);
                    throw ExceptionManager.ConnectionStringPasswordEncryptDecryptNotSupproted();
                }

                return Get<string>(ParameterPassword, null);
            }
            protected set
            {
                // With a cipher the value goes to EncryptedPassword and any earlier plain Password
                // entry stays in place, but the getter reads the encrypted one first.
                if (_stringCipher != null)
                    Set(ParameterEncryptedPassword, _stringCipher.Encrypt(value));
                else
                    Set(ParameterPassword, value);
            }
        }

        public string[] OptionalIdentityGroups
        {
            // Groups live in one parameter joined by '|'. Setting {"a","b"} stores "a|b", and a
            // null or empty array stores null. Reading drops empty entries, so "a||b" gives
            // {"a","b"} and a missing parameter gives an empty array; a name containing '|' comes
            // back as two groups.
            get { return Get(ParameterOptionalIdentityGroups, "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries); }
            set { Set(ParameterOptionalIdentityGroups, value == null || value.Length == 0 ? null : String.Join("|", value)); }
        }

        public override Builder GetBuilder()
        {
            // Local and server strings share LocalAndServerBuilder, which edits path, user,
            // password and groups directly; a string with no recognized scheme gets no builder.
            switch (GetNullableConnectionType())
            {
                case IxroRaConnectionType.Local:
                case IxroRaConnectionType.Server:
                    return new LocalAndServerBuilder(ToString(), _stringCipher);
                case IxroRaConnectionType.Cluster:
                    return new ClusterBuilder(ToString(), _stringCipher);
                default:
                    throw ExceptionManager.ConnectionStringIsNotIxroRaConnection();
            }
        }

        protected override void CheckValid()
        {
            // Checks run in this order, so the first rule broken is the one reported: base rules,
            // the Navigator name, a non-empty DocumentPath, the rules of the connection type, then
            // the Identity form.
            base.CheckValid();

            if (!String.Equals(Navigator, NavigatorType, StringComparison.OrdinalIgnoreCase))
                throw ExceptionManager.InvalidConnectionStringParameter("Navigator", Navigator);

            if (String.IsNullOrEmpty(DocumentPath))
                throw ExceptionManager.MissingConnectionStringParameter(ParamterDocumentPath);

            switch (GetNullableConnectionType())
            {
                case IxroRaConnectionType.Local:
                    if (!String.IsNullOrEmpty(Identity))
                        throw ExceptionManager.InvalidConnectionStringParameter("Identity", Identity);
                    break;
                case IxroRaConnectionType.Server:
                    break;
                case IxroRaConnectionType.Cluster:
                    Uri qmsUrl;
                    string clusterId;
                    string documentPath;
                    GetClusterParts(out qmsUrl, out clusterId, out documentPath);
                    // documentPath is never null once the URI parses, so this rejects a
                    // DocumentPath that still carries the placeholder host or cluster id, as left
                    // by a ClusterBuilder whose QmsUrl or ClusterId was never set.
                    if (qmsUrl == null || clusterId == null || documentPath == null)
                        throw ExceptionManager.InvalidConnectionStringParameter(ParamterDocumentPath, DocumentPath);
                    break;
                default:
                    // Any other scheme, or a DocumentPath that is not an absolute URI, fails here.
                    throw ExceptionManager.InvalidConnectionStringParameter(ParamterDocumentPath, DocumentPath);
            }

            if (!String.IsNullOrEmpty(Identity))
            {
                if (Identity.Split('\\').Length < 2)
                    throw ExceptionManager.InvalidConnectionStringParameter("Identity", Identity);
            }
        }

        /// <summary>
        /// Caches the three cluster parts, read once from the starting string. Each setter stores
        /// its part, then rewrites the whole DocumentPath from all three, so a later setter keeps
        /// the parts set earlier and unset ones fall back to the placeholders.
        /// </summary>
        public class ClusterBuilder : Builder<IxroRaConnectionString>
        {
            private Uri _qmsUrl;
            private string _clusterId;
            private string _documentPath;

            public ClusterBuilder(IIxroRaStringCipher stringCipher) : this("Navigator=IxroRa", stringCipher) {}
            
            internal ClusterBuilder(string connectionString, IIxroRaStringCipher stringCipher)
                : base(new IxroRaConnectionString(connectionString, stringCipher, false))
            {
                ConnectionString.GetClusterParts(out _qmsUrl, out _clusterId, out _documentPath);
            }

            public Uri QmsUrl
            {
                get
                {
                    return _qmsUrl;
                }
                set
                {
                    // The assignment inside the argument list updates the cached field before
                    // SetClusterParts gets the other two parts through their getters.
                    ConnectionString.SetClusterParts(_qmsUrl = value, ClusterId, DocumentPath);
                }
            }

            public string ClusterId {
                get
                {
                    return _clusterId;
                }
                set
                {
                    ConnectionString.SetClusterParts(QmsUrl, _clusterId = value, DocumentPath);
                }
            }

            public string DocumentPath
            {
                get
                {
                    return _documentPath;
                }
                set
                {
                    ConnectionString.SetClusterParts(QmsUrl, ClusterId, _documentPath = value);
                }
            }

            public string[] OptionalIdentityGroups
            {
                get { return ConnectionString.OptionalIdentityGroups; }
                set { ConnectionString.OptionalIdentityGroups = value; }
            }

            /// <summary>
            /// The finished string goes through the public constructor, which passes checkValidity
            /// as true, and receives this builder's cipher.
            /// </summary>
            protected override IxroRaConnectionString GetConnectionString(string connectionString)
            {
                return new IxroRaConnectionString(connectionString, ConnectionString._stringCipher);
            }
        }

        /// <summary>
        /// Forwards each property straight to the wrapped connection string, so Password here is
        /// encrypted on set and decrypted on get by the cipher.
        /// </summary>
        public class LocalAndServerBuilder : Builder<IxroRaConnectionString>
        {
            public LocalAndServerBuilder(IIxroRaStringCipher stringCipher) : this("Navigator=IxroRa", stringCipher) {}

            internal LocalAndServerBuilder(string connectionString, IIxroRaStringCipher stringCipher)
                : base(new IxroRaConnectionString(connectionString, stringCipher, false)) {}

            public string DocumentPath
            {
                get
                {
                    return ConnectionString.DocumentPath;
                }
                set
                {
                    ConnectionString.DocumentPath = value;
                }
            }

            public string Username
            {
                get
                {
                    return ConnectionString.Username;
                }
                set
                {
                    ConnectionString.Username = value;
                }
            }

            public string Password
            {
                get
                {
                    return ConnectionString.Password;
                }
                set
                {
                    ConnectionString.Password = value;
                }
            }

            public string[] OptionalIdentityGroups
            {
                get { return ConnectionString.OptionalIdentityGroups; }
                set { ConnectionString.OptionalIdentityGroups = value; }
            }

            protected override IxroRaConnectionString GetConnectionString(string connectionString)
            {
                return new IxroRaConnectionString(connectionString, ConnectionString._stringCipher);
            }
        }

        private void SetClusterParts(Uri qmsUrl, string clusterId, string documentPath)
        {
            qmsUrl = qmsUrl ?? DummyQmsUrl;
            clusterId = clusterId ?? DummyClusterId;

            DocumentPath = new Uri(
                new UriBuilder(
                        qmsUrl.Scheme.ToLowerInvariant().Replace("http", "qms"),
                        qmsUrl.Host,
                        qmsUrl.Port,
                        clusterId + "/"
                    ).Uri,
                documentPath
            ).GetIxroRaComponents(UriComponents.AbsoluteUri);
        }

        /// <summary>
        /// Reverses SetClusterParts. A missing or relative DocumentPath gives three nulls.
        /// Otherwise the host yields the QMS address and the first path segment the cluster id,
        /// each null when it is the placeholder. The remaining segments, rejoined with "/", yield
        /// the document path.
        /// </summary>
        private void GetClusterParts(out Uri qmsUrl, out string clusterId, out string documentPath)
        {
            Uri documentUri;
            if (!Uri.TryCreate(Get<string>(ParamterDocumentPath, null), UriKind.Absolute, out documentUri))
            {
                qmsUrl = null;
                clusterId = null;
                documentPath = null;
            }
            else
            {
                if (documentUri.Host == DummyQmsUrl.Host)
                {
                    qmsUrl = null;
                }
                else
                {
                    string scheme = documentUri.Scheme.ToLowerInvariant();
                    switch (scheme)
                    {
                        case "http":
                        case "https":
                        case "qms":
                        case "qmss":
                            qmsUrl = new UriBuilder(
                                    scheme.Replace("qms", "http"),
                                    documentUri.Host,
                                    documentUri.Port,
                                    DummyQmsUrl.PathAndQuery
                                ).Uri;
                            break;
                        default:
                            qmsUrl = new UriBuilder(
                                    documentUri.Scheme,
                                    documentUri.Host,
                                    documentUri.Port
                                ).Uri;
                            break;
                    }
                }

                var ps = documentUri.GetIxroRaComponents(UriComponents.PathAndQuery)
                    .TrimStart('/')
                    .Split('/');
                // Wrapping the first segment in a one-element array lets FirstOrDefault turn the
                // placeholder id into null and pass any other id through.
                clusterId = new[] { ps.FirstOrDefault() }.FirstOrDefault(cid => cid != DummyClusterId);
                // For a path /c1/apps/a.qvw the segments are c1, apps and a.qvw, giving cluster id
                // "c1" and document path "apps/a.qvw"; a path holding only /c1 gives an empty
                // document path.
                documentPath = String.Join("/", ps.Skip(1));
            }
        }

        public IxroRaConnectionType? GetNullableConnectionType()
        {
            Uri documentUri;
            // Only an absolute URI has a scheme to read, so a relative or missing DocumentPath
            // yields null.
            if (!Uri.TryCreate(Get<string>(ParamterDocumentPath, null), UriKind.Absolute, out documentUri))
                return null;

            switch (documentUri.Scheme.ToLowerInvariant())
            {
                case "qms":
                case "qmss":
                    return IxroRaConnectionType.Cluster;
                case "qvp":
                    return IxroRaConnectionType.Server;
                case "file":
                    return IxroRaConnectionType.Local;
                default:
                    return null;
            }
        }

        public IxroRaConnectionType GetConnectionType()
        {
            IxroRaConnectionType? type = GetNullableConnectionType();
            if (type.HasValue)
                return type.Value;

            throw ExceptionManager.ConnectionStringIsNotIxroRaConnection();
        }

        /// <summary>
        /// The flags are combined with bitwise OR, so a string with both an Identity and a Username
        /// reports userdomain and userpass together.
        /// </summary>
        public IxroRaAutheticationType HasAuthentication()
        {
            return (Identity == null ? IxroRaAutheticationType.none : IxroRaAutheticationType.userdomain)
                   | (Username == null ? IxroRaAutheticationType.none : IxroRaAutheticationType.userpass);
        }

        public Uri GetServerUrl()
        {
            if (GetConnectionType() != IxroRaConnectionType.Server)
                throw ExceptionManager.ConnectionStringIsNotServerIxroRaConnection();

            return new Uri(new Uri(Get<string>(ParamterDocumentPath, null)).GetLeftPart(UriPartial.Authority));
        }

        public Uri GetQmsUrl()
        {
            if (GetConnectionType() != IxroRaConnectionType.Cluster)
                throw ExceptionManager.ConnectionStringIsNotClusterIxroRaConnection();

            Uri qmsUrl;
            string clusterId;
            string cdocumentPath;
            // Null when the string still carries the placeholder host.
            GetClusterParts(out qmsUrl, out clusterId, out cdocumentPath);
            return qmsUrl;
        }

        public string GetClusterId()
        {
            if (GetConnectionType() != IxroRaConnectionType.Cluster)
                throw ExceptionManager.ConnectionStringIsNotClusterIxroRaConnection();

            Uri qmsUrl;
            string clusterId;
            string cdocumentPath;
            // Null when the first path segment is the placeholder id.
            GetClusterParts(out qmsUrl, out clusterId, out cdocumentPath);
            return clusterId;
        }

        public string GetDocumentPath()
        {
            // Local and server strings return the whole DocumentPath URI, while a cluster string
            // returns only the path after its cluster id.
            switch (GetNullableConnectionType())
            {
                case IxroRaConnectionType.Local:
                case IxroRaConnectionType.Server:
                    return DocumentPath;
                case IxroRaConnectionType.Cluster:
                    Uri qmsUrl;
                    string clusterId;
                    string documentPath;
                    GetClusterParts(out qmsUrl, out clusterId, out documentPath);
                    return documentPath;
                default:
                    throw ExceptionManager.ConnectionStringIsNotIxroRaConnection();
            }
        }

        /// <summary>
        /// A base call can only target this instance, so this helper lets
        /// GetConnectionStringUniqueId run the base logic on a copy.
        /// </summary>
        private string BaseGetConnectionStringUniqueId()
        {
            return base.GetConnectionStringUniqueId();
        }

        public override string GetConnectionStringUniqueId()
        {
            // The copy drops Identity, so strings that differ only in Identity get the same unique
            // id.
            var tmpQvConnection = new IxroRaConnectionString(base.ToString(), _stringCipher)
            {
                Identity = null
            };

            return tmpQvConnection.BaseGetConnectionStringUniqueId();
        }
        
        /// <summary>
        /// Lets ToString(format) format a copy with the base logic; calling the copy's own
        /// ToString(format) would re-enter this override without end.
        /// </summary>
        private string ToStandardString(ConnectionStringFormat format)
        {
            return base.ToString(format);
        }

        public override string ToString(ConnectionStringFormat format)
        {
            // Edits go to a copy parsed from the base output, leaving this instance's password
            // parameters unchanged.
            var connectionString = new IxroRaConnectionString(base.ToString(format), _stringCipher);

            switch (format)
            {
                case ConnectionStringFormat.ForEngineSide:
                    // Engine side gets the plain password: a plain Password wins, otherwise
                    // EncryptedPassword is decrypted, and only Password is written out.
                    string pass = connectionString.Get<string>(ParameterPassword, null);
                    if (pass == null)
                    {
                        string encryptedPass = connectionString.Get<string>(ParameterEncryptedPassword, null);
                        if (encryptedPass != null && _stringCipher == null)
                            throw ExceptionManager.ConnectionStringPasswordEncryptDecryptNotSupproted();

                        pass = encryptedPass == null ? null :_stringCipher.Decrypt(encryptedPass);
                    }
                    connectionString.Set<string>(ParameterEncryptedPassword, null);
                    connectionString.Set<string>(ParameterPassword, pass);
                    return connectionString.ToStandardString(format);
                case ConnectionStringFormat.Intermediate:
                    // Intermediate output carries only EncryptedPassword: an existing encrypted
                    // value is kept, otherwise the plain one is encrypted.
                    string encryptedPassword = connectionString.Get<string>(ParameterEncryptedPassword, null);
                    if (encryptedPassword == null)
                    {
                        string password = connectionString.Get<string>(ParameterPassword, null);
                        if (password != null && _stringCipher == null)
                            throw ExceptionManager.ConnectionStringPasswordEncryptDecryptNotSupproted();

                        encryptedPassword = password == null ? null : _stringCipher.Encrypt(password);
                    }
                    connectionString.Set<string>(ParameterEncryptedPassword, encryptedPassword);
                    connectionString.Set<string>(ParameterPassword, null);
                    return connectionString.ToStandardString(format);
                case ConnectionStringFormat.ForLogging:
                    // Logging shows "****" when either password parameter is set and no password
                    // otherwise, hiding even the encrypted value.
                    bool hasPassword = (connectionString.Get<string>(ParameterPassword, null)
                                        ?? connectionString.Get<string>(ParameterEncryptedPassword, null)) != null;
                    connectionString.Set<string>(ParameterEncryptedPassword, null);
                    connectionString.Set<string>(ParameterPassword, hasPassword ? "****" : null);
                    return connectionString.ToStandardString(format);
                default:
                    throw new ArgumentOutOfRangeException("format", format, null);
            }
        }
    }
}
