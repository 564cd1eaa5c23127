/*
 * Lays out one copy of a template row block per dataset record, stacked down a worksheet, and
 * keeps track of where each copy starts as rows are inserted or deleted around it. On the first
 * First call, the template rows are backed up, the output area is cleared and grown to hold every
 * record, and the backup is copied into each slot; the start cell of each slot is stored in
 * FRecCells. First and Next then set FRecNo, and the coordinate and range overrides read
 * FRecCells, so contained tags refresh against the current record's block. FFirstTime switches
 * those overrides between the template position and the recorded slots. FinalizeOutput removes
 * rows that contained tags left behind and shifts the later slots up to match.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using System;
using System.Linq;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public class ExcelDatasetTag : ExcelEntityRangeTag<IWrappedWorksheet, AsposeRange>, ITag, ITagGroup, ITagDataset, ITagTemplateEntity
    {
        private bool FInited;
        private IDataDataset FDataset;
        private bool FFirstTime;
        private bool FFirstExpanding;
        private IWrappedCell[] FRecCells;
        private IWrappedCell FRangeLastCell;
        private IWrappedCell FRangeLastUsed;
        private IWrappedCell FLastCell;
        private int FRecNo;
        private int FAvaialbeRows;
        private AsposeRange FBackupRng;
        private bool FBackupTotalRow;
        private bool FLookForDelete;

        /// <summary>
        /// An unassigned backup range makes the first First call take one snapshot of the template
        /// rows, which is then reused for the life of the tag.
        /// </summary>
        public ExcelDatasetTag(IWrappedWorksheet Sheet, ExcelSheetEntity SheetEntity) : base(Sheet, SheetEntity) { FBackupRng = new AsposeRange(); FAvaialbeRows = 0; }

        #region ITAG
        void ITag.Produce()
        {
            Produce();
        }

        void ITag.PrepareOutput(IReportingFile Output)
        {
            PrepareOutput(Output);
        }
        /// <summary>
        /// FInited is true only when a dataset is bound. Resetting FFirstTime makes the next First
        /// call rebuild the whole layout.
        /// </summary>
        protected virtual void PrepareOutput(IReportingFile Output)
        {
            FInited = FDataset != null;
            FFirstTime = true;
            FFirstExpanding = false;
        }
        protected virtual void Produce()
        {
        }
        #endregion

        #region ITAGTEMPLATEENTITY
        ITemplateEntity ITagTemplateEntity.TemplateEntity { get { return Get_TemplateEntity(); } }
        private ITemplateEntity Get_TemplateEntity()
        {
            return SheetEntity.TemplateEntity;
        }

        #endregion

        #region ITAGGROUP
        TagList ITagGroup.Tags { get { TagList Result; UnknownExExtensions.UnknownSupports<TagList>(Get_Tags(), out Result); return Result; } }
        void ITagGroup.FinalizeOutput()
        {
            FinalizeOutput();
        }
        void ITagGroup.PostPrepareOutput()
        {
            PostPrepareOutput();
        }
        /// <summary>
        /// The cast holds because CreateTags always builds an ExcelFileTagList.
        /// </summary>
        protected ITagList Get_Tags()
        {
            return (ExcelFileTagList)Tags;
        }
        protected void FinalizeOutput()
        {
            DeleteUndeletedRowsOfContainedTags();
        }
        protected void PostPrepareOutput()
        {
        }
        #endregion
        #region ITAGDATASET
        ITemplateEntity ITagDataset.TemplateEntity { get { return Get_TemplateEntity(); } }

        IDataDataset ITagDataset.Dataset { get { return Get_Dataset(); } }

        void ITagDataset.First(int RowCount)
        {
            First(RowCount);
        }

        void ITagDataset.Next()
        {
            Next();
        }

        protected void First(int RowCount)
        {
            FLookForDelete = false;
            if (FFirstTime)
            {
                ExcelCellCoordinate FirstCoordinates = OutputCoordinates;
                ExcelCellArea Area = SheetEntity.Area;
                // FirstRow is read before expansion, because the slot positions computed below are
                // measured from the tag's original top row.
                int FirstRow = OutputRange.Row;
                int Lines = Area.RowCount - 2;
                int LastRow = Lines * RowCount;

                if (!FBackupRng.Assigned)
                {
                    // Whole rows (values, formats and heights) are backed up when the used range
                    // spans exactly this tag's columns, as CopyRows then writes them back as whole rows.
                    CellRect LastUsedRng = ExcelEntityHelper.ParentSheetEx(this).UsedOutputRange;
                    // The snapshot goes into the first sheet of a new scratch workbook and starts
                    // one row below the tag's top row in the output sheet.
                    FBackupRng = new AsposeRange(new Workbook().Worksheets[0], 0, 0, Lines, Area.ColumnCount);
                    FBackupTotalRow = LastUsedRng.StartColumn == OutputRange.Column && LastUsedRng.ColumnCount == FBackupRng.ColumnCount;
                    if (FBackupTotalRow)
                    {
                        FBackupRng.Copy(FBackupRng.Clone(OutputRange.Worksheet, OutputRange.Row + 1, OutputRange.Column, -1, -1), AsposeRangeCopyMethod.Rows);
                    }
                    else
                    {
                        FBackupRng.Copy(FBackupRng.Clone(OutputRange.Worksheet, OutputRange.Row + 1, OutputRange.Column, -1, -1), AsposeRangeCopyMethod.NpfAsposeRangeCopyMethodNormal);
                    }
                }
                ExcelEntitySheet OutputSheet = ExcelEntityHelper.ParentSheetEx(this);
                OutputSheet.BeginExpand();
                try
                {
                    // BeginExpand and EndExpand bracket the sheet changes, and the finally block
                    // makes sure EndExpand runs even if a step throws.
                    OutputSheet.UpdateRangeAfterRow(OutputRange.Row);
                    if (LastRow > Area.RowCount)
                    {
                        OutputRange.Worksheet.Cells.ClearRange(OutputRange.CellArea);
                    }
                    else
                    {
                        OutputRange.Worksheet.Cells.ClearContents(OutputRange.CellArea);
                    }
                    OutputRange.Worksheet.Shapes.DeleteInRange(OutputRange.CellArea);
                    // While FFirstExpanding is set, GetExpandRowIndex inserts just below the top
                    // row and ExpandRows is told this is the initial expansion. The finally block
                    // clears the flag even if the expansion fails.
                    FFirstExpanding = true;
                    try
                    {
                        ExpandRowsTo(OutputRange.EndRow, OutputRange.Row + LastRow - 1);//last row = table height
                    }
                    finally
                    {
                        FFirstExpanding = false;
                    }
                    // These cells are relative to the expanded range. FRangeLastCell is the row
                    // just after the last record block, FLastCell is the row after the whole
                    // range, and FRangeLastUsed is the last row of the final block.
                    FRangeLastCell = OutputRange.Cells[LastRow, 0];
                    FLastCell = OutputRange.Cells[OutputRange.RowCount, 0];
                    FRangeLastUsed = OutputRange.Cells[LastRow - 1, 0];
                    // The snapshot is written back RowCount times from the range's top-left cell,
                    // as whole rows when FBackupTotalRow is set.
                    ExcelEntityHelper.ParentSheetEx(this).CopyRows(FBackupRng, OutputRange.TopLeft, RowCount, FBackupTotalRow);
                }
                finally
                {
                    OutputSheet.EndExpand();
                }

                int Col = OutputRange.Column;
                FRecCells = new Garvovex.Cells.Wrapper.IWrappedCell[RowCount];
                for (int I = 0; I < RowCount; I++)
                {
                    FRecCells[I] = ExcelEntityHelper.ParentSheetEx(this).OutputSheet.Cells[FirstRow + Lines * I, Col];
                }
                FFirstTime = false;
            }
            // Every First call restarts at record 0 and refreshes contained tags, even when the
            // layout already exists.
            FRecNo = 0;
            ClearOutputCache();
            ExcelEntityRangeGroupHelper.ContainedRefreshRange(this);
        }

        /// <summary>
        /// Moving to the next record only bumps FRecNo. The output coordinates and range overrides
        /// then resolve to that record's slot once the cache is cleared.
        /// </summary>
        protected void Next()
        {
            FRecNo++;
            ClearOutputCache();
            ExcelEntityRangeGroupHelper.ContainedRefreshRange(this);
            FLookForDelete = false;
        }
        protected IDataDataset Get_Dataset() { return FDataset; }

        #endregion

        protected override ListOfExcelEntity CreateTags()
        {
            return new ExcelFileTagList();
        }

        public override ExcelSheetEntity SheetEntity
        {
            // Each read narrows the area's end column, either to just before the next tag in the
            // same row or, when there is none, to the parent sheet's used range.
            get
            {
                ExcelSheetEntity Entity = base.SheetEntity;
                var nextInRow = ExcelEntityHelper.GetNextInRow(this);
                if (nextInRow != null)
                    Entity.Area.EndColumn = nextInRow.Coordinates.Column - 1;
                else if (ParentSheet != null)
                    Entity.Area.EndColumn = ExcelEntityHelper.ParentSheetEx(this).UsedRange.EndColumn;
                return Entity;
            }
            set
            {
                // The dataset is bound only when the template entity supports ITemplateDataset;
                // otherwise it is null, and PrepareOutput then leaves FInited false.
                base.SheetEntity = value;
                ITemplateDataset DataItem;
                if (UnknownExExtensions.UnknownSupports<ITemplateDataset>(SheetEntity.TemplateEntity, out DataItem))
                    FDataset = DataItem.DataDataset;
                else
                    FDataset = null;
            }
        }

        protected override ExcelCellCoordinate InnerGetOutputCoordinates()
        {
            ExcelCellCoordinate Result;
            // Before the layout exists, or once FRecNo runs past the last slot, the template
            // position is used.
            if (FFirstTime || FRecNo >= FRecCells.Count())
            {
                Result = base.InnerGetOutputCoordinates();
            }
            else
            {
                // The coordinate row is one above the record's stored start cell.
                Result.Row = FRecCells[FRecNo].Row - 1;
                Result.Column = FRecCells[FRecNo].Column;
                // As a side effect, FRangeLastCell is moved to the end of the current record: the
                // next record's start cell, or Area.RowCount - 1 rows below the coordinate for the
                // last record.
                if (FRecNo < FRecCells.Length - 1)
                {
                    FRangeLastCell = FRecCells[FRecNo + 1];
                }
                else
                    FRangeLastCell = ExcelEntityHelper.ParentSheetEx(this).OutputSheet.Cells[Result.Row + SheetEntity.Area.RowCount - 1, SheetEntity.Area.StartColumn];
            }
            return Result;
        }

        protected override AsposeRange InnerGetOutputRange()
        {
            AsposeRange Result;
            int EndColumn;
            var nextInRow = ExcelEntityHelper.GetNextInRow(this);
            if (nextInRow != null)
                EndColumn = nextInRow.OutputRange.Column - 1;
            else
                EndColumn = ExcelEntityHelper.ParentSheetEx(this).UsedOutputRange.EndColumn;
            // If the end column falls left of the start column, the tag has no width and an
            // unassigned range is returned.
            if (EndColumn >= OutputCoordinates.Column)
            {
                if (FFirstTime)
                {
                    // The range height depends on the state. Before layout it is the template area
                    // height. For a middle record it ends on the row before the next slot. For the
                    // last record it ends on the row before FLastCell.
                    Result = new AsposeRange(ExcelEntityHelper.ParentSheetEx(this).OutputSheet, true, OutputCoordinates.Row, OutputCoordinates.Column, OutputCoordinates.Row + SheetEntity.Area.RowCount - 1, EndColumn);
                }
                else if (FRecNo < FRecCells.Length - 1)
                {
                    Result = new AsposeRange(ExcelEntityHelper.ParentSheetEx(this).OutputSheet, true, OutputCoordinates.Row, OutputCoordinates.Column, FRecCells[FRecNo + 1].Row - 1, EndColumn);
                }
                else
                    Result = new AsposeRange(ExcelEntityHelper.ParentSheetEx(this).OutputSheet, true, OutputCoordinates.Row, OutputCoordinates.Column, FLastCell.Row - 1, EndColumn);

            }
            else
                Result = new AsposeRange();
            return Result;
        }

        protected override void ContainedClearOutputCache()
        {
            // Clearing the cache sets FFirstTime back to true, so coordinates fall back to the
            // template position until the next First call.
            FFirstTime = true;
            base.ContainedClearOutputCache();
            RefreshRange();
        }

        internal override void ExpandColumns(int Index, int ColCount)
        {
            ExcelEntityRangeHelper.StandardExpandColumns(this, Index, ColCount);
        }

        internal override void ExpandRows(int Index, int RowCount)
        {
            ExcelEntityRangeHelper.StandardExpandRows(this, Index, RowCount, FFirstTime && FFirstExpanding );
        }

        protected override void ExpandRowsTo(int Index, int TotalRows)
        {
            ExcelEntityRangeHelper.InnerExpandRowsTo(this, Index, TotalRows);
        }

        protected override void RegenerateOutputRange(ref AsposeRange Range)
        {
            // After the sheet changes, each stored cell reference is replaced by the cell the
            // worksheet now returns at the same address.
            if (Range.Assigned)
                Range.Refresh();
            if (FRecCells != null)
            {
                for (int zI = 0; zI < FRecCells.Length; zI++)
                {
                    FRecCells[zI] = FRecCells[zI].Worksheet.Cells[FRecCells[zI].Name];
                }
            }
            if (FLastCell != null)
                FLastCell = FLastCell.Worksheet.Cells[FLastCell.Row, FLastCell.Column];
            if (FRangeLastCell != null)
                FRangeLastCell = FRangeLastCell.Worksheet.Cells[FRangeLastCell.Row, FRangeLastCell.Column];
            if (FRangeLastUsed != null)
                FRangeLastUsed = FRangeLastUsed.Worksheet.Cells[FRangeLastUsed.Row, FRangeLastUsed.Column];
        }

        internal override void ExpandColumnsAround(int ColCount, ref MultipleCellArea MCellArea, ref int ChildStartRow, ref int ChildEndRow)
        {
            ExcelEntityRangeHelper.StandardExpandColumnsAround(this, ColCount, ref MCellArea, ref ChildStartRow, ref ChildEndRow);
        }

        internal override void ExpandRowsAround(int RowCount, ref MultipleCellArea MCellArea, ref int StartRow, ref int ChildStartColumn, ref int ChildEndColumn)
        {
            ExcelEntityRangeHelper.StandardExpandRowsAround(this, RowCount, ref MCellArea, ref ChildStartColumn, ref ChildEndColumn);
        }

        internal override int GetExpandRowIndex()
        {
            int Result;
            // There are three cases. During the initial expansion, rows are inserted just under
            // the top row. Before layout, they go at the range's end row. Afterwards, they go at
            // the current record's end cell.
            if (FFirstTime)
                if (FFirstExpanding)
                    Result = OutputRange.StartRow + 1;
                else
                    Result = OutputRange.EndRow;
            else
                Result = FRangeLastCell.Row;
            return Result;
        }

        internal override bool GetDeletionEffectedArea(ref MultipleCellArea MCellArea, ref int LastEffectedRow, ref int ChildStartColumn, ref int ChildEndColumn)
        {
            // The affected rows end just above GetLastCell and span this tag's output columns. The
            // parent then widens or checks the area.
            LastEffectedRow = GetLastCell().Row - 1;
            ChildStartColumn = OutputRange.StartColumn;
            ChildEndColumn = OutputRange.EndColumn;
            return Parent.GetDeletionEffectedArea(ref MCellArea, ref LastEffectedRow, ref ChildStartColumn, ref ChildEndColumn);
        }

        internal override void DeleteRows(ExcelEntity Entity, int Index, int RowCount)
        {
            // The index is clamped so it never goes past the range's last row. When
            // StandardDeleteRows returns false, this method moves FRangeLastCell up itself.
            // Example: a row of 30 with 4 rows deleted gives 26.
            if (!ExcelEntityRangeHelper.StandardDeleteRows(this, Math.Min(Index, this.OutputRange.EndRow), RowCount))
                if (FRangeLastCell != null)
                    FRangeLastCell = FRangeLastCell.Worksheet.Cells[FRangeLastCell.Row - RowCount, FRangeLastCell.Column];
        }

        internal override int DeleteUndeletedRows(out int MovedRows, out bool RowsHasBeenDeleted)
        {
            RowsHasBeenDeleted = false;
            int Result = 0;
            MovedRows = 0;
            // Rows are deleted only when the block's end cell lies below FRangeLastCell. Example:
            // a last cell at row 20 and FRangeLastUsed at row 14 gives a start of 19 and a count
            // of 5. The method then returns 14 as the last used row.
            if (GetDeleteRowIndex() > -1)
            {
                RowsHasBeenDeleted = ExcelEntityRangeHelper.StandardDeleteRows(this, GetLastCell().Row - 1, GetLastCell().Row - FRangeLastUsed.Row - 1, out MovedRows);
                Result = FRangeLastUsed.Row;
            }
            else
                Result = GetLastCell().Row - 1;
            return Result;
        }

        internal override int GetDeleteRowIndex()
        {
            // A result of -1 means the block already ends at FRangeLastCell, so no leftover rows
            // exist.
            if (GetLastCell().Row > FRangeLastCell.Row)
                return FRangeLastCell.Row;
            return -1;
        }

        private void DeleteUndeletedRowsOfContainedTags()
        {
            bool Moved = false;
            int EffectedRows;
            IWrappedCells Cells = null;
            bool HasBeenDeleted;
            var WarningTags = ExcelEntityRangeGroupHelper.GetMissingDeletionTags(this);
            if (WarningTags != null)
            {
                // LastOutputRow follows FRangeLastCell upward as each contained tag reports the
                // rows it moved. Cells is only set here, but it is only used later when Moved is
                // true, which requires this branch.
                int LastOutputRow = FRangeLastCell.Row;
                Cells = FRangeLastCell.Worksheet.Cells;
                for (int zI = 0; zI < WarningTags.Count; zI++)
                {
                    WarningTags[zI].DeleteUndeletedRows(out EffectedRows, out HasBeenDeleted);
                    if (EffectedRows > 0)
                    {
                        Moved = true;
                        LastOutputRow -= EffectedRows;
                        FRangeLastCell = Cells[LastOutputRow, FRangeLastCell.Column];
                    }
                    else
                        if (HasBeenDeleted)
                        LastOutputRow = FRangeLastCell.Row;
                }
                FRangeLastCell = Cells[LastOutputRow, FRangeLastCell.Column];
            }
            // When rows were removed inside a middle record, every later slot shifts up by the gap
            // between the next slot and the new end. Example: a next slot at row 40 and
            // FRangeLastCell now at row 37 moves each later slot up 3 rows.
            if (Moved && FRecNo < FRecCells.Length - 1)
            {
                EffectedRows = FRecCells[FRecNo + 1].Row - FRangeLastCell.Row;
                if (EffectedRows > 0)
                    for (int zI = FRecNo + 1; zI < FRecCells.Length; zI++)
                    {
                        FRecCells[zI] = Cells[FRecCells[zI].Row - EffectedRows, FRecCells[zI].Column];
                    }
            }
            // FRangeLastUsed is kept one row above FRangeLastCell.
            FRangeLastUsed = FRangeLastCell.Worksheet.Cells[FRangeLastCell.Row - 1, FRangeLastCell.Column];
        }
        private IWrappedCell GetLastCell()
        {
            // The block's end is found the same way as in InnerGetOutputRange: the row below the
            // template area before layout, the next slot for a middle record, or FLastCell for the
            // last record.
            if (FFirstTime)
                return ExcelEntityHelper.ParentSheetEx(this).OutputSheet.Cells[OutputCoordinates.Row + SheetEntity.Area.RowCount, OutputCoordinates.Column];
            else
                if (FRecNo < FRecCells.Length - 1)
                return FRecCells[FRecNo + 1];
            else
                return FLastCell;
        }

        protected override void ExpandColumnsTo(int Index, int TotalCols)
        {
            // This tag does not support expanding columns to a total width, so any call throws
            // InvalidOperationException.
            throw new InvalidOperationException();
        }
    }
}
