/*
 * Starts and stops one external web-render executable and finds copies of it that are already
 * running. StartRenderProcess and ShutDownWebRenderProcess share the single _webrenderProcess
 * field under _lock, so a start cannot interleave with a kill. A start while the earlier process
 * is still alive returns true without launching another. The child's standard output and error are
 * read asynchronously, with output lines logged at debug level and error lines at error level.
 */
using Garvovex.JaldaRex.Common.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    public sealed class DriverManager
    {
        private readonly NPLog _log = NPLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly object _lock = new object();
        /// <summary>
        /// Keeps the last process started, even after it exits; HasExited is checked before it is
        /// treated as running.
        /// </summary>
        private Process _webrenderProcess;

        public bool StartRenderProcess(string exePath, string exeParams)
        {
            lock (_lock)
            {
                // The value "remote" means no local process is wanted; the call reports success
                // without touching the file system.
                if (exePath == "remote") return true;
                if (_webrenderProcess != null && !_webrenderProcess.HasExited) return true;
                var executableFileInfo = new System.IO.FileInfo(exePath);
                if (!executableFileInfo.Exists)
                {
                    _log.ErrorFormat("The webrender executable could not be found at {0}", exePath);
                    throw new InvalidProgramException("The webrender process could not be started");
                }
                // UseShellExecute must be false for the output redirection below to be allowed.
                // The working directory is the executable's folder, or "." when DirectoryName is
                // null.
                var startInfo = new ProcessStartInfo(exePath, exeParams)
                    {
                        Arguments = exeParams,
                        WorkingDirectory = executableFileInfo.DirectoryName ?? ".",
                        UseShellExecute = false,
                        FileName = exePath
                    };

                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;

                startInfo.StandardErrorEncoding = Encoding.UTF8;
                startInfo.StandardOutputEncoding = Encoding.UTF8;

                // EnableRaisingEvents lets the process raise its Exited event; the output and
                // error lines reach the handlers below only once the asynchronous reads are
                // started after Start.
                _webrenderProcess = new Process
                    {
                        EnableRaisingEvents = true,
                        StartInfo = startInfo
                    };

                _webrenderProcess.ErrorDataReceived += (sender, e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data)) _log.ErrorFormat("webRenderer: {0}", e.Data);
                };

                _webrenderProcess.OutputDataReceived += (sender, e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data)) _log.DebugFormat("webRenderer: {0}", e.Data);
                };

                var result = _webrenderProcess.Start();
                // The asynchronous reads may begin only after Start. Lines then arrive on pool
                // threads through the two handlers above.
                _webrenderProcess.BeginOutputReadLine();
                _webrenderProcess.BeginErrorReadLine();
                return result;
            }
        }

        /// <summary>
        /// Kills the process and then waits for it to exit, bounded by the timeout. For example,
        /// the default of 15 seconds becomes 15000 ms, and a negative value is clamped to 0. An
        /// error from Kill or WaitForExit is logged, not thrown.
        /// </summary>
        public void ShutDownWebRenderProcess(double secondsTimeout = 15)
        {
            lock (_lock)
            {
                if (_webrenderProcess != null && !_webrenderProcess.HasExited)
                {
                    try
                    {
                        _webrenderProcess.Kill();
                        _webrenderProcess.WaitForExit((int)Math.Max(0, TimeSpan.FromSeconds(secondsTimeout).TotalMilliseconds));
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Error Stopping the WebRenderer Process", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up processes by the file name without its extension, so "render.exe" becomes
        /// "render". A process is kept only if one of its loaded modules has the full exePath,
        /// compared ignoring case. A process is added once for each module that matches. Any
        /// exception ends the search, and the processes found up to then are returned.
        /// </summary>
        public List<Process> FindLiveWebRenderProcesses(string exePath)
        {
            var retval = new List<Process>();
            try
            {
                var processName = Path.GetFileNameWithoutExtension(exePath);
                var pcsArray = Process.GetProcessesByName(processName);

                foreach (var s in pcsArray)
                {
                    foreach (var processModule in s.Modules.Cast<ProcessModule>().Where(processModule => string.Compare(exePath, processModule.FileName, StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        retval.Add(s);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error webrender status check.." + ex);
            }

            return retval;
        }
    }
}
