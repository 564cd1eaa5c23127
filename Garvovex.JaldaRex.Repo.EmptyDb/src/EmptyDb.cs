/*
 * Seeds an empty repository database with its first content through one NHibernate session: global
 * settings, one administrator user, the permission actions, system variables, four roles, default
 * report templates and a schema version row. Fill runs the steps in a fixed order. CreateActions
 * must save the actions before CreateRoles runs, because roles look actions up by querying the
 * session. CreateUsers must run before CreateRoles, because the new users become recipients of the
 * Administrator role. The Create methods save their entities into the shared session and return
 * them keyed by a name, and Fill flushes once at the end.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Util;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Utils;
using Action = Garvovex.JaldaRex.Repo.Model.Action;
using Condition = Garvovex.JaldaRex.Repo.Model.Condition;
using Settings = Garvovex.JaldaRex.Repo.Settings;

namespace Garvovex.JaldaRex.Repo.EmptyDb
{
    public class EmptyDb
    {
        public const string BeyondElectricitySample = "Beyond Electricity";
        public const string SalesDemoSample = "Sales Demo";
        
        /// <summary>
        /// Taken from the session manager once, in the constructor. Every save and query in this
        /// class goes through this one session, so the whole seed shares a single unit of work.
        /// </summary>
        private readonly ISession _session;
        /// <summary>
        /// Kept so CreateGlobalSettings can build a SettingsService on the same manager.
        /// </summary>
        private readonly ISessionManager _sessionManager;
        
        /// <summary>
        /// The instance is bound to whatever session is current when it is constructed, so
        /// construct it inside the scope the seed should run in.
        /// </summary>
        public EmptyDb(ISessionManager sessionManager)
        {
            _sessionManager = sessionManager;
            _session = sessionManager.GetCurrentSession();
        }

        /// <summary>
        /// Needs a non-null adminEmail, since Trim is called on it directly. The order of the calls
        /// below carries the dependencies described for this class. Reordering CreateActions after
        /// CreateRoles would make AddActionToRole find no actions and throw.
        /// </summary>
        public void Fill(string adminUsername, string adminEmail, string adminPassword)
        {
            CreateGlobalSettings();

            // The stored email is trimmed and lower-cased. For example, " ABC " becomes "abc", and
            // that value is also the key of the returned users dictionary.
            var normalizedAdminEmail = adminEmail.Trim().ToLowerInvariant();
            
            var users = CreateUsers(adminUsername, normalizedAdminEmail, adminPassword);

            CreateGroups(users);

            // Must come before CreateRoles, which queries these actions back from the session.
            CreateActions();

            CreateVariables();

            // Uses the saved actions and the users created above. The administrator becomes a
            // recipient of the Administrator role here.
            CreateRoles(users);

            CreateDefaultTemplates();
            
            // Saved after all other seed data. The Flush below then sends every pending insert
            // from the Create methods to the database in one go.
            var schemaInfo = new DatabaseSchemaInfo
                             {
                                 MajorVersion = 18,
                                 MinorVersion = 9,
                                 ReleaseVersion = 5
                             };
            _session.Save(schemaInfo);
            // Without this flush, the saved entities could stay pending in the session instead of
            // reaching the database when Fill returns.
            _session.Flush();
        }

        private IDictionary<string, UserGroup> CreateGroups(IDictionary<string, User> users)
        {
            var groups = new List<UserGroup>();
            return groups.ToDictionary(gr => gr.Name);
        }

        /// <summary>
        /// Writes the initial global settings through SettingsService rather than saving entities
        /// directly, so the service's own storage rules apply.
        /// </summary>
        private void CreateGlobalSettings()
        {
            var service = new SettingsService(_sessionManager,
                                              null /* empty db operations do not need to perform authorization */, 
                                              null);
            
            // JaldaRex and Windows sign-in start enabled, while JWT and Google OAuth start
            // disabled.
            service.Set(Settings.AuthJaldaRexEnabled, true);
            service.Set(Settings.AuthWindowsEnabled, true);
            service.Set(Settings.AuthJwtEnabled, false);
            service.Set(Settings.AuthGoogleOauthEnabled, false);
            // The Google OAuth client id and secret are stored as empty strings, matching the
            // disabled Google sign-in above.
            service.Set(Settings.AuthGoogleOauthClientId, "");
            service.Set(Settings.AuthGoogleOauthClientSecret, "");
            // Each NewsStand setting is written with its own DefaultValue, so the value is stored
            // explicitly in the new database.
            service.Set(Settings.NewsStandTitle, Settings.NewsStandTitle.DefaultValue);
            service.Set(Settings.NewsStandLogoId, Settings.NewsStandLogoId.DefaultValue);
            service.Set(Settings.NewsStandStylePrimaryColor, Settings.NewsStandStylePrimaryColor.DefaultValue);
            service.Set(Settings.NewsStandStyleLinkColor, Settings.NewsStandStyleLinkColor.DefaultValue);
            service.Set(Settings.NewsStandStyleBackgroundColor, Settings.NewsStandStyleBackgroundColor.DefaultValue);
        }

        /// <summary>
        /// Creates one default template for each of five report types and saves them. The result is
        /// keyed by Title, and the five titles differ, so ToDictionary does not throw.
        /// </summary>
        private IDictionary<string, TemplateFile> CreateDefaultTemplates()
        {
            var excelTemp = new TemplateFile
                            {
                                Type = ReportTypeId.Excel,
                                IsDefault = true,
                                Title = "Default Excel Template"
                            };
            var wordTemp = new TemplateFile
            {
                Type = ReportTypeId.Word,
                IsDefault = true,
                Title = "Default Word Template"
            };
            var pptTemp = new TemplateFile
            {
                Type = ReportTypeId.PowerPoint,
                IsDefault = true,
                Title = "Default PowerPoint Template"
            };
            var htmlTemp = new TemplateFile
            {
                Type = ReportTypeId.Html,
                IsDefault = true,
                Title = "Default Html Template"
            };
            var pxpTemp = new TemplateFile
            {
                Type = ReportTypeId.PixelPerfect,
                IsDefault = true,
                Title = "Default PixelPerfect Template"
            };

            var templates = new List<TemplateFile>
                           {
                               excelTemp,
                               wordTemp,
                               pptTemp,
                               htmlTemp,
                               pxpTemp
                           };

            // Each template is handed to the session here and is inserted by the flush at the end
            // of Fill.
            templates.ForEach(t => _session.Save(t));
            return templates.ToDictionary(a => a.Title);
        }

        /// <summary>
        /// Builds the built-in system variables. Each is flagged IsSystem, saved, and returned
        /// keyed by Name.
        /// </summary>
        private IDictionary<string, Variable> CreateVariables()
        {
            var variables = new List<Variable>();

            // JaldarexVariable stores the entity and property names as strings taken from nameof.
            // Renaming User.Name therefore changes the value stored for new databases.
            var userName = new JaldarexVariable { IsSystem = true, EntityName = nameof(User), PropertyName = nameof(User.Name), Name = "User Name" };
            variables.Add(userName);

            var userFolder = new JaldarexVariable { IsSystem = true, EntityName = nameof(User), PropertyName = nameof(User.Folder), Name = "User Folder" };
            variables.Add(userFolder);

            var userSubFolder = new JaldarexVariable { IsSystem = true, EntityName = nameof(User), PropertyName = nameof(User.SubFolder), Name = "User SubFolder" };
            variables.Add(userSubFolder);

            // The only literal-valued variable, a single backslash, is kept in a verbatim string
            // so it needs no escaping.
            var separator = new StringVariable { IsSystem = true, Name = "Separator", Value = @"\" };
            variables.Add(separator);

            var reportName = new JaldarexVariable { IsSystem = true, EntityName = nameof(Report), PropertyName = nameof(Report.Name), Name = "Report Name" };
            variables.Add(reportName);

            var userCompany = new JaldarexVariable { IsSystem = true, EntityName = nameof(User), PropertyName = nameof(User.Company), Name = "User Company" };
            variables.Add(userCompany);

            var userDepartment = new JaldarexVariable { IsSystem = true, EntityName = nameof(User), PropertyName = nameof(User.Department), Name = "User Department" };
            variables.Add(userDepartment);

            var userOffice = new JaldarexVariable { IsSystem = true, EntityName = nameof(User), PropertyName = nameof(User.Office), Name = "User Office" };
            variables.Add(userOffice);

            // Adds one date variable per format from DateVariableExtension, named "Date(F)" for a
            // format F. Two equal formats would give two equal names and make the final
            // ToDictionary throw.
            foreach (var format in DateVariableExtension.GetFormats())
            {
                var dateVariable = new DateVariable { IsSystem = true, Format = format, Name = $"Date({format})" };
                variables.Add(dateVariable);
            }

            // Time formats follow the same rule with the name "Time(F)". A name that equals one of
            // the date or fixed names would also throw in ToDictionary.
            foreach (var format in TimeVariableExtension.GetFormats())
            {
                var timeVariable = new TimeVariable { IsSystem = true, Format = format, Name = $"Time({format})" };
                variables.Add(timeVariable);
            }
            
            // Saved before the dictionary is built, so a duplicate-name exception is raised only
            // after all variables have been passed to the session.
            variables.ForEach(a => _session.Save(a));
            return variables.ToDictionary(a => a.Name);
        }

        /// <summary>
        /// Seeds every permission action and marks which ones are app actions. In total, 13
        /// sections get 4 basic actions each (52), 8 extra actions extend those sections, and 13
        /// more go to other sections, giving 73 actions.
        /// </summary>
        private IDictionary<string, Action> CreateActions()
        {
            // Only these sections receive the Create, Edit, Delete and View set in the loop below.
            var sections = new List<ActionSection>
                           {
                               ActionSection.App,
                               ActionSection.Connection,
                               ActionSection.Filter,
                               ActionSection.Condition,
                               ActionSection.Report,
                               ActionSection.PublishReportTask,
                               ActionSection.UserImportTask,
                               ActionSection.User,
                               ActionSection.Group,
                               ActionSection.Security,
                               ActionSection.Settings,
                               ActionSection.Engine,
                               ActionSection.Destination,
                           };

            // Each Action is constructed with its section, its action name, a false flag and an
            // order value within the section.
            var actions = new List<Action>();
            
            // Every listed section gets the four basic actions with order values 0 to 3. Extra
            // actions below continue that numbering per section.
            sections.ForEach(x =>
            {
                actions.Add(new Action (x, Garvovex.JaldaRex.Repo.Model.ActionName.Create, false, 0));
                actions.Add(new Action (x, Garvovex.JaldaRex.Repo.Model.ActionName.Edit, false, 1));
                actions.Add(new Action (x, Garvovex.JaldaRex.Repo.Model.ActionName.Delete, false, 2));
                actions.Add(new Action (x, Garvovex.JaldaRex.Repo.Model.ActionName.View, false, 3));
            });

            // These order values start at 4 because the basic actions of the same section already
            // use 0 to 3. For example, Report runs from View at 3 to Import at 8.
            actions.Add(new Action(ActionSection.Connection, Garvovex.JaldaRex.Repo.Model.ActionName.ReloadMetadata, false, 4));
            actions.Add(new Action(ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.EditTemplate, false, 4));
            actions.Add(new Action(ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Preview, false, 5));
            actions.Add(new Action(ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Subscribe, false, 6));
            actions.Add(new Action(ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Export, false, 7));
            actions.Add(new Action(ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Import, false, 8));
            actions.Add(new Action(ActionSection.PublishReportTask, Garvovex.JaldaRex.Repo.Model.ActionName.RunNow, false, 4));
            actions.Add(new Action(ActionSection.UserImportTask, Garvovex.JaldaRex.Repo.Model.ActionName.RunNow, false, 4));

            // Sections outside the list get only the actions added here.
            actions.Add(new Action(ActionSection.PublishedReport, Garvovex.JaldaRex.Repo.Model.ActionName.Create, false, 0));
            actions.Add(new Action(ActionSection.PublishedReport, Garvovex.JaldaRex.Repo.Model.ActionName.Edit, false, 1));
            actions.Add(new Action(ActionSection.PublishedReport, Garvovex.JaldaRex.Repo.Model.ActionName.Delete, false, 2));
            actions.Add(new Action(ActionSection.PublishedReport, Garvovex.JaldaRex.Repo.Model.ActionName.Preview, false, 3));
            actions.Add(new Action(ActionSection.PublishedReport, Garvovex.JaldaRex.Repo.Model.ActionName.Download, false, 4));
            actions.Add(new Action(ActionSection.OnDemand, Garvovex.JaldaRex.Repo.Model.ActionName.Create, false, 0));
            actions.Add(new Action(ActionSection.OnDemand, Garvovex.JaldaRex.Repo.Model.ActionName.Download, false, 1));
            actions.Add(new Action(ActionSection.OnDemand, Garvovex.JaldaRex.Repo.Model.ActionName.GetInfo, false, 2));
            // TaskManager has only Edit and View, but keeps orders 1 and 3, the same values those
            // actions have in the basic set.
            actions.Add(new Action(ActionSection.TaskManager, Garvovex.JaldaRex.Repo.Model.ActionName.Edit, false, 1));
            actions.Add(new Action(ActionSection.TaskManager, Garvovex.JaldaRex.Repo.Model.ActionName.View, false, 3));
            actions.Add(new Action(ActionSection.Apps, Garvovex.JaldaRex.Repo.Model.ActionName.ReadReports, false, 0));
            actions.Add(new Action(ActionSection.Reports, Garvovex.JaldaRex.Repo.Model.ActionName.Preview, false, 0));
            actions.Add(new Action(ActionSection.Reports, Garvovex.JaldaRex.Repo.Model.ActionName.Download, false, 1));

            // Actions whose section is in this list are flagged IsAppAction. For example, Report
            // Preview becomes true, User View stays false, and App Create is forced to false by
            // the check below.
            var appActions = new[]
                             {
                                 ActionSection.App,
                                 ActionSection.Connection,
                                 ActionSection.Filter,
                                 ActionSection.Condition,
                                 ActionSection.Report,
                                 ActionSection.PublishReportTask,
                                 ActionSection.PublishedReport,
                                 ActionSection.Destination,
                                 ActionSection.OnDemand,
                                 ActionSection.Apps,
                                 ActionSection.Reports
                             };

            actions.ForEach(action =>
            {
                // App Create is kept out of the app-action set even though App is listed in
                // appActions; this check must stay ahead of the general rule, or App Create would
                // be flagged as an app action.
                if (action.Section == ActionSection.App && action.Name == Garvovex.JaldaRex.Repo.Model.ActionName.Create)
                {
                    action.IsAppAction = false;
                    return;
                }
                
                action.IsAppAction = appActions.Contains(action.Section);
            });

            // All 73 actions are saved before AddActionToRole queries for them in CreateRoles.
            actions.ForEach(r => _session.Save(r));
            // The key is the section name followed by the action name, e.g. "Report" + "Preview".
            // ToDictionary throws on a duplicate key, so each section and name pair may be seeded
            // only once.
            return actions.ToDictionary(x => x.Section.ToString() + x.Name);
        }
        
        /// <summary>
        /// Looks up a persisted action by section and name through a fresh session query on each
        /// call, then attaches it to the role.
        /// </summary>
        private void AddActionToRole(Role role, ActionSection section, Garvovex.JaldaRex.Repo.Model.ActionName name)
        {
            // First throws when no matching action exists, so every section and name pair used by
            // the roles must be seeded in CreateActions beforehand.
            var action = _session.Query<Action>().First(a => a.Section == section && a.Name == name);
            role.AddAction(action);
        }

        /// <summary>
        /// Builds four roles: User, Administrator, Developer and NewsStand User. It attaches their
        /// actions, adds the given users with a non-empty name as Administrator recipients, saves
        /// the roles, and then re-marks the app-action flags on all persisted actions.
        /// </summary>
        private IDictionary<string, Role> CreateRoles(IDictionary<string, User> users)
        {
            var roles = new List<Role>();
            
            // Unlike the other three roles, this one is not given Enabled or IsSystemRole here, so
            // both keep whatever defaults Role has.
            var userRole = new Role()
            {
                Name = "User",
                Description = "Users with view rights",
                HasAllApps = true
            };
            AddActionToRole(userRole, ActionSection.App, Garvovex.JaldaRex.Repo.Model.ActionName.View);
            AddActionToRole(userRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.View);
            AddActionToRole(userRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Preview);
            AddActionToRole(userRole, ActionSection.PublishedReport, Garvovex.JaldaRex.Repo.Model.ActionName.Preview);
            AddActionToRole(userRole, ActionSection.PublishedReport, Garvovex.JaldaRex.Repo.Model.ActionName.Download);

            roles.Add(userRole);

            // HasAllActions grants every action, so no AddActionToRole calls follow for this role.
            var administratorRole = new Role()
                                    {
                                        Name = "Administrator",
                                        Description = "Users with administrative rights",
                                        Enabled = true,
                                        HasAllActions = true,
                                        HasAllApps = true,
                                        IsSystemRole = true
                                    };

            // Developer gets Create, Edit, Delete and View on App, Connection, Filter, Condition,
            // Report, PublishReportTask and Destination, plus ReloadMetadata, EditTemplate,
            // Preview, Export, Import and RunNow. It does not get Report Subscribe.
            var developerRole = new Role()
                                {
                                    Name = "Developer",
                                    Description = "A template for app developer role",
                                    Enabled = true,
                                    HasAllApps = true,
                                    IsSystemRole = true
                                };
            AddActionToRole(developerRole, ActionSection.App, Garvovex.JaldaRex.Repo.Model.ActionName.Delete);
            AddActionToRole(developerRole, ActionSection.App, Garvovex.JaldaRex.Repo.Model.ActionName.Edit);
            AddActionToRole(developerRole, ActionSection.App, Garvovex.JaldaRex.Repo.Model.ActionName.Create);
            AddActionToRole(developerRole, ActionSection.App, Garvovex.JaldaRex.Repo.Model.ActionName.View);
            AddActionToRole(developerRole, ActionSection.Connection, Garvovex.JaldaRex.Repo.Model.ActionName.Delete);
            AddActionToRole(developerRole, ActionSection.Connection, Garvovex.JaldaRex.Repo.Model.ActionName.Edit);
            AddActionToRole(developerRole, ActionSection.Connection, Garvovex.JaldaRex.Repo.Model.ActionName.Create);
            AddActionToRole(developerRole, ActionSection.Connection, Garvovex.JaldaRex.Repo.Model.ActionName.View);
            AddActionToRole(developerRole, ActionSection.Connection, Garvovex.JaldaRex.Repo.Model.ActionName.ReloadMetadata);
            AddActionToRole(developerRole, ActionSection.Filter, Garvovex.JaldaRex.Repo.Model.ActionName.Delete);
            AddActionToRole(developerRole, ActionSection.Filter, Garvovex.JaldaRex.Repo.Model.ActionName.Edit);
            AddActionToRole(developerRole, ActionSection.Filter, Garvovex.JaldaRex.Repo.Model.ActionName.Create);
            AddActionToRole(developerRole, ActionSection.Filter, Garvovex.JaldaRex.Repo.Model.ActionName.View);
            AddActionToRole(developerRole, ActionSection.Condition, Garvovex.JaldaRex.Repo.Model.ActionName.Delete);
            AddActionToRole(developerRole, ActionSection.Condition, Garvovex.JaldaRex.Repo.Model.ActionName.Edit);
            AddActionToRole(developerRole, ActionSection.Condition, Garvovex.JaldaRex.Repo.Model.ActionName.Create);
            AddActionToRole(developerRole, ActionSection.Condition, Garvovex.JaldaRex.Repo.Model.ActionName.View);
            AddActionToRole(developerRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Delete);
            AddActionToRole(developerRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Edit);
            AddActionToRole(developerRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Create);
            AddActionToRole(developerRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.View);
            AddActionToRole(developerRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.EditTemplate);
            AddActionToRole(developerRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Preview);
            AddActionToRole(developerRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Export);
            AddActionToRole(developerRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Import);
            AddActionToRole(developerRole, ActionSection.PublishReportTask, Garvovex.JaldaRex.Repo.Model.ActionName.Delete);
            AddActionToRole(developerRole, ActionSection.PublishReportTask, Garvovex.JaldaRex.Repo.Model.ActionName.Edit);
            AddActionToRole(developerRole, ActionSection.PublishReportTask, Garvovex.JaldaRex.Repo.Model.ActionName.Create);
            AddActionToRole(developerRole, ActionSection.PublishReportTask, Garvovex.JaldaRex.Repo.Model.ActionName.View);
            AddActionToRole(developerRole, ActionSection.PublishReportTask, Garvovex.JaldaRex.Repo.Model.ActionName.RunNow);
            AddActionToRole(developerRole, ActionSection.Destination, Garvovex.JaldaRex.Repo.Model.ActionName.Delete);
            AddActionToRole(developerRole, ActionSection.Destination, Garvovex.JaldaRex.Repo.Model.ActionName.Edit);
            AddActionToRole(developerRole, ActionSection.Destination, Garvovex.JaldaRex.Repo.Model.ActionName.Create);
            AddActionToRole(developerRole, ActionSection.Destination, Garvovex.JaldaRex.Repo.Model.ActionName.View);

            // NewsStand User gets viewing and preview rights, report subscription,
            // published-report download and all three OnDemand actions.
            var newStandUserRole = new Role
                                {
                                    Name = "NewsStand User",
                                    Description = "A template for NewsStand users",
                                    Enabled = true,
                                    IsSystemRole = true,
                                    HasAllApps = true
                                };
            AddActionToRole(newStandUserRole, ActionSection.App, Garvovex.JaldaRex.Repo.Model.ActionName.View);
            AddActionToRole(newStandUserRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.View);
            AddActionToRole(newStandUserRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Preview);
            AddActionToRole(newStandUserRole, ActionSection.Report, Garvovex.JaldaRex.Repo.Model.ActionName.Subscribe);
            AddActionToRole(newStandUserRole, ActionSection.PublishedReport, Garvovex.JaldaRex.Repo.Model.ActionName.Preview);
            AddActionToRole(newStandUserRole, ActionSection.PublishedReport, Garvovex.JaldaRex.Repo.Model.ActionName.Download);
            AddActionToRole(newStandUserRole, ActionSection.OnDemand, Garvovex.JaldaRex.Repo.Model.ActionName.Create);
            AddActionToRole(newStandUserRole, ActionSection.OnDemand, Garvovex.JaldaRex.Repo.Model.ActionName.Download);
            AddActionToRole(newStandUserRole, ActionSection.OnDemand, Garvovex.JaldaRex.Repo.Model.ActionName.GetInfo);

            // Only users with a non-empty name are added. With the single seeded user, the
            // administrator becomes a recipient only when adminUsername is not null or empty.
            foreach (var user in users)
            {
                if (!string.IsNullOrEmpty(user.Value.Name))
                {
                    administratorRole.AddRecipient(user.Value);
                }
            }

            roles.Add(administratorRole);

            roles.Add(developerRole);
            
            roles.Add(newStandUserRole);
            
            // Recipients and actions are attached before the roles are saved, so they are
            // persisted together with their role.
            roles.ForEach(r => _session.Save(r));
            
            var appActions = new[]
            {
                 ActionSection.App,
                 ActionSection.Connection,
                 ActionSection.Filter,
                 ActionSection.Condition,
                 ActionSection.Report,
                 ActionSection.PublishReportTask,
                 ActionSection.PublishedReport,
                 ActionSection.Destination,
                 ActionSection.OnDemand,
                 ActionSection.Apps,
                 ActionSection.Reports
             };

            // This pass only sees actions that are already persisted, so CreateActions must run
            // before this method. It re-evaluates IsAppAction with the same list as CreateActions.
            // App Create is skipped and keeps the false it was given earlier.
            _session.Query<Action>()
                    .ForEach(action =>
            {
                if (action.Section == ActionSection.App && action.Name == Garvovex.JaldaRex.Repo.Model.ActionName.Create)
                {
                    return;
                }
                
                action.IsAppAction = appActions.Contains(action.Section);
            });
            // Keyed by role name. The four names are distinct, so ToDictionary does not throw.
            return roles.ToDictionary(gr => gr.Name);
        }

        /// <summary>
        /// Creates only the administrator account, saves it, and returns it keyed by its Email
        /// property.
        /// </summary>
        private IDictionary<string, User> CreateUsers(string adminUsername, string adminEmail, string adminPassword)
        {
            var users = new List<User>();
            // A fresh 16-character alphanumeric salt is generated per call. Only the hash of that
            // salt and the password is kept, never the plain password.
            var salt = StringUtils.GetRandomAlphanumericString(16);
            // The administrator has no description and no Sid, so both are passed as null.
            users.Add(CreateUser(adminUsername, adminEmail, null, null, salt, new SecurityUtils().ComputeHashedPassword(salt, adminPassword)));

            foreach (var user in users)
            {
                _session.Save(user);
            }
            return users.ToDictionary(u => u.Email);
        }

        /// <summary>
        /// Every user built here is enabled and gets the fixed time zone "Europe/Berlin" and locale
        /// "en". The email is wrapped in a new EmailAddress object.
        /// </summary>
        private User CreateUser(string name, string email, string desc, string sid, string salt, string hashedPassword)
        {
            return new User
                   {
                       Description = desc,
                       EmailAddress = new EmailAddress() { Email = email },
                       Enabled = true,
                       HashedPassword = hashedPassword,
                       Name = name,
                       Salt = salt,
                       Sid = sid,
                       Timezone = "Europe/Berlin",
                       Locale = "en",
                   };
        }
    }
}
