/*
 * Holds the list of direct export formats. The array is copied on both set and get, so callers
 * never reach the stored array, and null reads back as an empty array.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public sealed class DirectExportSettings : Settings
    {
        private DirectExportFormat[] _outputFormats;

        public DirectExportFormat[] OutputFormats
        {
            get
            {
                if (_outputFormats == null) return new DirectExportFormat[0];
                return (DirectExportFormat[]) _outputFormats.Clone();
            }
            set => _outputFormats = value != null ? (DirectExportFormat[])value.Clone() : null;
        }
    }   
}
