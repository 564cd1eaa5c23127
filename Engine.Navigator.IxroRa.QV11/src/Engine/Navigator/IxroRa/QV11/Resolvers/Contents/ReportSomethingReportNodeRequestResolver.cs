/*
 * Prints a report to a temporary PDF and returns its bytes, either as the PDF itself or converted
 * to a requested image format. The output format is normalized and checked against the supported
 * print and image formats before any printing. The temporary files are deleted after their bytes
 * have been read.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Engine.Navigator.IxroRa.QV11.Resolvers;
using Telmerio.NET.Drawing;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using System;
using Constants = Engine.Navigator.IxroRa.QV11.Constants;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal class ReportSomethingReportNodeRequestResolver : BaseContentRequestResolver<SomethingReportNodeRequest, IxroRaReport>
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, SomethingReportNodeRequest request, IxroRaReport ixroRaReport)
        {
            var outputFormat = request.OutputFormat.ToLowerInvariant();

            // Normalizes the extension, so PNG becomes .png, while a value that already starts
            // with a dot is kept as is.
            if (!request.OutputFormat.StartsWith("."))
            {
                outputFormat = "." + outputFormat;
            }

            // An unsupported format fails here, before any file is written.
            if (!Constants.SomethingReportPrintFormats.Contains(outputFormat) &&
                !Constants.SomethingReportImageFormats.Contains(outputFormat))
            {
                throw new NotSupportedException("Output format not supported");
            }

            var printFilename = Guid.NewGuid().GetTempFilename(".pdf");

            try
            {
                // Perform printing
                PerformPrintWork(doc, request.PropertyValues, request.Dpi, ixroRaReport.Print, printFilename);
                
                if (outputFormat == ".pdf")
                {
                    // Read as raw bytes
                    return new SomethingReportNodeResponse(request)
                    {
                        RawBytes = File.ReadAllBytes(printFilename)
                    };
                }


                // Make new image filename
                var imageFilename = Path.ChangeExtension(printFilename, outputFormat);

                try
                {

                    // Convert to image format
                    var draw = new DrawingHandler();
                    // Converts the printed PDF into an image file whose path differs only in its
                    // extension, so name.pdf becomes name.png.
                    draw.PdfToImageConverter(printFilename, imageFilename, false);

                    // Read as raw bytes
                    return new SomethingReportNodeResponse(request)
                    {
                        RawBytes = File.ReadAllBytes(imageFilename)
                    };
                }
                finally
                {
                    // Runs after the bytes have been read; File.Delete does not throw if the
                    // conversion never created the file.
                    File.Delete(imageFilename);
                }
            }
            finally
            {
                // Also runs on the PDF return path and when printing or conversion throws, so the
                // intermediate PDF is removed in both cases.
                File.Delete(printFilename);
            }
        }
    }
}
