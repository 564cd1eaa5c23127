/*
 * Task configurations keyed by task id; the connection-cache variant adds a connection id, an Nsq
 * byte array and credentials.
 */
using System;

namespace Garvovex.JaldaRex.Common.Task
{
    public class TaskIdConfig : ITaskConfig
    {
        public Guid TaskId { get; set; }
    }

    public class GenerateConnectionCacheTaskConfig : TaskIdConfig
    {
        public Guid ConnectionId { get; set; }
        public byte[] Nsq { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
