/*
 * Sends scheduler commands as messages on an EasyNetQ bus. Pinging a task's trigger changes,
 * requesting a reschedule and aborting an execution each publish one message through Publish, and
 * nothing is read back.
 */
using System;
using EasyNetQ;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using System.Net.Http;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
	internal class SchedulerClient : ISchedulerClient
	{
		private static readonly NPLog _log = NPLogManager.GetLogger(typeof(SchedulerClient));

		private readonly IBus _bus;
		private readonly HttpClient _client;

		public SchedulerClient(IBus bus)
		{
			// A null bus is rejected here, so Publish can rely on _bus being set.
			if (bus == null)
				throw new ArgumentNullException("bus");
			_bus = bus;
		}

		public void PingTask(Guid taskId)
		{
			Publish(new NotifyTriggerChangesMessage { TaskId = taskId });
		}

		public void RequestReschedule()
		{
			Publish(new RescheduleMessage());
		}

		public void AbortExecution(Guid executionId)
		{
			Publish(new AbortExecutionSchedulerMessage { ExecutionId = executionId });
		}

		private void Publish<T>(T message) where T: class
		{
			_bus.Publish(message);
		}
	}
}
