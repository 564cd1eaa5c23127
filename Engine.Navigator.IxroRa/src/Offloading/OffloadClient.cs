using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Garvovex.Windows.COM;
using Garvovex.Windows.Win32;

namespace Garvovex.Offloading
{
    /// <summary>
    /// Starts out-of-process COM servers and finds the running ones.
    /// </summary>
    public static class OffloadClient
    {
        private const int PollMilliseconds = 250;
        private static readonly object StartLock = new object();

        /// <summary>
        /// Starts servers with startup code T.
        /// </summary>
        public static class WithStartupCode<T> where T : IComClientRemoteCode, new()
        {
            /// <summary>
            /// Runs the startup code, starts exePath with the parameters and waits until the
            /// process registers its active object for clsid, which is returned. The startup code
            /// runs in this process right before the start, so what it sets for the process (such
            /// as the error mode) is inherited by the server. Throws TimeoutException when no
            /// object is registered in time and InvalidOperationException when the process exits
            /// first.
            /// </summary>
            public static object Load(string exePath, string parameters, Guid clsid, int timeOutMilliseconds)
            {
                if (exePath == null) throw new ArgumentNullException(nameof(exePath));

                var server = new OffloadServer(exePath, parameters ?? "", clsid);
                Process process;
                lock (StartLock)
                {
                    new T().Execute(server);
                    process = Process.Start(new ProcessStartInfo(exePath, server.Parameters) { UseShellExecute = false });
                }

                if (process == null)
                    throw new InvalidOperationException(string.Format("Unable to start {0}", exePath));

                var stopwatch = Stopwatch.StartNew();
                using (process)
                {
                    while (true)
                    {
                        try
                        {
                            return COM.GetActiveObject(clsid);
                        }
                        catch (COMException)
                        {
                        }

                        if (process.HasExited)
                            throw new InvalidOperationException(string.Format("{0} exited with code {1} before registering {2:B}", exePath, process.ExitCode, clsid));

                        if (timeOutMilliseconds != Timeout.Infinite && stopwatch.ElapsedMilliseconds >= timeOutMilliseconds)
                            throw new TimeoutException(string.Format("{0} did not register {1:B} within {2} ms", exePath, clsid, timeOutMilliseconds));

                        Thread.Sleep(PollMilliseconds);
                    }
                }
            }
        }

        /// <summary>
        /// The objects of the running object table whose class id is clsid. A failure to read an
        /// entry is kept in strategyException (the last one) and the entry skipped.
        /// </summary>
        public static object[] GetActiveComObjects(Guid clsid, out Exception strategyException)
        {
            strategyException = null;
            var result = new List<object>();

            var table = NativeMethods.Ole32.GetRunningObjectTable(0);
            IEnumMoniker monikers;
            table.EnumRunning(out monikers);
            monikers.Reset();

            var moniker = new IMoniker[1];
            while (monikers.Next(1, moniker, IntPtr.Zero) == 0)
            {
                try
                {
                    Guid classId;
                    moniker[0].GetClassID(out classId);
                    object instance;
                    if (table.GetObject(moniker[0], out instance) != 0 || instance == null)
                        continue;

                    if (classId == clsid || HasClassId(instance, clsid))
                        result.Add(instance);
                }
                catch (Exception ex)
                {
                    strategyException = ex;
                }
            }

            return result.ToArray();
        }

        private static bool HasClassId(object instance, Guid clsid)
        {
            var persist = instance as IPersist;
            if (persist == null) return false;
            Guid classId;
            persist.GetClassID(out classId);
            return classId == clsid;
        }

        [ComImport, Guid("0000010c-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPersist
        {
            void GetClassID(out Guid pClassID);
        }

        private class OffloadServer : IOffloadServer
        {
            public OffloadServer(string exePath, string parameters, Guid classId)
            {
                ExePath = exePath;
                Parameters = parameters;
                ClassId = classId;
            }

            public string ExePath { get; }
            public string Parameters { get; }
            public Guid ClassId { get; }
        }
    }
}
