/*
 * Extends the report chart control in two ways: in design mode its data sources are replaced by a
 * SimpleDataSource obtained through IDataSourcesService, and PDF export draws 2D charts as an
 * enlarged raster image. PPChart creates a PPCharBrick that holds a reference to the control. The
 * BrickExporter attribute routes that brick to PPCharBrickExporter. For PDF graphics with a non-3D
 * diagram, the exporter copies the chart into a temporary XRChart, exports it to EMF in memory,
 * redraws that at twice its size into a bitmap and draws the bitmap. Every other case uses the
 * base image exporter.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using DevExpress.Utils;
using DevExpress.Utils.Serializing;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Native;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.BrickExporters;
using DevExpress.XtraPrinting.Emf;
using DevExpress.XtraPrinting.Export.Pdf;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.UI;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect.Controls
{
    public class PPChart : XRChart, IChartDataProvider, IDataContainer
    {
        /// <summary>
        /// Creates the brick for the chart.
        /// </summary>
        /// <param name="childrenBricks">The child bricks.</param>
        /// <returns>The new brick.</returns>
        protected override VisualBrick CreateBrick(VisualBrick[] childrenBricks)
        {
            // The brick keeps this control so the exporter can later read its diagram and size.
            return new PPCharBrick(this);
        }

        /// <summary>
        /// Starts from the report's effective data source, or null when the control is not yet in a
        /// report. In design mode, a SimpleDataSource found through that source's services takes
        /// its place.
        /// </summary>
        object IChartDataProvider.ParentDataSource
        {
            get
            {
                var report = Report;
                var parentDataSource = report != null ? ((IDataContainer)report).GetEffectiveDataSource() : null;

                if (DesignMode)
                {
                    var simpleDataSource = Helper.GetSimpleDataSource(parentDataSource as IServiceProvider, dss => dss.Tables);
                    if (simpleDataSource != null)
                        return simpleDataSource;
                }

                return parentDataSource;
            }
        }

        /// <summary>
        /// Starts from the chart's own actual data source rather than the report's. The same
        /// design-mode SimpleDataSource substitution applies; otherwise the value passes through
        /// unchanged.
        /// </summary>
        object IDataContainer.GetEffectiveDataSource()
        {
            var effectiveDataSource = Chart.DataContainer.ActualDataSource;

            if (DesignMode)
            {
                var simpleDataSource = Helper.GetSimpleDataSource(effectiveDataSource as IServiceProvider, dss => dss.Tables);
                if (simpleDataSource != null)
                    return simpleDataSource;
            }

            return effectiveDataSource;
        }

        /// <summary>
        /// In design mode, DataSource is overwritten before base validation runs. It becomes a
        /// SimpleDataSource found through newSource's services, or null when none is found, which
        /// includes a newSource that is not an IServiceProvider. The base call still receives the
        /// original newSource argument.
        /// </summary>
        protected override void ValidateDataSource(object newSource, object oldSource, string dataMember)
        {
            if (DesignMode)
            {
                var simpleDataSource = Helper.GetSimpleDataSource(newSource as IServiceProvider, dss => dss.Tables);

                if (simpleDataSource != null)
                    DataSource = simpleDataSource;
                else
                    DataSource = null;
            }

            base.ValidateDataSource(newSource, oldSource, dataMember);
        }

        /// <summary>
        /// Looks up services through the control's Site. Unlike ValidateDataSource, it leaves
        /// DataSource untouched when no SimpleDataSource is found.
        /// </summary>
        protected override void AdjustDataSource()
        {
            if (DesignMode)
            {
                var simpleDataSource = Helper.GetSimpleDataSource(Site, dss => dss.Tables);
                if (simpleDataSource != null)
                {
                    DataSource = simpleDataSource;
                }
            }

            base.AdjustDataSource();
        }

        /// <summary>
        /// Repeats the design-mode lookup whenever the control gets a new parent, before the base
        /// handling runs.
        /// </summary>
        protected override void OnParentChanged(ChangeEventArgs e)
        {
            if (DesignMode)
                AdjustDataSource();

            base.OnParentChanged(e);
        }
    }

    /// <summary>
    /// The attribute makes the printing system export this brick with PPCharBrickExporter instead
    /// of the default chart exporter.
    /// </summary>
    [BrickExporter(typeof(PPCharBrickExporter))]
    public class PPCharBrick : ChartBrick
    {
        XRChart chart;
        public PPCharBrick(XRChart chart) : base(chart)
        {
            this.chart = chart;
        }

        /// <summary>
        /// Null when the brick was built from a plain XRChart rather than a PPChart.
        /// </summary>
        public PPChart MyChart
        {
            get { return chart as PPChart; }
        }

    }

    public class PPCharBrickExporter : ImageBrickExporter
    {
        protected override void DrawClientContent(IGraphics gr, RectangleF clientRect)
        {
            var brick = this.Brick as PPCharBrick;
            var chart = brick.MyChart;
            // Only PDF output of 2D diagrams takes the raster path. 3D diagrams and all other
            // graphics targets use the base image export.
            if (gr is PdfGraphics && !(chart.Diagram is Diagram3D))
            {

                // The bitmap is twice the metafile size per side; for example, a 300x200 metafile
                // gives a 600x400 bitmap, which is then fitted into imageRect.
                int scale = 2;
                var imageSize = GetResolutionImageSize(gr);
                // Target area inside clientRect, computed from the resolution-adjusted image size
                // and the brick's SizeMode.
                RectangleF imageRect = DevExpress.Data.Utils.ImageTool.CalculateImageRect(clientRect, imageSize, SizeMode);

                using (var ms = new MemoryStream())
                {
                    // A separate XRChart receives the brick's chart settings and the control's
                    // size. It does the EMF export and is disposed once the bytes are in the
                    // stream.
                    using (var xrChart = new XRChart())
                    {
                        xrChart.SizeF = chart.SizeF;
                        ((IChartContainer)xrChart).Chart.Assign(brick.Chart);
                        ((IChartContainer)xrChart).Chart.ExportToImage(ms, ImageFormat.Emf);
                    }
                    // Rewinds the stream so the Metafile reads the EMF from its first byte.
                    ms.Seek(0, SeekOrigin.Begin);

                    using (var mf = new Metafile(ms))
                    {
                        using (Bitmap image = new Bitmap(mf.Width * scale, mf.Height * scale))
                        {
                            using (Graphics g = Graphics.FromImage(image))
                            {

                                // Stretches the vector metafile across the larger bitmap, so the
                                // picture is rendered at the higher resolution.
                                g.DrawImage(mf, 0, 0, image.Width, image.Height);
                            }
                            gr.DrawImage(image, imageRect, GetNewColor(gr.PrintingSystem));
                        }
                    }
                }
            }
            else
                base.DrawClientContent(gr, clientRect);
        }

        /// <summary>
        /// Chooses the fill behind the image. It uses the brick's back color if its alpha is above
        /// zero, otherwise the validated page back color if its alpha is above zero, otherwise
        /// DXColor.Empty. For example, a transparent brick on an opaque white page is drawn on
        /// white.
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
