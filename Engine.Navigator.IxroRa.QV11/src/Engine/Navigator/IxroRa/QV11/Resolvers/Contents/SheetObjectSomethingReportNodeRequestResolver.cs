/*
 * Produces a report file for a sheet object in the requested output format and returns its bytes.
 * The format is normalized to a lowercase dotted extension and sent down one of three paths. Print
 * formats are printed to a temporary PDF through the shared print work, and TIFF output is
 * converted from that PDF. Image formats are exported at a dpi taken from a quality setting. Table
 * formats are exported as delimited text. Unknown extensions are rejected before any export
 * starts.
 */
using System;
using System.IO;
using System.Linq;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Utils;
using Telmerio.NET.Drawing;
using System.Collections.Generic;

using System.Drawing;
namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    class SheetObjectSomethingReportNodeRequestResolver
        : SheetObjectRequestResolver<SomethingReportNodeRequest, IxroRaSheetObject>
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, SomethingReportNodeRequest request, IxroRaSheetObject ixroRaSheetObject)
        {
            // Both "PDF" and ".pdf" become ".pdf".
            string extension = '.' + request.OutputFormat.ToLowerInvariant().TrimStart('.');
            if (!Constants.SomethingReportPrintFormats.Contains(extension)
                && !Constants.SomethingReportImageFormats.Contains(extension)
                && !Constants.SomethingReportTableFormats.Contains(extension))
            {
                throw ExceptionManager.NotSupportedRequestParameter(request, "OutputFormat", request.OutputFormat);
            }

            // Print formats are tested first, so an extension listed in more than one set takes
            // the print path.
            byte[] bytes = Constants.SomethingReportPrintFormats.Contains(extension)
                ? ResolvePrintRequest(ixroRaSheetObject, extension, request.PropertyValues, request.Dpi)
                : Constants.SomethingReportImageFormats.Contains(extension)
                    ? ResolveImageRequest(ixroRaSheetObject, extension, request.PropertyValues)
                    : ResolveTableRequest(ixroRaSheetObject, extension);

            return new SomethingReportNodeResponse(request) { RawBytes = bytes };
        }

        private static byte[] ResolveTableRequest(IxroRaSheetObject ixroRaSheetObject, string extension) {
            // Only objects that implement the table report interface can produce delimited text.
            var tableSomethingObject = ixroRaSheetObject as IxroRaSheetObject.ITableSomethingObject;
            if (tableSomethingObject == null) throw new NotSupportedException();

            int count;
            // .csv uses a comma, .skv a semicolon and .tab a tab; any other table extension passes
            // an empty separator.
            string sep = extension == ".csv" ? ","
                : extension == ".skv" ? ";"
                : extension == ".tab" ? "\t"
                : "";

            using (Stream resultStream = ixroRaSheetObject.ExportToCsv(false, out count, sep)) {
                // A missing or empty export stream counts as a failed production.
                if (resultStream == null || resultStream.Length == 0) throw new InvalidOperationException("Something report production failed");
                using (MemoryStream output = new MemoryStream()) {
                    resultStream.CopyTo(output);
                    return output.ToArray();
                }
            }
        }

        private static byte[] ResolveImageRequest(IxroRaSheetObject ixroRaSheetObject, string extension, Dictionary<string, object> requestPropertyValues) {
            var format = Constants.SomethingReportImageFormatObjects.First(fmt => fmt.ToFileExtensions().Contains(extension));

            object quality;
            requestPropertyValues.TryGetValue("quality", out quality);
            // Without a quality property, the image is rendered at 96 dpi.
            int dpi = quality != null ? AdvancedSettingsResources.GetDpiFromQualityString((string)quality) : 96;

            var resultStream = ixroRaSheetObject.ExportImageAndResize(format, dpi, true);
            try {
                // Rewinds the export stream before reading its full length into the buffer.
                resultStream.Position = 0;
                var bytes = new byte[resultStream.Length];
                resultStream.Read(bytes, 0, bytes.Length);
                return bytes;
            } finally {
                resultStream?.Dispose();
            }
        }

        private static byte[] ResolvePrintRequest(IxroRaSheetObject ixroRaSheetObject, string extension, Dictionary<string, object> requestPropertyValues, int dpi)
        {
            if (ixroRaSheetObject is IxroRaSheetObject.INotPrintableSomethingObject)
                throw new NotSupportedException();

            // A new GUID name gives each request its own temporary file.
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            BaseContentRequestResolver<SomethingReportNodeRequest, IxroRaSheetObject>.PerformPrintWork(ixroRaSheetObject.Document, requestPropertyValues, dpi, printerName => ixroRaSheetObject.Print(printerName), fileName);

            // For TIFF, the printed PDF is converted to a file beside it and then deleted, and the
            // TIFF path is used from here on.
            if (extension == ".tiff" && File.Exists(fileName))
            {
                var converter = new DrawingHandler();
                converter.PdfToImageConverter(fileName, Path.ChangeExtension(fileName, ".tiff"), false);
                File.Delete(fileName);

                fileName = Path.ChangeExtension(fileName, ".tiff");
            }

            if (string.IsNullOrEmpty(fileName)) throw new InvalidOperationException("Something report production failed");
            try {
                return File.ReadAllBytes(fileName);
            } finally {
                // The temporary output is deleted even if reading it throws.
                File.Delete(fileName);
            }
        }
    }
}
