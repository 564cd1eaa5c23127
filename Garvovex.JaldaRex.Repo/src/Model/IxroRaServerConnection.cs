namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Handle information to access and authenticate on a IxroRa Server Document
    /// </summary>
    /// <see cref="IxroRaConnection" />
    /// <seealso cref="Garvovex.JaldaRex.Repo.Model.IxroRaConnection" />
    public class IxroRaServerConnection : IxroRaConnection
    {
        /// <summary>
        /// Username for authentication
        /// </summary>
        public virtual string Identity { get; set; }
    }
}
