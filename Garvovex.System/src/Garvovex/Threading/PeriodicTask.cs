/*
 * Calls an action repeatedly, each call after waiting one period, until cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Garvovex.Threading
{
	public class PeriodicTask
	{
		public static async Task Run(Action action, TimeSpan period, CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				// Cancelling during the wait throws TaskCanceledException instead of ending the
				// loop normally.
				await Task.Delay(period, cancellationToken);

				action();
			}
		}
	}
}
