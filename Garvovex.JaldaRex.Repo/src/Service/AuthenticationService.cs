/*
 * Signs users in through several routes (email lookup, external-provider email, Windows SID,
 * posted SAML response, email and password form, bearer JWT) and records the outcome as the
 * thread's current principal. Most routes resolve a User through the session or the user service
 * and hand it, found or null, to SetCurrentUser. SetCurrentUser builds a GenericPrincipal from the
 * user's role names and copies it onto the HTTP context when there is one. GetCurrentUser,
 * GetCurrentUserId and CurrentIsAdmin read that thread principal back, so they only reflect a
 * login made earlier on the same thread. Form login adds a per-user throttle: a wrong password
 * doubles a stored delay up to a cap, and a success resets it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net.Http.Formatting;
using System.Security;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Xml;
using Autofac;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Profiles.SSOBrowser;
using ComponentSpace.SAML2.Protocols;
using ComponentSpace.SAML2.Utility;
using Microsoft.IdentityModel.Tokens;
using NHibernate;
using NHibernate.Linq;
using NPLogging;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Security;
using Garvovex.JaldaRex.Repo.SAML;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class AuthenticationService : BaseService, IAuthenticationService
    {
        /// <summary>
        /// Settings and user services arrive as Lazy wrappers, so they are resolved only when a
        /// login path first reads .Value.
        /// </summary>
        public AuthenticationService(ISessionManager sessionManager, SecurityUtils securityUtils, IAuthenticationHelperService authenticationHelper, Lazy<ISettingsService> settingsService, Lazy<IUserService> userService)
            : base(sessionManager)
        {
            _securityUtils = securityUtils;
            _authenticationHelper = authenticationHelper;
            _settingsService = settingsService;
            _userService = userService;
        }

        /// <summary>
        /// A JaldaRexIdentity carries its own user. A JaldaRexTaskIdentity exposes a static User
        /// shared by every task identity. Any other identity type gives null, such as a
        /// WindowsIdentity that WindowsLogin has not yet replaced.
        /// </summary>
        public User GetCurrentUser()
        {
            if (Thread.CurrentPrincipal == null)
            {
                return null;
            }
            if (Thread.CurrentPrincipal.Identity is JaldaRexIdentity)
            {
                return (Thread.CurrentPrincipal.Identity as JaldaRexIdentity).User;
            }
            if (Thread.CurrentPrincipal.Identity is JaldaRexTaskIdentity)
            {
                return JaldaRexTaskIdentity.User;
            }
            return null;
        }

        /// <summary>
        /// Only a JaldaRexIdentity holds a request GUID, so task identities and foreign identities
        /// yield null.
        /// </summary>
        public Guid? GetCurrentUserRequestGuid()
        {
            if (Thread.CurrentPrincipal.Identity is JaldaRexIdentity)
            {
                return (Thread.CurrentPrincipal.Identity as JaldaRexIdentity).CurrentRequestGuid;
            }
            return null;
        }

        /// <summary>
        /// The identity type follows the user: the static task user gets a JaldaRexTaskIdentity,
        /// null gets an unauthenticated JaldaRexIdentity, and anyone else gets an authenticated
        /// one. The return value is true when the principal was cleared (null user), not when the
        /// call succeeded.
        /// </summary>
        public bool SetCurrentUser(User user)
        {
            IIdentity identity = null;
            if (user == JaldaRexTaskIdentity.User)
            {
                identity = new JaldaRexTaskIdentity();
            }
            else
            {
                identity = (user == null) ? new JaldaRexIdentity(null, false) : new JaldaRexIdentity(user, true);
            }
            // A null user keeps this empty array, so the principal then belongs to no role.
            string[] roles = new string[0];
            if (user != null)
            {
                roles = user.Roles.Select(r => r.Name).ToArray();
            }
            Thread.CurrentPrincipal = new GenericPrincipal(identity, roles);
            // Outside a web request HttpContext.Current is null, and only the thread principal
            // changes.
            if (HttpContext.Current != null)
            {
                HttpContext.Current.User = Thread.CurrentPrincipal;
            }
            return user == null;
        }

        /// <summary>
        /// Writes into the identity instance already installed, so it must run after
        /// SetCurrentUser. For task or foreign identities nothing changes and false is returned.
        /// </summary>
        public bool SetCurrentUserRequestGuid(Guid guid)
        {
            if (Thread.CurrentPrincipal.Identity is JaldaRexIdentity)
            {
                (Thread.CurrentPrincipal.Identity as JaldaRexIdentity).CurrentRequestGuid = new Guid?(guid);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets id of current logged user.
        /// </summary>
        /// <returns>The id of current user.</returns>
        /// <exception cref="SecurityException">Thrown when current user is not valid.</exception>
        public Guid GetCurrentUserId()
        {
            User currentUser = this.GetCurrentUser();
            if (currentUser == null)
            {
                throw new SecurityException("Invalid user");
            }
            return currentUser.Id;
        }

        public Guid? GoogleLogin(string email)
        {
            ISession session = this.GetSession();
            // Matches only enabled users that have an email address object, and does no password
            // check. If several users share the address, the first row returned wins.
            User user = session.Query<User>().FirstOrDefault((User u) => u.EmailAddress != null && u.EmailAddress.Email == email && u.Enabled);
            // Runs even when no user matched, so a failed attempt also clears any previous
            // principal on this thread.
            this.SetCurrentUser(user);
            if (user == null)
            {
                AuthenticationService._log.InfoFormat("Form login failed, invalid credentials for email {0}.", email, null);
                return null;
            }
            return new Guid?(user.Id);
        }

        public Guid? OpenIdLogin(string email)
        {
            User user = this._userService.Value.FindByEmail(email, true);
            this.SetCurrentUser(user);
            if (user == null)
            {
                return null;
            }
            return new Guid?(user.Id);
        }

        public Guid? WindowsLogin()
        {
            // A disabled route throws a plain Exception instead of returning null, so callers see
            // it as an error, not as a rejected login.
            if (!this._settingsService.Value.Get<bool>(Settings.AuthWindowsEnabled))
            {
                throw new Exception("NTLM login is disabled.");
            }
            // Depends on the host having placed a WindowsIdentity on the thread. SetCurrentUser
            // below replaces it with a JaldaRexIdentity, so a second WindowsLogin on the same
            // thread finds no Windows identity and returns null.
            WindowsIdentity windowsIdentity = Thread.CurrentPrincipal.Identity as WindowsIdentity;
            if (windowsIdentity != null && windowsIdentity.IsAuthenticated && windowsIdentity.User != null)
            {
                string sid = windowsIdentity.User.Value;
                User user = this._userService.Value.FindBySid(sid, true);
                this.SetCurrentUser(user);
                if (user == null)
                {
                    AuthenticationService._log.Info("Windows login failed. The user could not be associated to their Windows security identifier (sid).", null);
                    return null;
                }
                // The user id string is recorded in the helper's collection. FormLogin removes the
                // same key when a password login succeeds.
                this._authenticationHelper.WindowsAuthenticatedUsers.Add(user.Id.ToString());
                AuthenticationService._log.InfoFormat("Windows login successful. The user with id {0} has been correctly identified as a Windows domain user with sid {1}", user.Id.ToString("N"), user.Sid, null);
                return new Guid?(user.Id);
            }
            else
            {
                AuthenticationService._log.Info("Windows login failed. No valid Windows identity in the current principal.", null);
                return null;
            }
        }

        public Guid? SamlLogin(FormDataCollection responseData, X509Certificate2 certificate, SamlConfiguration config)
        {
            // The response and relay state are taken from the posted form fields named
            // SAMLResponse and RelayState.
            SAMLHttpRequest samlRequest = new SAMLHttpRequest(responseData["SAMLResponse"], responseData["RelayState"]);
            XmlElement responseElement;
            string relayState;
            ServiceProvider.ReceiveSAMLResponseByHTTPPost(samlRequest, out responseElement, out relayState);
            IList<SAMLAssertion> assertions;
            try
            {
                assertions = SamlSupport.CheckSignatureAndReturnAssertions(responseElement, certificate);
            }
            catch
            {
                AuthenticationService._log.Info("Signature verification failed, please check debug logs for more information.", null);
                throw;
            }
            string userIdentifier = null;
            // A strategy other than DomainName or Email leaves userIdentifier null, and the next
            // line then sends it to the domain-account lookup.
            switch (config.Strategy)
            {
                case SamlAuthMatchBy.DomainName:
                    userIdentifier = this.GetCredentialsForDomainNameStrategy(config.UserDirectoryAttribute, config.UserIdAttribute, assertions, certificate);
                    break;
                case SamlAuthMatchBy.Email:
                    userIdentifier = SamlSupport.GetAttributeValue(assertions, config.EmailAttribute, certificate, null);
                    break;
            }
            User user = (config.Strategy == SamlAuthMatchBy.Email) ? this._userService.Value.FindByEmail(userIdentifier, true) : this._userService.Value.FindByDomainAccount(userIdentifier, true);
            if (user == null)
            {
                AuthenticationService._log.InfoFormat("SAML login failed, invalid credentials for {0} {1}", config.Strategy.ToString(), userIdentifier, null);
            }
            // With a null user this installs an unauthenticated JaldaRexIdentity. That identity
            // still accepts the request GUID reset to Guid.Empty on the next line.
            this.SetCurrentUser(user);
            this.SetCurrentUserRequestGuid(default(Guid));
            if (user == null)
            {
                return null;
            }
            return new Guid?(user.Id);
        }

        private string GetCredentialsForDomainNameStrategy(string domainAttribute, string userNameAttribute, IList<SAMLAssertion> assertions, X509Certificate2 certificate)
        {
            string domain;
            if (domainAttribute.Length > 2 && domainAttribute.StartsWith("[") && domainAttribute.EndsWith("]"))
            {
                domain = domainAttribute.Substring(1, domainAttribute.Length - 2);
            }
            else
            {
                domain = SamlSupport.GetAttributeValue(assertions, domainAttribute, certificate, null);
            }
            return string.Concat(new string[]
            {
                domain,
                "\\",
                SamlSupport.GetAttributeValue(assertions, userNameAttribute, certificate, null)
            });
        }

        /// <summary>
        /// delaySec is set only by the password check. It is non-null while the account is locked
        /// or after a wrong password, and gives the seconds to wait.
        /// </summary>
        public Guid? FormLogin(string email, string password, out double? delaySec)
        {
            if (!this._settingsService.Value.Get<bool>(Settings.AuthJaldaRexEnabled))
            {
                throw new Exception("JaldaRex login is disabled.");
            }
            Guid? guid = this.ValidateUsernameAndPassword(email, password, out delaySec);
            // The id from the password check is used to load the user again before it is installed
            // as current user.
            User user = (guid == null) ? null : this._userService.Value.FindById(guid.Value, true);
            this.SetCurrentUser(user);
            if (user == null)
            {
                AuthenticationService._log.InfoFormat("Form login failed, invalid credentials for email {0}.", email, null);
            }
            else
            {
                // A success resets the throttle and drops the user from the Windows-authenticated
                // set that WindowsLogin fills.
                this.ResetLoginDelay(user);
                this._authenticationHelper.WindowsAuthenticatedUsers.Remove(user.Id.ToString());
            }
            return guid;
        }

        public Guid? JwtLogin(System.Net.Http.Headers.AuthenticationHeaderValue authHeader)
        {
            return this.InnerJwtLogin(authHeader, false);
        }

        /// <summary>
        /// Same path as JwtLogin, but an internal caller can ask for the failure exception instead
        /// of a null result.
        /// </summary>
        internal Guid? TestJwtLogin(System.Net.Http.Headers.AuthenticationHeaderValue authHeader, bool throwException = false)
        {
            return this.InnerJwtLogin(authHeader, throwException);
        }

        /// <summary>
        /// Every failure inside the try sets text (or comes from the token library) and throws into
        /// the local catch. The catch logs one message and then returns null, or rethrows when
        /// throwException is set.
        /// </summary>
        private Guid? InnerJwtLogin(System.Net.Http.Headers.AuthenticationHeaderValue authHeader, bool throwException = false)
        {
            string text = null;
            // Parameter is the token part of the header, after the scheme.
            string jwtToken = authHeader.Parameter;
            try
            {
                // The case-insensitive compare accepts "Bearer", "bearer" or "BEARER".
                if (String.Compare(authHeader.Scheme, "bearer", StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    text = "Missing or wrong authentication scheme. \"Bearer\" is the only supported scheme.";
                    throw new Exception(text);
                }
                if (!this._settingsService.Value.Get<bool>(Settings.AuthJwtEnabled))
                {
                    text = "JWT login is disabled.";
                    throw new Exception(text);
                }

                JwtConfiguration jwtConfig = this.GetJwtConfiguration();
                if (jwtConfig == null || !jwtConfig.IsValid())
                {
                    text = "JWT login is not configured.";
                    throw new Exception(text);
                }

                var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
                // Only the signature, checked against the key from the configured certificate, and
                // any lifetime claims present are validated. Audience and issuer are not checked,
                // and tokens without an expiration are accepted.
                var validationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
                {
                    IssuerSigningKey = jwtConfig.KeyFromCertificate(),
                    ValidateAudience = false,
                    ValidateIssuer = false,
                    RequireExpirationTime = false
                };
                handler.ValidateToken(jwtToken, validationParameters, out var validatedSecurityToken);

                // ValidateToken hands back a general SecurityToken. The claims below need the
                // concrete JWT type.
                if (!(validatedSecurityToken is System.IdentityModel.Tokens.Jwt.JwtSecurityToken jwt))
                {
                    throw new NotSupportedException("Validate token did not returned a JwtSecurityToken");
                }

                string user;
                var claims = jwt.Claims.ToList();
                if (jwtConfig.Strategy == JwtMatchBy.Email)
                {
                    // If the token repeats the configured claim type, only the first value is
                    // used.
                    user = claims.Where(c => c.Type == jwtConfig.EmailAttribute).Select(c => c.Value).FirstOrDefault();
                }
                else
                {
                    var domain = claims.Where(c => c.Type == jwtConfig.UserDirectoryAttribute).Select(c => c.Value).FirstOrDefault();
                    var username = claims.Where(c => c.Type == jwtConfig.UserIdAttribute).Select(c => c.Value).FirstOrDefault();
                    user = (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(username) ? null : domain + "\\" + username);
                }
                if (string.IsNullOrEmpty(user))
                {
                    // The message names the claim types the configured strategy needed, so the log
                    // shows which attribute to add.
                    text = $"JWT token does not contain the required attributes: {(jwtConfig.Strategy == JwtMatchBy.Email ? jwtConfig.EmailAttribute : jwtConfig.UserDirectoryAttribute + " and/or " + jwtConfig.UserIdAttribute)}.";
                    throw new Exception(text);
                }

                User foundUser = jwtConfig.Strategy == JwtMatchBy.Email ? this._userService.Value.FindByEmail(user, true) : this._userService.Value.FindByDomainAccount(user, true);
                if (foundUser == null)
                {
                    text = "JWT login failed, the given user does not exist or is disable.";
                    throw new Exception(text);
                }
                this.SetCurrentUser(foundUser);
                this.SetCurrentUserRequestGuid(default(Guid));

                return foundUser.Id;
            }
            catch (Exception e)
            {
                // Known token-library exceptions map to fixed log messages. Failures raised above
                // log their own text, and anything else logs its exception message.
                if (e is Microsoft.IdentityModel.Tokens.SecurityTokenNoExpirationException)
                {
                    AuthenticationService._log.InfoFormat("JWT expiration attribute is missing.", (NPLoggingContext)null);
                }
                else if (e is Microsoft.IdentityModel.Tokens.SecurityTokenExpiredException)
                {
                    AuthenticationService._log.InfoFormat("JWT token is expired.", (NPLoggingContext)null);
                }
                else if (e is Microsoft.IdentityModel.Tokens.SecurityTokenNotYetValidException)
                {
                    AuthenticationService._log.InfoFormat("JWT token is not yet valid, check \"nbf\" attribute.", (NPLoggingContext)null);
                }
                else if (e is Microsoft.IdentityModel.Tokens.SecurityTokenInvalidSignatureException)
                {
                    AuthenticationService._log.InfoFormat("JWT token signature is not valid.", (NPLoggingContext)null);
                }
                else if (!string.IsNullOrEmpty(text))
                {
                    AuthenticationService._log.InfoFormat(text, (NPLoggingContext)null);
                }
                else
                {
                    AuthenticationService._log.InfoFormat("JWT login failed. Exception: " + e.Message, (NPLoggingContext)null);
                }

                if (throwException)
                    throw;

                return null;
            }
        }

        /// <summary>
        /// Takes the first JwtConfiguration row. No ordering is given, so with several rows the row
        /// chosen is up to the database.
        /// </summary>
        private JwtConfiguration GetJwtConfiguration()
        {
            ISession session = this.GetSession();
            return session.Query<JwtConfiguration>().FirstOrDefault();
        }

        /// <summary>
        /// A null user counts as not an admin, so CurrentIsAdmin returns false when no one is
        /// signed in.
        /// </summary>
        public bool IsAdmin(User user)
        {
            if (user == null)
            {
                return false;
            }
            return user.IsAdmin;
        }

        public bool CurrentIsAdmin()
        {
            return this.IsAdmin(this.GetCurrentUser());
        }

        private Guid? ValidateUsernameAndPassword(string email, string password, out double? delaySec)
        {
            User user = this._userService.Value.FindByEmail(email, true);
            // An unknown email returns null with no delay, so nothing is recorded against
            // addresses that have no account.
            if (user == null)
            {
                delaySec = null;
                return null;
            }
            // Lock check: with LastLoginAttempt 10:00:00 and LoginDelay 8, the lock lasts until
            // 10:00:08. At 10:00:05.2 the remaining 2.8 s rounds up to 3. A locked attempt returns
            // before the password is hashed and does not grow the delay.
            DateTime lastLoginAttempt = user.LastLoginAttempt.AddSeconds(user.LoginDelay);
            if (DateTime.Now < lastLoginAttempt)
            {
                delaySec = new double?(Math.Ceiling((lastLoginAttempt - DateTime.Now).TotalSeconds));
                return null;
            }
            Tuple<Guid, string, string> tuple = Tuple.Create<Guid, string, string>(user.Id, user.Salt, user.HashedPassword);
            Guid userId = tuple.Item1;
            string salt = tuple.Item2;
            string hashedPassword = tuple.Item3;
            string computedHash = this._securityUtils.ComputeHashedPassword(salt, password);
            // Only a matching hash clears delaySec. Success still leaves the stored delay
            // unchanged until FormLogin calls ResetLoginDelay.
            if (SecurityUtils.ConstantTimeEquals(computedHash, hashedPassword))
            {
                delaySec = null;
                return new Guid?(userId);
            }
            // A wrong password outside the lock window doubles the stored delay and reports the
            // new value to the caller.
            delaySec = new double?(this.IncreaseLoginDelay(user));
            return null;
        }

        /// <summary>
        /// A delay below the minimum is treated as the minimum, then doubled and capped. Starting
        /// from 0.001 the sequence is 0.002, 0.004 and so on. The 18th failure gives 262.144, and
        /// the 19th would give 524.288 but is capped to 300.
        /// </summary>
        private double IncreaseLoginDelay(User user)
        {
            double currentDelay = (user.LoginDelay > MinLoginDelay) ? user.LoginDelay : MinLoginDelay;
            double newDelay = (currentDelay * 2.0 < MaxLoginDelay) ? (currentDelay * 2.0) : MaxLoginDelay;
            user.LastLoginAttempt = DateTime.Now;
            user.LoginDelay = newDelay;
            // The changed timestamp and delay are written back through the current session so the
            // lock survives across requests.
            this.GetSession().Update(user);
            return newDelay;
        }

        private void ResetLoginDelay(User user)
        {
            // Stamping the attempt time with the minimum delay leaves the account open again after
            // one millisecond.
            user.LastLoginAttempt = DateTime.Now;
            user.LoginDelay = MinLoginDelay;
            this.GetSession().Update(user);
        }

        /// <summary>
        /// Both limits are in seconds, matching the AddSeconds call in the lock check.
        /// </summary>
        private const double MinLoginDelay = 0.001;

        private const int MaxLoginDelay = 300;

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(AuthenticationService));

        /// <summary>
        /// Computes the salted hash that the stored HashedPassword is compared against.
        /// </summary>
        private readonly SecurityUtils _securityUtils;

        /// <summary>
        /// Shared holder of the Windows-authenticated user id set, which WindowsLogin adds to and
        /// FormLogin removes from.
        /// </summary>
        private readonly IAuthenticationHelperService _authenticationHelper;

        private readonly Lazy<ISettingsService> _settingsService;

        private readonly Lazy<IUserService> _userService;
    }
}
