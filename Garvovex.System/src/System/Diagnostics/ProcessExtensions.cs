/*
 * Extends Process with Win32-backed queries for the executable path, processor time, start time
 * and cycle count, with exit-tolerant variants of HasExited, WaitForExit and Kill, and with
 * CPU-usage sampling. The accessors return null instead of throwing once the process has exited,
 * and the CPU sampler relies on them. The sampler keeps a per-process history of (clock, processor
 * time) points in a shared concurrent dictionary, so successive calls can measure against earlier
 * samples. It drops entries for processes that no longer run and prunes history to a ten-second
 * window. Clock source and sampling periods are fixed once, in the static constructor.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using Garvovex;
using Garvovex.Linq;
using Garvovex.Windows;
using Garvovex.Windows.Win32;

namespace System.Diagnostics
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// Default calculation interval for the public overload, and in total mode the maximum age
        /// of a cached point that may stand in for an unreadable processor time.
        /// </summary>
        public static readonly TimeSpan LargeSamplingPeriod = TimeSpan.FromMilliseconds(100.0);
        private static readonly TimeSpan SmallSamplingPeriod = TimeSpan.FromMilliseconds(50.0);

        /// <summary>
        /// Points older than this, measured from the newest point, are dropped when the history is
        /// rewritten.
        /// </summary>
        private static readonly TimeSpan HistoryPeriod = TimeSpan.FromMilliseconds(10000.0);

        /// <summary>
        /// Immediately invoked factory that starts a Stopwatch once and returns a closure reading
        /// it, so every point shares one monotonic origin.
        /// </summary>
        private static readonly Func<TimeSpan> GetElapsed = new Func<Func<TimeSpan>>(() =>
        {
            var timer = Stopwatch.StartNew();

            return (() => timer.Elapsed);
        })();

        /// <summary>
        /// Per-process history: StartTicks is the process start in UTC ticks, and TimePoints is
        /// shared between callers and is only touched under a lock on the list itself.
        /// </summary>
        private class ProcessCpuInfo
        {
            public long StartTicks;

            public class Times
            {
                public readonly TimeSpan ElapsedTime;

                public readonly TimeSpan ProcessorTime;

                public Times(TimeSpan elapsedTime, TimeSpan processorTime)
                {
                    ProcessorTime = processorTime;
                    ElapsedTime = elapsedTime;
                }
            }

            public readonly List<Times> TimePoints = new List<Times>();
        }

        /// <summary>
        /// Keyed by process Id; stale Ids are purged on each non-null sampling call.
        /// </summary>
        private static readonly ConcurrentDictionary<int, ProcessCpuInfo> ProcessCpuInfos = new ConcurrentDictionary<int, ProcessCpuInfo>();
        static ProcessExtensions()
        {
            // Without a high-resolution Stopwatch, the periods double and the clock falls back to
            // wall-clock UTC ticks.
            if (Stopwatch.IsHighResolution)
                return;
            LargeSamplingPeriod = TimeSpan.FromMilliseconds(200.0);
            SmallSamplingPeriod = TimeSpan.FromMilliseconds(100.0);
            GetElapsed = (() => TimeSpan.FromTicks(DateTime.UtcNow.Ticks));
        }

        public static string GetMainModuleFilename(this Process @this)
        {
            Version version = Environment.OSVersion.Version;

            // Version 6 and above: ask for the Win32 path, growing the buffer by 1024 characters
            // per attempt while the last error is 0 or 122; any other error throws.
            if (version.Major >= 6)
            {
                var bufferSize = 0;
                do
                {
                    bufferSize += 1024;
                    StringBuilder buffer = new StringBuilder(bufferSize);

                    if (NativeMethods.QueryFullProcessImageName(@this.Handle,
                        QueryFullProcessImageNameFlags.ProcessNameWin32, buffer, ref bufferSize))
                    {
                        return buffer.ToString();
                    }
                } while (Marshal.GetLastWin32Error() == 0 || Marshal.GetLastWin32Error() == 122);

                throw new Win32Exception();
            }

            // Version 5.1 and later 5.x: this call yields a device path, which is mapped back to a
            // drive letter.
            if (version.Major == 5 && version.Minor >= 1)
            {
                var bufferSize = 0;
                do
                {
                    bufferSize += 1024;
                    StringBuilder buffer = new StringBuilder(bufferSize);

                    var len = NativeMethods.GetProcessImageFileName(@this.Handle, buffer, bufferSize);

                    if (len > 0)
                    {
                        var path = buffer.ToString();

                        // Pairs each drive with its QueryDosDevice target and takes the first
                        // whose target prefixes the path. For example, if "C:" maps to
                        // "\Device\HarddiskVolume2", then "\Device\HarddiskVolume2\Windows\a.exe"
                        // becomes "C:\" + "Windows\a.exe".
                        var di = DriveInfo.GetDrives()
                            .Select(driveInfo =>
                            {
                                var dosPath = new StringBuilder(1024);

                                // QueryDosDevice wants "C:" rather than the root "C:\".
                                var driveName = driveInfo.Name
                                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                                var str = NativeMethods.QueryDosDevice(driveName, dosPath, 1024) > 0
                                    ? dosPath.ToString()
                                    : null;

                                return str != null ? new {di = driveInfo, dosPath = str} : null;
                            })
                            .FirstOrDefault(driveInfo =>
                                driveInfo != null && path.StartsWith(driveInfo.dosPath));

                        // No drive matched, so the raw device path is returned.
                        if (di == null)
                            return path;

                        // di.Name keeps its trailing separator, so leading separators are trimmed
                        // from the remainder to avoid doubling them.
                        path = di.di.Name + path.Substring(di.dosPath.Length)
                                   .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                        return path;
                    }
                } while (Marshal.GetLastWin32Error() == 122);

                throw new Win32Exception();
            }

            // Older systems fall back to the managed MainModule lookup.
            return @this.MainModule.FileName;
        }

        public static TimeSpan? GetTotalProcessorTime(this Process @this)
        {
            try
            {
                return @this.TotalProcessorTime;
            }
            catch (InvalidOperationException)
            {
                // WaitForExit(0) tells an exited process apart from other failures; only the
                // exited case becomes null, and everything else is rethrown.
                if (@this.WaitForExit(0))
                    return null;

                throw;
            }
        }

        public static DateTime? GetStartTime(this Process @this)
        {
            try
            {
                return @this.StartTime;
            }
            catch (InvalidOperationException)
            {
                if (@this.WaitForExit(0))
                    return null;

                throw;
            }
        }

        /// <summary>
        /// Also null when QueryProcessCycleTime reports failure.
        /// </summary>
        public static ulong? GetCycles(this Process @this)
        {
            try
            {
                ulong cycles;

                if (NativeMethods.Kernel32.QueryProcessCycleTime(@this.Handle, out cycles))
                    return cycles;

                return null;
            }
            catch (InvalidOperationException)
            {
                if (@this.WaitForExit(0))
                    return null;
                throw;
            }
        }

        public static double? GetCpuUsageSinceLastCall(this Process @this, TimeSpan calculationInterval, double? cpuUsageAverageObjective = null)
            => GetCpuUsageSinceLastCall(@this, false, calculationInterval, cpuUsageAverageObjective ?? 1.0);

        public static double? GetCpuUsageSinceLastCall(this Process @this, bool total = false)
            => GetCpuUsageSinceLastCall(@this, total, LargeSamplingPeriod, 1.0);

        private static double? GetCpuUsageSinceLastCall(Process @this, bool total, TimeSpan calculationInterval, double cpuUsageAverageObjective)
        {
            if (@this == null)
                return null;

            TimeSpan smallSamplingPeriod;

            // An interval of at most SmallSamplingPeriod/0.8 is too short to hold a window. With
            // the 50 ms default, any interval up to 62.5 ms becomes 50 ms, and the minimum point
            // age becomes 40 ms.
            if (SmallSamplingPeriod.Ticks / 0.8 >= calculationInterval.Ticks)
            {
                smallSamplingPeriod = TimeSpan.FromTicks((long)(SmallSamplingPeriod.Ticks * 0.8));

                calculationInterval = SmallSamplingPeriod;
            }
            else
            {
                smallSamplingPeriod = SmallSamplingPeriod;
            }

            // Clamps the objective into [0, 1].
            cpuUsageAverageObjective = Math.Max(Math.Min(cpuUsageAverageObjective, 1.0), 0.0);

            // Tracked Ids with no running process.
            var except = from entry in ProcessCpuInfos.Keys.Except(Process.GetProcesses().SelectAndDisposeSource(p => p.Id, true)) select entry;

            ProcessCpuInfo pci = null;

            foreach (var entry in except)
            {
                // If the caller's own process is among the vanished, its removed history is kept
                // in pci and still used for this call.
                if (entry == @this.Id)
                    ProcessCpuInfos.TryRemove(entry, out pci);
                else
                {
                    ProcessCpuInfo tmp;
                    ProcessCpuInfos.TryRemove(entry, out tmp);
                }
            }

            // The first call for a process seeds one point. The factory yields null if the start
            // time or processor time is unreadable.
            var processCpuInfo = pci ?? ProcessCpuInfos.GetOrAdd(@this.Id, key =>
            {
                var startTime = @this.GetStartTime();
                if (startTime == null)
                    return null;

                var item = new ProcessCpuInfo {StartTicks = startTime.Value.ToUniversalTime().Ticks};

                var tpt = @this.GetTotalProcessorTime();
                if (tpt == null)
                    return null;

                item.TimePoints.Add(new ProcessCpuInfo.Times(GetElapsed(), tpt.Value));

                return item;
            });

            if (processCpuInfo == null)
                return null;

            // Lifetime average: processor time divided by core count and by wall ticks since
            // start. For example, 2 s of CPU on 4 cores over 1 s of life gives 0.5.
            if (total)
            {
                var processorTime = @this.GetTotalProcessorTime();
                var nowTicks = DateTime.UtcNow.Ticks;

                // The process is unreadable, probably exited. The latest cached point is used if
                // it is no older than LargeSamplingPeriod, and "now" is moved back by its age.
                if (processorTime == null)
                {
                    ProcessCpuInfo.Times lastTimePoint;
                    lock (processCpuInfo.TimePoints)
                    {
                        lastTimePoint = processCpuInfo.TimePoints.Last();
                    }

                    var age = GetElapsed() - lastTimePoint.ElapsedTime;
                    if (age > LargeSamplingPeriod)
                        return null;

                    processorTime = lastTimePoint.ProcessorTime;
                    nowTicks = DateTime.UtcNow.Ticks - age.Ticks;
                }

                return processorTime.Value.Ticks / (double) Environment.ProcessorCount / (nowTicks - processCpuInfo.StartTicks);
            }

            List<ProcessCpuInfo.Times> timePoints;
            lock (processCpuInfo.TimePoints)
            {
                // Works on a private copy so sampling does not hold the lock.
                timePoints = new List<ProcessCpuInfo.Times>(processCpuInfo.TimePoints);
            }

            var startElapsed = GetElapsed();

            double?[] usages;
            double? fUsage;

            // Busy-samples. The loop leaves only when processor time becomes unreadable (returning
            // null) or when more than calculationInterval has passed since startElapsed with at
            // least one usage computed, so a successful call blocks at least that long.
            for (;;)
            {
                var currentProcessorTime = @this.GetTotalProcessorTime();
                var currentElapsedTime = GetElapsed();

                if (currentProcessorTime == null)
                    return null;

                timePoints.Add(new ProcessCpuInfo.Times(currentElapsedTime, currentProcessorTime.Value));

                // A point is eligible if its age is above smallSamplingPeriod and at most
                // calculationInterval.
                var eligTps = timePoints.Where(mp => currentElapsedTime > mp.ElapsedTime &&
                                                     (currentElapsedTime - mp.ElapsedTime) <=
                                                     calculationInterval &&
                                                     (currentElapsedTime - mp.ElapsedTime) >
                                                     smallSamplingPeriod).ToArray();

                // This is also true when nothing is eligible, because All holds on an empty set.
                if (eligTps.Select(pt => pt.ProcessorTime).Distinct()
                    .All(pt => pt == currentProcessorTime)) // all times entries are equals
                {
                    // Falls back to the most recent point with lower processor time, if any, so
                    // idle stretches still produce a usage.
                    var mp = timePoints.Where(tp => tp.ProcessorTime < currentProcessorTime)
                        .DefaultIfEmpty(default(ProcessCpuInfo.Times)).Aggregate((tpa, tpb) => tpa.ElapsedTime > tpb.ElapsedTime ? tpa : tpb);

                    if (mp != null)
                        eligTps = new[] {mp};
                }

                // Usage per point is CPU delta divided by cores and by elapsed delta. For example,
                // 80 ms of CPU over 100 ms on 4 cores gives 0.2.
                usages = eligTps.Select(mp => (double?) (((currentProcessorTime.Value - mp.ProcessorTime).Ticks / (double) Environment.ProcessorCount) /
                                                         (currentElapsedTime - mp.ElapsedTime).Ticks))
                    .ToArray();

                // The first usage not above the objective, or null if none qualifies.
                fUsage = usages.FirstOrDefault(r => r <= cpuUsageAverageObjective);

                if (usages.Any())
                {
                    if (currentElapsedTime - startElapsed <= smallSamplingPeriod &&
                        fUsage != null && fUsage.Value <= cpuUsageAverageObjective)
                        continue;

                    if (currentElapsedTime - startElapsed > calculationInterval)
                        break;
                }
            }

            lock (processCpuInfo.TimePoints)
            {
                // Merges the local samples with any points other callers stored meanwhile; Union
                // compares by reference here.
                var values = timePoints.Union(processCpuInfo.TimePoints).ToArray();
                var maxElapsed = values.Max(t => t.ElapsedTime);

                // Walks points from highest processor time and keeps each only if its processor
                // time differs from the last kept point and it is strictly older. This leaves a
                // chain that strictly increases in both time and CPU, which is then cut to
                // HistoryPeriod and stored in ascending order.
                var tpv = values.OrderByDescending(t => t.ProcessorTime).ThenByDescending(t => t.ElapsedTime)
                    .Aggregate(new List<ProcessCpuInfo.Times>(), (aa, bb) =>
                    {
                        var a = aa.LastOrDefault();
                        if (a != null && (a.ProcessorTime == bb.ProcessorTime || a.ElapsedTime <= bb.ElapsedTime))
                            return aa;

                        aa.Add(bb);

                        return aa;
                    }).TakeWhile(tp => maxElapsed - tp.ElapsedTime < HistoryPeriod)
                    .OrderBy(t => t.ProcessorTime);

                processCpuInfo.TimePoints.Clear();
                processCpuInfo.TimePoints.AddRange(tpv);
            }

            // If no usage met the objective, the first computed usage is returned.
            return fUsage ?? usages.FirstOrDefault();
        }

        /// <summary>
        /// If HasExited throws, the process is reopened by Id. If that also fails, the process
        /// counts as exited.
        /// </summary>
        public static bool GetHasExitedEx(this Process @this)
        {
            try
            {
                return @this.HasExited;
            }
            catch
            {
                try
                {
                    using (var process = Process.GetProcessById(@this.Id, @this.MachineName))
                    {
                        return process.HasExited;
                    }
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Same fallback as GetHasExitedEx. A process that cannot be reopened counts as exited, so
        /// the call returns true.
        /// </summary>
        public static bool WaitForExitEx(this Process @this, int milliseconds)
        {
            try
            {
                return @this.WaitForExit(milliseconds);
            }
            catch
            {
                try
                {
                    using (var process = Process.GetProcessById(@this.Id, @this.MachineName))
                    {
                        return process.WaitForExit(milliseconds);
                    }
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// With the flag set, InvalidOperationException is swallowed by the helper, and a
        /// Win32Exception is rethrown only if the process still appears to be running.
        /// </summary>
        public static void Kill(this Process process, bool ignoreUnexistingProcess)
        {
            if (ignoreUnexistingProcess)
            {
                try
                {
                    ExceptionExtensions.SwallowExceptions<InvalidOperationException>(process.Kill, true);
                }
                catch (Win32Exception)
                {
                    if (!process.GetHasExitedEx())
                        throw;
                }
            }
            else process.Kill();
        }

        /// <summary>
        /// The thread with the earliest StartTime is returned and every other thread object is
        /// disposed. A process with no threads throws on the indexer.
        /// </summary>
        public static ProcessThread GetMainProcessThread(this Process @this)
        {
            var processThreads =
                @this.Threads.OfType<ProcessThread>().OrderBy(t => t.StartTime).ToArray();

            processThreads.Skip(1).ForEach(t => t.Dispose());

            return processThreads[0];
        }

        public static Window GetMainWindow(this Process @this) => Window.GetProcessMainWindow(@this);
    }
}
