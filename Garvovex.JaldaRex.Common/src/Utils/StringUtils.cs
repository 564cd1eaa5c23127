using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Garvovex.JaldaRex.Common.Utils
{
    public static class StringUtils
    {
        private const string Alphanumeric = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// A random string of letters and digits drawn from a cryptographic random source.
        /// </summary>
        public static string GetRandomAlphanumericString(int length)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            var sb = new StringBuilder(length);
            foreach (var b in bytes)
            {
                sb.Append(Alphanumeric[b % Alphanumeric.Length]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Puts an underscore before each capital that starts a new word: "PublishReportTask"
        /// becomes "Publish_Report_Task", "UserSID" stays "User_SID".
        /// </summary>
        public static string ToUnderscoreSeparated(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var sb = new StringBuilder(value.Length + 8);
            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];
                if (i > 0 && char.IsUpper(c) && value[i - 1] != '_' &&
                    (char.IsLower(value[i - 1]) || char.IsDigit(value[i - 1]) ||
                     (i + 1 < value.Length && char.IsLower(value[i + 1]))))
                {
                    sb.Append('_');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public static string ToLowerInvariantString(this Enum value)
        {
            return value.ToString().ToLowerInvariant();
        }
    }

    public static class DownloadUtils
    {
        /// <summary>
        /// Replaces the characters that a file name or a Content-Disposition header cannot hold.
        /// </summary>
        public static string NormalizeFileNameForDownload(this string fileName)
        {
            if (fileName == null)
            {
                return null;
            }
            var invalid = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(fileName.Length);
            foreach (var c in fileName)
            {
                sb.Append(Array.IndexOf(invalid, c) >= 0 || c == '"' || c == ';' || c == ',' || char.IsControl(c) ? '_' : c);
            }
            return sb.ToString();
        }
    }
}
