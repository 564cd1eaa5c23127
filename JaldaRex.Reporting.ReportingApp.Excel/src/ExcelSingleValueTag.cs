/*
 * Writes one data value into a single output cell, either as a typed cell value with a chosen
 * number format or spliced into the existing cell text. PrepareOutput swaps a placeholder found
 * inside longer text for a GUID, and Produce later replaces that GUID with the display value.
 * Otherwise Produce stores the raw value and picks the cell style. ExcelSingleValueTag takes its
 * value from the template entity and bases its format handling on the template cell. ExcelFieldTag
 * receives its value through Optimize and its format settings from the template field. Expansion
 * requests throw, because the range is always one cell.
 */
using JaldaRex.Reporting;
using JaldaRex.Reporting.ReportingApp.Excel;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;
using JaldaRex.Reporting.Interfaces;
using System;
using JaldaRex.Reporting.ReportingApp.Excel.Base;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public abstract class ExcelBaseSingleValueTag : ExcelBaseCellTag
    {
        /// <summary>
        /// Marker placed in the cell text by PrepareOutput; when empty, Produce writes a typed
        /// value instead of splicing text.
        /// </summary>
        private string FGuid;
        /// <summary>
        /// Must be set before PrepareOutput, which clears FInited while it is null.
        /// </summary>
        protected IDataSingleValue FSingleValue = null;
        /// <summary>
        /// When true, Produce picks a plain format from the value's type instead of using the
        /// cell's format or a field format.
        /// </summary>
        protected bool FKeepSourceFormats;
        /// <summary>
        /// Excel number format taken from the template field; empty means there is none.
        /// </summary>
        protected string FFormat;
        
        public ExcelBaseSingleValueTag(IWrappedWorksheet ws, ExcelSheetEntity ent) : base(ws, ent)
        {
        }

        protected override void PrepareOutput(IReportingFile Output)
        {
            FGuid = "";
            base.PrepareOutput(Output);
            // A tag without a value is not inited, but a text placeholder is still swapped below
            // so that Produce can put the matched text back.
            FInited = FInited && (FSingleValue != null);

            ExcelSheetEntity Entity = SheetEntity;
            if (Cell != null)
            {
                var checkValue = Cell.Value;
                if (checkValue is string)
                {
                    // The search starts at the stored MatchedIndex and falls back to the start of
                    // the text when nothing is found from there.
                    if (Entity.MatchedIndex > 0 || (Cell.Value.ToString() == Entity.MatchedText))
                    {
                        Entity.MatchedIndex = Cell.Value.ToString().IndexOf(Entity.MatchedText, Entity.MatchedIndex);
                        if (Entity.MatchedIndex < 0)
                        {
                            Entity.MatchedIndex = Cell.Value.ToString().IndexOf(Entity.MatchedText);
                        }
                        // Only a match after position 0 is spliced, so a cell holding just the
                        // placeholder keeps the typed path; "Total: [V]", with [V] at index 7,
                        // becomes "Total: " followed by a GUID.
                        if (Entity.MatchedIndex > 0)
                        {
                            FGuid = Guid.NewGuid().ToString();
                            // Assigning SheetEntity runs the overriding setter, which in both
                            // subclasses recomputes FKeepSourceFormats and FFormat.
                            SheetEntity = Entity;
                            var Value = Cell.Value.ToString();
                            Value = Value.Remove(Entity.MatchedIndex, Entity.MatchedText.Length);
                            Value = Value.Insert(Entity.MatchedIndex, FGuid);
                            Cell.Value = Value;
                        }
                    }
                }
            }
        }

        protected void Produce()
        {
            string Value = "";
            string CellValue = "";
            int IndexOfGuid = -1;

            if (FGuid != "")
            {
                OutputRange.Refresh(); //requerit per obtenir les noves coordenades al template
                
                // Without a value, the original placeholder text goes back in place of the GUID.
                if (FInited) Value = FSingleValue.DisplayValue;
                else Value = SheetEntity.MatchedText;

                CellValue = Cell.Value.ToString();
                // IndexOf finds the marker wherever it now sits in the text, and the same
                // remove-then-insert steps used in PrepareOutput fill the slot.
                IndexOfGuid = CellValue.IndexOf(FGuid);
                CellValue = CellValue.Remove(IndexOfGuid, FGuid.Length);
                CellValue = CellValue.Insert(IndexOfGuid, Value);
                Cell.Value = CellValue;
                return;
            }

            // extreu el valor
            if (FInited)
            {
                OutputRange.Refresh(); //requerit per obtenir les noves coordenades al template

                var style = Cell.GetStyle();
                // Both formats are read before PutValue so the last branches below can restore
                // them.
                var oldNumberFormat = style.Number;
                var oldCustomFormat = style.Custom;
   
                object val = FSingleValue.Value;

                // Each known type goes to its matching PutValue overload, so the cell stores a
                // string, date, boolean or number rather than an object.
                if (val is string) Cell.PutValue(val as string);
                else if (val is DateTime) Cell.PutValue((DateTime)val);
                else if (val is bool) Cell.PutValue((bool)val);
                else if (val is double) Cell.PutValue((double)val);
                else Cell.PutValue(val);

                if (FKeepSourceFormats) //if Keep Source Format then reset base string format. Integer and double are always converted to simple formats
                {
                    style.Custom = "";
                    if (val is string) style.Number = 0; 
                    else if (val is DateTime)
                    {
                        // A value whose time of day is zero is treated as a date only.
                        if (((DateTime)val - new DateTime(((DateTime)val).Year, ((DateTime)val).Month, ((DateTime)val).Day)).TotalMilliseconds == 0)
                        {
                            style.Number = 14; // Date format
                        }
                        else if (System.Math.Truncate(((DateTime)val).ToOADate()) == 0)
                        {
                            // The OLE Automation day part is zero, so only a time of day remains.
                            style.Number = 18; // Time format
                        }
                        else
                        {
                            style.Number = 22; // Date time format
                        }
                    }
                    else if (val is bool) style.Number = 0; 
                    else if (val is double) style.Number = 0;
                    else style.Number = 0;
                }
                else if (FFormat != "") //use NP detected format if exists
                {
                    // The built-in index is reset to 0 and the field's format is set as the custom
                    // format.
                    style.Number = 0;
                    style.Custom = FFormat;
                }
                else if (oldCustomFormat != "") style.Custom = oldCustomFormat;
                else style.Number = oldNumberFormat;

                // The style is written back only on the typed path; the GUID path leaves the
                // cell's style as it was.
                Cell.SetStyle(style);
            }
        }

        protected override AsposeRange InnerGetOutputRange()
        {
            // Always a 1 by 1 range at the output coordinates.
            return new AsposeRange(ExcelEntityHelper.ParentSheetEx(this).OutputSheet, this.OutputCoordinates.Row, this.OutputCoordinates.Column, 1, 1);
        }

        internal override void ExpandColumns(int Index, int ColCount)
        {
            throw new InvalidOperationException("Invalid ExpandColumns");
        }

        internal override void ExpandRows(int Index, int RowCount)
        {
            throw new InvalidOperationException("Invalid ExpandRows");
        }

        protected override void ExpandRowsTo(int Index, int TotalRows)
        {
            throw new InvalidOperationException("Invalid ExpandRowsTo");
        }
        
        protected override void ClearOutputCache()
        {
            base.ClearOutputCache();
        }

        protected override void RegenerateOutputRange(ref AsposeRange Range)
        {
            if (Range.Assigned)
            {
                Range.Refresh();
            }
        }

        private IWrappedCell GetCell()
        {
            // Cell is the output cell; TemplateCell reads the same area start on the template
            // sheet.
            return OutputRange.TopLeft;
        }
        
        private IWrappedCell GetTemplateCell()
        {
            IWrappedCells Cells = ExcelEntityHelper.ParentSheetEx(this).Sheet.Cells;
            return Cells[SheetEntity.Area.StartRow, SheetEntity.Area.StartColumn];
        }

        protected IWrappedCell TemplateCell { get { return GetTemplateCell(); } }

        protected IWrappedCell Cell { get { return GetCell(); } }
    }

    public class ExcelSingleValueTag : ExcelBaseSingleValueTag, ITag
    {
        public ExcelSingleValueTag(IWrappedWorksheet ws, ExcelSheetEntity ent) : base(ws, ent)
        {
            ITemplateSingleValue Entity;
            // A template entity that is not a single value leaves FSingleValue null, so
            // PrepareOutput leaves FInited false.
            if (SheetEntity.TemplateEntity.UnknownSupports<ITemplateSingleValue>(out Entity))
            {
                FSingleValue = Entity.DataSingleValue;
            }
            else FSingleValue = null;
        }
        
        void ITag.PrepareOutput(IReportingFile Output)
        {
            PrepareOutput(Output);
        }

        void ITag.Produce()
        {
            Produce();
        }

        protected override void PrepareOutput(IReportingFile Output)
        {
            base.PrepareOutput(Output);
            // This is the template cell, not the output cell that the Cell property returns.
            IWrappedCell Cell = TemplateCell;
            try
            {
                if (Cell != null)
                {
                    // General format with no custom format on the template lets the value type
                    // pick the format; otherwise Produce restores the output cell's own format.
                    FKeepSourceFormats = (Cell.GetStyle().Number == 0) && (Cell.GetStyle().Custom == "");
                }
            }
            catch (Exception)
            {
                // If the style cannot be read, the value type picks the format.
                FKeepSourceFormats = true;
            }
        }

        public override ExcelSheetEntity SheetEntity
        {
            get
            {
                return base.SheetEntity;
            }

            set
            {
                base.SheetEntity = value;
                // Reset on each assignment; PrepareOutput then sets the real value from the
                // template cell.
                FKeepSourceFormats = true;
                FFormat = "";
            }
        }

        protected override void ExpandColumnsTo(int Index, int TotalCols)
        {
            // A single-value cell never grows sideways.
            throw new InvalidOperationException();
        }

    }

    public class ExcelFieldTag : ExcelBaseSingleValueTag, ITag, ITagField, ITagTemplateEntity
    {
        public ExcelFieldTag(IWrappedWorksheet ws, ExcelSheetEntity ent) : base(ws, ent)
        {
        }

        void ITag.PrepareOutput(IReportingFile Output)
        {
            // Calls the shared PrepareOutput directly; Optimize must supply the value first, or
            // FInited ends up false.
            base.PrepareOutput(Output);
        }

        void ITag.Produce()
        {
            Produce();
        }

        /// <summary>
        /// The data object comes from the template entity viewed as ITemplateDataObjEntity.
        /// </summary>
        IDataObj ITagField.DataObj { get { return SheetEntity.TemplateEntity.UnknownAs<ITemplateDataObjEntity>().DataObj; } }

        void ITagField.Optimize(IDataSingleValue OptimizedSingleValue)
        {
            // A null value here makes the next PrepareOutput leave the tag uninited.
            FSingleValue = OptimizedSingleValue;
        }

        ITemplateEntity ITagField.TemplateEntity { get { return TemplateEntity; } }

        public override ExcelSheetEntity SheetEntity
        {
            get
            {
                return base.SheetEntity;
            }

            set
            {
                base.SheetEntity = value;
                // Both format settings are read from the template field on every assignment.
                FKeepSourceFormats = value.TemplateEntity.UnknownAs<ITemplateField>().KeepSourceFormats;
                // The field format is converted with CellsHelper.TryDelphiFormatToExcelFormat; if
                // the conversion fails, no custom format is used.
                if (!CellsHelper.TryDelphiFormatToExcelFormat(value.TemplateEntity.UnknownAs<ITemplateField>().Format, out FFormat))
                {
                    FFormat = "";
                }
            }
        }


        protected override void ExpandColumnsTo(int Index, int TotalCols)
        {
            // A single-value cell never grows sideways.
            throw new InvalidOperationException();
        }

    }
}
