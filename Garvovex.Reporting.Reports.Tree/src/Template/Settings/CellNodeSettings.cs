/*
 * Cell template object settings adding a keep-source-formats flag, a format string, and an integer
 * row and column. Each is a plain field-backed property with no validation and no defaults beyond
 * the language's.
 */
namespace Garvovex.Reporting.Reports.Tree.Template.Settings
{
    public class CellNodeSettings : TemplateObjectNodeSettings
    {
        private bool _keepSourceFormats;
        private string _format;
        private int _row;
        private int _column;
        
        public bool KeepSourceFormats
        {
            get { return _keepSourceFormats; }
            set { _keepSourceFormats = value; }
        }

        public string Format
        {
            get { return _format; }
            set { _format = value; }
        }

        public int Row
        {
            get { return _row; }
            set { _row = value; }
        }

        public int Column
        {
            get { return _column; }
            set { _column = value; }
        }
    }
}
