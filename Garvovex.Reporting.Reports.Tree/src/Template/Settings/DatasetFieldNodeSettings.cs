/*
 * Settings for a field inside a dataset, adding to the contained-node settings a
 * keep-source-formats flag and a format string, both plain field-backed properties.
 */
namespace Garvovex.Reporting.Reports.Tree.Template.Settings
{
    public class DatasetFieldNodeSettings : TemplateContainedNodeSettings
    {
		private bool _keepSourceFormats;
        private string _format;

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
    }
}
