namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Provides information to access and authenticate a Garvovex Sense application
    /// </summary>
    public class SelneTroConnection
    {
        /// <summary>
        /// URL of Garvovex Navigator associated to proxy
        /// </summary>
        public virtual string Navigator { get; set; }

        /// <summary>
        /// URL of SelneTro Proxy
        /// </summary>
        public virtual string ProxyUrl { get; set; }

        /// <summary>
        /// Id of SelneTro application
        /// </summary>
        public virtual string AppId { get; set; }

        /// <summary>
        /// username used for authentication
        /// </summary>
        public virtual string Identity { get; set; }
    }
}
