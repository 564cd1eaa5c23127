/*
 * Holds the installed product license in memory and checks the installation against its limits. A
 * license row in the database carries LEF text. LoadLicense parses that text with QSLEFParser into
 * limits and dates, and UpdateViolationStatus compares those limits with live counts of users,
 * developers and engines. It logs only when the set of violations or the expiry state changes.
 * Online activation (a key, optionally with a control number, followed by a download) and offline
 * activation (LEF text) both end in ActivateOffline, which replaces the stored license rows and
 * reloads them. Each successful load snapshots the values into _bakLicense, so a later failure
 * restores the last good license instead of zeroing it. Start loads once and, for a scheduler
 * instance, repeats the load, the violation check and the near-expiry update on a timer until
 * Dispose cancels it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Data;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using SelneTro.LEF;
using Garvovex.Threading;

// ReSharper disable once CheckNamespace
namespace Garvovex.JaldaRex.Repo.Service
{
    public class LicenseService : BaseService, ILicenseService, Autofac.IStartable, IDisposable
    {
        public static String RELEASE_DATE_NP17_0_1_0_GA = "2016-02-16";
        public static String RELEASE_DATE_NP17_2_0_0_TP = "2016-07-08";

        /// <summary>
        /// Source of ProductReleaseDate. IsExpired compares that date with the license's
        /// ProductLevelDate, so a release date later than the licensed product level counts as
        /// expired.
        /// </summary>
        private static String RelaseDate = RELEASE_DATE_NP17_2_0_0_TP;

        public DateTime ProductReleaseDate
        {
            // Parsed again on every read with a fixed yyyy-MM-dd pattern and the invariant
            // culture, so the result does not depend on the machine's locale.
            get { return DateTime.ParseExact(RelaseDate, "yyyy-MM-dd", CultureInfo.InvariantCulture); }
        }

        private static readonly object Lock = new object();
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(LicenseService));

        /// <summary>
        /// The PRODUCTLEVEL feature in a LEF must carry exactly this value. A LEF with no such
        /// feature passes this check.
        /// </summary>
        private static String PRODUCTLEVEL = "60";

        private readonly ISessionManager _sessionManager;
        private readonly IAuthorizationService _authorizationService;
        /// <summary>
        /// Read by Start, which returns early when it is true.
        /// </summary>
        private readonly bool _started = false;
        /// <summary>
        /// Its token is passed to the periodic task in Start, and Dispose cancels it to stop that
        /// task.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// When true, the public methods skip permission checks and Start also schedules periodic
        /// rechecks.
        /// </summary>
        private readonly bool _fromScheduler;

        /// <summary>
        /// Set by LoadLicense when the stored license cannot be accepted. ActivateOffline rethrows
        /// it after restoring or zeroing the in-memory state.
        /// </summary>
        private ServiceException _loadLicenseException;
        /// <summary>
        /// Until the first LoadLicense call, CanSchedulerRun allows jobs regardless of license
        /// state.
        /// </summary>
        private bool _licenseLoadedOnce;

        /// <summary>
        /// Format texts for each violation. Argument {0} is the current count and {1} the allowed
        /// limit, so "12 found, but 10 allowed" means 12 existing against a limit of 10.
        /// </summary>
        private Dictionary<Violations, String> _violationsStrings = new Dictionary<Violations, string>
        {
            {Violations.MaxUsersViolated, "The number of USERS exeeds the current license limit ({0} found, but {1} allowed)."},
            {Violations.MaxDevelopersViolated, "The number of DEVELOPERS exceeds the current license limit ({0} found, but {1} allowed)."},
            {Violations.MaxEnginesViolated, "The number of ENGINES exceeds the current license limit ({0} found, but {1} allowed)."}
        };

        public enum Violations
        {
            MaxUsersViolated=1,
            MaxDevelopersViolated=2,
            MaxEnginesViolated=3
        };

        /// <summary>
        /// Rebuilt from scratch on each UpdateViolationStatus call, and read by CanSchedulerRun.
        /// </summary>
        private Dictionary<Violations, String> _violations = new Dictionary<Violations, string>();

        /// <summary>
        /// A separate copy of the previous violations, used only to detect changes so each
        /// violation state is logged once instead of on every periodic check.
        /// </summary>
        private Dictionary<Violations, String> _oldViolations = new Dictionary<Violations, String>();
        /// <summary>
        /// Null until the first UpdateViolationStatus call, which is what makes the first call
        /// always log an expired license.
        /// </summary>
        private Boolean? _oldIsExpired = null;

        /// <summary>
        /// Starts at MinValue so the first near-expiry check runs immediately. After that, at least
        /// six hours must pass between checks.
        /// </summary>
        private DateTime _checkingLicenseBeforeExpirationDate = DateTime.MinValue;

        public LicenseService(ISessionManager sessionManager, IAuthorizationService authorizationService, bool fromScheduler = false)
            : base(sessionManager)
        {
            _sessionManager = sessionManager;
            _authorizationService = authorizationService;

            // With this default, a scheduler instance rechecks the license every minute. A zero or
            // negative period disables the periodic task in Start.
            DbCheckPeriod = TimeSpan.FromMinutes(1);

            // Start unlicensed with all limits at zero until Start or an activation loads a
            // license.
            IsLicensed = false;
            ProductLevelDate = DateTime.MinValue;
            TimeLimit = DateTime.MinValue;
            MaxEngines = 0;
            MaxUsers = 0;
            MaxDevelopers = 0;
            TestEdition = false;
            _fromScheduler = fromScheduler;
        }

        public void Dispose()
        {
            // Cancels the token given to the periodic task started in Start.
            _cts.Cancel();
        }

        /// <summary>
        /// License parameters
        /// JaldaRex 17: One license key can be installed on each JaldaRex environment using either 
        ///               the rolling control key or controlNumber (see below).
        /// </summary>
        public String LicenseKey { get; private set; }
        public String UserName { get; private set; }
        public String Organization { get; private set; }
        /// <summary>
        /// LefFile in Base64
        /// </summary>
        public String LefFile { get; private set; }
        public Int32 MaxUsers { get; private set; }
        public Int32 MaxDevelopers { get; private set; }
        public Int32 MaxEngines { get; private set; }
        public DateTime ProductLevelDate { get; private set; }
        public DateTime TimeLimit { get; private set; }
        public TimeSpan DbCheckPeriod { get; set; }
        public Boolean TestEdition { get; set; }
        public bool IsLicensed { get; private set; }
        public Boolean IsExpired
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                // True when today's UTC date is after the TimeLimit date, or when the product
                // release date is after the licensed ProductLevelDate. With no license loaded,
                // TimeLimit is MinValue, so this reads as expired.
                return (DateTime.Compare(now.Date, TimeLimit.Date) > 0) || (DateTime.Compare(ProductReleaseDate.Date, ProductLevelDate.Date) > 0);
            }
        }
        public String ExpirationDescription
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                // Selects the cause by elimination: if the time limit has not yet passed, the
                // product-level comparison must be the reason for expiry.
                if (DateTime.Compare(now.Date, TimeLimit.Date) <= 0)
                {
                    return "PRODUCT RELEASE DATE IS BEYOND LICENSE PRODUCT LEVEL DATE";
                }
                else
                {
                    return "LICENSE TIMELIMIT PASSED";
                }
            }
        }
        /// <summary>
        /// Activate by file (offline)
        /// </summary>
        /// <param name="organization"></param>
        /// <param name="userName"></param>
        /// <param name="lefContent">LefFile content (not path)</param>
        /// <returns></returns>
        public License ActivateOffline(String lefContent, String organization, String userName)
        {
            // Scheduler instances skip this check. Other callers need Settings/Edit permission.
            if (!_fromScheduler) _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);
            License lic = new License()
            {
                Organization = organization,
                UserName = userName,
                LefFile = lefContent
            };

            // The LEF must parse and must not be blacklisted before any stored license is touched.
            if (VerifyLef(lefContent))
            {
                // Removes every existing license row first so the reload below finds exactly one.
                // LoadLicense treats more than one row as an error.
                DeleteLicenses();
                GetSession().Save(lic);
                GetSession().Flush();
                // Loads from the row just saved, which also refreshes the backup snapshot on
                // success.
                LoadLicense();
                UpdateViolationStatus();

                if (_loadLicenseException != null)
                {
                    // Puts back the previous good license, or zero values when none exists, before
                    // surfacing the load error.
                    ZeroOrRestoreLicense();
                    throw _loadLicenseException;
                }
            }
            else
            {
                // The rejected LEF was never stored, so only the in-memory state is reset here.
                ZeroOrRestoreLicense();
                throw new ServiceException("Wrong Lef", ServiceExceptionCode.WrongLef);
            }
            return lic;
        }

        public LicenseService Get()
        {
            // Requires Settings/View permission unless running for the scheduler, then returns
            // this instance itself rather than a copy.
            if (!_fromScheduler) _authorizationService.CheckPermission(ActionSection.Settings, ActionName.View);
            return this;
        }

        /// <summary>
        /// Activate online
        /// </summary>
        /// <param name="organization"></param>
        /// <param name="userName"></param>
        /// <param name="licenseKey">LicenseKey</param>
        /// <param name="controlNumber">ControlNumber: the current time truncated to hours (current UTC hours)</param>
        /// <returns></returns>
        public License ActivateOnline(String licenseKey, Int32 controlNumber, String organization, String userName)
        {
            if (!_fromScheduler) _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);

            try
            {
                // Validates the key against the control number before any network download. Any
                // failure resets the state through ZeroOrRestoreLicense and is rethrown to the
                // caller.
                LicensePreemptiveVerification.Check(licenseKey, controlNumber);
            }
            catch (Exception ex)
            {
                ZeroOrRestoreLicense();
                throw ex;
            }

            return ActivateOnlineWithoutControlNumber(licenseKey, organization, userName);
        }

        public License ActivateOnlineWithoutControlNumber(String licenseKey, String organization, String userName)
        {
            if (!_fromScheduler) _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);

            // Sends the key, organization, user name and assembly version to obtain LEF text. An
            // empty result is treated as an unreachable server.
            string propFileContent = DownloadLef(licenseKey, organization, userName);

            // Server unreachable connection
            if (propFileContent == "")
                throw new ServiceException("Lef File Server Unreachable", ServiceExceptionCode.LefFileServerUnreachable);

            QSLEFParser lefParser = new QSLEFParser();

            lefParser.ParseLEF(propFileContent);
            // Ensures the downloaded LEF belongs to the requested key before it replaces the
            // stored license.
            if (!lefParser.IsSerialOk(licenseKey))
            {
                ZeroOrRestoreLicense();
                throw new ServiceException("Invalid License key", ServiceExceptionCode.InvalidLicenseKey);
            }

            // Hands the downloaded text to the offline path, which verifies it again, stores it
            // and loads it.
            return ActivateOffline(propFileContent, organization, userName);
        }

        public License UpdateLicense()
        {
            if (!_fromScheduler) _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);

            // Needs a loaded license, because the stored key, organization and user name are
            // reused for the download.
            if (!IsLicensed)
                throw new ServiceException("Invalid License key", ServiceExceptionCode.InvalidLicenseKey);
            // Runs the whole online activation inside a session, opening one when none is current,
            // so the periodic task can call this as well.
            WithAnySession(() => ActivateOnlineWithoutControlNumber(this.LicenseKey, this.Organization, this.UserName));
            // Loads again after the activation, so the returned row reflects the database after
            // the update.
            License aLicense = LoadLicense();
            UpdateViolationStatus();
            return aLicense;
        }

        public void Delete()
        {
            WithAnySession(() =>
            {
                if (!_fromScheduler) _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);

                // Clears the backup as well as the rows, so ZeroOrRestoreLicense zeroes every
                // value instead of restoring the deleted license.
                DeleteLicenses();
                _bakLicense.Clear();
                ZeroOrRestoreLicense();
                UpdateViolationStatus();
            });
        }

        private bool DeleteLicenses()
        {
            NHibernate.ISession session = GetSession();
            IList<License> list = session.QueryOver<License>().List();
            // Each deletion is flushed on its own. The method returns true unless an exception
            // escapes.
            foreach (License lic in list)
            {
                session.Delete(lic);
                session.Flush();
            }
            return true;
        }

        public void Start()
        {
            if (_started)
                return;

            WithAnySession(() =>
            {
                // Initial load and violation check at startup, inside a session opened if none
                // exists.
                LoadLicense();
                UpdateViolationStatus();
            });

            // Only a scheduler instance with a positive period gets the recurring check.
            if (_fromScheduler && DbCheckPeriod > TimeSpan.Zero)
            {
                System.Action action = () =>
                {
                    // Exceptions are logged inside the action instead of being propagated out of
                    // it.
                    try
                    {
                        WithAnySession(() =>
                        {
                            LoadLicense();
                            UpdateViolationStatus();
                            // Runs after LoadLicense so the expiry dates it compares are current.
                            this.AutoUpdateIfCloseToExpiration();
                        });
                    }
                    catch (Exception e)
                    {
                        _log.Error("Exception caught", e);
                    }
                };

                PeriodicTask.Run(action, DbCheckPeriod, _cts.Token);
            }
        }

        private void AutoUpdateIfCloseToExpiration()
        {
            //License will expire in 30 days or less
            if ((TimeLimit - DateTime.UtcNow).TotalDays <= 30 ||
                (ProductLevelDate - DateTime.UtcNow).TotalDays <= 30)
            {
                // Compared in local time. Because the field starts at MinValue, the first
                // qualifying run always proceeds.
                if ((DateTime.Now - _checkingLicenseBeforeExpirationDate).TotalHours >= 6)//check every 6 hours
                {
                    _checkingLicenseBeforeExpirationDate = DateTime.Now;
                    _log.Info("License expiration is close. Checking for license update...");
                    // Kept to report whether the server returned different LEF text.
                    String bakLef = this.LefFile;
                    this.UpdateLicense();
                    _log.Info(bakLef != this.LefFile ? "License Updated." : "License is unchanged on server.");
                }
            }
        }

        /// <summary>
        /// Runs the action in the current session if one can be obtained. Otherwise it runs inside
        /// a new ReadCommitted session from the session manager. An exception from GetSession is
        /// swallowed and treated the same as no session.
        /// </summary>
        private void WithAnySession(System.Action action)
        {
            NHibernate.ISession session = null;
            try
            {
                session = GetSession();
            }
            catch (Exception)
            {
            }
            if (session == null)
                _sessionManager.WithSession(action, IsolationLevel.ReadCommitted);
            else
                action();
        }

        private bool VerifyLef(String lef)
        {
            QSLEFParser qSLEFParser = new QSLEFParser();

            // False if the text cannot be parsed or the parser reports it as blacklisted. Parsing
            // happens first, so IsBlacklisted is only asked after a successful parse.
            return qSLEFParser.ParseLEF(lef) && !qSLEFParser.IsBlacklisted();
        }

        private String DownloadLef(String serial, String organization, String userName)
        {
            // The running assembly's version is sent along with the key in the download request.
            String version = this.GetType().Assembly.GetName().Version.ToString();

            QSLEFParser qSLEFParser = new QSLEFParser();

            return qSLEFParser.GetLEFFromNet(serial, version, userName, organization);
        }

        /// <summary>
        /// Parse License
        /// </summary>
        /// <returns></returns>
        private License LoadLicense()
        {
            // Marked before any outcome, so CanSchedulerRun starts enforcing the license even when
            // this load fails.
            _licenseLoadedOnce = true;
            _loadLicenseException = null;

            IList<License> licenses = GetSession().QueryOver<License>().List();
            if (licenses.Count == 0)
            {
                // No stored license: either restore the last good values or zero everything.
                ZeroOrRestoreLicense();
                return null;
            }

            if (licenses.Count > 1)
            {
                // Records the error for ActivateOffline to throw, while this method itself returns
                // null.
                _loadLicenseException = new ServiceException("Multiple licenses found in DB", ServiceExceptionCode.MultipleLicensesFoundInDb);
                ZeroOrRestoreLicense();
                return null;
            }

            if (licenses.Count == 1)
            {
                License lic = licenses[0];

                QSLEFParser lefParser = new QSLEFParser();

                // An unreadable or blacklisted stored LEF returns null without changing any
                // current values, so the previous in-memory license stays as it was.
                if (!lefParser.ParseLEF(lic.LefFile) || lefParser.IsBlacklisted())
                {
                    return null;
                }

                // Defaults for features the LEF may omit: unlimited users and developers and no
                // time limit. ProductLevelDate is not reset here and keeps its previous value if
                // no dating feature exists.
                MaxUsers = Int32.MaxValue;
                MaxDevelopers = Int32.MaxValue;
                MaxEngines = 0;
                TimeLimit = DateTime.MaxValue;
                TestEdition = false;
                bool engines = false;
                bool site = false;

                var productLevelDateFeature = lefParser.GetFeature("PRODUCTLEVEL");
                // Only records the mismatch for now, so the other features are still parsed before
                // the error is handled below.
                if (productLevelDateFeature != null && !productLevelDateFeature.Value.Equals(PRODUCTLEVEL))
                {
                    _loadLicenseException = new ServiceException("Invalid product level", ServiceExceptionCode.CheckInvalidProductLevel);
                }

                // The product level date comes from the end date of the first feature present,
                // checked in this order: SUBSCRIPTION, then PRODUCT, then PRODUCTLEVEL.
                LEFFeature feat = lefParser.GetFeature("SUBSCRIPTION") ?? lefParser.GetFeature("PRODUCT") ?? productLevelDateFeature;
                if (feat != null)
                {
                    ProductLevelDate = DateTime.ParseExact(feat.End, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                }

                var timeLimitFeature = lefParser.GetFeature("TIMELIMIT");
                if (timeLimitFeature != null)
                {
                    TimeLimit = ExtractTimeLimit(timeLimitFeature.Value, timeLimitFeature.Start, timeLimitFeature.End);
                }

                var usersFeature = lefParser.GetFeature("NUMBER_OF_USERS");
                if (usersFeature != null)
                {
                    // Int32.Parse throws on a non-numeric value, and that exception escapes this
                    // method.
                    MaxUsers = Int32.Parse(usersFeature.Value);
                }

                var developersFeature = lefParser.GetFeature("NUMBER_OF_DEVELOPERS");
                if (developersFeature != null)
                {
                    MaxDevelopers = Int32.Parse(developersFeature.Value);
                }

                var enginesFeature = lefParser.GetFeature("NUMBER_OF_ENGINES");
                if (enginesFeature != null)
                {
                    MaxEngines = Int32.Parse(enginesFeature.Value);
                    engines = true;
                }

                var siteFeature = lefParser.GetFeature("SPECIAL_EDITION");
                if (siteFeature != null)
                {
                    site = siteFeature.Value == "SITE";
                }

                var testFeature = lefParser.GetFeature("TEST_EDITION");
                if (testFeature != null)
                {
                    TestEdition = testFeature.Value == "YES";
                }

                // A SITE edition gets unlimited engines even when an engine count is also given.
                // Without SITE and without an engine count, the limit is 1. With an engine count
                // only, the parsed number stands.
                if (site)
                {
                    MaxEngines = Int32.MaxValue;
                }
                if (!site && !engines)
                {
                    //Developer Default
                    MaxEngines = 1;
                }

                // We should not throw the license check error, but instead log it to the main log, and continue normal operations 

                if (_loadLicenseException != null)
                {
                    // The properties above were already overwritten, so this restore or zeroing is
                    // what discards the partly applied values.
                    _log.Error("LICENSE ERROR : " + _loadLicenseException.Message);
                    ZeroOrRestoreLicense();
                    return null;
                }

                // Reached only for a valid single license. The snapshot taken next becomes the
                // fallback for later failures.
                IsLicensed = true;
                LicenseKey = lic.LicenseKey;
                UserName = lic.UserName;
                Organization = lic.Organization;
                LefFile = lic.LefFile;

                StoreBakLicense();
                return lic;
            }
            return null;
        }

        private DateTime ExtractTimeLimit(String featValue, String featStart, String featEnd)
        {
            DateTime timeLimit;
            // When the value is the literal "VALUE", the date comes from the feature's end field.
            // Otherwise the value itself is the date.
            if (featValue == "VALUE")
            {
                try
                {
                    timeLimit = DateTime.ParseExact(featEnd, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // Falls back to a two-digit year when the four-digit pattern fails. If both
                    // patterns fail, the FormatException propagates to LoadLicense's caller.
                    timeLimit = DateTime.ParseExact(featEnd, "yy-MM-dd", CultureInfo.InvariantCulture);
                }
            }
            else
            {
                try
                {
                    timeLimit = DateTime.ParseExact(featValue, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    timeLimit = DateTime.ParseExact(featValue, "yy-MM-dd", CultureInfo.InvariantCulture);
                }
            }
            return timeLimit;
        }

        private void ZeroOrRestoreLicense()
        {
            // The backup is non-empty only after a successful load and until Delete clears it.
            if (_bakLicense.Keys.Count > 0)
            {
                RestoreBakLicense();
            }
            else
            {
                IsLicensed = false;
                ProductLevelDate = DateTime.MinValue;
                TimeLimit = DateTime.MinValue;
                LicenseKey = null;
                UserName = null;
                Organization = null;
                LefFile = null;
                MaxEngines = 0;
                MaxUsers = 0;
                MaxDevelopers = 0;
                TestEdition = false;
                // Recomputes violations against zero limits, so with no license, every existing
                // user counts as over the limit.
                UpdateViolationStatus(); // Since no license is present, then clear all violations
            }
        }

        /// <summary>
        /// Last successfully loaded license values, keyed by property name. It is filled by
        /// StoreBakLicense and read back by RestoreBakLicense.
        /// </summary>
        private Dictionary<String, Object> _bakLicense = new Dictionary<String, Object>();

        private void StoreBakLicense()
        {
            _bakLicense["IsLicensed"] = IsLicensed;
            _bakLicense["ProductLevelDate"] = ProductLevelDate;
            _bakLicense["TimeLimit"] = TimeLimit;
            _bakLicense["LicenseKey"] = LicenseKey;
            _bakLicense["UserName"] = UserName;
            _bakLicense["Organization"] = Organization;
            _bakLicense["LefFile"] = LefFile;
            _bakLicense["MaxEngines"] = MaxEngines;
            _bakLicense["MaxUsers"] = MaxUsers;
            _bakLicense["MaxDevelopers"] = MaxDevelopers;
            _bakLicense["TestEdition"] = TestEdition;
        }

        private void RestoreBakLicense()
        {
            // The casts rely on StoreBakLicense having written every key with the matching type.
            // RestoreBakLicense is only called when the dictionary is non-empty.
            IsLicensed = (bool)_bakLicense["IsLicensed"];
            ProductLevelDate = (DateTime)_bakLicense["ProductLevelDate"];
            TimeLimit = (DateTime)_bakLicense["TimeLimit"];
            LicenseKey = (String)_bakLicense["LicenseKey"];
            UserName = (String)_bakLicense["UserName"];
            Organization = (String)_bakLicense["Organization"];
            LefFile = (String)_bakLicense["LefFile"];
            MaxEngines = (Int32)_bakLicense["MaxEngines"];
            MaxUsers = (Int32)_bakLicense["MaxUsers"];
            MaxDevelopers = (Int32)_bakLicense["MaxDevelopers"];
            TestEdition = (Boolean)_bakLicense["TestEdition"];
        }

        /// <summary>
        /// Check availability of licensed features
        /// </summary>
        /// <returns></returns>
        public void UpdateViolationStatus()
        {
            // Rebuilt from the live counts on every call, so violations that were resolved
            // disappear.
            _violations.Clear();

            Int32 currUsers = GetCurrentUsersCount();
            if (currUsers > MaxUsers)
            {
                _violations.Add(Violations.MaxUsersViolated, String.Format(_violationsStrings[Violations.MaxUsersViolated], currUsers, MaxUsers));
            }
            Int32 currDevelopers = GetCurrentDevelopersCount();
            if (currDevelopers > MaxDevelopers)
            {
                _violations.Add(Violations.MaxDevelopersViolated, String.Format(_violationsStrings[Violations.MaxDevelopersViolated], currDevelopers, MaxDevelopers));
            }
            Int32 currEngines = GetCurrentEnginesCount();
            if (currEngines > MaxEngines)
            {
                _violations.Add(Violations.MaxEnginesViolated, String.Format(_violationsStrings[Violations.MaxEnginesViolated], currEngines, MaxEngines));
            }

            // Detects a change when the size differs or any previous key is missing or has
            // different text. The text includes the counts, so a move from 12 to 13 users over a
            // limit of 10 logs again.
            if (_oldViolations.Count != _violations.Count || !_oldViolations.Keys.All(v => _violations.ContainsKey(v) && _oldViolations[v] == _violations[v]))
            {
                if (_violations.Count > 0)
                {
                    _log.Fatal(@"!!!!!!!!!!!!!!!! LICENSE VIOLATIONS DETECTED");
                    foreach (KeyValuePair<Violations, String> item in _violations)
                    {
                        _log.Fatal(item.Value);
                    }
                }
                else if (_oldViolations.Count > 0)
                {
                    _log.Fatal(@"!!!!!!!!!!!!!!!! LICENSE VIOLATIONS ARE CLEARED. GOOD.");
                }
                // A copy is stored so the Clear at the start of the next call does not empty the
                // comparison baseline.
                _oldViolations = _violations.ToDictionary(entry => entry.Key, entry => entry.Value);
            }
            // On the first call the previous state is null, so an expired license is logged at
            // startup. The recovery message needs a known earlier state.
            if (IsExpired != _oldIsExpired || _oldIsExpired == null)
            {
                if (IsExpired)
                {
                    _log.Fatal("!!!!!!!!!!!!!!!! LICENSE EXPIRED : " + ExpirationDescription);
                }
                if (!IsExpired && _oldIsExpired != null)
                {
                    _log.Fatal(@"!!!!!!!!!!!!!!!! LICENSE IS NOT EXPIRED ANYMORE. GOOD");
                }
                _oldIsExpired = IsExpired;
            }
        }

        /// <summary>
        /// The total number of Users does not include deleted users
        /// </summary>
        /// <returns></returns>
        public Int32 GetCurrentUsersCount()
        {
            // Counts only users whose Deleted flag is false, without loading the entities.
            int usersCount = GetSession().QueryOver<User>()
                .Where(user => user.Deleted == false)
                .ReadOnly().RowCount();

            return usersCount;
        }

        /// <summary>
        /// To count the developers, we count all the users that are :
        /// - a member of a role with all actions
        /// - or a member of a role that has the action EditTemplate on reports
        /// We don't count the default admin.
        /// </summary>
        /// <returns></returns>
        public Int32 GetCurrentDevelopersCount()
        {
            User userAlias = null;
            Role roleAlias = null;
            Garvovex.JaldaRex.Repo.Model.Action actionAlias = null;

            // Inner join to roles, with a left join to actions so roles that grant everything but
            // list no actions still match. Users are counted distinctly, because several roles or
            // actions can match the same user.
            int developersCount = GetSession().QueryOver<User>(() => userAlias)
                .JoinQueryOver(user => user.Roles, () => roleAlias)
                .JoinQueryOver(() => roleAlias.Actions, () => actionAlias, NHibernate.SqlCommand.JoinType.LeftOuterJoin)
                .Where(NHibernate.Criterion.Restrictions.Or(
                    NHibernate.Criterion.Restrictions.Where(() => roleAlias.HasAllActions),
                    NHibernate.Criterion.Restrictions.Where(() => (actionAlias.Section == ActionSection.Report && actionAlias.Name == ActionName.EditTemplate))
                ))
                .Select(NHibernate.Criterion.Projections.CountDistinct(() => userAlias.Id)).SingleOrDefault<int>();

            // we remove 1 because of the default admin
            return developersCount - 1;
        }

        /// <summary>
        /// Engines are total of Engine entities in database
        /// </summary>
        /// <returns></returns>
        public Int32 GetCurrentEnginesCount()
        {
            // Counts every Engine row, with no filter.
            int enginesCount = GetSession().QueryOver<Model.Engine>().ReadOnly().RowCount();
            return enginesCount;
        }

        public Boolean CanSchedulerRun()
        {
            if (!_licenseLoadedOnce)
                return true;//Do not decline running jobs just because the license check is not completed yet

            // Requires a loaded license that is neither expired nor in violation.
            // UpdateViolationStatus must have run for _violations to be current.
            return IsLicensed && !IsExpired && _violations.Count == 0;
        }
    }

    /// <summary>
    /// A DbCache of MailFragmentsBucket entries backed by the given CacheStoreService. It adds no
    /// behaviour of its own.
    /// </summary>
    public class MailBucketCache : DbCache<MailFragmentsBucket>
    {
        public MailBucketCache(CacheStoreService store) : base(store)
        {

        }
    }
}
