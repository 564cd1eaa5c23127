/*
 * Request for an image node with a target size, a resolution, a zoom and two resizing strategies.
 * The strategies apply only when both dimensions are positive.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public class ImageNodeRequest : ReportingObjectNodeRequest
    {
        private KeepAspectRatioStrategy _keepAspectRatioStrategy;
        private FallbackStrategy _fallbackStrategy;

        public ImageNodeRequest(string objectId, Guid connectionId, string connectionString, Guid executionId)
            : base(objectId, connectionId, connectionString, executionId)
        {
            // Defaults are 96 dots per inch and zoom 1.
            Dpi = 96;
            Zoom = 1;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Dots Per Inch
        /// </summary>
        public int Dpi { get; set; }
        public double Zoom { get; set; }
        public KeepAspectRatioStrategy KeepAspectRatioStrategy
        {
            // Without a usable size, for example Width 0, None is reported and the stored strategy
            // is ignored. The setter still keeps that strategy for later.
            get { return (Width <= 0 || Height <= 0) ? KeepAspectRatioStrategy.None : this._keepAspectRatioStrategy; }
            set { this._keepAspectRatioStrategy = value; }
        }
        
        public FallbackStrategy FallbackStrategy
        {
            // Likewise, if Width or Height is at or below zero, the original size is kept whatever
            // fallback was set.
            get { return (Width <= 0 || Height <= 0) ? FallbackStrategy.KeepOriginalSize : this._fallbackStrategy; }
            set { this._fallbackStrategy = value; }
        }
    }


}
