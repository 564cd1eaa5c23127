/*
 * Holds license details: the key and owner, the licensed and expired flags, and the maximum and
 * current counts of users, developers and engines.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class License
    {
        public string LicenseKey { get; set; }
        public int? ControlNumber { get; set; }
        public string UserName { get; set; }
        public string Organization { get; set; }
        public string LefFile { get; set; }
        public bool IsLicensed { get; set; }
        public bool IsExpired { get; set; }
        public int MaxUsers { get; set; }
        public int MaxDevelopers { get; set; }
        public int MaxEngines { get; set; }
        /// <summary>
        /// Despite their Get prefix, these three counts are plain settable properties with no logic
        /// of their own.
        /// </summary>
        public int GetCurrentUsersCount { get; set; }
        public int GetCurrentDevelopersCount { get; set; }
        public int GetCurrentEnginesCount { get; set; }
    }
}
