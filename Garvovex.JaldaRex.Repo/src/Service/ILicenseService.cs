/*
 * Exposes the current license state: key, holder, expiry and the maximum numbers of users,
 * developers and engines. Activation works either offline, from license-file content, or online,
 * from a serial and control number, and the current counts can be read next to the Max limits.
 */
using System;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ILicenseService
    {
        bool IsLicensed { get; }
        string LicenseKey { get; }
        string UserName { get; }
        string Organization { get; }
        string LefFile { get; }
        int MaxUsers { get; }
        int MaxDevelopers { get; }
        int MaxEngines { get; }
        DateTime ProductLevelDate { get; }
        bool IsExpired { get; }
        /// <summary>
        /// DbCheckPeriod is the only member here with a setter.
        /// </summary>
        TimeSpan DbCheckPeriod { get; set; }

        License ActivateOffline(string lefContent, string organization, string userName);
        License ActivateOnline(string serial, int controlNumber, string organization, string userName);
        License UpdateLicense();
        int GetCurrentUsersCount();
        int GetCurrentDevelopersCount();
        int GetCurrentEnginesCount();
        bool CanSchedulerRun();
        LicenseService Get();
        void Delete();
    }
}
