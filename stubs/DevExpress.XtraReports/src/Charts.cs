// Stands in for DevExpress XtraCharts and the report chart and sparkline controls (DevExpress.XtraCharts,
// DevExpress.XtraCharts.Native, XRChart and XRSparkline in DevExpress.XtraReports.UI): a chart holds
// series whose argument and value members name columns of its data source, and draws them as plain bars
// through System.Drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DevExpress.XtraCharts.Native;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.UI;
using DevExpress.XtraCharts;

namespace DevExpress.XtraCharts
{
    public class Diagram { }

    public class Diagram3D : Diagram { }

    public class XYDiagram : Diagram { }

    public class ValueDataMemberCollection : List<string>
    {
    }

    public class Series
    {
        public Series(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public string ArgumentDataMember { get; set; } = "";

        public ValueDataMemberCollection ValueDataMembers { get; } = new ValueDataMemberCollection();

        /// <summary>A source of this series alone; null reads the chart's source.</summary>
        public object DataSource { get; set; }
    }

    public class SeriesCollection : List<Series>
    {
    }
}

namespace DevExpress.XtraCharts.Native
{
    public interface IChartContainer
    {
        Chart Chart { get; }
    }

    public interface IChartDataProvider
    {
        object ParentDataSource { get; }
    }

    public class ChartDataContainer
    {
        private readonly XRChartOwner owner;

        internal ChartDataContainer(XRChartOwner owner)
        {
            this.owner = owner;
        }

        /// <summary>The chart's own source, else the one of its report.</summary>
        public object ActualDataSource
        {
            get { return owner.DataSource ?? owner.ParentDataSource; }
        }
    }

    /// <summary>The drawing model of a chart: its series and the source they read.</summary>
    public class Chart
    {
        private readonly XRChartOwner owner;

        internal Chart(XRChartOwner owner)
        {
            this.owner = owner;
            DataContainer = new ChartDataContainer(owner);
        }

        public ChartDataContainer DataContainer { get; }

        public SeriesCollection Series { get; } = new SeriesCollection();

        public Diagram Diagram { get; set; } = new XYDiagram();

        public string DataMember
        {
            get { return owner.DataMember; }
        }

        /// <summary>Takes over the other chart's series, diagram and source.</summary>
        public void Assign(Chart other)
        {
            Series.Clear();
            foreach (var s in other.Series)
            {
                var copy = new Series(s.Name) { ArgumentDataMember = s.ArgumentDataMember, DataSource = s.DataSource };
                copy.ValueDataMembers.AddRange(s.ValueDataMembers);
                Series.Add(copy);
            }
            Diagram = other.Diagram;
            owner.DataSource = other.DataContainer.ActualDataSource;
            owner.DataMember = other.DataMember;
        }

        /// <summary>Draws each series' first value member as bars, one group per row of the source.</summary>
        public void ExportToImage(Stream stream, ImageFormat format)
        {
            var values = Series.Select(s =>
            {
                var source = s.DataSource ?? DataContainer.ActualDataSource;
                var context = DataContext.Create(null, source, DataMember);
                return context.Rows.Cast<object>().Select(row =>
                {
                    context.Current = row;
                    var member = s.ValueDataMembers.FirstOrDefault();
                    var value = member == null ? null : context.GetValue(null, string.IsNullOrEmpty(DataMember) ? member : DataMember + "." + member.Split('.').Last());
                    double number;
                    return value != null && double.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number) ? number : 0;
                }).ToArray();
            }).ToArray();

            var size = Size.Round(owner.SizeF);
            using (var bitmap = new Bitmap(Math.Max(size.Width, 10), Math.Max(size.Height, 10)))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                var max = values.SelectMany(v => v).DefaultIfEmpty(0).Max(v => Math.Abs(v));
                int bars = values.Sum(v => v.Length);
                if (bars > 0 && max > 0)
                {
                    float barWidth = (float)bitmap.Width / bars;
                    var colors = new[] { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod };
                    int i = 0;
                    for (int s = 0; s < values.Length; s++)
                        using (var brush = new SolidBrush(colors[s % colors.Length]))
                            foreach (var v in values[s])
                            {
                                float h = (float)(Math.Abs(v) / max * (bitmap.Height - 2));
                                graphics.FillRectangle(brush, i++ * barWidth, bitmap.Height - h, Math.Max(1, barWidth - 1), h);
                            }
                }
                var encoder = ImageCodecInfo.GetImageEncoders().Any(e => e.FormatID == format.Guid) ? format : ImageFormat.Png;
                bitmap.Save(stream, encoder);
            }
        }
    }

    public class ChartBrick : ImageBrick
    {
        public ChartBrick(XRChartOwner chart) : base(chart)
        {
            Chart = ((IChartContainer)chart).Chart;
        }

        public Chart Chart { get; }
    }
}

namespace DevExpress.XtraReports.UI
{
    /// <summary>Base of report controls that read a data source of their own.</summary>
    public abstract class XRChartOwner : XRControl
    {
        public object DataSource { get; set; }

        public string DataMember { get; set; } = "";

        /// <summary>The source of the report the control sits in.</summary>
        public object ParentDataSource
        {
            get { return Report != null ? ((IDataContainer)Report).GetEffectiveDataSource() : null; }
        }

        /// <summary>Called when a new source is given; the default keeps it.</summary>
        protected virtual void ValidateDataSource(object newSource, object oldSource, string dataMember)
        {
        }

        /// <summary>Called when the control is placed in a report; the default keeps its source.</summary>
        protected virtual void AdjustDataSource()
        {
        }

        protected override void OnParentChanged(ChangeEventArgs e)
        {
            base.OnParentChanged(e);
        }
    }

    public class XRChart : XRChartOwner, IChartContainer, IChartDataProvider
    {
        private readonly Chart chart;

        public XRChart()
        {
            chart = new Chart(this);
        }

        protected Chart Chart
        {
            get { return chart; }
        }

        Chart IChartContainer.Chart
        {
            get { return chart; }
        }

        object IChartDataProvider.ParentDataSource
        {
            get { return ParentDataSource; }
        }

        public SeriesCollection Series
        {
            get { return chart.Series; }
        }

        public Diagram Diagram
        {
            get { return chart.Diagram; }
        }

        internal override IEnumerable<string> LayoutProperties
        {
            get { return base.LayoutProperties.Concat(new[] { "DataMember" }); }
        }

        protected override VisualBrick CreateBrick(VisualBrick[] childrenBricks)
        {
            return new ChartBrick(this);
        }
    }

    public class XRSparkline : XRChartOwner
    {
        /// <summary>The column of the data member's rows that gives the values.</summary>
        public string ValueMember { get; set; } = "";

        internal override IEnumerable<string> LayoutProperties
        {
            get { return base.LayoutProperties.Concat(new[] { "DataMember", "ValueMember" }); }
        }

        protected override VisualBrick CreateBrick(VisualBrick[] childrenBricks)
        {
            return new ImageBrick(this);
        }
    }
}
