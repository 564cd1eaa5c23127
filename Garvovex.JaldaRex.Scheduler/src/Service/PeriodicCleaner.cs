/*
 * Runs five background loops that each wait a configured number of seconds and then ask one shared
 * PeriodicCleanupService to clean one category: published reports, on-demand requests, hub
 * publications, task executions and files. Start launches the loops once, Shutdown cancels the
 * shared CancellationTokenSource so every loop exits at its next wait, and Dispose releases that
 * source. A failed cleanup pass only logs its errors, and the loop tries again after the next
 * period.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using ResultLog = Garvovex.JaldaRex.Repo.Service.ResultLog;

namespace Garvovex.JaldaRex.Scheduler.Service
{
    public class PeriodicCleaner : IStartable, IStoppable, IDisposable
    {
        /// <summary>
        /// Periods in seconds, read once from Options; each is multiplied by 1000 for WaitOne, so a
        /// value must stay below about 2,147,483 seconds to fit an int of milliseconds.
        /// </summary>
        private readonly int _reportCleanupPeriodSec;
        private readonly int _hubCleanupPeriodSec;
        private readonly int _executionsCleanupPeriodSec;
        private readonly int _filesCleanupPeriodSec;

        /// <summary>
        /// One source is shared by all five loops, so a single Cancel wakes every pending wait at
        /// once.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource;

        /// <summary>
        /// Set on the first Start and never reset, so calling Start again after Shutdown on the
        /// same instance does nothing.
        /// </summary>
        private bool IsStarted { get; set; }

        private readonly PeriodicCleanupService _periodicCleanupService;

        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(PeriodicCleaner));

        public PeriodicCleaner(Options options, PeriodicCleanupService.Factory periodicCleanupServiceFactory)
        {
            // The retention days for completed and aborted items come from Options; this one
            // service instance is then called by all five loops, each running as its own
            // long-running task, so calls can overlap.
            _periodicCleanupService = periodicCleanupServiceFactory.Invoke(50,
                                                                           null,
                                                                           options.CompletedDaysToKeep,
                                                                           options.AbortedDaysToKeep);

            _reportCleanupPeriodSec = options.CleanupPeriodSec;
            _hubCleanupPeriodSec = options.CleanupPeriodSecForHub;
            _executionsCleanupPeriodSec = options.CleanupPeriodSecForExecutions;
            _filesCleanupPeriodSec = options.CleanupPeriodSecForFiles;

            IsStarted = false;

            _tokenSource = new CancellationTokenSource();
        }

        public void Dispose()
        {
            _tokenSource.Dispose();
        }

        public void Start()
        {
            // Guards against a second Start spawning a duplicate set of loops.
            if (IsStarted)
            {
                return;
            }
            IsStarted = true;
            
            //ReportCleanUp
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // WaitOne returns true as soon as the token is cancelled and false when the
                    // full period elapses; with a 3600-second period it blocks 3,600,000 ms, so
                    // the first cleanup runs one full period after Start, not immediately.
                    if (_tokenSource.Token.WaitHandle.WaitOne(_reportCleanupPeriodSec * 1000))
                    {
                        return;
                    }
                    // Catches a cancellation that lands between the timeout and this check, so no
                    // new cleanup pass begins after Shutdown.
                    if (_tokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    // Errors from a failed pass are logged one by one and the loop keeps running.
                    var result = _periodicCleanupService.CleanUp(PeriodicCleanUpType.PublishedReports);
                    if (!result.Success)
                    {
                        foreach (var err in result.Errors)
                        {
                            Log.Error(err);
                        }
                    }
                }
            }, _tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            //ReportSectionCleanUp
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // Reuses the published-reports period; on-demand requests have no period
                    // setting of their own, so both loops wake on the same schedule.
                    if (_tokenSource.Token.WaitHandle.WaitOne(_reportCleanupPeriodSec * 1000))
                    {
                        return;
                    }
                    if (_tokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    var result = _periodicCleanupService.CleanUp(PeriodicCleanUpType.OnDemandRequests);
                    if (!result.Success)
                    {
                        foreach (var err in result.Errors)
                        {
                            Log.Error(err);
                        }
                    }
                }
            }, _tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            //HubReportCleanUp
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // Hub publications use their own period, CleanupPeriodSecForHub, independent
                    // of the report loops.
                    if (_tokenSource.Token.WaitHandle.WaitOne(_hubCleanupPeriodSec * 1000))
                    {
                        return;
                    }
                    if (_tokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    var result = _periodicCleanupService.CleanUp(PeriodicCleanUpType.PublishedToHub);
                    if (!result.Success)
                    {
                        foreach (var err in result.Errors)
                        {
                            Log.Error(err);
                        }
                    }
                }
            }, _tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            //ExecutionsCleanUp
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // Executions use CleanupPeriodSecForExecutions.
                    if (_tokenSource.Token.WaitHandle.WaitOne(_executionsCleanupPeriodSec * 1000))
                    {
                        return;
                    }
                    if (_tokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    var result = _periodicCleanupService.CleanUp(PeriodicCleanUpType.TaskExecutions);
                    if (!result.Success)
                    {
                        foreach (var err in result.Errors)
                        {
                            Log.Error(err);
                        }
                    }
                }
            }, _tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            //FilesCleanUp
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // Files use CleanupPeriodSecForFiles.
                    if (_tokenSource.Token.WaitHandle.WaitOne(_filesCleanupPeriodSec * 1000))
                    {
                        return;
                    }
                    if (_tokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    var result = _periodicCleanupService.CleanUp(PeriodicCleanUpType.Files);
                    if (!result.Success)
                    {
                        foreach (var err in result.Errors)
                        {
                            Log.Error(err);
                        }
                    }
                }
            }, _tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            // Passing the token to StartNew means a loop whose task hasn't begun when Shutdown
            // runs is never started.
            Log.Debug("PeriodicCleaner started");

        }

        /// <summary>
        /// Only signals cancellation and returns; it doesn't wait, so a cleanup pass already in
        /// progress finishes in the background.
        /// </summary>
        public void Shutdown()
        {
            _tokenSource.Cancel();
        }
    }
}
