/*
 * Pairs a file extension with the output settings flags used for it.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public class DirectExportFormat
    {
        public string Extension { get; set; }
        
        public OutputSettings OutputSettings { get; set; }
    }
}
