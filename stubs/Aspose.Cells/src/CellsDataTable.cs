// Stands in for Aspose.Cells' Cells.DeleteBlankRows, Cells.ExportDataTable and ExportTableOptions
// (called by the Scheduler's filters-and-recipients import): rows without any value are removed,
// and a block of cells is read into a DataTable, the first row giving the column names.
using System;
using System.Data;
using System.Linq;

namespace Aspose.Cells
{
    public class ExportTableOptions
    {
        public bool ExportColumnName { get; set; }

        public bool ExportAsString { get; set; }
    }

    public partial class Cells
    {
        public void DeleteBlankRows()
        {
            var lastColumn = Math.Max(MaxColumn, 0);
            for (var row = MaxRow; row >= 0; row--)
            {
                var blank = Enumerable.Range(0, lastColumn + 1).All(column => string.IsNullOrEmpty(this[row, column].StringValue));
                if (blank)
                    DeleteRows(row, 1, true);
            }
        }

        public DataTable ExportDataTable(int firstRow, int firstColumn, int totalRows, int totalColumns, ExportTableOptions options)
        {
            var table = new DataTable();
            var dataRow = firstRow;
            for (var column = 0; column < totalColumns; column++)
            {
                var name = options != null && options.ExportColumnName ? this[firstRow, firstColumn + column].StringValue : null;
                if (string.IsNullOrEmpty(name) || table.Columns.Contains(name))
                    name = "Column" + (column + 1);
                table.Columns.Add(name, options != null && options.ExportAsString ? typeof(string) : typeof(object));
            }
            if (options != null && options.ExportColumnName)
                dataRow++;

            for (var row = dataRow; row < firstRow + totalRows; row++)
            {
                var values = new object[totalColumns];
                for (var column = 0; column < totalColumns; column++)
                {
                    var cell = this[row, firstColumn + column];
                    values[column] = options != null && options.ExportAsString ? (object)cell.StringValue : cell.Value ?? DBNull.Value;
                }
                table.Rows.Add(values);
            }
            return table;
        }
    }
}
