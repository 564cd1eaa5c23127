/*
 * Declares each known setting as a typed descriptor holding its key and default value. Registering
 * a descriptor also stores a JSON converter for its key, so a stored string value can be turned
 * into an object of the setting's type. HasKey and GetToObjectConverter read that registry. Static
 * initializers run in the order they are written, so ObjectConverterMap has to stay above the
 * descriptor fields; otherwise Register would write into a null map.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Garvovex.JaldaRex.Repo
{
    public static class Settings
    {
        /// <summary>
        /// Maps each registered key to a function that deserializes a JSON string into that
        /// setting's type, boxed as object.
        /// </summary>
        private static readonly Dictionary<string, Func<string, object>> ObjectConverterMap = new Dictionary<string, Func<string, object>>();

        public class SettingDescriptor<T>
        {
            public SettingDescriptor(string key, T defaultValue)
            {
                Key = key;
                DefaultValue = defaultValue;
            }

            public string Key { get; private set; }
            /// <summary>
            /// Exposes T at run time for callers that hold the descriptor without knowing its
            /// generic argument.
            /// </summary>
            public Type Type
            {
                get { return typeof(T); }
            }
            public T DefaultValue { get; private set; }
        }

        /// <summary>
        /// Each descriptor is built through Register, which also records the converter for its key.
        /// Creating a SettingDescriptor directly would leave the key unknown to HasKey.
        /// </summary>
        public static readonly SettingDescriptor<bool> AuthJaldaRexEnabled = Register("web-auth-jaldarex-enabled", true);
        public static readonly SettingDescriptor<bool> AuthWindowsEnabled = Register("web-auth-windows-enabled", true);
        public static readonly SettingDescriptor<bool> AuthJwtEnabled = Register("web-auth-jwt-enabled", false);
        public static readonly SettingDescriptor<bool> AuthGoogleOauthEnabled = Register("web-auth-google-oauth-enabled", false);
        public static readonly SettingDescriptor<string> AuthGoogleOauthClientId = Register("web-auth-google-oauth-client-id", "");
        public static readonly SettingDescriptor<string> AuthGoogleOauthClientSecret = Register("web-auth-google-oauth-client-secret", "");

        public static readonly SettingDescriptor<int> SchedulerEngineHeartbeatPeriod = Register("scheduler-engine-heartbeat-period", 5000);
        public static readonly SettingDescriptor<int> SchedulerEngineOfflineHeartbeatTimeout = Register("scheduler-engine-heartbeat-offline-timeout", 60000);
        public static readonly SettingDescriptor<int> SchedulerExecutionStuckHeartbeatTimeout = Register("scheduler-execution-heartbeat-stuck-timeout", 90000);
        public static readonly SettingDescriptor<int> SchedulerTaskPriorityDefault = Register("scheduler-task-priority-default", 500);
        public static readonly SettingDescriptor<int> SchedulerTaskMaxRetryDefault = Register("scheduler-task-maxretry-default", 3);
        public static readonly SettingDescriptor<int> SchedulerTaskWaitForRetryDefault = Register("scheduler-task-waitforretry-default", 0);

        public static readonly SettingDescriptor<string> NewsStandTitle = Register("newsstand-title", "NewsStand");
        public static readonly SettingDescriptor<string> NewsStandLogoId = Register("newsstand-logo-id", "");
        public static readonly SettingDescriptor<string> NewsStandStylePrimaryColor = Register("newsstand-style-primary-color", "#595959");
        public static readonly SettingDescriptor<string> NewsStandStyleLinkColor = Register("newsstand-style-link-color", "#52a2cc");
        public static readonly SettingDescriptor<string> NewsStandStyleBackgroundColor = Register("newsstand-style-background-color", "#ffffff");
        public static readonly SettingDescriptor<string> NewsStandStyleBackgroundColorSecondary = Register("newsstand-style-background-color-secondary", "#f5f5f5");

        private static SettingDescriptor<T> Register<T>(string key, T defaultValue)
        {
            var result = new SettingDescriptor<T>(key, defaultValue);
            // The converter parses JSON text. For example, "5000" becomes the int 5000, and "true"
            // becomes the bool true. Assigning through the indexer means a repeated key replaces
            // the earlier converter instead of throwing.
            ObjectConverterMap[key] = value => JsonConvert.DeserializeObject<T>(value);
            return result;
        }

        public static bool HasKey(string key)
        {
            return ObjectConverterMap.ContainsKey(key);
        }

        public static Func<string, object> GetToObjectConverter(string key)
        {
            if (HasKey(key))
            {
                return ObjectConverterMap[key];
            }
            // An unknown key raises a plain Exception that names the key, rather than returning
            // null.
            throw new Exception($"{key} is not a registered setting key");
        }
    }
}
