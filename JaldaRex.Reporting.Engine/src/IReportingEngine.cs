#region using directives

using JaldaRex.Reporting.Interfaces;
using System;
using System.Runtime.InteropServices;

#endregion

namespace JaldaRex.Reporting.Engine
    {
    //Note: Do not add constructors with parameters to the ReportingEngine in order to avoid classinterface problems, W 2.0 and above
    /// <summary>
    /// Reporting Engine - produces reports based on templates.
    /// </summary>
    [ComVisible(true)]
    [Guid("C9D02683-9690-4C1E-B3BB-3F8DB9A60189")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IReportingEngine
        {
        void SaveProducedReport(IReportingFile outputFile, IFileFormat outputFormat, string outputName, IFileFormatPropertiesClonable properties);

        /// <summary>
        /// Producing into an existing result lets a caller reuse its own file; a null result comes
        /// back set to a new clone.
        /// </summary>
        void ProduceTemplateEx(ITemplate template, ref IReportingFile result);

        /// <summary>
        /// Returns a new clone of the template holding the produced report; the template file
        /// itself is left unchanged.
        /// </summary>
        IReportingFile ProduceTemplate(ITemplate template);

        void ProduceTemplate(ITemplate template,
                             IFileFormat outputFormat, string outputName,
                             IFileFormatPropertiesClonable properties);
        }
    }
