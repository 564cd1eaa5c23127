namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Handle information to access and authenticate on a IxroRa Document on a Cluster environment
    /// </summary>
    /// <see cref="IxroRaConnection" />
    /// <seealso cref="Garvovex.JaldaRex.Repo.Model.IxroRaConnection" />
    public class IxroRaClusterConnection : IxroRaConnection
    {
        /// <summary>
        /// URL of the QMS
        /// </summary>
        public virtual string QmsUrl { get; set; }

        /// <summary>
        /// Gets or sets the custom cluster ID to get document from a specific QVS.
        /// Example "cluster1/Documents/Controls/FactSales.qvw" 
        /// </summary>
        public virtual string ClusterId { get; set; }

        /// <summary>
        /// username for authentication
        /// </summary>
        public virtual string Identity { get; set; }
    }
}
