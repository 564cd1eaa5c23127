/*
 * Describes the HTML output format to the reporting host. Its extension and its display, group,
 * short and sort names come from resource strings, templates are files, and the kind is
 * automation. GetIconStream reads the embedded icon resource and returns it through AsIStream.
 */
using Aspose.Cells;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Html.Properties;
using Telmerio.NET.DelphiInterop;
using System.Reflection;

namespace JaldaRex.Reporting.ReportingApp.Html.File
{
    public class HtmlFormatHTML : IFileFormatEx2, IFileFormatEx, IFileFormat
    {
        public string Extension
        {
            get { return Resources.Html_Extension; }
        }

        public string Name
        {
            get { return Resources.APP_Name; }
        }

        public object GetIconStream()
        {
            System.IO.Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("JaldaRex.Reporting.ReportingApp.Html.html.ico");
            return iconStream.AsIStream(true);
        }

        public string GroupName
        {
            get { return Resources.APP_Name; }
        }

        public bool HasIconStream
        {
            get { return true; }
        }

        public bool TemplateIsFile
        {
            get { return true; }
        }

        public FileFormatKind Kind
        {
            get { return FileFormatKind.ffAutomation; }
        }

        public string CustomShortName
        {
            get { return Resources.APP_CustomName; }
        }

        public string SortName
        {
            get { return Resources.APP_SortName; }
        }
    }
}
