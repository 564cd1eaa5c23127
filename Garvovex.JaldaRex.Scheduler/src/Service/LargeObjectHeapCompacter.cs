namespace Garvovex.JaldaRex.Scheduler.Service
{
    using System;
    using System.Diagnostics;
    using System.Runtime;
    using System.Threading;
    using System.Threading.Tasks;
    using Autofac;
    using Garvovex.JaldaRex.Common.Utils;

    /// <summary>
    /// Throughout its execution the .Net framework allocates objects on the heap, periodically executing a GC call to reclaim unreferenced objects' memory.<br/>
    /// JaldaRex uses Aspose .Net adapters to manipulate Garvovex's reports. When such tasks are executed objects are created and allocated in the heap;
    /// more specifically, depending on their size these objects may also be created in the Large Object Heap (LOH) - defined by Microsoft as
    /// those objects whose size is greater than 85000 bytes. According to Microsoft, "the LOH is collected only during a generation 2 collection.
    /// This means that gen 2 collection period can see big gaps, which makes it possible that a large amount of memory is unreferenced and unreclaimed for a long time".<br/>
    /// When objects are unreferenced, the memory that they occupy is only marked as freed by the GC, but <i>not</i> compacted (which is more computationally intensive),
    /// the goal of this class is to forcefully compact the LOH when a certain threshold is passed, before the GC is executed.
    /// (Refer to https://msdn.microsoft.com/en-us/library/mt423730.aspx or http://msdn.microsoft.com/en-us/magazine/cc534993.aspx)
    /// </summary>
    public class LargeObjectHeapCompacter : IStartable, IDisposable
    {
        /// <summary>
        /// Values are ordered by severity; RequestLargeObjectHeapCompaction treats anything other
        /// than NoNeedToCompact as a request to set compaction mode.
        /// </summary>
        private enum LohCompactUrgency
        {
            NoNeedToCompact = 0,
            CompactNextTimeGcIsExecuted = 1,
            CompactImmediately = 2
        }

        private readonly CancellationTokenSource _serviceStopCancellationTokenSource;
        private readonly double _evaluationPeriodMin;
        private readonly double _compactionMaxPeriodMin;
        private readonly double _procManagedMemoryUsageThresholdPercentile;
        private readonly double _totalSysMemoryUsageThresholdPercentile;
        private bool _disposed;

        private readonly NPLog _log = NPLogManager.GetLogger(typeof(LargeObjectHeapCompacter));
        private DateTime _lastLargeObjHeapCompactionRequest = DateTime.Now;

        public LargeObjectHeapCompacter(Options options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            _serviceStopCancellationTokenSource = new CancellationTokenSource();
            _evaluationPeriodMin = options.LohEvalPeriodMin;
            _compactionMaxPeriodMin = options.LohCompactionMaxPeriodMin;
            _procManagedMemoryUsageThresholdPercentile = options.LohCompactionAppMemoryThresholdPercentile;
            _totalSysMemoryUsageThresholdPercentile = options.LohCompactionSysMemoryThresholdPercentile;
        }

        public void Start()
        {
            // The first check runs one evaluation period after Start; each run then schedules the
            // next one from its finally block.
            Task.Delay(TimeSpan.FromMinutes(_evaluationPeriodMin), _serviceStopCancellationTokenSource.Token)
                .ContinueWith(t => PeriodicallyCompactLargeObjectHeap(), _serviceStopCancellationTokenSource.Token);
        }

        private void PeriodicallyCompactLargeObjectHeap()
        {
            try
            {
                _log.Debug("Evaluating the need to compact LOH");
                RequestLargeObjectHeapCompaction(EvaluateLohCompactionUrgency());
            }
            catch (Exception ex)
            {
                _log.WarnFormat(@"Error during periodic memory check. ERROR: {0}", ex.Message + (ex.InnerException != null ? @" Inner exception: " + ex.InnerException +
                                                                                                @" Inner stack trace: " + ex.InnerException.StackTrace : string.Empty) +
                                                                                            @" Stack trace: " + ex.StackTrace);
            }
            finally
            {
                // Rescheduling sits in finally so a failed check does not stop the loop;
                // cancelling the token on Dispose ends it.
                Task.Delay(TimeSpan.FromMinutes(_evaluationPeriodMin), _serviceStopCancellationTokenSource.Token)
                    .ContinueWith(t => PeriodicallyCompactLargeObjectHeap(), _serviceStopCancellationTokenSource.Token);
            }
        }

        private LohCompactUrgency EvaluateLohCompactionUrgency()
        {
            float availableRam;
            using (var avalMemCounter = new PerformanceCounter("Memory", "Available MBytes"))
                availableRam = avalMemCounter.NextValue(); // This goes to 0 if we go out of memory, so it's a good indicator of failing operations

            // Total memory is divided by 1e6, while the counter reports MBytes, so the used and
            // percentage figures are approximate.
            var totalSysMemoryMb = EnvironmentEx.GetTotalMemoryBytes() / 1.0e6f;
            var usedSysMemoryMb = totalSysMemoryMb - availableRam;
            // Example: 16000 MB total with 4000 MB available gives 12000 MB used, which is 75%.
            var usedSysPercentile = ((usedSysMemoryMb / totalSysMemoryMb) * 100);
            
            var appMemInMb = GC.GetTotalMemory(false) / 1.0e6f;
            var appMemPercentage = (appMemInMb / totalSysMemoryMb) * 100;

            _log.DebugFormat(@"Estimated process managed memory: {0:F3} MB ({1:F2}% of sys mem - threshold set to {2:F2}%)", appMemInMb, appMemPercentage, _procManagedMemoryUsageThresholdPercentile);
            _log.DebugFormat(@"Total system memory in use: {0:F3} MB ({1:F2}% of sys mem - threshold set to {2:F2}%)", usedSysMemoryMb, usedSysPercentile, _totalSysMemoryUsageThresholdPercentile);
            _log.DebugFormat(@"The last LOH compaction was requested on {0} (max period set to {1} minutes)", _lastLargeObjHeapCompactionRequest.ToString(@"G"), _compactionMaxPeriodMin);

            // System pressure wins over every other rule and forces a full blocking compaction at
            // once.
            if (usedSysPercentile >= _totalSysMemoryUsageThresholdPercentile)
                return LohCompactUrgency.CompactImmediately;

            // Duration() makes the age positive even if the clock moved backwards.
            if ((DateTime.Now - _lastLargeObjHeapCompactionRequest).Duration() >= TimeSpan.FromMinutes(_compactionMaxPeriodMin) || appMemPercentage >= _procManagedMemoryUsageThresholdPercentile)
                return LohCompactUrgency.CompactNextTimeGcIsExecuted;
            return LohCompactUrgency.NoNeedToCompact;
        }

        private void RequestLargeObjectHeapCompaction(LohCompactUrgency lohCompactUrgency)
        {
            if (lohCompactUrgency == LohCompactUrgency.NoNeedToCompact)
            {
                _log.Debug("No need to compact LOH");
                return;
            }

            // CompactOnce is reset by the runtime after the next full blocking collection, so this
            // applies to a single gen 2 GC.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            // The request time is recorded even when no collection is forced, which restarts the
            // max-period clock.
            _lastLargeObjHeapCompactionRequest = DateTime.Now;

            if (lohCompactUrgency == LohCompactUrgency.CompactImmediately)
            {
                _log.Debug("Forced LOH compaction");
                // Generation 2, forced and blocking, so the compaction mode set above takes effect
                // right away.
                GC.Collect(2, GCCollectionMode.Forced, true);
            }
            else
            {
                _log.Debug("LOH compaction requested for next GC Collect call");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed token source is released; a finalizer call only marks the object
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                _serviceStopCancellationTokenSource.Cancel();
                _serviceStopCancellationTokenSource.Dispose();
            }

            _disposed = true;
        }

        ~LargeObjectHeapCompacter()
        {
            Dispose(false);
        }
    }
}
