/*
 * Watches a window for visible owned windows, meaning the dialogs it has open, and kills the
 * window's process when the same dialogs stay open for 30 seconds while no pause is active.
 * MonitorWindowBlockingDialogs returns one Handle per window from a dictionary held by a shared
 * BackgroundThread, and each Handle runs its own polling loop as a task. While a countdown runs,
 * the loop registers its handle with BackgroundThread. BackgroundThread wraps the handle in a
 * HandleController and adds it to a form that is created on the message-loop thread run by
 * CustomProcess. Callers hold off the countdown through the handle's pause counters, and disposing
 * the handle stops its loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Offloading;
using Garvovex.Windows;
using IxroRaWindowMonitorForm = Engine.Navigator.IxroRa.Services.IxroRaWindowMonitorForm;

namespace Engine.Navigator.IxroRa.Services
{
    internal partial class IxroRaWindowMonitor : IIxroRaWindowMonitor
    {
        
        #region private fields

        /// <summary>
        /// Once a dialog is found, the loop checks every 1000 ms and kills after 30000 ms of
        /// unchanged dialogs. CustomProcess pings every 500 ms and exits after more than 10 failed
        /// pings spread over more than 1000 ms; MillisecondsMaximumPingFailures is used as a count,
        /// not as a time.
        /// </summary>
        private const int MillisecondsBetweenChecks = 1000;
        private const int MillisecondsBeforeKill = 30000;
        private const int MillisecondsPing = 500;
        private const int MillisecondsMaximumPingFailures = 10;
        private const int MillisecondsMaximumFailingTimeSpan = 1000;

        /// <summary>
        /// One BackgroundThread per monitor: it owns the window-to-handle map, the handle
        /// controllers and the form, so all handles from this monitor share a single display.
        /// </summary>
        private readonly BackgroundThread _backgroundThread;

        #endregion

        public IxroRaWindowMonitor()
        {
            _backgroundThread = new BackgroundThread();
        }

        #region public
        
        /// <summary>
        /// Monitors a IxroRa window to detect if qualified users decided to click on open message boxes.
        /// Calls should be paired with calls at IDisposable::Dispose.
        /// </summary>
        /// <param name="window">The window to monitor</param>
        /// <param name="initialCheckInterval">Time, in milliseconds, between IxroRa's window checks using the UI thread.
        ///                                    This is used to signal qualification events and start the measurement.
        ///                                    The fact that a KILL process after 30 seconds from the qualification event
        ///                                    is enforced excludes this from initial monitoring interval being an issue
        /// </param>
        /// <returns>An IDisposable object to be used to interact with the monitoring task</returns>
        public IDisposableIxroRaWindowMonitorHandle MonitorWindowBlockingDialogs(Window window,
            int initialCheckInterval)
        {
            Handle newHandle = null;
            // GetOrAdd may run the factory even when another thread's Handle wins the race. The
            // captured newHandle shows whether this call built one, and a Handle starts its
            // polling task in its constructor.
            Handle handle = _backgroundThread.WindowHandles.GetOrAdd(window, wnd => newHandle = new Handle(_backgroundThread, wnd, initialCheckInterval));

            // A Handle built here but not stored is disposed so that its polling task does not
            // keep running unreferenced.
            if (handle != newHandle && newHandle != null) 
            {
                newHandle.Dispose();
            }

            return handle;
        }

        /// <summary>
        /// Disposes only the shared BackgroundThread; handles given out earlier are disposed by
        /// their holders.
        /// </summary>
        public void Dispose()
        {
            _backgroundThread.Dispose();
        }

        #endregion

        #region private types

        /// <summary>
        /// Per-window monitor state. The counters and _elapsedTicks are written through Interlocked
        /// because Pause, Resume and Elapsed are called from other threads while MonitorAsync runs.
        /// </summary>
        class Handle : IDisposableIxroRaWindowMonitorHandle
        {
            private readonly NPLog _log = NPLogManager.GetLogger(typeof(Handle));

            private readonly BackgroundThread _backgroundThread;
            /// <summary>
            /// Cancelled by Dispose; the token also aborts the pending Task.Delay so that the loop
            /// exits without waiting out the interval.
            /// </summary>
            private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
            private readonly Window _window;
            /// <summary>
            /// Starts at the caller's initial interval and is switched to MillisecondsBetweenChecks
            /// once a dialog is found or RestoreDefaultCheckSpeed is called.
            /// </summary>
            private int _checkInterval;
            /// <summary>
            /// Set to null by the first Dispose, which lets Dispose run its body only once.
            /// </summary>
            private Task _monitor;
            /// <summary>
            /// Nesting counts: each Pause or UIPause must be matched by Resume or UIResume, and the
            /// countdown is held while either count is above zero.
            /// </summary>
            private int _pauseCounts;
            private int _uiPauseCounts;
            /// <summary>
            /// Incremented by every Pause and UIPause and never decremented, so the loop can see
            /// that a pause happened during its delay even if it was already resumed.
            /// </summary>
            private int _pauseId;

            /// <summary>
            /// Number of ticks that passed since prospects search.
            /// Equal to zeroTicks if no search has been done.
            /// </summary>
            private long _elapsedTicks;

            public Handle(BackgroundThread backgroundThread, Window window, int initialCheckInterval)
            {
                _backgroundThread = backgroundThread;
                _window = window;
                _checkInterval = initialCheckInterval;
                // StartNew with an async delegate returns a Task<Task>. Unwrap yields a task that
                // completes only when MonitorAsync finishes, which is what Dispose waits on.
                // LongRunning applies only to the part that runs before the first await.
                _monitor = Task.Factory.StartNew(() => MonitorAsync(_cancellationTokenSource.Token), _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
            }

            /// <summary>
            /// Covers handles that are never disposed; Dispose ends by suppressing finalization, so
            /// this does not run twice.
            /// </summary>
            ~Handle()
            {
                Dispose();
            }

            public void Dispose()
            {
                // Atomically taking the task makes concurrent or repeated Dispose calls return
                // early after the first one.
                Task monitor = Interlocked.Exchange(ref _monitor, null);
                if (monitor == null)
                {
                    return;
                }

                // Cancel first, then wait for the loop to end, so that the loop can no longer Show
                // this handle after Hide below has removed it.
                _cancellationTokenSource.Cancel();
                ((Action)monitor.Wait).SwallowExceptions();
                _backgroundThread.Hide(this);
                // Removing the window entry, only while it still maps to this handle, lets a later
                // MonitorWindowBlockingDialogs call for the same window start a fresh Handle.
                ((ICollection<KeyValuePair<Window, Handle>>)_backgroundThread.WindowHandles).Remove(new KeyValuePair<Window, Handle>(_window, this));
                monitor.Dispose();
                _cancellationTokenSource.Dispose();
                _window.Dispose();
                // Called after all resources are released, so a Dispose that throws earlier still
                // leaves the finalizer to try again.
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Monitoring task
            /// </summary>
            private async Task MonitorAsync(CancellationToken token)
            {
                // Polls the owned windows. A countdown starts when a new set of visible dialogs
                // appears; it is reset while paused and kills the process once the same dialogs
                // have persisted for MillisecondsBeforeKill. prospects holds the dialogs seen at
                // the last check and is disposed when replaced.
                HashSet<Window> prospects = null;
                var stopwatch = Stopwatch.StartNew();
                // Snapshot of _pauseId; any difference at a later check means a pause started
                // between checks.
                int initialPauseId = _pauseId;
                bool paused = false;

                try
                {
                    try
                    {
                        try
                        {
                            // The loop also ends when the monitored window is no longer valid, for
                            // example after its process exits or is killed.
                            while (!token.IsCancellationRequested && _window.IsValid)
                            {
                                // Cancellation during the delay throws OperationCanceledException,
                                // which is swallowed further down.
                                await Task.Delay(_checkInterval, token);
                                // Keeps only visible owned windows; the set depends on Window
                                // equality for the intersection below.
                                var current = new HashSet<Window>(_window.GetOwnedWindows().WhereAndDisposeSource(wnd => wnd.Visible, true));
                                // No visible dialogs: drop any countdown, clear UI pauses left
                                // over from the closed dialogs, and remove the handle from the
                                // form.
                                if (current.Count == 0)
                                {
                                    if (prospects != null)
                                    {
                                        if (prospects.Count > 0)
                                        {
                                            _log.DebugFormat("Window \"{0}\" with title \"{1}\" monitoring can no more find any open dialogs. Countdown stopped", _window.Handle, _window.Title);
                                        }

                                        prospects.DisposeSource();
                                    }

                                    prospects = null;
                                    // Because UI pauses are cleared here, a later UIResume for one
                                    // of them finds the count at zero and throws.
                                    Interlocked.Exchange(ref _uiPauseCounts, 0);
                                    Interlocked.Exchange(ref _elapsedTicks, 0);
                                    _backgroundThread.Hide(this);
                                }
                                else if (IsPaused)
                                {
                                    // Logs once per pause period; the paused flag is cleared when
                                    // the loop resumes.
                                    if (!paused)
                                    {
                                        _log.DebugFormat("Window \"{0}\" with title \"{1}\" monitoring has been paused", _window.Handle, _window.Title);
                                    }
                                    paused = true;

                                    // reset count down if one was started
                                    Interlocked.Exchange(ref _elapsedTicks, 0);
                                    // Holding the stopwatch at zero while paused means the 30 s
                                    // countdown restarts from the beginning after a resume.
                                    stopwatch.Restart();
                                }
                                else
                                {
                                    // Compares the stored id with the current one and stores the
                                    // current id for the next check. Example: _pauseId is 3 at one
                                    // check, then Pause and Resume both happen during the delay,
                                    // so it is 4 and IsPaused is false; the change still resets
                                    // the countdown.
                                    int thisPauseId = initialPauseId;
                                    initialPauseId = _pauseId;

                                    if (initialPauseId != thisPauseId)
                                    {
                                        if (!paused)
                                        {
                                            _log.DebugFormat("Window \"{0}\" with title \"{1}\" monitoring has been paused", _window.Handle, _window.Title);
                                        }
                                        paused = true;

                                        // reset count down if one was started
                                        Interlocked.Exchange(ref _elapsedTicks, 0);
                                        stopwatch.Restart();
                                    }

                                    // Runs right after the reset above, so a pause noticed only
                                    // through the id is logged as paused and then unpaused in the
                                    // same check.
                                    if (paused)
                                    {
                                        _log.DebugFormat("Window \"{0}\" with title \"{1}\" monitoring has been unpaused", _window.Handle, _window.Title);
                                        paused = false;
                                    }

                                    // The previous set is disposed in finally on every path out of
                                    // this block, including continue and break.
                                    var prospectsOld = prospects;
                                    try
                                    {
                                        // Show adds the controller only on the first call, so
                                        // calling it on every check is harmless.
                                        _backgroundThread.Show(this);
                                        // On the first detection prospects is null, giving an
                                        // empty intersection and so starting a new countdown.
                                        var common = new HashSet<Window>(prospects ?? Enumerable.Empty<Window>());
                                        common.IntersectWith(current);
                                        // No dialog from the last check is still open, so the
                                        // dialogs changed and the countdown starts over.
                                        if (common.Count == 0)
                                        {
                                            _log.DebugFormat("Window \"{0}\" with title \"{1}\" monitoring has found a new open dialog. Starting kill process countdown", _window.Handle, _window.Title);
                                            // Switches to the 1 s pace so that the kill happens
                                            // close to 30 s after detection, whatever initial
                                            // interval was given.
                                            _checkInterval = MillisecondsBetweenChecks;
                                            prospects = current;
                                            Interlocked.Exchange(ref _elapsedTicks, 0);
                                            stopwatch.Restart();
                                            continue;
                                        }

                                        // Publishes progress for Elapsed, which other threads
                                        // read; Interlocked makes the 64-bit write atomic.
                                        Interlocked.Exchange(ref _elapsedTicks, stopwatch.Elapsed.Ticks);
                                        // Example: with the same dialog open and 1 s checks, the
                                        // stopwatch reaches 30000 ms after about 30 checks, and
                                        // the next check goes on to the kill.
                                        if (stopwatch.Elapsed.TotalMilliseconds < MillisecondsBeforeKill)
                                        {
                                            prospects = current;
                                            continue;
                                        }

                                        _log.DebugFormat("Window \"{0}\" with title \"{1}\" monitoring has not found any changes in previously opened dialogs after {2} ms. Killing the process", _window.Handle, _window.Title, MillisecondsBeforeKill);
                                        _backgroundThread.Hide(this);
                                        // current is never assigned to prospects on this path, so
                                        // it is disposed here.
                                        current.DisposeSource();
                                        try
                                        {
                                            // Any exception from getting or killing the process is
                                            // ignored, and the loop ends either way.
                                            using (var process = _window.Process)
                                            {
                                                process.Kill();
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        // Leaves the loop, so no further checks run; the handle
                                        // stays in WindowHandles until it is disposed.
                                        break;
                                    }
                                    finally
                                    {
                                        if (prospectsOld != null)
                                        {
                                            prospectsOld.DisposeSource();
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Exceptions that TryRethrowSimplifiedException does not handle are
                            // rethrown unchanged to the catches below.
                            if (!exception.TryRethrowSimplifiedException())
                            {
                                throw;
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception e)
                    {
                        // Other exceptions end monitoring for this window and are only logged.
                        _log.Debug(string.Format("Window \"{0}\" with title \"{1}\" monitoring is exiting due to an unexpected exception", _window.Handle, _window.Title), e);
                    }
                }
                finally
                {
                    // Disposes the last dialog set on every exit path from the loop.
                    if (prospects != null)
                    {
                        prospects.DisposeSource();
                    }
                }
            }

            /// <summary>
            /// True while either Pause or UIPause is outstanding.
            /// </summary>
            public bool IsPaused => _pauseCounts > 0 || IsUIPaused;

            public bool IsUIPaused => _uiPauseCounts > 0;

            public TimeSpan Elapsed
            {
                get
                {
                    // Returns the time left before the kill, clamped at zero. Example: 12 s
                    // elapsed gives 18 s; with no countdown running, _elapsedTicks is 0 and the
                    // full 30 s is returned.
                    var delta = TimeSpan.FromMilliseconds(MillisecondsBeforeKill) - TimeSpan.FromTicks(_elapsedTicks);
                    return delta > TimeSpan.Zero ? delta : TimeSpan.Zero;
                }
            }

            public void Pause()
            {
                Interlocked.Increment(ref _pauseCounts);
                // Bumping the id lets the loop notice this pause even if Resume follows before the
                // next check.
                Interlocked.Increment(ref _pauseId);
            }

            public void Resume()
            {
                // Throws when called more times than Pause. The decrement has already happened
                // when the exception is raised.
                if (Interlocked.Decrement(ref _pauseCounts) < 0)
                {
                    throw new InvalidOperationException();
                }
            }

            public void UIPause()
            {
                Interlocked.Increment(ref _uiPauseCounts);
                // Counts separately from Pause; the loop resets this count to zero when no dialogs
                // remain open.
                Interlocked.Increment(ref _pauseId);
            }

            public void UIResume()
            {
                if (Interlocked.Decrement(ref _uiPauseCounts) < 0)
                {
                    throw new InvalidOperationException();
                }
            }

            public string WindowTitle => _window.Title;

            /// <summary>
            /// Restores check to default 1 second interval.
            /// Call after ptr UI lock is released
            /// </summary>
            public void RestoreDefaultCheckSpeed()
            {
                // Affects the next delay only; a Task.Delay already running keeps its original
                // interval.
                _checkInterval = MillisecondsBetweenChecks;
            }
        }

        /// <summary>
        /// Thin forwarder handed to the form. It derives from MarshalByRefObject, so the form
        /// reaches the Handle by reference, never by copying it.
        /// </summary>
        private class HandleController : MarshalByRefObject, IIxroRaWindowMonitorHandle
        {
            public HandleController(Handle ixroRaWindowMonitorHandleImplementation)
            {
                _ixroRaWindowMonitorHandleImplementation = ixroRaWindowMonitorHandleImplementation;
            }

            public void Pause()
            {
                _ixroRaWindowMonitorHandleImplementation.Pause();
            }

            public void Resume()
            {
                _ixroRaWindowMonitorHandleImplementation.Resume();
            }

            public void UIPause()
            {
                _ixroRaWindowMonitorHandleImplementation.UIPause();
            }

            public void UIResume()
            {
                _ixroRaWindowMonitorHandleImplementation.UIResume();
            }

            public string WindowTitle => _ixroRaWindowMonitorHandleImplementation.WindowTitle;
            public bool IsPaused => _ixroRaWindowMonitorHandleImplementation.IsPaused;
            public bool IsUIPaused => _ixroRaWindowMonitorHandleImplementation.IsUIPaused;
            public TimeSpan Elapsed => _ixroRaWindowMonitorHandleImplementation.Elapsed;

            public void RestoreDefaultCheckSpeed()
            {
                _ixroRaWindowMonitorHandleImplementation.RestoreDefaultCheckSpeed();
            }

            private readonly Handle _ixroRaWindowMonitorHandleImplementation;
        }

        private partial class BackgroundThread : IDisposable
        {
            public BackgroundThread()
            {
                _log = NPLogManager.GetLogger(typeof(BackgroundThread));
                // Starts form initialization on a long-running task so that the constructor does
                // not block; Show and Hide call TryInitForm again later.
                Task.Factory.StartNew(TryInitForm, TaskCreationOptions.LongRunning);
            }

            /// <summary>
            /// Finalizer fallback for a monitor that is never disposed.
            /// </summary>
            ~BackgroundThread()
            {
                Dispose();
            }

            /// <summary>
            /// Shows message box handles
            /// </summary>
            public void Show(Handle handle)
            {
                // Everything is under _sync so that controller registration and form updates do
                // not interleave with Hide or disposal.
                lock (_sync)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    HandleController newController = null;
                    HandleController controller = _handleControllers.GetOrAdd(handle, h => newController = new HandleController(h));
                    // The controller already existed, so the handle is already shown; only the
                    // first Show per handle reaches the form.
                    if (newController != controller)
                    {
                        return;
                    }

                    try
                    {
                        // Failures from an existing form controller are swallowed, and TryInitForm
                        // then decides whether to show through a usable controller.
                        if (_formController != null)
                        {
                            ((Action) (() => _formController.Show(newController))).SwallowExceptions();
                        }

                        // The handle is shown only when TryInitForm reports success.
                        if (TryInitForm())
                        {
                            _formController.Show(newController);
                        }
                    }
                    catch (Exception e)
                    {
                        // Logged at debug level only; the controller stays registered even though
                        // it could not be displayed.
                        _log.DebugFormat("Process controller visualization failed", e);
                    }
                }
            }

            /// <summary>
            /// Hides message box handle
            /// </summary>
            public void Hide(Handle handle)
            {
                lock (_sync)
                {
                    HandleController handleController;

                    // Removing the controller first means a later Show for the same handle
                    // registers and displays it again.
                    if (!_handleControllers.TryRemove(handle, out handleController))
                    {
                        return;
                    }

                    // After disposal the entry is still removed, but the form is left alone.
                    if (_disposed)
                    {
                        return;
                    }

                    try
                    {
                        if (_formController != null)
                        {
                            ((Action)(() => _formController.Hide(handleController))).SwallowExceptions();
                        }

                        // Called even when hiding succeeded; the result is not used here.
                        TryInitForm();
                    }
                    catch (Exception e)
                    {
                        _log.DebugFormat("Process controller hiding failed", e);
                    }
                }
            }

            /// <summary>
            /// Shared with Handle: MonitorWindowBlockingDialogs adds entries and Handle.Dispose
            /// removes its own.
            /// </summary>
            public ConcurrentDictionary<Window, Handle> WindowHandles => _windowHandles;

            #region private fields

            private readonly NPLog _log;
            /// <summary>
            /// Guards Show, Hide and the form state; the two dictionaries are concurrent on their
            /// own, but the steps that combine them are not.
            /// </summary>
            private readonly object _sync = new object();
            private readonly ConcurrentDictionary<Window, Handle> _windowHandles = new ConcurrentDictionary<Window, Handle>();
            private readonly ConcurrentDictionary<Handle, HandleController> _handleControllers = new ConcurrentDictionary<Handle, HandleController>();
            /// <summary>
            /// Passed as KeepAliveService so that the ping timer can tell whether this side is
            /// still reachable.
            /// </summary>
            private readonly KeepAlive _keepAliveService = new KeepAlive();
            private bool _disposed;
            private IWorkOffloader<CustomProcess> _externalFormProcess;
            private FormController _formController;

            #endregion

            #region private types

            /// <summary>
            /// Hosts the message loop that the form runs on, and exits it when keep-alive pings
            /// keep failing.
            /// </summary>
            private class CustomProcess : MarshalByRefObject, IWorkOffloaderCustomProcess
            {
                public CustomProcess()
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // Running is hooked to Idle so that it first runs on the UI thread once
                    // Application.Run is pumping messages.
                    Application.Idle += Running;
                }

                private void KeepAlivePing(object sender, EventArgs eventArgs)
                {
                    // Before a keep-alive service is set, ticks do nothing and count no failures.
                    var keepAliveService = KeepAliveService;
                    if (keepAliveService == null)
                    {
                        return;
                    }

                    try
                    {
                        keepAliveService.Ping();
                        // A single successful ping clears the failure streak.
                        _firstFailure = null;
                        _failureCount = 0;
                    }
                    catch
                    {
                        ++_failureCount;
                        if (_firstFailure == null)
                        {
                            _firstFailure = _currentTime.Elapsed.TotalMilliseconds;
                        }
                        else
                        {
                            var elapsed = _currentTime.Elapsed.TotalMilliseconds - _firstFailure.Value;
                            // Both limits must be passed. Example: with 500 ms ticks, the first
                            // failure sets the start time and the 11th failure, about 5000 ms
                            // later, exceeds both limits and calls Exit.
                            if (elapsed > MillisecondsMaximumFailingTimeSpan && _failureCount > MillisecondsMaximumPingFailures)
                            {
                                Exit();
                            }
                        }
                    }
                }

                /// <summary>
                /// Runs once on the UI thread: it sets up the invoker control and the ping timer,
                /// then unhooks itself from Idle.
                /// </summary>
                private void Running(object sender, EventArgs eventArgs)
                {
                    _invoker = new Control();
                    // Reading Handle forces the control's window to be created on this thread, so
                    // that Invoke from other threads can marshal calls onto it.
                    _ = _invoker.Handle;
                    // Releases callers blocked in Invoke now that the invoker exists.
                    ApplicationRunning.Set();
                    Application.Idle -= Running;
                    // A Windows Forms timer raises Tick on this UI thread, so KeepAlivePing runs
                    // with the message loop.
                    _pingTimer = new System.Windows.Forms.Timer
                    {
                        Enabled = false,
                        Interval = MillisecondsPing
                    };
                    _pingTimer.Tick += KeepAlivePing;
                    _pingTimer.Enabled = true;
                }

                public void PumpMessages(IWorkOffloaderCustomProcessHost host)
                {
                    // Blocks pumping messages with no main form until Exit calls Application.Exit.
                    Application.Run();
                }

                public void Exit()
                {
                    Application.Exit();
                }

                public static void Invoke(Action code)
                {
                    // Wraps the action as a Func returning null so that it can share the generic
                    // path.
                    Invoke<object>(() =>
                    {
                        code.Invoke();
                        return null;
                    });
                }

                public static T Invoke<T>(Func<T> code)
                {
                    // Blocks until Running has run, so calls made before the loop starts wait
                    // instead of using a null invoker.
                    ApplicationRunning.Wait();
                    // Calls from other threads are marshalled onto the UI thread; calls already on
                    // it run directly to avoid waiting on its own queue.
                    return _invoker.InvokeRequired ? (T)_invoker.Invoke(code) : code.Invoke();
                }

                /// <summary>
                /// Set from outside; KeepAlivePing reads it on each tick and returns early while it
                /// is null.
                /// </summary>
                public KeepAlive KeepAliveService { get; set; }

                #region private fields
                   
                /// <summary>
                /// Static clock used as the time base for measuring failure streaks.
                /// </summary>
                private static readonly Stopwatch _currentTime = Stopwatch.StartNew();
                /// <summary>
                /// Static, so one invoker and one UI thread serve every Invoke call.
                /// </summary>
                private static Control _invoker;
                private static System.Windows.Forms.Timer _pingTimer;
                private static readonly ManualResetEventSlim ApplicationRunning = new ManualResetEventSlim(false);
                /// <summary>
                /// Time of the first failure in the current streak; null when the last ping
                /// succeeded.
                /// </summary>
                private double? _firstFailure;
                private int _failureCount;

                #endregion
            }

            /// <summary>
            /// Owns the monitor form and changes its handle list under its own lock; creation and
            /// disposal of the form run on the CustomProcess UI thread.
            /// </summary>
            private class FormController : MarshalByRefObject, IDisposable
            {
                public FormController()
                {
                    // Built through CustomProcess.Invoke so that the form belongs to the
                    // message-loop thread.
                    _form = CustomProcess.Invoke(() =>
                    {
                        var retVal = new IxroRaWindowMonitorForm
                        {
                            Size = new System.Drawing.Size(300, 300),
                            Left = 50,
                            Top = 50
                        };
                        try
                        {
                            // check windows handle resolution
                            var _ = retVal.Handle;
                            return retVal;
                        }
                        catch
                        {
                            // A form whose handle could not be created is disposed before the
                            // exception propagates out of the constructor.
                            retVal.Dispose();
                            throw;
                        }
                    });
                }

                /// <summary>
                /// Finalizer fallback; Dispose suppresses it after a successful release.
                /// </summary>
                ~FormController()
                {
                    Dispose();
                }

                public void Dispose()
                {
                    IxroRaWindowMonitorForm form;
                    lock (_sync)
                    {
                        // Taking the form under the lock stops Show and Hide from using it while
                        // it is being disposed.
                        form = Interlocked.Exchange(ref _form, null);
                    }

                    if (form == null)
                    {
                        return;
                    }

                    // The form is disposed on the UI thread that created it.
                    CustomProcess.Invoke(form.Dispose);
                    GC.SuppressFinalize(this);
                }

                public void Show(HandleController handleController)
                {
                    lock (_sync)
                    {
                        if (_form == null)
                        {
                            return;
                        }

                        // Replaces the list with a new sequence built from the current one plus
                        // this controller; Concat does not check for duplicates.
                        _form.MonitorHandles = _form.MonitorHandles.Concat(new[] {handleController});
                    }
                }

                public void Hide(HandleController handleController)
                {
                    lock (_sync)
                    {
                        if (_form == null)
                        {
                            return;
                        }

                        // Except removes every occurrence of the controller and also drops
                        // duplicates, because it yields distinct elements.
                        _form.MonitorHandles = _form.MonitorHandles.Except(new[] { handleController });
                    }
                }

                private IxroRaWindowMonitorForm _form;
                private readonly object _sync = new object();
            }

            /// <summary>
            /// Ping has no body; only whether the call completes matters, since KeepAlivePing
            /// treats any exception from it as a failure.
            /// </summary>
            private class KeepAlive : MarshalByRefObject
            {
                public void Ping()
                {
                }
            }

            #endregion
        }

        #endregion
    }
}
