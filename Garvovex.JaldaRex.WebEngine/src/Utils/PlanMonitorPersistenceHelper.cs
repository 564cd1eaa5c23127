/*
 * Keeps one static, process-wide PlanMonitorMessage slot for the last valid response taken from
 * the queue.
 */
using Garvovex.JaldaRex.Common.Messages;

namespace Garvovex.JaldaRex.WebEngine.Utils
{
    public static class PlanMonitorPersistenceHelper
    {
        public static PlanMonitorMessage LastValidResponseFromQueue;
    }
}
