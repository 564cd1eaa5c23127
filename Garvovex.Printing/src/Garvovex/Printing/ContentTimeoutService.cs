/*
 * Keeps one one-shot timer per request id in a concurrent map. RegisterTimeout arms the timer for
 * the time left until AbsoluteTimeout. Whichever of the timer callback or RemoveTimeout first
 * takes the entry out of the map disposes the timer, so the handler runs at most once per
 * registration and never after a successful removal.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Garvovex.Printing
{
    /// <summary>
    /// Watches content requests until their AbsoluteTimeout: a request still registered then is
    /// handed to its timeout handler.
    /// </summary>
    public interface IContentTimeoutService
    {
        void RegisterTimeout(IContentRequest request, IContentTimeoutHandler handler);

        void RemoveTimeout(Guid requestId);
    }

    /// <summary>
    /// One timer per watched request; a request without AbsoluteTimeout is not watched.
    /// </summary>
    public class ContentTimeoutService : IContentTimeoutService
    {
        private readonly ConcurrentDictionary<Guid, Timer> _timers = new ConcurrentDictionary<Guid, Timer>();

        public void RegisterTimeout(IContentRequest request, IContentTimeoutHandler handler)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            if (!request.AbsoluteTimeout.HasValue)
                return;

            // The timeout goes to UTC before the subtraction, so local and UTC timeouts both
            // compare correctly. A timeout already past is clamped to zero, e.g. one 2 s ago fires
            // at once, because Change would reject a negative due time.
            var due = request.AbsoluteTimeout.Value.ToUniversalTime() - DateTime.UtcNow;
            if (due < TimeSpan.Zero)
                due = TimeSpan.Zero;
            // The timer starts unarmed. The callback acts only if it can still remove its own
            // entry, so a RemoveTimeout that wins the race stops the handler.
            var timer = new Timer(_ =>
            {
                if (_timers.TryRemove(request.RequestId, out var fired))
                {
                    fired.Dispose();
                    handler.OnTimeout(request);
                }
            });
            // The timer is armed only after it is in the map, so the callback can find it. A
            // second registration with the same RequestId keeps the first timer and disposes the
            // new one.
            if (_timers.TryAdd(request.RequestId, timer))
                timer.Change(due, Timeout.InfiniteTimeSpan);
            else
                timer.Dispose();
        }

        public void RemoveTimeout(Guid requestId)
        {
            if (_timers.TryRemove(requestId, out var timer))
                timer.Dispose();
        }
    }
}
