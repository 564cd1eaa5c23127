using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <inheritdoc cref="IHasLastUpdate" />
    /// <summary>
    /// Information for single IxroRa data connection 
    /// <para>
    /// a connection is an application that resides on Navigator, connected with Ixrora Document or Selnetro
    /// and provides connectivity with reports fields for use in developing report items.
    /// </para>
    /// A report field exists for every field exported from the connection.
    /// <para>
    /// Connections are cached in the file system.
    /// </para>
    /// </summary>
    /// <seealso cref="IxroRaLocalConnection" />
    /// <seealso cref="IxroRaServerConnection" />
    /// <seealso cref="IxroRaClusterConnection" />
    /// <seealso cref="SelneTroConnection" />
    public class DataConnection : IHasLastUpdate
    {
        /// <summary>
        /// Minimum time from the last metadata reload above which a new reload is allowed.
        /// </summary>
        private const int ReloadMetadataMinInterval = 5;

        /// <summary>
        /// Possible values to local cache file generation
        /// </summary>
        public enum CacheStatusEnum
        {
            /// <summary>
            /// This connection never generate a cache to serve report fields
            /// </summary>
            NeverGenerated = 0,

            /// <summary>
            /// Connection cache generation is enqueued
            /// </summary>
            Enqueued,

            /// <summary>
            /// Connection cache is currenntly being generated
            /// </summary>
            Generating,

            /// <summary>
            /// Connection cache succesfully generated
            /// </summary>
            Generated,

            /// <summary>
            /// Connection cache generation encounter some issues
            /// </summary>
            Error,

            /// <summary>
            /// Connection cache generation has been aborted
            /// </summary>
            Aborted
        }

        /// <summary>
        /// Possible data connection statuses
        /// </summary>
        public enum DataConnectionStatus
        {
            /// <summary>
            /// Status cannot be determined because the connection has never been used before
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// Connection is available and ready to use
            /// </summary>
            Ok,

            /// <summary>
            /// Connection is available, but cannot be used due to an application control (e.g. QV hidden this connection)
            /// </summary>
            Warning,

            /// <summary>
            /// Connection fail, and cannot be used, check the configuration for issues on connecting to the data source
            /// </summary>
            Error
        }

        /// <summary>
        /// Default ctor
        /// </summary>
        public DataConnection()
        {
            // Both lists start empty so Add and QvEntities work before the entity is loaded.
            _qvEntities = new List<IxroRaEntity>();
            _fields     = new List<DataConnectionField>();
        }
        
        /// <summary>
        /// Random guid for this connection
        /// </summary>
        public virtual Guid Id { get; set; }

        /// <summary>
        /// record version for concurrency
        /// </summary>
        public virtual int Version { get; set; }

        /// <summary>
        /// Name of the connection
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Description of connection
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// Connection timestamp creation
        /// </summary>
        public virtual DateTime Created { get; set; }

        /// <summary>
        /// App the connection is used for
        /// </summary>
        public virtual App App { get; set; }

        /// <summary>
        /// Timestamp on which data were re-loaded last time.
        /// </summary>
        public virtual DateTime? LastDocumentReloadTimestamp { get; set; }

        /// <summary>
        /// Timestamp of last reload command executed on IxroRa Document
        /// </summary>
        public virtual DateTime? LastMetaDataReloadTimestamp { get; set; }

        /// <summary>
        /// String representation of the full connection object
        /// </summary>
        public virtual string ConnectionString { get; set; }

        /// <summary>
        /// When true, the data connection will filter data by user permission (Access control and Section access)
        /// </summary>
        public virtual bool ApplyUserSessionAccess { get; set; }

        /// <summary>
        /// Current connection cache file generation status
        /// </summary>
        public virtual CacheStatusEnum CacheStatus { get; set; }        

        /// <summary>
        /// Current status of connection
        /// </summary>
        public virtual DataConnectionStatus ConnectionStatus { get; set; }

        /// <summary>
        /// Timestamp of last cache file generation start
        /// </summary>
        public virtual DateTime? LastCacheUpdateStart { get; set; }

        /// <summary>
        /// Contains true if the metadata has not been reloaded in last <c>ReloadMetadataMinInterval</c> minutes
        /// </summary>
        public virtual bool CanReloadMetadata
        {
            // Reload is refused only while a cache build is enqueued or running and started under
            // five minutes ago.
            get
            {
                if (CacheStatus == CacheStatusEnum.Generating ||
                    CacheStatus == CacheStatusEnum.Enqueued)
                {
                    // With no recorded start time there is no way to measure age, so reload is
                    // allowed.
                    if (LastCacheUpdateStart.HasValue)
                    {
                        // calc the difference between last reload metadata and now
                        TimeSpan diffTimeSpan = DateTime.UtcNow.Subtract(LastCacheUpdateStart.Value);
                        // Compares against UtcNow, so LastCacheUpdateStart must be stored in UTC;
                        // a start 4.9 minutes ago gives false, 5.0 gives true.
                        return diffTimeSpan.TotalMinutes >= ReloadMetadataMinInterval;
                    }
                }
                
                // Any other cache status, including Error and Aborted, always allows a reload.
                return true;
            }
        }

        /// <summary>
        /// Timestamp of last cache file generation completion
        /// </summary>
        public virtual DateTime? LastCacheUpdate { get; set; }

        /// <summary>
        /// Contains a message explaining the current statis of connection    
        /// </summary>
        public virtual string StatusDescription { get; set; }

        /// <summary>
        /// Cache file as a file object pointer
        /// </summary>
        public virtual File CacheFile { get; set; }

        /// <summary>
        /// collection of filter fields
        /// </summary>
        protected internal virtual IList<FilterField> FilterFields { get; set; }

        protected internal virtual IList<ReportCycleField> ReportCycleFields { get; set; }

        protected internal virtual IList<ConditionRule> ConditionRules { get; set; }

        protected internal virtual IList<Variable> Variables { get; set; }

        /// <summary>
        /// collection of connection fields 
        /// </summary>
        public virtual IList<DataConnectionField> Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }


        /// <summary>
        /// Is used to refresh/generate connection field cache
        /// </summary>
        /// <see cref="IxroRaLocalConnection"/>
        /// <see cref="IxroRaServerConnection"/>
        /// <see cref="IxroRaClusterConnection"/>
        public virtual GenerateConnectionCacheTask CacheTask { get; set; }

        /// <summary>
        /// Gets ixrora entity
        /// </summary>
        public virtual IList<IxroRaEntity> QvEntities => _qvEntities;

        /// <summary>
        /// Gets or sets IxroRaLocalConnection entity 
        /// </summary>
        public virtual IxroRaLocalConnection IxroRaLocalConnection { get; set; }

        /// <summary>
        /// Gets or sets IxroRaServerConnection entity 
        /// </summary>
        public virtual IxroRaServerConnection IxroRaServerConnection { get; set; }

        /// <summary>
        /// Gets or sets IxroRaClusterConnection entity 
        /// </summary>
        public virtual IxroRaClusterConnection IxroRaClusterConnection { get; set; }

        /// <summary>
        /// Gets or sets SelneTroConnection entity 
        /// </summary>
        public virtual SelneTroConnection SelneTroConnection { get; set; }

        /// <summary>
        /// URL of Garvovex Navigator where the IxroRa Document is published
        /// </summary>
        public virtual string Navigator { get; set; }

        /// <summary>
        /// Type of IxroRa Document connection
        /// </summary>
        public virtual global::Engine.Navigator.IxroRa.IxroRaConnectionType Type { get; set; }

        /// <summary>
        /// Does the instance of IxroRa Document requires authentication
        /// </summary>
        public virtual global::Engine.Navigator.IxroRa.IxroRaAutheticationType HasAuthentication { get; set; }

        /// <summary>
        /// Timestamp of this record
        /// </summary>
        public virtual DateTime LastUpdate { get; set; }

        private readonly IList<IxroRaEntity> _qvEntities;
        private IList<DataConnectionField> _fields;

        /// <summary>
        /// Add a field to the collection of fileds
        /// </summary>
        /// <param name="field"></param>
        public virtual void Add(DataConnectionField field)
        {
            // Back reference is set first because Fields is mapped inverse; the field owns the
            // foreign key.
            field.DataConnection = this;
            Fields.Add(field);
        }
    }
}
