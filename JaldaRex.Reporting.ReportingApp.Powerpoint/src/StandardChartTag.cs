/*
 * Refills a chart's categories and series points from the cells of its chart data workbook, driven
 * by the column tags read from the template header. Category columns are applied first, then each
 * value column is matched to an existing series by its SeriesIndex, and every cell is added with
 * the point method that fits the chart type.
 */
using System.Linq;
using Aspose.Slides.Charts;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
  public partial class PowerpointPres
  {
    private partial class StandardChartTag
    {
      /// <summary>
      /// Rebuilds the categories from the category column and each tagged series from its value
      /// column. Data starts at row 1 in the workbook, since row 0 holds the header with the tags.
      /// </summary>
      public override void PopulateChart(Aspose.Slides.Charts.Chart output)
      {
        // Tags is read by position, and only the column tags are kept, in tag order.
        var Columns = Enumerable.Range(0, Tags.Count).Select(i => Tags[i]).OfType<StandardChartColumnTag>().ToList();
        var wb = output.ChartData.ChartDataWorkbook;

        // The categories are cleared once per category column, so when more than one is tagged the
        // last one listed wins.
        foreach (var Category in Columns.Where(c => c.IsCategory))
        {
          output.ChartData.Categories.Clear();
          for (int iRow = 0; iRow < Category.RowCount; iRow++)
          {
            // GetCell takes worksheet 0, then row and column; with RowCount 3 the cells read are
            // rows 1, 2 and 3 of the category column.
            output.ChartData.Categories.Add(wb.GetCell(0, iRow + 1, Category.ColumnIndex));
          }
        }

        // A tag whose SeriesIndex points past the existing series is skipped, and no series is
        // added for it.
        foreach (var Column in Columns.Where(c => !c.IsCategory && c.SeriesIndex < output.ChartData.Series.Count))
        {
          IChartDataPointCollection DataPoints = output.ChartData.Series[Column.SeriesIndex].DataPoints;
          DataPoints.Clear();
          for (int iRow = 0; iRow < Column.RowCount; iRow++)
          {
            IChartDataCell Cell = wb.GetCell(0, iRow + 1, Column.ColumnIndex);
            // Doughnut takes the pie method, for example; every type not listed, column charts
            // included, falls to the bar method.
            switch (output.Type)
            {
              case ChartType.Line:
              case ChartType.StackedLine:
              case ChartType.LineWithMarkers:
                DataPoints.AddDataPointForLineSeries(Cell);
                break;
              case ChartType.Pie:
              case ChartType.Pie3D:
              case ChartType.Doughnut:
                DataPoints.AddDataPointForPieSeries(Cell);
                break;
              case ChartType.Area:
              case ChartType.StackedArea:
                DataPoints.AddDataPointForAreaSeries(Cell);
                break;
              default:
                DataPoints.AddDataPointForBarSeries(Cell);
                break;
            }
          }
        }
      }
    }
  }
}
