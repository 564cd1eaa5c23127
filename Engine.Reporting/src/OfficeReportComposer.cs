/*
 * Produces an office report by running the legacy reporting engine on a template built from the
 * content tree, then copies the saved result into the caller's stream. Compose creates a
 * ComposingContext for the report node, takes the legacy template from it, brackets production
 * with BeginProduce and EndProduce, and saves the produced report to a temporary file in the
 * requested format. Nested finally blocks clean up in reverse order: the temporary file and HTML
 * side outputs first, then EndProduce, then the context's temporary directory, and last the
 * disposal of the context wrapper.
 */
using JaldaRex.Reporting.Engine;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Support;
using Garvovex.Printing.Producer;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.Reporting.Support;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using App = JaldaRex.Reporting.Interfaces.App;

namespace Engine.Reporting
{
    /// <summary>
    /// ENGINE
    /// Produces legacy report reusing old reporting engine within new engine: create Template object on the fly from OfficeReport and compile with legacy engine
    /// Used as a quick way for migration to new engine
    /// </summary>
    internal class OfficeReportComposer : IComposer
    {
        private readonly App _app;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(OfficeReportComposer));
        private readonly ComposingContextFactory _composingContextFactory;
        private readonly IReportingEngine _reportingEngine;

        public OfficeReportComposer(App app, ComposingContextFactory composingContextFactory, IReportingEngine reportingEngine)
        {
            _app = app;
            _composingContextFactory = composingContextFactory;
            _reportingEngine = reportingEngine;
        }

        public CompositionMeta Compose(Stream outputStream, Template template, ContentTree contentTree, OutputSettings settings)
        {
            // The root must be an OfficeReportNode: with any other root the as-cast gives null and
            // the next line throws NullReferenceException, and settings must be
            // OfficeReportOutputSettings or the cast below throws InvalidCastException.
            var officeReportNode = contentTree.Root as OfficeReportNode;
            officeReportNode.TemplateFileContent = template.TemplateSourceBinary;
            var reportSettings = (OfficeReportOutputSettings)settings;

            string outputExtension;
            // The factory result is disposed at the end of this block, after the temporary
            // directory cleanup in the outer finally has run.
            using (var composingContext = _composingContextFactory(officeReportNode)) 
            {
                try
                {
                    var legacyTemplate = composingContext.Value.GetLegacyTemplate();

                    legacyTemplate.BeginProduce();
                    try
                    {
                        var reportingFile = _reportingEngine.ProduceTemplate(legacyTemplate);
                        var reporting = _app.GetReporting();
                        var fileFormat = reporting.GetFileFormat(reportSettings.OutputFormat);

                        var outputFormatProperties =
                            new PropertyValueList(reportSettings.Properties, false);
                        var iFileFormatPropertiesClonable = reporting.GetOutputFormatProperties(
                            legacyTemplate.Format,
                            fileFormat,
                            outputFormatProperties);

                        outputExtension = fileFormat.Extension.ToLowerInvariant();
                        // Builds a unique temp name from a GUID in N format, 32 hex digits; with
                        // an Extension of "pdf" this gives <temp>\<32 hex>.pdf, since
                        // ChangeExtension accepts an extension with or without its leading dot.
                        var tmpFileName = Path.ChangeExtension(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), fileFormat.Extension);

                        try
                        {
                            _reportingEngine.SaveProducedReport(reportingFile, fileFormat, tmpFileName, iFileFormatPropertiesClonable);
                            var tmpFileNameFull = tmpFileName;
                            // HTML output is zipped so one stream can be returned; the test
                            // compares the lowercased extension, so "HTML" or "Htm" also match,
                            // and the reported extension becomes ".zip".
                            if (fileFormat.Extension.ToLowerInvariant() == "html" || fileFormat.Extension.ToLowerInvariant() == "htm")
                            {
                                tmpFileNameFull = ZipUtils.CreateZip(tmpFileName);
                                outputExtension = ".zip";
                            }
                            using (var streamReader = File.OpenRead(tmpFileNameFull))
                            {
                                streamReader.CopyTo(outputStream);
                            }

                            // The result is built after the copy, and both finally blocks below
                            // still run before the caller receives it.
                            return new CompositionMeta() { FileExtension = outputExtension, MediaType = "" };
                        }
                        finally
                        {
                            File.Delete(tmpFileName);

                            if (fileFormat.Extension.ToLowerInvariant() == "html" || fileFormat.Extension.ToLowerInvariant() == "htm")
                            {
                                // For html and htm only, removes the side folder named after the
                                // temp file with a "_files" suffix and the .zip with the same base
                                // name, when either exists.
                                var folderName = Path.Combine(Path.GetDirectoryName(tmpFileName), Path.GetFileNameWithoutExtension(tmpFileName) + "_files");
                                var zipName = Path.ChangeExtension(tmpFileName, ".zip");
                                if (Directory.Exists(folderName))
                                {
                                    Directory.Delete(folderName, true);
                                }
                                if (File.Exists(zipName))
                                {
                                    File.Delete(zipName);
                                }
                            }
                        }
                    }
                    finally
                    {
                        legacyTemplate.EndProduce();
                    }
                }
                finally
                {
                    try
                    {
                        // A failure to delete the context's temporary directory is logged as a
                        // warning and swallowed, so it does not replace the returned result or an
                        // exception already propagating.
                        Directory.Delete(composingContext.Value.GetTemporaryPath(), recursive: true);
                    }
                    catch (Exception e)
                    {
                        _log.WarnFormat("Cannot delete temporary directory {0} - {1}", composingContext.Value.GetTemporaryPath(), e.Message);
                    }
                }
            }
        }
    }
}
