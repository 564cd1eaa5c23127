/*
 * Image template leaf node that converts its millimetre size into pixels at the output DPI and
 * requests image bytes with that size, zoom and its aspect and fallback strategies. The returned
 * bytes are wrapped in a content ImageNode. On an empty response the configuration's EmptyStrategy
 * decides: either the report branch fails, or a placeholder image with the default empty-content
 * text is drawn at 96 DPI and sized through SetWidthAndHeight.
 */
using System;
using Autofac;
using Autofac.Core;
using Garvovex.Printing;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Content = Garvovex.Reporting.Reports.Tree.Content;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    public class ImageNode : TemplateObjectLeafNode<ImageNode, ImageNodeSettings, Content.ImageNode, ImageNodeRequest, ImageNodeResponse>
    {
        public double WidthMM { get; set; }
        public double HeightMM { get; set; }
        public int DefaultDpi { get; protected set; }
        public double Zoom { get; set; }
        public KeepAspectRatioStrategy KeepAspectRatioStrategy { get; set; }
        public FallbackStrategy FallbackStrategy { get; set; }
        /// <summary>
        /// Pixel size of the placeholder when both requested sides are zero, and the ratio used for
        /// aspect-preserving resizes. DefaultDpiForSize is the DPI used to size placeholders.
        /// </summary>
        public static readonly int DefaultWidth = 368;
        public static readonly int DefaultHeight = 312;
        public static readonly int DefaultDpiForSize = 96;

        private readonly EmptyContentImageHelper _imageHelper = new EmptyContentImageHelper();
        /// <summary>
        /// DPI picked by the most recent CreateContentNodeRequest call, kept as instance state.
        /// </summary>
        private int _requestDpi;


        public ImageNode(string templateId, int defaultDpi = 96)
            : base(templateId)
        {
            DefaultDpi = defaultDpi;
            // Zoom starts at 1; the sizes stay 0 and the strategies keep their enum zero value
            // until set.
            Zoom = 1;
        }

        public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
        {
            // The cast requires OfficeReportOutputSettings, and any other type throws
            // InvalidCastException. A null Dpi falls back to DefaultDpi.
            var outputSettings = (OfficeReportOutputSettings)transformationCtx.Configuration.OutputSettings;
            _requestDpi = outputSettings.Dpi ?? DefaultDpi;
            // Millimetres to pixels is mm / 25.4 * DPI. For example, 50 mm at 96 DPI gives 188.98,
            // which rounds to 189; Math.Round rounds exact halves to even.
            var width = (int)Math.Round(WidthMM / 25.4 * _requestDpi);
            var height = (int)Math.Round(HeightMM / 25.4 * _requestDpi);

            return new ImageNodeRequest(ObjectId, ConnectionId, transformationCtx.Configuration.ConnectionStrings[ConnectionId], transformationCtx.Configuration.ExecutionId)
            {
                Width = width,
                Height = height,
                Dpi = _requestDpi,
                Zoom = Zoom,
                KeepAspectRatioStrategy = KeepAspectRatioStrategy,
                FallbackStrategy = FallbackStrategy,
            };
        }

        public override Content.ImageNode ApplyResponse(ImageNodeResponse response, TcTransformationContext transformationCtx)
        {
			return new Content.ImageNode(this)
            {
                ConnectionString = transformationCtx.Configuration.GetConnectionString(ConnectionId),
                RawBytes = response.RawBytes
            };
        }

        public override Content.ImageNode ApplyEmptyResponse(EmptyContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            switch(transformationCtx.Configuration.EmptyStrategy)
            {
                case ContentNodeEmptyStrategy.FailReport:
                    // FailReport marks the parent content node's branch as failed with this reason
                    // and returns null, so no content node is produced.
                    var failReason = new Exception($"Invalid selections are applied to chart {ObjectId}: {response.AppliedFilters}");
                    transformationCtx.ParentContentNode.FailReportBranch(failReason);
                    return null;
                case ContentNodeEmptyStrategy.InsertMessage:
                case ContentNodeEmptyStrategy.Unspecified:
                    // Placeholder size uses the fixed 96 DPI, not the output DPI. For example, 0
                    // mm on both sides gives 0x0, which SetWidthAndHeight replaces with 368x312.
                    var width = (int)Math.Round(WidthMM / 25.4 * DefaultDpiForSize);
                    var height = (int)Math.Round(HeightMM / 25.4 * DefaultDpiForSize);
                    SetWidthAndHeight(ref width, ref height);
                    var imageBytes = _imageHelper.GetEmptyContentImage(width, height, transformationCtx.Configuration.DefaultEmptyContentText);
                    return new Content.ImageNode(this)
                    {
                        ConnectionString = transformationCtx.Configuration.GetConnectionString(ConnectionId),
                        RawBytes = imageBytes
                    };
                // Any other strategy value yields null without failing the branch.
                default:
                    return null;
            }
          }
        #region SetWidthAndHeight
        public void SetWidthAndHeight(ref int requestWidth,ref int requestHeight)
        {
            //If strategy is stretch the zoom component should not be considered
            const int zoom = 1;
            // Both sides zero means no size was given, so the 368x312 default is used whatever the
            // strategy.
            if (requestWidth==0 && requestHeight==0)
            {
                requestWidth = DefaultWidth * zoom;
                requestHeight = DefaultHeight * zoom;
            }
            else
            {
                // Strategies without a case here leave both values as passed.
                switch (KeepAspectRatioStrategy)
                {

                    case KeepAspectRatioStrategy.WidthResizeHeight:
                        // Height follows width at the 368:312 ratio. For example, width 184 gives
                        // round(312 * 184 / 368) = 156.
                        requestHeight = (int)Math.Round(DefaultHeight * requestWidth * 1f / DefaultWidth) *zoom;
                        break;

                    case KeepAspectRatioStrategy.HeightResizeWidth:
                        // Width follows height at the same ratio. For example, height 156 gives
                        // round(368 * 156 / 312) = 184.
                        requestWidth = (int)Math.Round(DefaultWidth * requestHeight * 1f / DefaultHeight) * zoom;
                        break;

                    case KeepAspectRatioStrategy.LetterBox:
                    case KeepAspectRatioStrategy.CropToFit:
                        // Sides that were given are kept, and only a zero side takes its default.
                        // For example, 200x0 becomes 200x312.
                        if (requestWidth == 0)
                        {
                            requestWidth = DefaultWidth * zoom;
                        }
                        if (requestHeight == 0)
                        {
                            requestHeight = DefaultHeight * zoom;
                        }
                        break;

              
                }
            }
        }
        #endregion
    }
}
