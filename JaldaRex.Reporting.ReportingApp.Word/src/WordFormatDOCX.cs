/*
 * Describes the DOCX format to the reporting host through the IFileFormat interfaces: a fixed
 * extension and kind, display names from resources, and an icon.
 */
using System.Reflection;
using JaldaRex.Reporting.Interfaces;
using Telmerio.NET.DelphiInterop;

namespace JaldaRex.Reporting.ReportingApp.Word
{
    class WordFormatDOCX : IFileFormatEx2, IFileFormatEx, IFileFormat
    {
        public string Extension { get { return "docx"; } }

        public string Name { get { return Properties.Resources.DOCX_Name; } }

        public object GetIconStream()
        {
            // The icon is read from a resource embedded in this assembly and converted with
            // AsIStream.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("JaldaRex.Reporting.ReportingApp.Word.FileFormatIcon.ico").AsIStream(true);
        }

        public string GroupName { get { return Properties.Resources.DOCX_Name; } }

        public bool HasIconStream { get { return true; } }

        public bool TemplateIsFile { get { return true; } }

        public FileFormatKind Kind { get { return FileFormatKind.Word; } }

        public string CustomShortName { get { return Properties.Resources.APP_Name; } }

        public string SortName { get { return Properties.Resources.APP_SortName; } }
    }
} 
