/*
 * Exposes the HTML format to the reporting host. It reports which files it can open by extension,
 * lists its output formats, and creates HtmlFile objects for new or existing files. The host
 * application passed in is kept both in the base class and in a private field that
 * GetTemporaryPath uses.
 */
using System;
using System.IO;
using JaldaRex.Reporting.Interfaces;
using ReportingApp = JaldaRex.Reporting.ReportingApp.Html;
using JaldaRex.Reporting.ReportingApp.Html.File;
using JaldaRex.Reporting.ReportingApp.Html.Commons;
using SelfConstants = JaldaRex.Reporting.ReportingApp.Html.Commons.Constants;
using JaldaRex.Reporting.ReportingApp.Html.Base;
using App = JaldaRex.Reporting.Interfaces.App;

namespace JaldaRex.Reporting.ReportingApp.Html.HtmlApp
{
    public class HtmlApp : Base.App, Interfaces.IReportingApp
    {

        #region Private Fields


        private Interfaces.App ReportingApp;

        #endregion 
          
        #region " costruttori "

        public HtmlApp(Interfaces.App processApp)
            :base(processApp)
        {
            ReportingApp = processApp;
        }

        #endregion

        public bool CanOpenFile(string Filename)
        {
            // Path.GetExtension keeps the leading dot, so Report.HTM gives .HTM, which
            // CanOpenExtension lowercases and accepts.
            return CanOpenExtension(Path.GetExtension(Filename));
        }

        public bool CanOpenExtension(string Extension)
        {
            string ExtensionLower = Extension.ToLowerInvariant();

            foreach (string Ext in SelfConstants.SupportedTypes)
            {
                if (Ext == ExtensionLower)
                    return true;
            }

            return false;
        }

        public IFileFormatProperties GetOutputFormatProperties(IFileFormat OutputFormat, FileFormatBaseProperties FileFormatBaseProps)
        {
            return null;
        }

        public static IFileFormatList GetOutputFormatList()
        {
            // Each call builds a new list and resolves the extensions again.
            return new HtmlFormatList(SelfConstants.OutputTypes);
        }

        public IFileFormatList GetOutputFormats(ITemplate Template)
        {
            return GetOutputFormatList();
        }

        public IReportingFile NewFile()
        {
            return new HtmlFile(this);
        }

        public IReportingFile OpenFile(string Filename)
        {
            return new HtmlFile(this, Filename);
        }

        internal string GetTemporaryPath()
        {
            // The cast throws InvalidCastException if the host app does not implement
            // IApplication.
            return ((IApplication)ReportingApp).GetTemporaryPath();
        }

    }
}
