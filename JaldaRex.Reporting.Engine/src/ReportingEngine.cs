/*
 * Produces reports from templates through a COM-visible engine. It builds an EngineBand tree from
 * the template's bands and produces it into an output file, then optionally saves that file.
 * Template and data documents are bracketed with BeginProduce and EndProduce, and nested finally
 * blocks close them in reverse order even on failure.
 */
using JaldaRex.Reporting.Interfaces;
using System.IO;
using System.Runtime.InteropServices;

namespace JaldaRex.Reporting.Engine
    {
    //Warning: Do not add constructors with parameters in order to avoid classinterface problems since v2.0
    /// <summary>Reporting Engine - produces reports based on templates.</summary>
    [ComVisible(true)]
    [Guid("42B24A26-42F3-4FE7-987A-6D4E5CD88253")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ReportingEngine : IReportingEngine
        {
        #region IReportingEngine Members

        public void SaveProducedReport(IReportingFile outputFile, IFileFormat outputFormat, string outputName, IFileFormatPropertiesClonable properties)
            {
            // A print target is not a file path, so its name passes through unchanged; any other
            // name is made absolute against the current directory.
            if (outputFormat.Extension != Constants.OutputFormatPrint)
                outputName = Path.GetFullPath(outputName);

            outputFile.SaveToEx(outputName, outputFormat, properties);
            }

        public void ProduceTemplateEx(ITemplate template, ref IReportingFile result)
            {
            template.BeginProduce();
            try
                {
                ITemplateDataDocList dataDocsList = template.GetDataDocs();
                dataDocsList.BeginProduce();
                try
                    {
                    var band = new EngineBand();
                    band.AddTagList(template.GetBands());

                    // A caller-supplied result is produced into as it is; only a null result is
                    // replaced by a clone of the template file, which is returned through the ref.
                    if (result == null)
                        result = template.Template.Clone();

                    band.Produce(result);
                    }
                finally
                    {
                    dataDocsList.EndProduce();
                    }
                }
            finally
                {
                template.EndProduce();
                }
            }

        public IReportingFile ProduceTemplate(ITemplate template)
            {
            template.BeginProduce();
            try
                {
                ITemplateDataDocList dataDocsList = template.GetDataDocs();
                dataDocsList.BeginProduce();
                try
                    {
                    var band = new EngineBand();
                    band.AddTagList(template.GetBands());

                    // Production writes into a fresh clone, so the template file itself is left as
                    // it was.
                    var results = template.Template.Clone();
                    band.Produce(results);
                    return results;
                    }
                finally
                    {
                    dataDocsList.EndProduce();
                    }
                }
            finally
                {
                template.EndProduce();
                }
            }

        public void ProduceTemplate(ITemplate template, IFileFormat outputFormat, string outputName, IFileFormatPropertiesClonable properties)
            {
            // Both producing and saving run inside this outer bracket, while ProduceTemplate opens
            // and closes its own inner bracket before the save begins.
            template.BeginProduce();
            try
                {
                var result = ProduceTemplate(template);
                SaveProducedReport(result, outputFormat, outputName, properties);
                }
            finally
                {
                template.EndProduce();
                }
            }
        #endregion
        }
    }
