/*
 * Holds the settings and state of a data connection as plain data objects. DataConnection carries
 * names, timestamps, cache and status text, and one slot for each of four kinds of connection
 * detail: IxroRa local, server and cluster, and SelneTro. The classes have no logic, so nothing
 * here checks that the slot in use matches Type.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    /// <summary>
    /// Version, Created and LastUpdate are non-nullable, so they always carry a value. The reload
    /// and cache timestamps are nullable and can be left unset.
    /// </summary>
    public class DataConnection
    {
        public System.Guid Id { get; set; }
        public int Version { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public NodaTime.LocalDateTime Created { get; set; }
        public NodaTime.LocalDateTime LastUpdate { get; set; }
        public string Status { get; set; }
        public App App { get; set; }
        public System.Nullable<NodaTime.LocalDateTime> LastDocumentReloadTimestamp { get; set; }
        public System.Nullable<NodaTime.LocalDateTime> LastMetaDataReloadTimestamp { get; set; }
        public string QvpHost { get; set; }
        public System.Nullable<NodaTime.LocalDateTime> LastCacheUpdate { get; set; }
        public System.Nullable<NodaTime.LocalDateTime> LastCacheUpdateStart { get; set; }
        public string CacheStatus { get; set; }
        public string ConnectionStatus { get; set; }
        public string StatusDescription { get; set; }
        /// <summary>
        /// Nullable so a connection can exist with no cache task linked to it.
        /// </summary>
        public System.Nullable<System.Guid> CacheTaskId { get; set; }
        public bool CanReloadMetadata { get; set; }
        public string Navigator { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Each detail property defaults to null, and any of them may be filled in.
        /// </summary>
        public IxroRaLocalConnection IxroRaLocalConnection { get; set; }
        public IxroRaServerConnection IxroRaServerConnection { get; set; }
        public IxroRaClusterConnection IxroRaClusterConnection { get; set; }
        public SelneTroConnection SelneTroConnection { get; set; }
    }

    public class IxroRaLocalConnection
    {
        public string DocumentPath { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// The password is kept as a plain string in this object.
        /// </summary>
        public string Password { get; set; }
        public bool ChangePassword { get; set; }
        public string Identity { get; set; }
        public string Navigator { get; set; }
        /// <summary>
        /// This is a string, not a bool like ApplyUserSessionAccess, so callers pass text values.
        /// </summary>
        public string HasAuthentication { get; set; }
    }

    public class IxroRaServerConnection
    {
        public string DocumentPath { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool ChangePassword { get; set; }
        public string Identity { get; set; }
        public string HasAuthentication { get; set; }
        public bool ApplyUserSessionAccess { get; set; }
    }

    /// <summary>
    /// Unlike the local and server kinds, this one has no user name or password. It is reached
    /// through QmsUrl and ClusterId.
    /// </summary>
    public class IxroRaClusterConnection
    {
        public string QmsUrl { get; set; }
        public string ClusterId { get; set; }
        public string DocumentPath { get; set; }
        public string Identity { get; set; }
        public string HasAuthentication { get; set; }
        public bool ApplyUserSessionAccess { get; set; }
    }

    public class SelneTroConnection
    {
        public string Navigator { get; set; }
        public string ProxyUrl { get; set; }
        public string AppId { get; set; }
        public string Identity { get; set; }
        public bool ApplyUserSessionAccess { get; set; }
    }
}
