/*
 * Describes an engine's host, name, description, status and enabled flag.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class EngineView
    {
        public Guid Id { get; set; }
        public string Host { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// True only when Status exactly equals "Running", so "running" or null gives false.
        /// </summary>
        public bool IsRunning => Status == "Running";
    }
}
