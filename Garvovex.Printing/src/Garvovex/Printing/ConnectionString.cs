using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Garvovex.Printing
{
    /// <summary>
    /// A "Key=Value;Key=Value" connection string. Keys compare without case and keep their first
    /// spelling and order; a value holding ';', '=', '"' or outer blanks is written in double quotes
    /// with inner quotes doubled. Navigator names the navigator that opens the connection and reads
    /// back in lower case, the form navigators are registered under.
    /// </summary>
    public abstract partial class ConnectionString
    {
        protected const string ParameterNavigator = "Navigator";
        protected const string ParameterIdentity = "Identity";

        private readonly List<KeyValuePair<string, string>> _parameters = new List<KeyValuePair<string, string>>();

        protected ConnectionString(string connectionString, bool checkValidity)
        {
            if (connectionString == null) throw new ArgumentNullException(nameof(connectionString));

            foreach (var parameter in Parse(connectionString))
                SetRaw(parameter.Key, parameter.Value);

            if (checkValidity)
                CheckValid();
        }

        public string Navigator
        {
            get { return Get<string>(ParameterNavigator)?.ToLowerInvariant(); }
        }

        /// <summary>
        /// The Windows-style account ("DOMAIN\user") the connection is opened as, when any.
        /// </summary>
        public string Identity
        {
            get { return Get<string>(ParameterIdentity); }
            protected set { Set(ParameterIdentity, value); }
        }

        /// <summary>
        /// True for "DOMAIN\user": two non-empty parts split by one backslash.
        /// </summary>
        public static bool IsValidIdentity(string identity)
        {
            if (string.IsNullOrEmpty(identity)) return false;
            var parts = identity.Split('\\');
            return parts.Length == 2 && parts.All(p => p.Trim().Length > 0);
        }

        /// <summary>
        /// Subclasses call this first and then check their own parameters.
        /// </summary>
        protected virtual void CheckValid()
        {
            if (string.IsNullOrEmpty(Navigator))
                throw new ArgumentNullException(ParameterNavigator, "Missing parameter");
        }

        public virtual Builder GetBuilder()
        {
            throw new NotSupportedException(string.Format("No builder for navigator {0}", Navigator));
        }

        /// <summary>
        /// The parameters sorted by key, so two strings naming the same connection in another
        /// order give the same id.
        /// </summary>
        public virtual string GetConnectionStringUniqueId()
        {
            return Format(_parameters.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase));
        }

        protected T Get<T>(string key)
        {
            return Get(key, default(T));
        }

        protected T Get<T>(string key, T defaultValue)
        {
            var index = IndexOf(key);
            if (index < 0) return defaultValue;

            var value = _parameters[index].Value;
            if (typeof(T) == typeof(string)) return (T)(object)value;
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }

        /// <summary>
        /// A null value removes the parameter.
        /// </summary>
        protected void Set<T>(string key, T value)
        {
            if (value == null)
            {
                var index = IndexOf(key);
                if (index >= 0) _parameters.RemoveAt(index);
                return;
            }

            var text = value as string ?? TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
            SetRaw(key, text);
        }

        /// <summary>
        /// The base class holds no secrets, so every format writes the same parameters; subclasses
        /// with secrets override this to write them per format.
        /// </summary>
        public virtual string ToString(ConnectionStringFormat format)
        {
            return Format(_parameters);
        }

        /// <summary>
        /// The Intermediate form, which holds no secret in plain text.
        /// </summary>
        public override string ToString()
        {
            return ToString(ConnectionStringFormat.Intermediate);
        }

        private string FormatParameters()
        {
            return Format(_parameters);
        }

        private int IndexOf(string key)
        {
            return _parameters.FindIndex(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        private void SetRaw(string key, string value)
        {
            var index = IndexOf(key);
            if (index >= 0)
                _parameters[index] = new KeyValuePair<string, string>(_parameters[index].Key, value);
            else
                _parameters.Add(new KeyValuePair<string, string>(key, value));
        }

        private static string Format(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            return string.Join(";", parameters.Select(p => p.Key + "=" + Quote(p.Value)));
        }

        private static string Quote(string value)
        {
            if (value.Length > 0 && value.IndexOfAny(new[] { ';', '=', '"' }) < 0 && value.Trim() == value)
                return value;
            return value.Length == 0 ? "\"\"" : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Reads the pairs of a connection string; a later pair with the same key wins.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, string>> Parse(string connectionString)
        {
            int position = 0;
            while (position < connectionString.Length)
            {
                var equals = connectionString.IndexOf('=', position);
                var semicolon = connectionString.IndexOf(';', position);
                if (equals < 0 || (semicolon >= 0 && semicolon < equals))
                {
                    var rest = (semicolon < 0 ? connectionString.Substring(position) : connectionString.Substring(position, semicolon - position)).Trim();
                    if (rest.Length > 0)
                        throw new FormatException(string.Format("Missing '=' after \"{0}\" in connection string", rest));
                    position = semicolon < 0 ? connectionString.Length : semicolon + 1;
                    continue;
                }

                var key = connectionString.Substring(position, equals - position).Trim();
                if (key.Length == 0)
                    throw new FormatException("Empty key in connection string");

                position = equals + 1;
                while (position < connectionString.Length && connectionString[position] == ' ') position++;

                string value;
                if (position < connectionString.Length && connectionString[position] == '"')
                {
                    var builder = new StringBuilder();
                    position++;
                    while (true)
                    {
                        if (position >= connectionString.Length)
                            throw new FormatException(string.Format("Unclosed quote in value of \"{0}\"", key));
                        var c = connectionString[position++];
                        if (c == '"')
                        {
                            if (position < connectionString.Length && connectionString[position] == '"')
                            {
                                builder.Append('"');
                                position++;
                                continue;
                            }
                            break;
                        }
                        builder.Append(c);
                    }
                    value = builder.ToString();
                    while (position < connectionString.Length && connectionString[position] == ' ') position++;
                    if (position < connectionString.Length && connectionString[position] != ';')
                        throw new FormatException(string.Format("Unexpected text after the quoted value of \"{0}\"", key));
                    position++;
                }
                else
                {
                    var end = connectionString.IndexOf(';', position);
                    if (end < 0) end = connectionString.Length;
                    value = connectionString.Substring(position, end - position).Trim();
                    position = end + 1;
                }

                yield return new KeyValuePair<string, string>(key, value);
            }
        }
    }
}
