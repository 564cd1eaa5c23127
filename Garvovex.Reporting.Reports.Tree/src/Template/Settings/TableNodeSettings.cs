/*
 * Table settings made of a keep-source-formats flag, an ordered array of export formats and a
 * fallback mechanism. New instances default to the Sequence mechanism, with Pivot before Straight.
 */
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Garvovex.Reporting.Reports.Tree.Template.Settings
{
    public class TableNodeSettings : TemplateObjectNodeSettings
    {
        private bool _keepSourceFormats;
        private TableExportedFormat[] _exportedFormatSequence;
        private TableExportFallbackMechanism _exportFallbackMechanism;

        public TableNodeSettings()
            : base()
        {
            ExportFallbackMechanism = TableExportFallbackMechanism.Sequence;
            ExportedFormatSequence = new[] { TableExportedFormat.Pivot, TableExportedFormat.Straight };
        }

        public bool KeepSourceFormats
        {
            get { return _keepSourceFormats; }
            set { _keepSourceFormats = value; }
        }

        public TableExportedFormat[] ExportedFormatSequence
        {
            get { return _exportedFormatSequence; }
            set
            {
                // The array reference is stored as given, with no copy and no null check, so later
                // edits to the caller's array show up here.
                _exportedFormatSequence = value;
            }
        }

        public TableExportFallbackMechanism ExportFallbackMechanism
        {
            get { return _exportFallbackMechanism; }
            set { _exportFallbackMechanism = value; }
        }
    }
}
