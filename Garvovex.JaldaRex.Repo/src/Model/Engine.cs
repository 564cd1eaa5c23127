using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Represents an engine in the system.    
    /// </summary>    
    public class Engine : IHasLastUpdate
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>        
        public virtual Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the version number.
        /// </summary>
        public virtual int Version { get; protected internal set; }

        /// <summary>
        /// Gets or sets the time stamp when the app has been created.
        /// </summary>
        public virtual DateTime Created { get; protected internal set; }

        /// <summary>
        /// Gets or sets the time stamp when the app has last been updated.
        /// </summary>
        public virtual DateTime LastUpdate { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// Gets or sets the host name.
        /// </summary>
        public virtual string Host { get; set; }

        /// <summary>
        /// Gets or sets if the engine is enabled.
        /// </summary>
        public virtual bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public virtual EngineStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the number of available processors.
        /// </summary>
        public virtual int? AvailableProcessors { get; set; }

        /// <summary>
        /// Gets or sets the time of the last heartbeat.        
        /// </summary>        
        public virtual DateTime? LastHeartbeat { get; set; }
    }
}
