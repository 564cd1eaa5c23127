/*
 * Turns a sheet object into a report file for a requested output format. Resolve normalizes and
 * checks the format, then passes the object to a print, image or table export helper. Each helper
 * writes the exported stream to a new temporary file and returns its path. Resolve then reads that
 * file into the response bytes and deletes it, so the temporary file lasts only for one call.
 */
namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Extensions;
    using global::Garvovex.Engine;
    using global::Garvovex.Printing;
    using global::Garvovex.Reporting.Engine.Messages.Requests;
    using KeepAspectRatioStrategy = global::Garvovex.Reporting.Engine.Messages.Requests.KeepAspectRatioStrategy;
    using FallbackStrategy = global::Garvovex.Reporting.Engine.Messages.Requests.FallbackStrategy;
    using global::Garvovex.Reporting.Engine.Messages.Responses;

    internal class SheetObjectSomethingReportNodeRequestResolver : SheetObjectRequestResolver<SomethingReportNodeRequest>
    {

        public override IContentResponse Resolve(SenseApp doc, SomethingReportNodeRequest request, GenericObject genericObject)
        {
            // Lowercases the format and adds a leading dot so it matches the constant format sets;
            // for example "PDF" becomes ".pdf", while ".png" stays as it is.
            var normalizedFormat = request.OutputFormat.ToLowerInvariant();
            if (!request.OutputFormat.StartsWith(".")) normalizedFormat = "." + normalizedFormat;

            // A format that is in none of the three sets is rejected before any export work
            // begins.
            if (!Constants.SomethingReportPrintFormats.Contains(normalizedFormat) &&
                !Constants.SomethingReportImageFormats.Contains(normalizedFormat) &&
                !Constants.SomethingReportTableFormats.Contains(normalizedFormat)
                ) { throw new NotSupportedException("Output format not supported"); }

            // Print formats are checked first, then image formats; any remaining format goes to
            // the table path, which throws NotSupportedException.
            var filePath = Constants.SomethingReportPrintFormats.Contains(normalizedFormat)
                ? ResolvePrintRequest(doc, genericObject, normalizedFormat, request.PropertyValues)
                : Constants.SomethingReportImageFormats.Contains(normalizedFormat)
                    ? ResolveImageRequest(doc, genericObject, normalizedFormat, request.PropertyValues)
                    : ResolveTableRequest(doc, genericObject, normalizedFormat, request.PropertyValues);

            // A null or empty path is reported as a failed production.
            if (string.IsNullOrEmpty(filePath)) { throw new InvalidOperationException("Something report production failed"); }

            // The finally block deletes the temporary file even when reading it throws.
            try { return new SomethingReportNodeResponse(request) { RawBytes = File.ReadAllBytes(filePath) }; }
            finally { File.Delete(filePath); }
        }

        private static string ResolveTableRequest(SenseApp doc, IGenericObject genericObject, string extension, Dictionary<string, object> propertyValues)
        {
            throw new NotSupportedException("Exports to CSV, TAB, SKV etc are not supported for now.");
        }

        private static string ResolveImageRequest(SenseApp doc, IGenericObject genericObject, string extension, Dictionary<string, object> propertyValues)
        {
            //For now we are just going to assume desired Image resolution
            var tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            // The image is exported with the aspect-ratio strategy set to None. The temporary file
            // name is a new GUID plus the requested extension.
            var memStream = genericObject.ExportToImage(doc, propertyValues
                , keepAspectRatioStrategy: KeepAspectRatioStrategy.None);
            var writeStream = File.Create(tempFile);
            memStream.CopyTo(writeStream);
            memStream.Close();
            writeStream.Close();
            return tempFile;
        }

        private static string ResolvePrintRequest(SenseApp doc, IGenericObject genericObject, string extension, Dictionary<string, object> propertyValues)
        {
            // The file always gets a .pdf extension, whichever print format was requested, because
            // its content comes from ExportToPdf.
            var tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            var memStream = genericObject.ExportToPdf(doc.App.Session.SessionToken, doc.GetConnectionString(), propertyValues);
            var writeStream = File.Create(tempFile);
            memStream.CopyTo(writeStream);
            memStream.Close();
            writeStream.Close();
            return tempFile;
        }
    }
}
