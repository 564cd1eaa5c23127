/*
 * Sparkline counterpart of the chart control: it applies design-mode SimpleDataSource substitution
 * and rasterizes on PDF export. PPSparkline creates a PPSparklineBrick that holds the control. The
 * BrickExporter attribute sends that brick to PPSparklineBrickExporter. For PDF graphics, the
 * exporter takes the brick's image as a Metafile, redraws it five times larger into a bitmap and
 * draws the bitmap with a chosen background. Other graphics targets use the base exporter.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.BrickExporters;
using DevExpress.XtraPrinting.Emf;
using DevExpress.XtraPrinting.Export.Pdf;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.UI;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect.Controls
{
    public class PPSparkline : XRSparkline, IDataContainer
    {
        /// <summary>
        /// Creates the brick for the sparkline.
        /// </summary>
        /// <param name="childrenBricks">The child bricks.</param>
        /// <returns>The new brick.</returns>
        protected override VisualBrick CreateBrick(VisualBrick[] childrenBricks)
        {
            return new PPSparklineBrick(this);
        }

        /// <summary>
        /// Repeats the design-mode lookup when the control gets a new parent, before the base
        /// handling runs.
        /// </summary>
        protected override void OnParentChanged(ChangeEventArgs e)
        {
            if (DesignMode)
                AdjustDataSource();

            base.OnParentChanged(e);
        }

        /// <summary>
        /// Passes the control itself, so the XRControl overload of GetSimpleDataSource is used.
        /// That overload tries the Site first, then the services of this control's effective data
        /// source.
        /// </summary>
        protected override void AdjustDataSource()
        {
            if (DesignMode)
            {
                var simpleDataSource = Helper.GetSimpleDataSource(this, dss => dss.Tables);
                if (simpleDataSource != null)
                {
                    DataSource = simpleDataSource;
                }
            }

            base.AdjustDataSource();
        }

        /// <summary>
        /// The order differs from PPChart: base validation runs first, with the original arguments.
        /// Design mode then sets DataSource to a SimpleDataSource from newSource's services, or to
        /// null when none is found.
        /// </summary>
        protected override void ValidateDataSource(object newSource, object oldSource, string dataMember)
        {
            base.ValidateDataSource(newSource, oldSource, dataMember);

            if (DesignMode)
            {
                var simpleDataSource = Helper.GetSimpleDataSource(newSource as IServiceProvider, dss => dss.Tables);

                if (simpleDataSource != null)
                    DataSource = simpleDataSource;
                else
                    DataSource = null;
            }
        }

        /// <summary>
        /// The control's own DataSource wins. Otherwise the report's effective data source is used,
        /// or null outside a report. In design mode that value is replaced by a SimpleDataSource
        /// when its services provide one.
        /// </summary>
        object IDataContainer.GetEffectiveDataSource()
        {

            var effectiveDataSource = DataSource != null ? DataSource : Report != null ? ((IDataContainer)Report).GetEffectiveDataSource() : null;

            if (DesignMode)
            {
                var simpleDataSource = Helper.GetSimpleDataSource(effectiveDataSource as IServiceProvider, dss => dss.Tables);
                if (simpleDataSource != null)
                    return simpleDataSource;
            }

            return effectiveDataSource;
        }
    }

    [BrickExporter(typeof(PPSparklineBrickExporter))]
    public class PPSparklineBrick : ImageBrick
    {
        /// <summary>
        /// Kept so the exporter can reach the originating control.
        /// </summary>
        PPSparkline Sparkline;
        public PPSparklineBrick(PPSparkline sparkline) : base(sparkline)
        {
            Sparkline = sparkline;
        }

        public PPSparkline MySparkline
        {
            get { return Sparkline; }
        }

    }

    public class PPSparklineBrickExporter : ImageBrickExporter
    {
        protected override void DrawClientContent(IGraphics gr, RectangleF clientRect)
        {
            var brick = this.Brick as PPSparklineBrick;
            var sparkline = brick.MySparkline;
            // Every PDF target takes the raster path; unlike the chart exporter, there is no
            // diagram-type exception.
            if (gr is PdfGraphics)
            {

                // Each side is scaled by five; for example, a 40x10 metafile becomes a 200x50
                // bitmap.
                int scale = 5;
                var imageSize = GetResolutionImageSize(gr);
                RectangleF imageRect = DevExpress.Data.Utils.ImageTool.CalculateImageRect(clientRect, imageSize, SizeMode);

                using (var ms = new MemoryStream())
                {

                    // The brick's image is cast to Metafile, so any other image type throws
                    // InvalidCastException here.
                    var mf = (Metafile)Image;

                    using (Bitmap image = new Bitmap(mf.Width * scale, mf.Height * scale))
                    {
                        using (Graphics g = Graphics.FromImage(image))
                        {

                            g.DrawImage(mf, 0, 0, image.Width, image.Height);
                        }
                        // The background comes from GetNewColor, which follows the same
                        // brick-then-page rule as the chart exporter.
                        gr.DrawImage(image, imageRect, GetNewColor(gr.PrintingSystem));
                    }
                }
            }
            else
                base.DrawClientContent(gr, clientRect);
        }

        /// <summary>
        /// Uses the brick's back color when its alpha is above zero, then the validated page back
        /// color, and falls back to DXColor.Empty.
        /// </summary>
        Color GetNewColor(PrintingSystemBase ps)
        {
            Color backColor = ((ImageBrick)Brick).BackColor;
            if (backColor.A > 0)
                return backColor;
            backColor = GetPageBackColor(ps);
            if (backColor.A > 0)
                return backColor;
            return DXColor.Empty;
        }
        Color GetPageBackColor(PrintingSystemBase ps)
        {
            return PSNativeMethods.ValidateBackgrColor(ps.Graph.PageBackColor);
        }
    }


}
