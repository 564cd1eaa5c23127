using System;
using System.Linq;
using System.ServiceProcess;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Commands.Restore
{
    public enum ServiceTargetStatus
    {
        /// <summary>
        /// Keeps track of current service statuses into the command context and starts services.
        /// </summary>
        StartAndSetStateInContext,

        /// <summary>
        /// Keeps track of current service statuses into the command context and stops services.
        /// </summary>
        StopAndSetStateInContext,

        /// <summary>
        /// Uses the service statuses from the command context to set their status
        /// </summary>
        UseContext,
    }

    /// <summary>
    /// Changes a list of Windows services in order on Do and reverses the list on Undo, using the
    /// context to remember each service's status before it was touched.
    /// </summary>
    public class ServiceCommand : ICommand<RestoreCommandContext>
    {
        private readonly NPLog _log;
        private readonly string[] _serviceNames;
        private readonly ServiceTargetStatus _targetStatus;
        private readonly TimeSpan _timeout;

        /// <summary>
        /// Service must be paused or pausing
        /// </summary>
        private readonly ServiceControllerStatus[] _pauseStati = {
            ServiceControllerStatus.Paused,
            ServiceControllerStatus.PausePending
        };

        /// <summary>
        /// Service must be started or starting
        /// </summary>
        private readonly ServiceControllerStatus[] _runningStati = {
            ServiceControllerStatus.Running,
            ServiceControllerStatus.StartPending
        };

        /// <summary>
        /// Service must be stopped or stopping
        /// </summary>
        private readonly ServiceControllerStatus[] _stopStati = {
            ServiceControllerStatus.Stopped,
            ServiceControllerStatus.StopPending
        };

        public ServiceCommand(string[] serviceNames,
            ServiceTargetStatus targetStatus, int timeoutSec, NPLog log)
        {
            _serviceNames = serviceNames;
            _targetStatus = targetStatus;
            _log = log;
            _timeout = new TimeSpan(0, 0, timeoutSec);
        }

        public bool Do(RestoreCommandContext context)
        {
            // A ServiceController component will be able to
            // access system Windows services.
            // Windows services only exist on Windows; elsewhere none of them is installed.
            var sc = Environment.OSVersion.Platform == PlatformID.Unix ? new ServiceController[0] : ServiceController.GetServices();

            for (var index = 0; index < _serviceNames.Length; index++)
            {
                var serviceName = _serviceNames[index];
                // Services that are not installed are skipped, so the same name list works on
                // machines with only some services.
                var service = sc.FirstOrDefault(t => t.ServiceName == serviceName);
                if (service == null)
                {
                    _log.DebugFormat(@"Service {0} does not exist as an installed service.", serviceName);
                    continue;
                }

                ServiceControllerStatus originalStatus;
                // UseContext throws KeyNotFoundException if no earlier stop command recorded this
                // service.
                if (_targetStatus == ServiceTargetStatus.UseContext)
                {
                    // retrieve previous state
                    originalStatus = context.ServiceInitialStates[serviceName];
                }
                else
                {
                    // store current state
                    context.ServiceInitialStates[serviceName] = service.Status;

                    // Compares against the first enum member, StartAndSetStateInContext; any other
                    // value here means stop.
                    originalStatus = _targetStatus == 0
                        ? ServiceControllerStatus.Running
                        : ServiceControllerStatus.Stopped;
                }

                ChangeServiceStatus(service, originalStatus);

                _log.InfoFormat(@"Service {0} has correctly switched to status {1}.", serviceName, originalStatus);
            }

            return true;
        }

        public bool Undo(RestoreCommandContext context)
        {
            // A ServiceController component will be able to
            // access system Windows services.
            // Windows services only exist on Windows; elsewhere none of them is installed.
            var sc = Environment.OSVersion.Platform == PlatformID.Unix ? new ServiceController[0] : ServiceController.GetServices();

            // Walks the names backwards so services are put back in the opposite order they were
            // changed.
            for (var i = _serviceNames.Length - 1; i >= 0; i--)
            {
                var serviceName = _serviceNames[i];
                var service = sc.FirstOrDefault(t => t.ServiceName == serviceName);

                if (service == null)
                {
                    _log.DebugFormat(@"Service {0} does not exist as an installed service.", serviceName);
                    continue;
                }

                // retrieve previous state
                if (context.ServiceInitialStates.TryGetValue(serviceName, out var originalStatus))
                {
                    ChangeServiceStatus(service, originalStatus);
                }
                _log.InfoFormat(@"Service {0} has been restored to its original status {1}.", serviceName,
                    service.Status);
            }

            return true;
        }

        private void ChangeServiceStatus(ServiceController sc,
            ServiceControllerStatus targetStatus)
        {
            var currentStatus = sc.Status;

            Action<ServiceController> action = null;

            // Picks an action only when the target lies in a group and the current status does
            // not, so a service already running, stopping or pausing toward the target is left
            // alone.
            Action<ServiceControllerStatus[], Action<ServiceController>> checkAndAssignIfRequired
                = (stati, act) =>
                {
                    if (stati.Contains(targetStatus) &&
                        !stati.Contains(currentStatus))
                    {
                        action = act;
                    }
                };

            // At most one group can contain the target, so the order of these three checks does
            // not change the outcome.
            checkAndAssignIfRequired(_stopStati, s => { s.Stop(); });
            checkAndAssignIfRequired(_runningStati, s => { s.Start(); });
            checkAndAssignIfRequired(_pauseStati, s => { s.Pause(); });

            if (action != null)
            {
                action(sc);
                // Throws System.ServiceProcess.TimeoutException if the status is not reached
                // within the timeout, which fails the command.
                sc.WaitForStatus(targetStatus, _timeout);
            }
        }
    }

    public class RestoreServiceStatusCommand : ServiceCommand
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(RestoreServiceStatusCommand));

        public RestoreServiceStatusCommand(string[] serviceNames, int timeoutSec = 60)
            : base(serviceNames, ServiceTargetStatus.UseContext,
                timeoutSec, _log)
        {
        }
    }

    public class StopServiceCommand : ServiceCommand
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(StopServiceCommand));

        public StopServiceCommand(string[] serviceNames, int timeoutSec = 60)
            : base(serviceNames, ServiceTargetStatus.StopAndSetStateInContext,
                timeoutSec, _log)
        {
        }
    }
}
