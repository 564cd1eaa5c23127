/*
 * Reads and writes named settings, stored as JSON text in Setting rows, through an NHibernate
 * session. GetAll and Save check the Settings view or edit permission. GetAll turns each stored
 * value into an object with the converter registered for its name and drops names that are not
 * registered. Save runs every injected validator first and throws before it touches the session if
 * any of them reported an error. Get and Set work on a typed descriptor and share an in-memory
 * cache keyed by setting name, which Save empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Linq;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class SettingsService : BaseService, ISettingsService
    {
        /// <summary>
        /// Carries the validator messages twice: joined with "; " in the exception message, and as
        /// the Errors list.
        /// </summary>
        public class SaveException : ServiceException
        {
            public SaveException(List<string> errors)
                : base("Cannot save settings: " + string.Join("; ", errors), ServiceExceptionCode.GenericError)
            {
                Errors = errors;
            }

            public List<string> Errors { get; private set; }
        }

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(SettingsService));
        /// <summary>
        /// Per-instance cache of typed values by setting key, filled by Get and Set and emptied in
        /// full by Save.
        /// </summary>
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();
        private readonly IAuthorizationService _authorizationService;
        private readonly IEnumerable<ISettingsValidator> _validators;

        public SettingsService(ISessionManager sessionManager, IAuthorizationService authorizationService, IEnumerable<ISettingsValidator> validators) : base(sessionManager)
        {
            _authorizationService = authorizationService;
            _validators = validators;
        }

        public Dictionary<string, object> GetAll()
        {
            return GetAll(null);
        }

        public Dictionary<string, object> GetAll(string prefix)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.View);

            var session = GetSession();
            var settingsQuery = session.Query<Setting>();

            if (!string.IsNullOrEmpty(prefix))
            {
                var p = prefix.Trim();
                // The prefix is made to end in a hyphen, so "web-auth" and "web-auth-" both match
                // "web-auth-windows-enabled" but not a name such as "web-authx".
                if (!p.EndsWith("-")) p = p + '-';

                settingsQuery = settingsQuery.Where(s => s.Name.StartsWith(p));

            }


            // Registered-key filtering runs in memory after the rows are loaded; ToDictionary
            // throws if two rows share a name.
            var settings = settingsQuery.ToList()
                .Where(it => Settings.HasKey(it.Name))
                .ToDictionary(it => it.Name,
                              it => Settings.GetToObjectConverter(it.Name)(it.Value));

            return settings;
        }

        public void Save(Dictionary<string, object> settings)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);

            var errors = new List<string>();
            // A null validator collection skips validation; each validator appends to the shared
            // list instead of throwing, so all messages are gathered.
            if (_validators != null)
            {
                foreach (var validator in _validators)
                {
                    validator.Validate(settings, errors);
                }
            }

            if (!errors.IsEmpty())
            {
                var ex = new SaveException(errors);
                _log.Error("Cannot save settings", ex);
                throw ex;
            }

            var session = GetSession();



            foreach (var setting in settings)
            {

                // An unregistered key is logged and skipped; the rest of the batch is still saved.
                if (!Settings.HasKey(setting.Key))
                {
                    _log.ErrorFormat("Key {0} is not a registered setting. It won't be saved.", setting.Key);
                    continue;
                }

                // Upsert by name: a missing row is created, and an existing row has its JSON value
                // replaced.
                var settingObj = session.Query<Setting>().FirstOrDefault(s => s.Name == setting.Key);

                if (settingObj == null)
                {
                    settingObj = new Setting();
                    settingObj.Name = setting.Key;
                    settingObj.Value = JsonConvert.SerializeObject(setting.Value);

                    session.Save(settingObj);
                }
                else
                {
                    settingObj.Value = JsonConvert.SerializeObject(setting.Value);
                }
            }
            
            // The whole cache is dropped, so the next Get calls reread the values just written.
            _cache.Clear();

        }

        public void Set<T>(Settings.SettingDescriptor<T> setting, T value)
        {
            var session = GetSession();
            var serValue = JsonConvert.SerializeObject(value);

            var settingObj = session.Query<Setting>().FirstOrDefault(s => s.Name == setting.Key);
            if (settingObj == null)
            {
                settingObj = new Setting { Name = setting.Key, Value = serValue };
                session.Save(settingObj);
            }
            else
            {
                settingObj.Value = serValue;
            }

            // The typed value is cached, not the JSON string, so a following Get returns it
            // without a query.
            _cache[setting.Key] = value;
        }

        public T Get<T>(Settings.SettingDescriptor<T> setting)
        {
            if (_cache.ContainsKey(setting.Key))
            {
                // The cast only succeeds if the cached object was stored for a compatible T.
                return (T)_cache[setting.Key];
            }

            var session = GetSession();

            var settingObj = session.Query<Setting>().FirstOrDefault(s => s.Name == setting.Key);

            T value;
            if (settingObj == null)
            {
                // A missing row yields the descriptor default, which is cached as well and
                // returned until Set or Save changes the cache.
                value = setting.DefaultValue;
            }
            else
            {
                value = JsonConvert.DeserializeObject<T>(settingObj.Value);
            }

            _cache[setting.Key] = value;
            return value;
        }
    }
}
