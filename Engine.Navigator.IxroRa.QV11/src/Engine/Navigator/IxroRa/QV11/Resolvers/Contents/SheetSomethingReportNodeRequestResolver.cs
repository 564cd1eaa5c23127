/*
 * Renders a whole sheet as an image report. Only image output formats are accepted, and the image
 * format object is matched by extension. The dpi comes from an optional quality setting, or 96
 * when it is absent. The exported image stream is read into the response bytes and then disposed.
 */
using System;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Utils;
using System.Linq;

using System.Drawing;
namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents {
    class SheetSomethingReportNodeRequestResolver
        : BaseContentRequestResolver<SomethingReportNodeRequest, IxroRaSheet>
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, SomethingReportNodeRequest request, IxroRaSheet ixroRaSheet)
        {
            // Accepts the format with or without a leading dot, in any letter case.
            var ext = '.' + request.OutputFormat.ToLowerInvariant().TrimStart('.');
            if (!Constants.SomethingReportImageFormats.Contains(ext))
            {
                throw ExceptionManager.NotSupportedRequestParameter(request, "OutputFormat", request.OutputFormat);
            }

            var format = Constants.SomethingReportImageFormatObjects.First(fmt => fmt.ToFileExtensions().Contains(ext));

            object quality;
            request.PropertyValues.TryGetValue("quality", out quality);
            int dpi = quality != null ? AdvancedSettingsResources.GetDpiFromQualityString((string)quality) : 96;

            var resultStream = ixroRaSheet.ExportImageAndResize(format, dpi, true);
            try {
                // Reads from the stream's current position without rewinding it, unlike the
                // sheet-object image path.
                var bytes = new Byte[resultStream.Length];
                resultStream.Read(bytes, 0, bytes.Length);

                return new SomethingReportNodeResponse(request) { RawBytes = bytes };
            }
            finally {
                resultStream?.Dispose();
            }
        }
    }
}
