/*
 * Finds an executable either in a given folder or in the folder of an installed Windows service's
 * binary, and runs it as a hidden child process whose output is written to the log. Any failed
 * check logs the message as fatal and throws InvalidOperationException instead of returning null,
 * so the path a resolve method returns existed when it was checked. The only state kept between
 * calls is the compiled regex used to pull the executable path out of a service's registry command
 * line.
 */
using NPLogging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Garvovex.JaldaRex.Common.Utils
{
    public class ProcessUtils
    {
        /// <summary>
        /// The greedy .+ backtracks to the last ".exe", and an optional leading quote is skipped,
        /// so the ImagePath "\"C:\Svc\svc.exe\" -run" yields C:\Svc\svc.exe; IgnoreCase also
        /// matches ".EXE".
        /// </summary>
        private readonly Regex _exeRegex = new Regex("^(?:\")?(?<exe>.+\\.exe)(?:\")?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private const string Imagepath = "ImagePath";
        /// <summary>
        /// Combines folder and file name and returns the result only if the file exists.
        /// </summary>
        public string ResolveExePath(NPLog log, string folder, string exeName)
        {
            string exePath = Path.Combine(folder, exeName);
            if (!File.Exists(exePath))
            {
                string errMsg = string.Format("Invalid executable path {0}", exePath);
                log.Fatal(errMsg);
                throw new InvalidOperationException(errMsg);
            }
            return exePath;
        }

        public string ResolveExePathFromServiceRegistryKey(NPLog log, string serviceNamePrefix, string exeName)
        {
            // Opens the services root under HKLM read-only; a null result means the key is absent.
            var servicesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services", false);
            if (servicesKey == null)
            {
                string errMsg = string.Format("The services registry key could not be found on the local machine");
                log.Fatal(errMsg);
                throw new InvalidOperationException(errMsg);
            }

            // Takes the first subkey whose name starts with the prefix, ignoring case; when
            // several services match, the order returned by GetSubKeyNames decides which one wins.
            var serviceKeyName = servicesKey.GetSubKeyNames().FirstOrDefault(k => k.StartsWith(string.Format("{0}", serviceNamePrefix), StringComparison.InvariantCultureIgnoreCase));
            if (string.IsNullOrEmpty(serviceKeyName))
            {
                string errMsg = string.Format("The registry key for service {0} could not be found on the local machine", serviceNamePrefix);
                log.Fatal(errMsg);
                throw new InvalidOperationException(errMsg);
            }
            var procKey = servicesKey.OpenSubKey(serviceKeyName, false);
            // RegistryValueOptions.None lets GetValue expand environment variables in expandable
            // strings, and the "as string" cast turns a value that is not a string into null,
            // which the check below reports.
            var installPath = procKey.GetValue(Imagepath, null, Microsoft.Win32.RegistryValueOptions.None) as string;
            if (string.IsNullOrEmpty(installPath))
            {
                string errMsg = string.Format("The value of {0} of the registry key for service {1} returned a null value", Imagepath, serviceNamePrefix);
                log.Fatal(errMsg);
                throw new InvalidOperationException(errMsg);
            }
            log.DebugFormat("Registry key for services starting with {0} found. Installation path: {1}", serviceNamePrefix, installPath);
            // On a failed match the group value is an empty string, so both conditions are checked
            // before the path is used.
            Match match = _exeRegex.Match(installPath);
            String servicePath = match.Groups["exe"].Value;

            if (!match.Success || string.IsNullOrEmpty(servicePath))
            {
                string errMsg = string.Format("Invalid executable path in registry value {0}", installPath);
                log.Fatal(errMsg);
                throw new InvalidOperationException(errMsg);
            }
            // The requested executable is looked up in the service binary's directory, not the
            // service executable itself.
            string exePath = Path.Combine(Path.GetDirectoryName(servicePath), exeName);
            if (!File.Exists(exePath))
            {
                string errMsg = string.Format("Invalid executable path {0}", exePath);
                log.Fatal(errMsg);
                throw new InvalidOperationException(errMsg);
            }
            return exePath;
        }

        public bool LaunchProcessWithThrowException(NPLog log, string exePath, string exeArgs, Dictionary<string, string> envVariables = null, int timeoutMsec = int.MaxValue)
        {
            // Strips one surrounding pair of double quotes from the arguments: "\"-a -b\"" becomes
            // "-a -b", a single quote character is left unchanged, and null becomes an empty
            // string.
            exeArgs = exeArgs != null ? (exeArgs.Length > 1 && exeArgs[0] == '\"' && exeArgs[exeArgs.Length - 1] == '\"' ? exeArgs.Substring(1, exeArgs.Length - 2) : exeArgs) : string.Empty;
            var fi = new FileInfo(exePath);
            if (!fi.Exists)
            {
                string errMsg = string.Format("The executable could not be found at {0}", exePath);
                log.Fatal(errMsg);
                throw new InvalidOperationException(errMsg);
            }
            // UseShellExecute must be false for output redirection and for EnvironmentVariables to
            // apply; "." makes the working directory the host process's current directory.
            var psi = new ProcessStartInfo(exePath, exeArgs)
            {
                WorkingDirectory = ".",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardErrorEncoding = Encoding.UTF8,
                StandardOutputEncoding = Encoding.UTF8,
                CreateNoWindow = true
            };
            // The given variables overlay the inherited environment, replacing existing keys with
            // the same name.
            if (envVariables != null)
            {
                foreach (var kvp in envVariables)
                {
                    psi.EnvironmentVariables[kvp.Key] = kvp.Value;
                }
            }

            using (var process = new Process { EnableRaisingEvents = true, StartInfo = psi })
            {
                // Lines from stderr are logged as errors and lines from stdout as debug; empty
                // lines and the null that marks the end of a stream are skipped.
                DataReceivedEventHandler errorHandler = (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        log.ErrorFormat("Process {0}: {1}", exePath, e.Data);
                    }
                };
                DataReceivedEventHandler outputHandler = (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        log.DebugFormat("Process {0}: {1}", exePath, e.Data);
                    }
                };
                process.ErrorDataReceived += errorHandler;
                process.OutputDataReceived += outputHandler;
                bool exited;
                try
                {
                    // Asynchronous reading can begin only after Start; with the default
                    // int.MaxValue timeout the wait lasts about 24.8 days.
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    exited = process.WaitForExit(timeoutMsec);
                }
                finally
                {
                    // Runs whether or not the wait completed, detaching the handlers and stopping
                    // the reads before Close releases the process resources.
                    process.ErrorDataReceived -= errorHandler;
                    process.OutputDataReceived -= outputHandler;
                    process.CancelErrorRead();
                    process.CancelOutputRead();
                    process.Close();
                }
                // Only a timeout produces an error here; the exit code is not read, so a process
                // that exits with any code inside the timeout returns true.
                if (!exited)
                {
                    string errMsg = string.Format("The process {0} failed.", exePath);
                    log.Error(errMsg);
                    throw new InvalidOperationException(errMsg);
                }
                return true;
            }
        }
    }
}
