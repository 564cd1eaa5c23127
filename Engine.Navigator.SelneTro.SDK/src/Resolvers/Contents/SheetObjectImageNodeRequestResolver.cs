/*
 * Renders a chart object to an image using the request's size, resolution, zoom and strategies,
 * and returns the image bytes.
 */
using Engine.Navigator.SelneTro.SDK.Extensions;

using Garvovex.Engine;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal class SheetObjectImageNodeRequestResolver : BaseContentRequestResolver<ImageNodeRequest, GenericObject>
    {
        public override IContentResponse Resolve(SenseApp doc, ImageNodeRequest request, GenericObject visualizationBase)
        {
            // Sets the inherited shouldRetry flag before the export runs.
            shouldRetry = true;
            var stream = visualizationBase.ExportToImage(doc, request.PropertyValues, request.Width, request.Height,
                request.Dpi, request.Zoom, request.KeepAspectRatioStrategy, request.FallbackStrategy);
            // The buffer is sized from stream.Length, so the stream must report its length; the
            // stream is closed before the response is built.
            var imageBytes = new byte[stream.Length];
            stream.Read(imageBytes, 0, imageBytes.Length);
            stream.Close();

            return new ImageNodeResponse(request) { RawBytes = imageBytes };
        }
    }
}
