/*
 * Fills a table's cached records with one column of values read from a workbook that the template
 * column exports. The constructor finds the owning table tag in the store, or creates one, and
 * then registers itself. Produce runs once per production cycle: it asks the column's data object
 * for an exported file, opens the file's first worksheet and writes column A of each data row into
 * the matching record of the parent table's TableData under cacheKey. ResetProduction lets Produce
 * run again in the next cycle.
 */
using DevExpress.XtraReports.UI;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Support;
using JaldaRex.Reporting.Interfaces;
using System;
using System.IO;
using Aspose.Cells;


namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    class ReportTagColumn : ReportTagTemplateEntity<ITemplateColumn>
    {
        private bool productionDone;

        static ReportTagColumn()
        {
            // Marks this tag type for lookups keyed under the parent group's data member;
            // ReportTagStore's static constructor forces this to run.
            ReportTagStore.RegisterTagInfo<ReportTagColumn>(true);
        }

        /// <summary>
        /// The table is looked up by the column's table name under the given record group; when
        /// none is found, the new ReportTagTable adds itself to the store.
        /// </summary>
        public ReportTagColumn(ReportTagStore tagStore, ReportTagRecordGroup parent, ITemplateColumn column, string dataMember)
            :
            base(tagStore.GetTag<ReportTagTable>(parent, column.Table.Name) ?? new ReportTagTable(tagStore, parent, column.Table), column, column.DataColumn.DataType, dataMember, true)
        {
            tagStore.AddTag(this);
        }

        public new ReportTagTable Parent
        {
            get
            {
                return (ReportTagTable)base.Parent;
            }
        }

        protected override void PrepareOutput(XRControl outputControl, XRBinding outputBinding)
        {
        }

        protected override void PrepareOutput()
        {
        }

        protected override void Produce()
        {
            // Guard so repeated Produce calls within one cycle do not export and reload the column
            // again.
            if (productionDone)
                return;

            productionDone = true;

            if (!UnknownExExtensions.UnknownIs<IExportToBiff>(TemplateEntity.DataColumn))
                return;

            var fileName = UnknownExExtensions.UnknownAs<IExportToBiff>(TemplateEntity.DataColumn).ExportToBiff();

            if (!File.Exists(fileName))
                return;

            var workbook = new Workbook(fileName);
            var excelData = workbook.Worksheets[0].Cells;
            // Row 0 is never read, and MaxDataRow is the zero-based index of the last used row, so
            // it equals the number of rows below it. Example: data in rows 0..3 gives MaxDataRow
            // 3, and rows 1, 2 and 3 go to records 0, 1 and 2.
            var excelRowsCount = excelData.MaxDataRow;

            var tableData = Parent.TableData;
            tableData.IncreaseCountTo(excelRowsCount);

            // String columns take DisplayStringValue, the cell's formatted text. Double and
            // DateTime columns take the typed value only when the cell holds that type and
            // otherwise keep the raw Value, so a text cell in a numeric column stays text.
            if (DataType == typeof(string))
            {
                for (int i = 0; i < excelRowsCount; i++)
                    tableData[i].AddCachedObject(cacheKey, excelData[i + 1, 0].DisplayStringValue);
            }
            else
            {
                if (DataType == typeof(double))
                {
                    for (int i = 0; i < excelRowsCount; i++)
                    {
                        if (excelData[i + 1, 0].Type == CellValueType.IsNumeric)
                            tableData[i].AddCachedObject(cacheKey, excelData[i + 1, 0].DoubleValue);
                        else
                            tableData[i].AddCachedObject(cacheKey, excelData[i + 1, 0].Value);
                    }
                }
                else
                {
                    if (DataType == typeof(DateTime))
                    {
                        for (int i = 0; i < excelRowsCount; i++)
                        {
                            if (excelData[i + 1, 0].Type == CellValueType.IsDateTime)
                                tableData[i].AddCachedObject(cacheKey, excelData[i + 1, 0].DateTimeValue);
                            else
                                tableData[i].AddCachedObject(cacheKey, excelData[i + 1, 0].Value);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < excelRowsCount; i++)
                            tableData[i].AddCachedObject(cacheKey, excelData[i + 1, 0].Value);
                    }
                }
            }
        }

        public override void ResetProduction()
        {
            productionDone = false;
        }
    }
}
