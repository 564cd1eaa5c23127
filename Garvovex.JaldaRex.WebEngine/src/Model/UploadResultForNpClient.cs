namespace Garvovex.JaldaRex.WebEngine.Model
{
    /// <summary>
    /// Upload information
    /// </summary>
    public class UploadResultForNpClient
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Template name
        /// </summary>
        public string TemplateName { get; set; }

        /// <summary>
        /// Template path
        /// </summary>
        public string TemplatePath { get; set; }

        /// <summary>
        /// Size
        /// </summary>
        public long TemplateSize { get; set; }
    }
}
