/*
 * Places an exported image file as a picture at the tag's output cell and grows the template's
 * rows, and optionally its columns, to fit it. Setting SheetEntity parses image properties.
 * PrepareOutput resolves the data image and clears FInited when there is none. Produce then
 * inserts the picture and clears the placeholder cell. The ITagTemplateImage members report size
 * limits in millimetres, the DPI and the stretch mode. They turn the image properties into those
 * values, using fixed defaults when no properties exist.
 */
using System;
using System.IO;
using Aspose.Cells.Drawing;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public class ExcelImageTag : ExcelExpandableTag, ITag, ITagTemplateImage, ITagTemplateEntity
    {
        /// <summary>
        /// Null unless the template entity is a template image.
        /// </summary>
        private IDataImage FImage;

        private Base.ExcelImageTagProperties FImageProperties;

        /// <summary>
        /// Computed on first read. It uses the sheet's print quality, falling back to 96 when there
        /// is no sheet, no page setup, or a value of 0 or less.
        /// </summary>
        readonly Lazy<int> _defaultDpi;

        public ExcelImageTag(IWrappedWorksheet ws, ExcelSheetEntity ent)
            : base(ws, ent)
        {
            this._defaultDpi = new Lazy<int>(() =>
            {
                ExcelEntitySheet sheetEntity = this.ParentSheetEx();
                IWrappedWorksheet ws2 = sheetEntity != null ? sheetEntity.Sheet : null;
                Aspose.Cells.PageSetup pageSetup = (ws2 != null) ? ws2.PageSetup : null;
                int defaultdpi = (pageSetup != null) ? pageSetup.PrintQuality : 96;

                return (defaultdpi > 0) ? defaultdpi : 96;
            });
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
            if (SheetEntity.TemplateEntity.UnknownSupports<ITemplateImage>(out ITemplateImage ent))
            {
                this.FImage = ent.DataImage;
            }
            else
            {
                this.FImage = null;
            }
            base.PrepareOutput(Output);
            this.FInited = (this.FInited && (this.FImage != null));
        }

        /// <summary>
        /// When nothing is produced (not inited, or no file), the placeholder cell is still cleared
        /// if the output range is assigned.
        /// </summary>
        protected void Produce()
        {
            if (this.FInited)
            {
                string imageFile = FImage.UnknownAs<IExportToFile>().ExportToFile();
                if (!string.IsNullOrEmpty(imageFile) && File.Exists(imageFile))
                {
                    // The picture is anchored at the output range's top-left cell.
                    Picture picture = this.OutputRange.Worksheet.Pictures[this.OutputRange.Worksheet.Pictures.Add(this.OutputRange.Row, this.OutputRange.Column, imageFile)];
                    int rowHeight = this.OutputRange.Worksheet.Cells.GetRowHeightPixel(picture.UpperLeftRow);
                    
                    double pictureRowCount;

                    // The row span is estimated from the height of the picture's first row alone.
                    // For example, height 50 px over 20 px rows gives 2.5, so ceil 3 + upper row
                    // 10 - 1 puts the bottom at row 12.
                    pictureRowCount = ((double)picture.Height / (double)rowHeight);

                    double rightBottomRow = (Math.Ceiling(pictureRowCount) + picture.UpperLeftRow) - 1;
                    
                    double firstBottomRow = rightBottomRow;
                    // The span is measured again after switching to free floating. lastCoveredRow becomes
                    // the first estimate shifted by any change, which is the last row the picture
                    // covers.
                    picture.Placement = PlacementType.FreeFloating;
                    double lastCoveredRow = rightBottomRow;
                    
                    pictureRowCount = ((double)picture.Height / (double)rowHeight);

                    rightBottomRow = (Math.Ceiling(pictureRowCount) + picture.UpperLeftRow) - 1;

                    lastCoveredRow = firstBottomRow + rightBottomRow - lastCoveredRow;
                    // Read while still free floating, before placement switches back to moving
                    // with the cells.
                    int lowerRightColumn = picture.LowerRightColumn;
                     // Rows are added from just past the output range down to the last covered
                     // row.
                     ExpandRowsTo(this.OutputRange.EndRow + 1, Convert.ToInt32(lastCoveredRow));
                     if (this.FImageProperties != null && this.FImageProperties.ExpandLaterally)
                     {
                         ExpandColumnsTo(this.OutputRange.EndColumn + 1, lowerRightColumn);
                     }
                    picture.Placement = PlacementType.MoveAndDontResize;
                    // Removes the tag text left in the anchor cell under the picture.
                    this.OutputRange.TopLeft.Value = null;
                    return;
                }
            }
            if (this.OutputRange.Assigned)
            {
                this.OutputRange.TopLeft.Value = null;
            }
        }

        public override ExcelSheetEntity SheetEntity
        {
            get { return base.SheetEntity; }
            set
            {
                base.SheetEntity = value;
                if (SheetEntity.TemplateEntity.UnknownSupports<IPropertyValueList>(out IPropertyValueList e))
                {
                    this.FImageProperties = new Base.ExcelImageTagProperties(e);
                }
            }
        }

        ITemplateEntity ITagTemplateImage.TemplateEntity
        {
            get
            {
                return TemplateEntity;
            }
        }

        double ITagTemplateImage.WidthMM
        {
            get
            {
                if (FImageProperties == null)
                {
                    return 0.0;
                }
                // MaxWidth is treated as pixels at 96 DPI. 96 px gives 25.4 mm, and 192 px gives
                // 50.8 mm.
                return FImageProperties.MaxWidth / 96.0 * 25.4; // convert to mm
            }
        }

        double ITagTemplateImage.HeightMM
        {
            get
            {
                if (FImageProperties == null)
                {
                    return 0.0;
                }
                // Same 96-DPI pixel-to-mm conversion as WidthMM.
                return FImageProperties.MaxHeight / 96.0 * 25.4; // convert to mm
            }
        }

        int ITagTemplateImage.DefaultDpi
        {
            get
            {
                return _defaultDpi.Value;
            }
        }

        double ITagTemplateImage.Zoom
        {
            get
            {
                // Fixed at 1; no zoom is applied.
                return 1;
            }
        }

        KeepAspectRatio ITagTemplateImage.KeepAspectRatio
        {
            get
            {
                if (FImageProperties == null)
                {
                    return KeepAspectRatio.Stretch;
                }
                // None and Stretch both map to Stretch; any other enum value throws.
                switch (FImageProperties.StretchAction)
                {
                    case Base.ExcelImageTagStretchAction.None:
                        return KeepAspectRatio.Stretch;
                    case Base.ExcelImageTagStretchAction.FitInside:
                        return KeepAspectRatio.FitInside;
                    case Base.ExcelImageTagStretchAction.FitWidth:
                        return KeepAspectRatio.FitWidth;
                    case Base.ExcelImageTagStretchAction.FitHeight:
                        return KeepAspectRatio.FitHeight;
                    case Base.ExcelImageTagStretchAction.Stretch:
                        return KeepAspectRatio.Stretch;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        FallbackOperation ITagTemplateImage.Fallback
        {
            get
            {
                if (FImageProperties == null)
                {
                    return FallbackOperation.Resize;
                }
                // Only None maps to Resize; every fit or stretch mode maps to Reduce.
                switch (FImageProperties.StretchAction)
                {
                    case Base.ExcelImageTagStretchAction.None:
                        return FallbackOperation.Resize;
                    case Base.ExcelImageTagStretchAction.FitInside:
                    case Base.ExcelImageTagStretchAction.FitWidth:
                    case Base.ExcelImageTagStretchAction.FitHeight:
                    case Base.ExcelImageTagStretchAction.Stretch:
                        return FallbackOperation.Reduce;
                    default:
                        throw new NotSupportedException();
                }
            }
        }
    }
}
