/*
 * Describes the PPTX output format to the reporting host. It supplies the fixed "pptx" extension,
 * a display and group name plus short and sort names from resources, an embedded icon, and a flag
 * saying the template is a file. Kind reports ffkExcel.
 */
using Telmerio.NET.DelphiInterop;
using System;
using System.Reflection;
using JaldaRex.Reporting.Interfaces;
using System.IO;
using Aspose.Slides;
using Aspose.Cells;
using JaldaRex.Reporting.CustomProperties;
using System.Windows.Forms;
using JaldaRex.Reporting.ReportingApp.Powerpoint.Properties;


namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
    public class PowerPointFormatPPTX : IFileFormatEx2
    {
        public String Extension
        {
            get
            {
                return "pptx";
            }
        }
        public String Name
        {
            get
            {
                return Resources.PPTX_Name;
            }
        }
        public Object GetIconStream()
        {
            // The icon is read from the assembly's embedded resources under this exact name, so
            // renaming or moving the .ico changes what this returns. The stream is handed back
            // wrapped by AsIStream(true).
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("JaldaRex.Reporting.ReportingApp.Powerpoint.FileFormatIcon.ico");
            return s.AsIStream(true);
        }
        public String GroupName
        {
            get
            {
                // The group name is the same resource text as Name.
                return Resources.PPTX_Name;
            }
        }
        public Boolean HasIconStream
        {
            get
            {
                return true;
            }
        }
        public Boolean TemplateIsFile
        {
            get
            {
                return true;
            }
        }
        public FileFormatKind Kind
        {
            get
            {
                return FileFormatKind.ffkExcel;
            }
        }
        public String CustomShortName
        {
            get
            {
                return Resources.APP_Name;
            }
        }
        public String SortName
        {
            get
            {
                return Resources.APP_SortName;
            }
        }

    }
}
