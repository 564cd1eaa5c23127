/*
 * Manages user records through NHibernate by overriding the create, update and delete hooks of a
 * generic CRUD base. Create and both update paths run the same validation chain: email format and
 * uniqueness, a unique recipient name, and a well-formed, unique domain account. After validation
 * they hash any new password with a fresh salt, resolve the domain account to a SID, and normalize
 * timezone and locale. Delete detaches the user from roles, groups, filters and imports, then
 * removes owned tasks, reset requests and the email row. Delete, update and the change actions
 * count enabled administrators so the last one able to log in cannot be lost, and create also
 * checks the licensed user limit under a static lock.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using NHibernate;
using Castle.Core.Internal;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Transform;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using NodaTime.TimeZones;
using NodaTime;
using Garvovex.Printing;
using Garvovex.JaldaRex.Common.Model;
using Settings = Garvovex.JaldaRex.Repo.Settings;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class UserService : BaseCrudService<User>, IUserService 
    {
        /// <summary>
        /// Delegate signature for building an instance from just a permission filter; the other
        /// constructor dependencies are not part of it.
        /// </summary>
        public delegate UserService Factory(ICrudPermissionFilter<User> permissionFilter);
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationService _authorizationService;
        private readonly IEmailService _emailService;
        private readonly SecurityUtils _securityUtils;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Static, so the license count-and-compare in CheckLicenseLimits is serialized across
        /// every instance in the process, not just per service object.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Fallback culture for locale resolution; its two-letter prefix "en" is the final locale
        /// when nothing supported is found.
        /// </summary>
        public static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");

        public UserService(IAuthenticationService authenticationService,
                           IAuthorizationService authorizationService,
                           IEmailService emailService,
                           ISessionManager sessionManager,
                           QueryUtils queryUtils,
                           SecurityUtils securityUtils,
                           ICrudPermissionFilter<User> permissionFilter,
                           ILicenseService licenseService)
            : base(sessionManager, queryUtils, permissionFilter)
        {
            _authenticationService = authenticationService;
            _authorizationService = authorizationService;
            _emailService = emailService;
            _securityUtils = securityUtils;
            _licenseService = licenseService;
        }

        /// <summary>
        /// Returns null without calling the base delete when the id is unknown, so callers get null
        /// rather than an exception for a missing user.
        /// </summary>
        protected override User OnDelete(Guid id)
        {
            var session = this.GetSession();
            var dbUser = session.Get<User>(id);
            if (dbUser == null)
                return null;

            // Counts remaining admins excluding this user; deleting the only enabled admin throws
            // SecurityException before anything is removed.
            if (dbUser.IsAdminFromRoles())
                this.CheckAdminUsers(dbUser);

            // The base delete runs first, and the relation cleanup below then works on the
            // still-loaded entity.
            var deletedUser = base.OnDelete(id);
            // delete relations with other tables
            foreach (var role in dbUser.Roles.ToList())
                role.RemoveRecipient(dbUser);
            foreach (var group in dbUser.Groups.ToList())
                group.RemoveUser(dbUser);
            foreach (var filter in dbUser.Filters.ToList())
            {
                // The filter link is removed from both sides, the user's collection and the
                // filter's recipient list.
                dbUser.RemoveRecipientFilter(filter); 
                filter.Filter.RemoveFilterRecipient(filter);   
            }             
            foreach (var import in dbUser.Imports.ToList())
                dbUser.RemoveImport(import);

            // Publish report tasks owned by the user are deleted outright, not reassigned.
            var ptasList = session.QueryOver<PublishReportTask>().Where(p => p.Owner == dbUser).List().ToList();
            foreach (var ptasToDelete in ptasList)
                session.Delete(ptasToDelete);

            // At most one reset request per user is expected; NHibernate's SingleOrDefault throws
            // if several rows match.
            var resetReq = session.QueryOver<PasswordResetRequest>().Where(l => l.User == dbUser).SingleOrDefault();
            if (resetReq != null)
                session.Delete(resetReq);

            // some other user might use this e-mail address.
            // when using SQL Server with FK, hard to check if an email address is in use or not. 
            try
            {
                // Any failure while looking up or deleting the email row is turned into an
                // InUseEmail ServiceException, hiding the underlying database error.
                var email = dbUser.EmailAddress != null
                    ? session.QueryOver<EmailAddress>().Where(l => l.Id == dbUser.EmailAddress.Id).SingleOrDefault()
                    : null;
                if (email != null)
                    session.Delete(email);
            }
            catch (Exception)
            {
                throw new ServiceException("Unable to delete this email address because is in use",
                    ServiceExceptionCode.InUseEmail);
            }

            return deletedUser;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure throws; after validation it attaches
        /// roles, hashes the password, links the email entity, resolves SID and locale, and checks
        /// the license limit last before the base insert.
        /// </summary>
        public override User OnCreate(User u)
        {
            if (string.IsNullOrEmpty(u.Email))
                throw new InvalidOperationException("The email must not be empty.");

            if (!IsValidEmail(u.Email))
                throw new ServiceException("Can not create the new user because their email is invalid.",
                    ServiceExceptionCode.InvalidEmail);

            // onlyEnabled is false, so an address held by a disabled user also blocks reuse.
            var dbUser = this.FindByEmail(u.Email, false);
            if (dbUser != null)
                throw new ServiceException("Can not create the new user because their email is already in use.",
                    ServiceExceptionCode.DuplicateEmail);

            if (u.Name == null)
            {
                throw new ServiceException("Username cannot be empty", ServiceExceptionCode.InvalidUsername);
            }

            // The name must be unique across all Recipient rows, not just users, excluding the
            // record with the same id.
            if (this.FindDuplicateRecipient(u.Id, u.Name) != null)
                throw new ServiceException("Duplicate User Name", ServiceExceptionCode.DuplicateUserName);


            // A domain account is optional, but when given it must pass
            // ConnectionString.IsValidIdentity.
            if (!string.IsNullOrEmpty(u.DomainAccount) && !ConnectionString.IsValidIdentity(u.DomainAccount))
                throw new ServiceException("Invalid Domain Account", ServiceExceptionCode.InvalidDomainAccount);

            if (IsDuplicateDomainAccount(u.Id, u.DomainAccount))
                throw new ServiceException("Duplicate Domain Account", ServiceExceptionCode.DuplicateDomainAccount);

            if (string.IsNullOrEmpty(u.Password))
                throw new InvalidOperationException("Can not set an empty password");

            this.CheckRoles(u, null);
            // Each password gets a new 16-character random alphanumeric salt, and only the salted
            // hash is stored from the plaintext.
            u.Salt = StringUtils.GetRandomAlphanumericString(16);
            u.HashedPassword = _securityUtils.ComputeHashedPassword(u.Salt, u.Password);

            u.EmailAddress = _emailService.FindByEmailOrNew(u.Email);

            // Sets Sid to null when there is no domain account or it cannot be translated.
            this.ResolveDomainAccountSid(u);
            // Throws when the timezone is missing or unknown, and rewrites Locale to a supported
            // value.
            this.ResolveTimezoneLocale(u);

            // Runs after all input checks, so invalid data fails with its own error code before
            // the user count is taken.
            CheckLicenseLimits();
            return base.OnCreate(u);
        }

        static bool IsValidEmail(string email)
        {
            var regexPattern = @"^(?:[a-zA-Z0-9.!#$%&'*+\/=?^_`{|}~-]|[^\x00-\x7F])+@(?:[a-zA-Z0-9]|[^\x00-\x7F])(?:(?:[a-zA-Z0-9-]|[^\x00-\x7F]){0,61}(?:[a-zA-Z0-9]|[^\x00-\x7F]))?(?:\.(?:[a-zA-Z0-9]|[^\x00-\x7F])(?:(?:[a-zA-Z0-9-]|[^\x00-\x7F]){0,61}(?:[a-zA-Z0-9]|[^\x00-\x7F]))?)*$";
            var regex = new Regex(regexPattern, RegexOptions.CultureInvariant);
            return regex.IsMatch(email);
        }

        /// <summary>
        /// The count is taken as current users plus one, for the user being created; with MaxUsers
        /// 10, 9 existing gives 10 and passes, while 10 existing gives 11 and throws with the limit
        /// attached.
        /// </summary>
        private void CheckLicenseLimits()
        {
            lock (Lock)
            {
                var currentUsers = _licenseService.GetCurrentUsersCount() + 1;
                var licenseMaxUsers = _licenseService.MaxUsers;
                if (currentUsers > licenseMaxUsers)
                {
                    throw new LicenseServiceException("Max Users Limit reached per active license", ServiceExceptionCode.MaxUsersExceeded, licenseMaxUsers);
                }
            }
        }

        /// <summary>
        /// Optimistic concurrency: the incoming Version must equal the stored one, otherwise
        /// StaleObjectStateException is thrown before any field is copied.
        /// </summary>
        protected override bool OnUpdate(User u)
        {
            var session = this.GetSession();
            var dbUser = session.Get<User>(u.Id);
            if (dbUser == null)
                throw new ServiceException("User not found, incorrect id", ServiceExceptionCode.ResourceNotFound);

            if (dbUser.Version != u.Version)
            {
                throw new StaleObjectStateException(typeof(User).Name, u.Id);
            }

            // Takes the full update path, which also replaces roles, groups and filters.
            return ValidateFieldsOnUpdate(dbUser, u);
        }

        /// <summary>
        /// Runs the same checks as OnCreate, except that email uniqueness ignores the user's own
        /// record; password and a null name are not checked here.
        /// </summary>
        private void ValidateUserRequiredFields(User dbUser, User u)
        {
            if (string.IsNullOrEmpty(u.Email))
                throw new InvalidOperationException("The email must not be empty.");

            if (!IsValidEmail(u.Email))
                throw new ServiceException("Can not create the new user because their email is invalid.",
                    ServiceExceptionCode.InvalidEmail);

            var emailUser = this.FindByEmail(u.Email, false);
            if (emailUser != null && emailUser.Id != dbUser.Id)
                throw new ServiceException("Can not create the new user because their email is already in use.",
                    ServiceExceptionCode.DuplicateEmail);

            if (this.FindDuplicateRecipient(u.Id, u.Name) != null)
                throw new ServiceException("Duplicate User Name", ServiceExceptionCode.DuplicateUserName);

            if (!string.IsNullOrEmpty(u.DomainAccount) && !ConnectionString.IsValidIdentity(u.DomainAccount))
                throw new ServiceException("Invalid Domain Account", ServiceExceptionCode.InvalidDomainAccount);

            if (IsDuplicateDomainAccount(u.Id, u.DomainAccount))
                throw new ServiceException("Duplicate Domain Account", ServiceExceptionCode.DuplicateDomainAccount);
        }

        /// <summary>
        /// Copies the editable fields onto the persisted entity. SID and timezone/locale are
        /// resolved on the incoming object first, so it is changed too.
        /// </summary>
        private void DoUserMappingFields(User dbUser, User u)
        {
            dbUser.Name = u.Name;
            dbUser.EmailAddress = _emailService.FindByEmailOrNew(u.Email);
            dbUser.Description = u.Description;
            dbUser.Enabled = u.Enabled;
            dbUser.Deleted = u.Deleted;
            dbUser.Folder = u.Folder;
            dbUser.SubFolder = u.SubFolder;

            dbUser.Nickname = u.Nickname;
            dbUser.Title = u.Title;
            dbUser.Company = u.Company;
            dbUser.JobTitle = u.JobTitle;
            dbUser.Department = u.Department;
            dbUser.Office = u.Office;

            // Without ChangePassword the stored salt and hash are kept and any Password value is
            // ignored.
            if (u.ChangePassword)
            {
                if (string.IsNullOrEmpty(u.Password))
                    throw new InvalidOperationException("Can not set an empty password");
                dbUser.Salt = StringUtils.GetRandomAlphanumericString(16);
                dbUser.HashedPassword = _securityUtils.ComputeHashedPassword(dbUser.Salt, u.Password);
            }

            this.ResolveDomainAccountSid(u);
            dbUser.DomainAccount = u.DomainAccount;
            dbUser.Sid = u.Sid;

            this.ResolveTimezoneLocale(u);
            dbUser.Timezone = u.Timezone;
            dbUser.Locale = u.Locale;
        }

        /// <summary>
        /// The API variant leaves role memberships, groups and filters untouched and only validates
        /// and copies scalar fields.
        /// </summary>
        public bool ValidateFieldsOnApiUpdate(User dbUser, User u)
        {
            ValidateUserRequiredFields(dbUser, u);
            DoUserMappingFields(dbUser, u);

            // IsAdminFromRoles reads dbUser after mapping; the admin count runs only when the
            // update disables the user or leaves it without a SID in AD-only mode.
            if (dbUser.IsAdminFromRoles())
                this.CheckAdminUsersOnUpdate(u);

            return true;
        }

        public bool ValidateFieldsOnUpdate(User dbUser, User u)
        {
            ValidateUserRequiredFields(dbUser, u);
            // Runs before mapping and replaces dbUser's role memberships with the roles whose ids
            // appear in u.Roles, so the admin test below sees the new roles.
            this.CheckRoles(u, dbUser);
            DoUserMappingFields(dbUser, u);

            if (dbUser.IsAdminFromRoles())
                this.CheckAdminUsersOnUpdate(u);

            // Groups are replaced wholesale: the user is removed from every current group, then
            // added to each incoming group by id.
            var dbUserGroups = dbUser.Groups.ToList();
            var userUserGroups = u.Groups.ToList();

            foreach (var group in dbUserGroups)
                group.RemoveUser(dbUser);

            foreach (var group in userUserGroups)
                dbUser.AddUserGroup(this.GetSession().Load<UserGroup>(group.Id));

            // Incoming filter links are rebuilt as new FilterToRecipient objects holding only the
            // filter and its index, and they replace the whole stored collection.
            var copiedFilters = u.Filters.Select(f => new FilterToRecipient() {Filter = f.Filter, Index = f.Index}).ToList();
            dbUser.Filters.Clear();
            copiedFilters.ForEach(dbUser.Filters.Add);

            return true;
        }

        /// <summary>
        /// Lets a user change only their own timezone and locale; any other id, or no logged-in
        /// user, throws SecurityException.
        /// </summary>
        public bool UpdateSettings(User u)
        {
            var authenticatedUser = _authenticationService.GetCurrentUser();
            if (authenticatedUser == null || authenticatedUser.Id != u.Id)
                throw new SecurityException("Invalid user");

            var session = this.GetSession();
            var dbUser = session.Get<User>(u.Id);
            this.ResolveTimezoneLocale(u);
            dbUser.Timezone = u.Timezone;
            dbUser.Locale = u.Locale;
            session.Update(dbUser);

            return true;
        }

        /// <summary>
        /// After the base change, it throws if no enabled admin remains across all users; no user
        /// is skipped here.
        /// </summary>
        public override User ChangeAction(Guid id, User domainModel, Action<User, User> changeAction)
        {
            var ret = base.ChangeAction(id, domainModel, changeAction);
            this.CheckAdminUsers();
            return ret;
        }

        public override bool ChangeActionMany(Guid[] ids, Action<User> changeAction)
        {
            var ret = base.ChangeActionMany(ids, changeAction);
            this.CheckAdminUsers();
            return ret;
        }

        public User FindByEmail(string email, bool onlyEnabled)
        {
            if (string.IsNullOrEmpty(email))
                return null;

            email = email.ToUpperInvariant();

            var session = this.GetSession();

            var query = from u in session.Query<User>()
                        join e in session.Query<EmailAddress>() on u.EmailAddress.Id equals e.Id
                        where e.Email != null && e.Email.ToUpperInvariant() == email
                        select u;

            if (onlyEnabled)
                query = query.Where(u => u.Enabled);

            return query.SingleOrDefault();
        }


        /// <summary>
        /// Returns null when the id is unknown or, with onlyEnabled, when the user is disabled.
        /// </summary>
        public User FindById(Guid id, bool onlyEnabled)
        {
            var session = this.GetSession();
            var query = session.Query<User>().Where(u => id.Equals(u.Id));
            
            if (onlyEnabled)
                query = query.Where(u => u.Enabled);

            return query.SingleOrDefault();
        }

        /// <summary>
        /// Matches case-insensitively by upper-casing both sides; returns null for a null or empty
        /// name.
        /// </summary>
        public User FindByDomainAccount(string accountName, bool onlyEnabled)
        {
            if (string.IsNullOrEmpty(accountName))
                return null;

            accountName = accountName.ToUpperInvariant();

            var session = this.GetSession();
            var query = from u in session.Query<User>()
                        where u.DomainAccount != null && u.DomainAccount.ToUpperInvariant() == accountName
                        select u;

            if (onlyEnabled)
                query = query.Where(u => u.Enabled);

            return query.SingleOrDefault();
        }

        /// <summary>
        /// SIDs are compared upper-cased as well, so letter case in stored values does not matter.
        /// </summary>
        public User FindBySid(string sid, bool onlyEnabled)
        {
            if (string.IsNullOrEmpty(sid))
                return null;

            sid = sid.ToUpperInvariant();

            var session = this.GetSession();
            var query = from u in session.Query<User>()
                        where u.Sid != null && u.Sid.ToUpperInvariant() == sid
                        select u;

            if (onlyEnabled)
                query = query.Where(u => u.Enabled);

            return query.SingleOrDefault();
        }

        /// <summary>
        /// Exact name match across all Recipient types, skipping the given id; NHibernate throws if
        /// more than one other recipient has the name.
        /// </summary>
        private Recipient FindDuplicateRecipient(Guid id, string name)
        {
            var session = this.GetSession();
            var query = session.QueryOver<Recipient>()
                .Where(r => r.Name == name)
                .Where(r => r.Id != id);

            return query.SingleOrDefault();
        }

        /// <summary>
        /// Compares lower-cased and uses Any, so several clashing rows still give true; an empty
        /// account is never a duplicate.
        /// </summary>
        private bool IsDuplicateDomainAccount(Guid id, string accountName)
        {
            if (string.IsNullOrEmpty(accountName))
                return false;

            var session = this.GetSession();
            var query = from r in session.Query<User>()
                        where
                            r.DomainAccount != null &&
                            r.DomainAccount.ToLowerInvariant() == accountName.ToLowerInvariant()
                        where r.Id != id
                        select r;

            return query.Any();
        }

        /// <summary>
        /// Role ids in u.Roles with no stored Role are ignored. On update dbUser is first removed
        /// from all of its roles, and on create u itself is added.
        /// </summary>
        private void CheckRoles(User u, User dbUser)
        {
            var newRoles = this.GetSession().QueryOver<Role>()
                                .WhereRestrictionOn(r => r.Id)
                                .IsIn(u.Roles.Select(ur => ur.Id).ToList())
                                .List();

            if (dbUser != null)
            {
                var dbRoles = dbUser.Roles.ToList();
                foreach (var role in dbRoles)
                    role.RemoveRecipient(dbUser);
            }

            foreach (var role in newRoles)
                role.AddRecipient(dbUser ?? u);
        }

        /// <summary>
        /// Requires a timezone id that NodaTime's tzdb source knows, and stores the resolved zone's
        /// Id. Locale is then mapped to one of the supported UI languages.
        /// </summary>
        private void ResolveTimezoneLocale(User u)
        {
            var source = new DateTimeZoneCache(TzdbDateTimeZoneSource.Default);
            if (u.Timezone == null)
                throw new InvalidOperationException(string.Format("Timezone not set."));

            var tz = source.GetZoneOrNull(u.Timezone);
            if (tz == null)
                throw new InvalidOperationException(string.Format("The time zone {0} is invalid or not currently supported.", u.Timezone));
            u.Timezone = tz.Id;

            //Start with the default culture
            var cultureInfo = DefaultCulture;
            try
            {
                //Get the last item in the list of CultureInfo
                var lastItem = CultureInfo.GetCultures(CultureTypes.AllCultures).Last();
                // Each culture's English name is cut at its first space and compared with Locale,
                // and the first culture in enumeration order wins; "German" matches the first
                // culture whose English name starts with "German".
                foreach (var culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
                {
                    //Get the EnglishName to compare with the DataBase Locale column
                    var englishNameCulture = culture.EnglishName;
                    //To generate a new EnglishName for the Cultures that have space.
                    //Eg. ("Portuguese (Brazil)") ==> ("Portuguese") 
                    if (englishNameCulture.Contains(" "))
                        englishNameCulture = culture.EnglishName.Substring(0,
                            culture.EnglishName.IndexOf(" ", StringComparison.InvariantCulture));
                    //Compare with the locale (EnglishName) in the table locale in order to match with the Locale (Name) in the list of CulturesInfo
                    if (englishNameCulture == u.Locale)
                    {
                        cultureInfo = string.IsNullOrEmpty(u.Locale)
                            ? DefaultCulture
                            : CultureInfo.GetCultureInfo(culture.Name);
                        break;
                    }
                    //Verify if is the last item of the list. If it will true, the specific locale will be used rather than the default locale.
                    //Eg. ("pt-BR") <== ("Portuguese") 
                    if (!culture.Equals(lastItem)) continue;
                    // With no English-name match, Locale is read as a culture name: "fr-CA"
                    // resolves directly, and an unknown name throws CultureNotFoundException,
                    // which falls back to the default.
                    cultureInfo = string.IsNullOrEmpty(u.Locale) ? DefaultCulture : CultureInfo.GetCultureInfo(u.Locale);
                }
            }
            catch (CultureNotFoundException)
            {
                cultureInfo = DefaultCulture;
            }

            // Only these language prefixes are kept. "fr-CA" becomes "fr", any Portuguese becomes
            // "pt-BR", any Chinese becomes "zh-CN", and "ko" falls to "en".
            var availableLocales = new List<string> { "de", "en", "es", "fr", "it", "pt", "zh", "ja" };
            if (availableLocales.Contains(cultureInfo.Name.ToLowerInvariant().Substring(0, 2)))
            {
                if (cultureInfo.Name.ToLowerInvariant().Substring(0, 2).Equals("pt"))
                {
                    u.Locale = "pt-BR";
                }
                else if (cultureInfo.Name.ToLowerInvariant().Substring(0, 2).Equals("zh"))
                {
                    u.Locale = "zh-CN";
                }
                else
                {
                    u.Locale = cultureInfo.Name.ToLowerInvariant().Substring(0, 2);
                }
            }
            else
            {
                u.Locale = DefaultCulture.Name.ToLowerInvariant().Substring(0, 2);
            }
        }

        /// <summary>
        /// Sid is kept in step with DomainAccount on every create and update: it is cleared with no
        /// account and null when translation fails.
        /// </summary>
        private void ResolveDomainAccountSid(User u)
        {
            if (string.IsNullOrEmpty(u.DomainAccount))
            {
                u.Sid = null;
                return;
            }

            u.Sid = this.GetSidFromDomainAccount(u.DomainAccount);
        }

        /// <summary>
        /// Windows account translation from NTAccount to SecurityIdentifier; any failure, such as
        /// an unknown account or an unreachable domain, yields null instead of an exception.
        /// </summary>
        private string GetSidFromDomainAccount(string domainAccount)
        {
            SecurityIdentifier securityIdentifier;
            try
            {
                securityIdentifier = (SecurityIdentifier)new NTAccount(domainAccount).Translate(typeof(SecurityIdentifier));
            }
            catch (Exception)
            {
                return null;
            }
            return securityIdentifier.Value;
        }

        /// <summary>
        /// Builds a SID from the first objectsid byte array on the directory entry and translates
        /// it to an account name; it throws if that property is empty or the SID cannot be
        /// translated.
        /// </summary>
        private string GetNtAccountNameFromDirectoryEntry(DirectoryEntry entry)
        {
            var sids = entry.Properties["objectsid"];
            var sid = new SecurityIdentifier((byte[])sids[0], 0);
            var ntAccount = (NTAccount)sid.Translate(typeof(NTAccount));

            return ntAccount.ToString();
        }


        /// <summary>
        /// Counts enabled users joined to a system role that has all actions and all apps,
        /// optionally narrowed by the extra predicate.
        /// </summary>
        private int CountActiveAdminUsers(Expression<Func<User, bool>> expression = null)
        {
            var session = this.GetSession();

            var usersQuery = session.QueryOver<User>();
            // QueryOver's Where changes the builder in place, so ignoring the returned value still
            // applies the filter.
            if (expression != null)
                usersQuery.Where(expression);

            // sid=null refers to a local user stored on jaldaRex database, while if the user is stored on AD the sid must exists            
            if (!GetAuthJaldarexSetting())
                usersQuery.Where(user => user.Sid != null);

            usersQuery.Where(u => u.Enabled)
                .JoinQueryOver<Role>(us => us.Roles)
                .Where(r => r.HasAllActions && r.HasAllApps && r.IsSystemRole);


            var count = usersQuery.RowCount();
            return count;
        }

        /// <summary>
        /// skipUser excludes that id from the count, so it answers whether an admin would remain
        /// without that user; deleting the sole admin gives 0 and throws.
        /// </summary>
        public void CheckAdminUsers(User skipUser = null)
        {
            Expression<Func<User, bool>> expression = null;
            if (skipUser != null)
                expression = (user => user.Id != skipUser.Id);

            int count = this.CountActiveAdminUsers(expression);
            if (count == 0)
                throw new SecurityException("There must be at least one active user with administrative rights able to login.");
        }

        /// <summary>
        /// Only changes that remove login ability trigger the count: disabling the user, or leaving
        /// it without a SID while only directory sign-in is enabled.
        /// </summary>
        private void CheckAdminUsersOnUpdate(User u)
        {
            var disabled = !u.Enabled;
            var emptySid = !this.GetAuthJaldarexSetting() && u.Sid.IsNullOrEmpty();
            if (disabled || emptySid)
            {
                this.CheckAdminUsers(u);
            }
        }

        /// <summary>
        /// Reads the setting row by key and deserializes its JSON value as a bool, so a stored
        /// "true" gives true; a missing row throws.
        /// </summary>
        private bool GetAuthJaldarexSetting()
        {
            var setting = Settings.AuthJaldaRexEnabled;
            var session = this.GetSession();
            var entity = session.Query<Setting>().FirstOrDefault(s => s.Name == setting.Key);
            if (entity == null)
            {
                throw new Exception(string.Format("{0} is not a registered setting key", setting.Key));
            }
            return JsonConvert.DeserializeObject<bool>(entity.Value);
        }

        /// <summary>
        /// Without View permission on users it returns an empty page instead of throwing. Email and
        /// name are exact case-insensitive matches, and enabled must parse as a bool such as "true"
        /// or "False", otherwise MalformedParameters is thrown.
        /// </summary>
        public DataPage<User> GetUserDataPage(int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sort = null, string email = null, string name = null, string enabled = null, QueryFilter[] filters = null)
        {
            if (!_authorizationService.HasPermission(ActionSection.User, ActionName.View))
                return new DataPage<User> { Result = new List<User>(0), Total = 0 };

            var session = this.GetSession();
            var query = session.QueryOver<User>();
            if (email != null)
                query.JoinQueryOver(u => u.EmailAddress)
                    .WhereRestrictionOn(e => e.Email)
                    .IsInsensitiveLike(email, MatchMode.Exact);
            if (name != null)
                query.WhereRestrictionOn(u => u.Name)
                    .IsInsensitiveLike(name, MatchMode.Exact);
            if (enabled != null)
            {
                bool enabledBool;
                if (!bool.TryParse(enabled, out enabledBool))
                {
                    throw new ServiceException("Invalid parameter in query string", ServiceExceptionCode.MalformedParameters);
                }
                query.Where(u => u.Enabled == enabledBool);    
            }
            
            // Paging, sorting and extra filters are applied by QueryUtils.GetDataList, which
            // returns 50 rows from offset 0 by default.
            return QueryUtils.GetDataList(query, offset, limit, sort, filters, null);
        }
    }
}
