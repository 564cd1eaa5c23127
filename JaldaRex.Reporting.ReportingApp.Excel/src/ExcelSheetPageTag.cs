/*
 * Renames an output worksheet from a single data value, using the matched part of the template
 * sheet name as the slot for that value. The constructor accepts only a sheet tag whose template
 * entity is a dataset with exactly one field. Optimize then supplies the value, PrepareOutput
 * turns the template name into a format string, and Produce writes the new name, checked by
 * ExcelUtils.ShortNameAndValue against the names already in the workbook. Row and column handling
 * defers to the base entity, except that no delete row is ever reported.
 */
using System;
using Aspose.Cells;
using JaldaRex.Reporting;
using JaldaRex.Reporting.ReportingApp.Excel;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using JaldaRex.Reporting.ReportingApp.Excel.Base;
using Garvovex.Cells.Wrapper;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public class ExcelSheetPageTag : ExcelEntity, ITag, ITagField, ITagTemplateEntity
    {
        #region Data members

        /// <summary>
        /// Parent returned by GetParent; it also supplies the template and output sheets.
        /// </summary>
        private ExcelSheetTag FSheetTag = null;
        /// <summary>
        /// True only when the dataset checks in the constructor pass; it gates PrepareOutput,
        /// DataObj and Optimize.
        /// </summary>
        private bool FInited = false;
        /// <summary>
        /// Set by Optimize when a non-null value arrives; while it is false, Produce leaves the
        /// sheet name unchanged.
        /// </summary>
        private bool FOptimized = false;
        private ITemplateField FTemplField = null;
        private IDataSingleValue FSingleValue = null;
        /// <summary>
        /// Format string with a {0} slot, or empty when the value alone becomes the name.
        /// </summary>
        private string FOriginalName;

        #endregion

        #region Constructors and destructors

        public ExcelSheetPageTag(ExcelSheetTag SheetTag)
        {
            FSheetTag = SheetTag;
            ITemplateDataset Dataset = null;
            // Requires exactly one template field and a data dataset that passes HasFields(1);
            // otherwise the tag does nothing.
            FInited = ((FSheetTag != null) && FSheetTag.SheetEntity.TemplateEntity.UnknownSupports<ITemplateDataset>(out Dataset) && (Dataset.Fields.Count == 1) 
                && (Dataset.DataDataset != null) && Dataset.DataDataset.HasFields(1));
            FOptimized = false;
            if (FInited)
            {
                FTemplField = Dataset.Fields[0];
            }
        }
        #endregion

        #region Global methods and functions

        void ITag.PrepareOutput(IReportingFile Output)
        {
            // A MatchedIndex of -1 means the sheet name holds no match, so the value alone becomes
            // the name.
            if (FInited && (FSheetTag.SheetEntity.MatchedIndex > -1))
            {
                FOriginalName = FSheetTag.Sheet.Name;
                // The placeholder is first swapped for a GUID, so the later brace escaping cannot
                // touch the slot that the value goes into.
                FOriginalName = FOriginalName.Remove(FSheetTag.SheetEntity.MatchedIndex, FSheetTag.SheetEntity.MatchedText.Length);
                string IndexGuid = Guid.NewGuid().ToString();
                FOriginalName = FOriginalName.Insert(FSheetTag.SheetEntity.MatchedIndex, IndexGuid);
                // Braces already present in the sheet name are doubled so String.Format keeps
                // them as text. For example "Sales {0} [P]", with [P] matched, becomes
                // "Sales {{0}} {0}".
                FOriginalName = FOriginalName.Replace("{", "{{").Replace("}", "}}");
                FOriginalName = FOriginalName.Replace(IndexGuid, "{0}");
            }
            else FOriginalName = "";
        }

        void ITag.Produce()
        {
            string Value = "";
            // extreu el valor
            if (FOptimized)
            {
                // PrepareOutput must run first so that FOriginalName is set; the format "Sales
                // {0}" with the value North gives "Sales North".
                if (FOriginalName != "") Value = String.Format(FOriginalName, FSingleValue.DisplayValue);
                else Value = FSingleValue.DisplayValue;
                // crea un array amb els noms del workbook
                string[] ExistingSheetName = new string[FSheetTag.OutputSheet.Workbook.Worksheets.Count];
                // The current sheet names, including the output sheet's own, are handed to
                // ExcelUtils.ShortNameAndValue along with the new name.
                for (int i = 0; i < FSheetTag.OutputSheet.Workbook.Worksheets.Count; i++)
                {
                    ExistingSheetName[i] = FSheetTag.OutputSheet.Workbook.Worksheets[i].Name;
                }
                // assigna el nom del sheet
                FSheetTag.OutputSheet.Name = ExcelUtils.ShortNameAndValue(Value, ExistingSheetName);
            }
        }
        #endregion

        #region Properties

        ITemplateEntity ITagTemplateEntity.TemplateEntity { get { return FTemplField; } }

        /// <summary>
        /// Null until the constructor checks pass.
        /// </summary>
        IDataObj ITagField.DataObj { get { return FInited ? FTemplField.DataField.UnknownAs<IDataObj>() : null; } }

        ITemplateEntity ITagField.TemplateEntity { get { return FTemplField; } }

        void ITagField.Optimize(IDataSingleValue OptimizedSingleValue)
        {
            if (FInited)
            {
                FSingleValue = OptimizedSingleValue;
                // A null value leaves the tag unoptimized, so Produce keeps the sheet's current
                // name.
                FOptimized = (FSingleValue != null);
            }
            else FOptimized = false;
        }

        internal override ExcelEntity GetParent()
        {
            // The parent is always the sheet tag given to the constructor.
            return FSheetTag;
        }

        protected override void SetParent(ExcelEntity Value)
        {
            base.SetParent(Value);
        }


        internal override void ExpandColumnsAround(int ColCount, ref MultipleCellArea MCellArea, ref int ChildStartRow, ref int ChildEndRow)
        {
            base.ExpandColumnsAround(ColCount, ref MCellArea, ref ChildStartRow, ref ChildEndRow);
        }

        internal override void ExpandRowsAround(int RowCount, ref MultipleCellArea MCellArea, ref int StartRow, ref int ChildStartColumn,
          ref int ChildEndColumn)
        {
            base.ExpandRowsAround(RowCount, ref MCellArea, ref StartRow, ref ChildStartColumn, ref ChildEndColumn);
        }

        internal override int GetExpandRowIndex()
        {
            return base.GetExpandRowIndex();
        }

        internal override bool GetDeletionEffectedArea(ref MultipleCellArea MCellArea, ref int LastEffectedRow, ref int ChildStartColumn, ref int ChildEndColumn)
        {
            return base.GetDeletionEffectedArea(ref MCellArea, ref LastEffectedRow, ref ChildStartColumn, ref ChildEndColumn);
        }

        internal override void DeleteRows(ExcelEntity Entity, int Index, int RowCount)
        {
            base.DeleteRows(Entity, Index, RowCount);
        }

        internal override int DeleteUndeletedRows(out int MovedRows, out bool RowsHasBeenDeleted)
        {
            return base.DeleteUndeletedRows(out MovedRows, out RowsHasBeenDeleted);
        }

        internal override int GetDeleteRowIndex()
        {
            // -1 means this tag never asks for rows to be deleted.
            return (-1);
        }
        #endregion
    }
}
