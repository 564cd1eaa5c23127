/*
 * Renders a graphical object as PNG bytes at a requested DPI, zoom and target size. It first
 * rejects unusable DPI, zoom and fallback settings. It then works out which dimensions the aspect
 * ratio may be kept on and whether sizing falls back to zoom. Finally it reads the exported image
 * stream into the response's raw bytes.
 */
using System.IO;
using System.Drawing.Imaging;

using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.Exceptions;

using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal class ImageNodeRequestResolver<TIxroRaObject> : BaseContentRequestResolver<ImageNodeRequest, TIxroRaObject> 
        where TIxroRaObject : IxroRaObject, IIxroRaExportableAsImage
    {
        protected override Garvovex.Printing.IContentResponse Resolve(IxroRaDocument doc, ImageNodeRequest request, TIxroRaObject ixroRaObject)
        {
            // DPI must be at least 1 and zoom strictly positive; otherwise a
            // not-supported-parameter exception is thrown before any export.
            if (request.Dpi < 1)
            {
                throw ExceptionManager.NotSupportedRequestParameter(request, nameof(request.Dpi), request.Dpi);
            }
            if (request.Zoom <= 0)
            {
                throw ExceptionManager.NotSupportedRequestParameter(request, nameof(request.Zoom), request.Zoom);
            }

            // A dimension can only anchor the aspect ratio if it was supplied. A non-zero Width
            // contributes KeepWidth and a non-zero Height contributes KeepHeight. Intersecting
            // with the requested strategy drops any requested dimension that is zero: Width=800,
            // Height=0 and a request for KeepHeight give None.
            KeepAspectRatioStrategy tryingKeepAspectRatio =
                (request.Width == 0 ? KeepAspectRatioStrategy.None : KeepAspectRatioStrategy.KeepWidth) |
                (request.Height == 0 ? KeepAspectRatioStrategy.None : KeepAspectRatioStrategy.KeepHeight);
            KeepAspectRatioStrategy keepAspectRatioStrategy = tryingKeepAspectRatio & request.KeepAspectRatioStrategy;
            // Only the two keep bits are compared, so every combination of them reaches the export
            // branch.
            switch (keepAspectRatioStrategy & (KeepAspectRatioStrategy.KeepHeight | KeepAspectRatioStrategy.KeepWidth))
            {
                case KeepAspectRatioStrategy.None:
                case KeepAspectRatioStrategy.KeepHeight:
                case KeepAspectRatioStrategy.KeepWidth:
                case KeepAspectRatioStrategy.KeepWidth | KeepAspectRatioStrategy.KeepHeight:
                    {
                        // Only the zoom and best-fit fallbacks are accepted.
                        if (request.FallbackStrategy != Garvovex.Reporting.Engine.Messages.Requests.FallbackStrategy.FallbackToZoom &&
                            request.FallbackStrategy != Garvovex.Reporting.Engine.Messages.Requests.FallbackStrategy.FallbackToBestFit)
                        {
                            throw ExceptionManager.NotSupportedRequestParameter(request, nameof(request.FallbackStrategy), request.FallbackStrategy);
                        }
                        // Zoom sizing is used when no aspect ratio is kept and a dimension is
                        // missing, or when zoom fallback is requested outright. With Width=800,
                        // Height=0 and KeepHeight requested, the strategy becomes None and Height
                        // is 0, so this is true.
                        bool zoomFallback =
                                (keepAspectRatioStrategy == KeepAspectRatioStrategy.None &&
                                (request.Width == 0 || request.Height == 0)) ||
                                request.FallbackStrategy == Garvovex.Reporting.Engine.Messages.Requests.FallbackStrategy.FallbackToZoom;
                        using (Stream imageStream =
                            (ixroRaObject as IxroRaGraphicalObject).ExportImageAndResize(
                                ImageFormat.Png, request.Dpi,zoomFallback,request.Zoom ,keepAspectRatioStrategy, request.Width, request.Height))
                        {
                            // The buffer is sized from the stream's Length, so the response
                            // carries the exported PNG as raw bytes.
                            byte[] buffer = new byte[imageStream.Length];
                            imageStream.Read(buffer, 0, buffer.Length);
                            return new ImageNodeResponse(request) { RawBytes = buffer };
                        }
                    }                        
                default:
                    throw ExceptionManager.NotSupportedRequestParameter(request, nameof(request.KeepAspectRatioStrategy), request.KeepAspectRatioStrategy);
            }
        }
    }
}
