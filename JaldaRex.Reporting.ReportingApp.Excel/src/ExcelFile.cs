/*
 * Turns a spreadsheet workbook into a reporting file: it finds tag placeholders on each sheet,
 * builds a tag object for each one according to its kind, and writes the result to a file, a
 * printer or a PDF. Every save goes through SaveCreateRefreshStream, which saves the workbook to a
 * memory stream or a temporary file, reloads it and recalculates it, so the written copy is a
 * fresh workbook rather than the live one. ExcelFileTagList holds the found tags and can keep them
 * sorted with a comparer. AsposeExcelFindOptions walks a sheet in column order and reports each
 * tag occurrence, skipping formula cells and pivot-table areas. ExcelEntityGroup is the base for
 * tag groups: it sorts its child tags by start column and deletes leftover rows when output is
 * finalized.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;
using System;
using Aspose.Cells;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Telmerio_Internal_DelphiInterop_dll;
using System.IO;
using Aspose.Cells.Rendering;
using Aspose.Cells.Rendering.PdfSecurity;
using System.Windows.Forms;
using Workbook = Garvovex.Cells.Wrapper.Workbook;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
	/// <summary>
	/// Binds the generic workbook base to the wrapper's Workbook, worksheets and AsposeRange types
	/// and exposes the result through IReportingFile.
	/// </summary>
	public class ExcelFile : ExcelWorkbook<Workbook, IWrappedWorksheet, AsposeRange>, IReportingFile
	{
		/// <summary>
		/// Asked for a temporary folder when a refreshed save is too large to keep in memory.
		/// </summary>
		private App ReportingApp;
		public ExcelFile(App RepApp) : this(new Workbook(), RepApp)
		{ }
		public ExcelFile(string FileName, App RepApp) : this(new Workbook(FileName), RepApp)
		{ }
		/// <summary>
		/// Last write password applied to the sheets. It is passed as the current password the next
		/// time the sheets are protected, and it stays empty until the first protected save.
		/// </summary>
		private string OldPassword = "";
		public ExcelFile(Workbook SourceWorkbook, App RepApp) : base()
		{
			this.AssignWorkbook(SourceWorkbook);
			this.ReportingApp = RepApp;
		}
		/// <summary>
		/// The copy comes from a non-refreshing round trip, so the active cell, the formula
		/// settings and the pivot tables are left as they are. Paper size is then copied sheet by
		/// sheet, matched by index.
		/// </summary>
		public IReportingFile Clone()
		{
			Workbook wb1 = this.SaveCreateRefreshStream(false);
			ExcelFile Result = new ExcelFile(wb1, this.ReportingApp);                        

            WrappedWorksheetCollection wsc1 = this.Workbook.Worksheets;
			WrappedWorksheetCollection wsc2 = Result.Workbook.Worksheets;
			// Math.Min stops the loop at the shorter sheet count if the copy has a different
			// number of sheets.
			for (int I = 0; I < Math.Min(wsc1.Count, wsc2.Count); I++)
			{
				PageSetup ps1 = wsc1[I].PageSetup;
				if (ps1 != null)
				{
					PageSetup ps2 = wsc2[I].PageSetup;
					if (ps2 != null)
					{
						ps2.PaperSize = ps1.PaperSize;
					}
				}
			}
			return Result;
		}
		public TagList GetTags(ITemplateEntityList TemplateEntities)
		{	
            // The default constructor leaves the list unsorted, so tags stay in the order the
            // sheets and GetSheetTags add them.
            ExcelFileTagList TagList = new ExcelFileTagList();            
            for (int I = 0; I < this.Workbook.Worksheets.Count; I++)
			{
				GetSheetTags(TemplateEntities, this.Workbook.Worksheets[I], TagList);
			}                       
            return TagList;
		}

		/// <summary>
		/// Saves a refreshed copy, not this.Workbook. The refresh still moves the live workbook's
		/// selection to A1 on the first sheet and recalculates it.
		/// </summary>
		public void SaveTo(string Filename)
		{            
            Workbook wb = this.SaveCreateRefreshStream(true);
			wb.Save(Filename);
		}

		/// <summary>
		/// Rows are auto-fitted and shape values updated on every sheet before any output branch,
		/// so the printer, PDF and workbook outputs all see the adjusted layout.
		/// </summary>
		public void SaveToEx(string OutputName, IFileFormat OutputFormat, IFileFormatProperties Properties)
		{                                    
            AutoFitterOptions af = new AutoFitterOptions();
			// OnlyAuto limits fitting to rows with automatic height; hidden rows are skipped and
			// merged cells are included.
			af.OnlyAuto = true;
			af.IgnoreHidden = true;
			af.AutoFitMergedCells = true;
			for(int I = 0; I < this.Workbook.Worksheets.Count; I++)
			{
				this.Workbook.Worksheets[I].AutoFitRows(af);
			}
			for(int I = 0; I < this.Workbook.Worksheets.Count; I++)
			{
				this.Workbook.Worksheets[I].Shapes.UpdateSelectedValue();
			}
			// "print" is not a file extension: OutputName is passed to ToPrinter as the printer
			// name, and no properties are read.
			if (OutputFormat.Extension == "print")
			{                                
                ImageOrPrintOptions imgOptions = new ImageOrPrintOptions();
                imgOptions.PrintWithStatusDialog = false;				
				WrappedWorkbookRender wr = new WrappedWorkbookRender(this.Workbook, imgOptions);                                                               
                wr.ToPrinter(OutputName);
				return;
			}
			IFileFormatPropertiesCompression compressionProperties;
			IFileFormatPropertiesEncryption encryptionProperties;
			IFileFormatPropertiesEncryptionWrite encryptionWriteProperties;
			IFileFormatPropertiesCustomPages customPages;
			// This PDF path is taken only when Properties supports compression, encryption or
			// custom pages. Otherwise a PDF falls through to the plain SaveTo at the end, with no
			// PdfSaveOptions.
			if ((Properties != null) && (OutputFormat.Extension == "pdf"))
			{                
                if(UnknownExExtensions.UnknownIs<IFileFormatPropertiesCompression>(Properties) || UnknownExExtensions.UnknownIs<IFileFormatPropertiesEncryption>(Properties) || UnknownExExtensions.UnknownIs<IFileFormatPropertiesCustomPages>(Properties))
				{					
					compressionProperties = null;                    
                    UnknownExExtensions.UnknownSupports<IFileFormatPropertiesCompression>(Properties, out compressionProperties);
                    encryptionProperties = null;
                    UnknownExExtensions.UnknownSupports<IFileFormatPropertiesEncryption>(Properties, out encryptionProperties);
                    // Encryption that is present but disabled is passed on as null, so SaveToPDF
                    // adds no passwords.
                    if (encryptionProperties != null && !encryptionProperties.Enabled)
					{
						encryptionProperties = null;
					}
                    encryptionWriteProperties = null;
                    // The write password is looked up only when encryption is enabled.
                    if (encryptionProperties != null)
                    { UnknownExExtensions.UnknownSupports<IFileFormatPropertiesEncryptionWrite>(Properties, out encryptionWriteProperties); }
                    if (encryptionWriteProperties != null && !encryptionProperties.Enabled)
					{
						encryptionWriteProperties = null;
					}
                    customPages = null;
                    UnknownExExtensions.UnknownSupports<IFileFormatPropertiesCustomPages>(Properties, out customPages);
                    this.SaveToPDF(OutputName, compressionProperties, encryptionProperties, encryptionWriteProperties, customPages);
					return;
				}
			}			
            
            IFileFormatPropertiesEncryption	encryptionProp = null;
            IFileFormatPropertiesEncryptionWrite encryptionWriteProp = null;
			if (Properties != null)
			{
				// For xls, xlsx and xlsm, enabled encryption sets the open password, and a
				// non-empty write password protects every sheet.
				if (OutputFormat.Extension == "xls" || OutputFormat.Extension == "xlsx" || OutputFormat.Extension == "xlsm")
				{                    
                    if (UnknownExExtensions.UnknownIs<IFileFormatPropertiesEncryption>(Properties) && UnknownExExtensions.UnknownSupports<IFileFormatPropertiesEncryption>(Properties, out encryptionProp) && encryptionProp.Enabled)
                    {                        
                        // SaveCreateRefreshStream later reads this password to reopen the saved
                        // stream, so it must be set before SaveTo runs.
                        this.Workbook.Settings.Password = encryptionProp.Password;
                        if (UnknownExExtensions.UnknownSupports<IFileFormatPropertiesEncryptionWrite>(Properties, out encryptionWriteProp) && !String.IsNullOrEmpty(encryptionWriteProp.PasswordWrite))
						{
							for (int I = 0; I < this.Workbook.Worksheets.Count; I++)
							{
								// OldPassword is given as the current password, so sheets
								// protected by an earlier save can be protected again with the new
								// one.
								this.Workbook.Worksheets[I].Protect(ProtectionType.All, encryptionWriteProp.PasswordWrite, OldPassword);
                            }
                            OldPassword = encryptionWriteProp.PasswordWrite;
                        }
					}
				}
			}
			// Every format not handled above ends here, including a PDF whose properties support
			// none of the PDF interfaces.
			this.SaveTo(OutputName);
		}

		/// <summary>
		/// Builds PdfSaveOptions from the optional properties; any of the four arguments may be
		/// null.
		/// </summary>
		protected void SaveToPDF(string Filename, IFileFormatPropertiesCompression CompressionProperties, IFileFormatPropertiesEncryption EncryptionProperties, IFileFormatPropertiesEncryptionWrite EncryptionWriteProperties, IFileFormatPropertiesCustomPages CustomPages)
		{            
            PdfSaveOptions SO = new PdfSaveOptions();
            // Png is the default; compression level None switches to Gif and Normal to Jpeg, and
            // any other level keeps Png.
            SO.ImageType = System.Drawing.Imaging.ImageFormat.Png;
			if (CompressionProperties != null)
			{
				switch (CompressionProperties.Level)
				{
					case FileFormatCompressionLevel.None:
					{
                        SO.ImageType = System.Drawing.Imaging.ImageFormat.Gif;
						break;
					}
					case FileFormatCompressionLevel.Normal:
					{
                        SO.ImageType = System.Drawing.Imaging.ImageFormat.Jpeg;
						break;
					}
				}
			}
			if (EncryptionProperties != null)
			{
				// A user password alone grants every listed permission. A write password sets an
				// owner password and clears the same permissions. With both passwords, one options
				// object ends up with both passwords and every permission false.
				bool UserPasswordSpecified = false;				
				if (!String.IsNullOrEmpty(EncryptionProperties.Password))
				{                                        
                    SO.SecurityOptions = new PdfSecurityOptions();
					UserPasswordSpecified = true;					
                    SO.SecurityOptions.UserPassword = EncryptionProperties.Password;                    
                    SO.SecurityOptions.AnnotationsPermission = true;
                    SO.SecurityOptions.AssembleDocumentPermission = true;
                    SO.SecurityOptions.ExtractContentPermission = true;
                    SO.SecurityOptions.ExtractContentPermissionObsolete = true;
                    SO.SecurityOptions.FillFormsPermission = true;
                    SO.SecurityOptions.FullQualityPrintPermission = true;
                    SO.SecurityOptions.ModifyDocumentPermission = true;
                    SO.SecurityOptions.PrintPermission = true;
                }
                
                if (EncryptionWriteProperties != null && !String.IsNullOrEmpty(EncryptionWriteProperties.PasswordWrite))
				{
					// Reuses the object created for the user password so that password is kept.
					if(!UserPasswordSpecified)
					{
						SO.SecurityOptions = new PdfSecurityOptions();										
					}					
                    SO.SecurityOptions.OwnerPassword = EncryptionWriteProperties.PasswordWrite;
                    SO.SecurityOptions.AnnotationsPermission = false;
                    SO.SecurityOptions.AssembleDocumentPermission = false;
                    SO.SecurityOptions.ExtractContentPermission = false;
                    SO.SecurityOptions.ExtractContentPermissionObsolete = false;
                    SO.SecurityOptions.FillFormsPermission = false;
                    SO.SecurityOptions.FullQualityPrintPermission = false;
                    SO.SecurityOptions.ModifyDocumentPermission = false;
                    SO.SecurityOptions.PrintPermission = false;									
				}
			}
			// "3-5" gives StartPage 3 and EndPage 5, so PageIndex 2 and PageCount 3. "4" gives
			// PageIndex 3 and PageCount 1. Zero, negative or reversed numbers leave the full page
			// range; text that is not a number makes Convert.ToInt32 throw.
			if (CustomPages != null && !String.IsNullOrEmpty(CustomPages.PageRange))
			{
				int StartPage;
				int EndPage;
				int HyphenIndex = CustomPages.PageRange.IndexOf("-");
				if (HyphenIndex < 0)
				{
					StartPage = Convert.ToInt32(CustomPages.PageRange.Trim());
					EndPage = StartPage;
				}
				else
				{
					StartPage = Convert.ToInt32(CustomPages.PageRange.Trim().Substring(0, HyphenIndex));
					EndPage = Convert.ToInt32(CustomPages.PageRange.Trim().Substring(HyphenIndex + 1));
				}
				if ((StartPage > 0) && (EndPage > 0) && (StartPage <= EndPage))
				{
                    SO.PageIndex = StartPage - 1;
                    SO.PageCount = EndPage - StartPage + 1;
                }
			}            
            // The options are applied to the refreshed copy, not to the live workbook.
            Workbook wb = this.SaveCreateRefreshStream(true);
			wb.Save(Filename, SO);
		}

		/// <summary>
		/// Returns a new Workbook rebuilt from a saved copy of this one. When isRefreshing is true,
		/// the live workbook is first reset to A1 on the first sheet, set to recalculate on open
		/// without a calc chain, and recalculated; after reloading, the copy's pivot tables are
		/// refreshed.
		/// </summary>
		private Workbook SaveCreateRefreshStream(Boolean isRefreshing)
		{                        
            if (isRefreshing)
            {
                if (this.Workbook.Worksheets.Count > 0)
                {
					this.Workbook.Worksheets[0].ActiveCell = "A1";
					this.Workbook.Worksheets.ActiveSheetIndex = 0;
                }
                this.Workbook.Settings.CreateCalcChain = false;
                this.Workbook.Settings.ReCalculateOnOpen = true;
                this.Workbook.CalculateFormula(false);
            }            
            Workbook wbRetValue;
			Stream workbookStream = new MemoryStream();
			String tempfilename = "";
			try
			{
				// The format is kept and restored in the finally block, so
				// this.Workbook.FileFormat is the same after either Save, even when one throws.
				FileFormatType ff = this.Workbook.FileFormat;
				try
				{                                               
                    this.Workbook.Save(workbookStream, this.Workbook.FileFormat);
					// Only refreshing saves fall back to disk. Clone keeps the copy in memory at
					// any size.
					if (isRefreshing && workbookStream.Length > Constants._MaxMemoryStreamSize)
					{
						workbookStream.Dispose();
						workbookStream = null;
						String TempPath = this.ReportingApp.GetTemporaryPath();
						// A blank temporary path from the app falls back to the system temp
						// folder.
						if (TempPath.Trim() == "")
						{
							TempPath = Path.GetTempPath();
						}
						tempfilename = Path.ChangeExtension(Path.Combine(TempPath, Constants.GetGuidFileName()), ".xlsx");
                        this.Workbook.Save(tempfilename);
                    }
				}
				finally
				{
                    this.Workbook.FileFormat = ff;
                }
                // Rewinds the stream so the reload reads from its start.
                if (workbookStream != null)
                {
                    workbookStream.Position = 0;
                }
				// With no workbook password the copy loads with null options; otherwise
				// LoadOptions carries the password the copy was saved with.
				if (this.Workbook.Settings.Password == "")
				{
					if (workbookStream != null)
					{
						wbRetValue = new Workbook(workbookStream, null);
					}
					else
					{
						wbRetValue = new Workbook(tempfilename, null);
					}
				}
				else
				{       
                    LoadOptions LO = new LoadOptions();
                    LO.Password = this.Workbook.Settings.Password;                    
                    if (workbookStream != null)
					{
						wbRetValue = new Workbook(workbookStream, LO);
					}
					else
					{
						wbRetValue = new Workbook(tempfilename, LO);
					}
				}
			}
			finally
			{
				// The stream and the temporary file are released only after the new Workbook has
				// been built from them, including when loading throws.
				if (workbookStream != null)
				{
					workbookStream.Dispose();
					workbookStream = null;
				}
				if (tempfilename != "" && System.IO.File.Exists(tempfilename))
				{
					System.IO.File.Delete(tempfilename);
				}
			}
			// The reloaded copy is recalculated on every call, whether or not it is refreshing.
			wbRetValue.CalculateFormula(false);
            if (isRefreshing)
            {
				// Pivot tables are refreshed and recalculated only on refreshing saves and only
				// when DelphiInterop.IsTurkish() returns false.
				if(!DelphiInterop.IsTurkish())
				{					
					for (Int32 I = 0; I < wbRetValue.Worksheets.Count; I++)
					{
						for (Int32 J = 0; J < wbRetValue.Worksheets[I].PivotTables.Count; J++)
						{
							wbRetValue.Worksheets[I].PivotTables[J].RefreshData();
							wbRetValue.Worksheets[I].PivotTables[J].CalculateData();
						}
					}
				}
            }
			return wbRetValue;
		}

		/// <summary>
		/// The wildcard lets the spreadsheet find pick cells holding '&lt;' and a later '&gt;'. The
		/// regex then marks each tag: '&lt;', then characters other than '&gt;' or newline, where
		/// "&gt;&gt;" counts as an inner character, then '&gt;'. In "a &lt;x&gt;&gt; y&gt; b" the
		/// match is "&lt;x&gt;&gt; y&gt;".
		/// </summary>
		protected override ExcelFindOptions<IWrappedWorksheet> CreateFindOptions(IWrappedWorksheet Sheet)
		{
			return new AsposeExcelFindOptions(Sheet, "*<*>*", "<(?:[^>\n]|>>)*>");
		}

		/// <summary>
		/// Only kReplaceValue and kDeleteRow produce a tag; any other kind, or a replace value
		/// matching none of the interfaces, returns null. Interfaces are tested in order from image
		/// to field, so an entity supporting several gets the first match.
		/// </summary>
		protected override ExcelEntityRange<IWrappedWorksheet, AsposeRange> CreateTag(IWrappedWorksheet Sheet, ExcelSheetEntity SheetEntity)
		{			
			ExcelEntityRange<IWrappedWorksheet, AsposeRange> Result = null;
			if (SheetEntity.Kind == ExcelSheetEntityKind.kReplaceValue)
			{
				if (UnknownExExtensions.UnknownIs<ITemplateImage>(SheetEntity.TemplateEntity))
				{
					Result = new ExcelImageTag(Sheet, SheetEntity);
				}
				else if (UnknownExExtensions.UnknownIs<ITemplateTable>(SheetEntity.TemplateEntity))
				{
					Result = new ExcelTableTag(Sheet, SheetEntity);
				}
				else if (UnknownExExtensions.UnknownIs<ITemplateColumn>(SheetEntity.TemplateEntity))
				{
					Result = new ExcelColumnTag(Sheet, SheetEntity);
				}
				else if (UnknownExExtensions.UnknownIs<ITemplateCell>(SheetEntity.TemplateEntity))
				{
					Result = new ExcelCellTag(Sheet, SheetEntity);
				}
				else if (UnknownExExtensions.UnknownIs<ITemplateDataset>(SheetEntity.TemplateEntity))
				{
					Result = new ExcelDatasetTag(Sheet, SheetEntity);					
				}
				else if (UnknownExExtensions.UnknownIs<ITemplateSingleValue>(SheetEntity.TemplateEntity))
				{
					Result = new ExcelSingleValueTag(Sheet, SheetEntity);
				}
				else if (UnknownExExtensions.UnknownIs<ITemplateField>(SheetEntity.TemplateEntity))
				{
					Result = new ExcelFieldTag(Sheet, SheetEntity);
				}
			}
			else if (SheetEntity.Kind == ExcelSheetEntityKind.kDeleteRow)
			{
				Result = new ExcelDeleteRowTag(Sheet, SheetEntity);
			}
			return Result;
		}

		protected override ExcelEntityRangeGroup<IWrappedWorksheet, AsposeRange> CreateRow(IWrappedWorksheet Sheet)
		{
			return new ExcelEntityRow(Sheet);
		}

		/// <summary>
		/// A sheet matched as a sheet dataset by its name takes priority. Otherwise a plain sheet
		/// group is made only when the sheet has entities, and a sheet with none gets null.
		/// </summary>
		protected override ExcelEntityRangeGroup<IWrappedWorksheet, AsposeRange> CreateSheet(ITemplateEntityList TemplateEntities, IWrappedWorksheet Sheet, int SheetEntitiesCount)
		{
			ExcelEntityRangeGroup<IWrappedWorksheet, AsposeRange> Result;
			ExcelSheetEntity ActiveSheetEntity;
			if (this.ShouldBeSheetDataset(Sheet.Name, TemplateEntities, out ActiveSheetEntity) == true)
			{
				Result = new ExcelSheetTag(Sheet, ActiveSheetEntity);
			}
			else
			{
				if (SheetEntitiesCount > 0)
				{
					Result = new ExcelEntitySheet(Sheet);
				}
				else
				{
					Result = null;
				}
			}
			return Result;
		}

		/// <summary>
		/// Adds sheets until the new workbook has at least three.
		/// </summary>
		protected override Workbook CreateWorkbook()
		{            
            Workbook Result = new Workbook();
			if (Result.Worksheets.Count < 3)
			{
				while (Result.Worksheets.Count < 3)
				{
					Result.Worksheets.Add();
				}
			}
			return Result;
		}

		/// <summary>
		/// Only drops the caller's reference; nothing is disposed here.
		/// </summary>
		protected override void FreeWorkbook(ref Workbook wb)
		{
			wb = null;
		}

		/// <summary>
		/// Opens with null load options, so no password is supplied.
		/// </summary>
		protected override void LoadFromFile(string Filename)
		{            
            Workbook wb = new Workbook(Filename, null);
			this.LoadFromWorkbook(wb);
		}

		private void LoadFromWorkbook(Workbook Wbk)
		{
			this.AssignWorkbook(Wbk);
		}
    }
}

namespace JaldaRex.Reporting.ReportingApp.Excel
{
	/// <summary>
	/// A tag list over ExcelEntity items. When sorted, the whole internal list is re-sorted after
	/// every add, so the order always follows the comparer.
	/// </summary>
	public class ExcelFileTagList : ListOfExcelEntity, JaldaRex.Reporting.Interfaces.TagList
	{
		private readonly Comparer<ExcelEntity> _comp;
		private readonly bool _sorted;
		public ExcelFileTagList() : this (Comparer<ExcelEntity>.Default, false)
		{ }
        public ExcelFileTagList(Comparer<ExcelEntity> comp, bool sorted = true)
        {
            this._comp = comp;
            this._sorted = sorted;
        }
        protected override void InnerAdd(ExcelEntity item)
        {
            base.InnerAdd(item);
            if (this._sorted)
            {
                this.InternalList.Sort(this._comp);
            }
        }
        /// <summary>
        /// Only a boxed Int32 is used as a position; any other key, such as a string ID or a long,
        /// returns null.
        /// </summary>
        public ITag this[Object IndexOrID]
		{
			get
			{
				if (IndexOrID is Int32)
				{
					Int32 Index = Convert.ToInt32(IndexOrID);
					return UnknownExExtensions.UnknownAs<ITag>(base[Index]);
				}
				return null;
			}
		}
		
		void ITagList.Add(ITag Tag)
		{
			// The cast uses 'as', so a tag that is not an ExcelEntity is added as null.
			this.Add(Tag as ExcelEntity);
		}
		int ITagList.Count
		{
			get
			{
				return base.Count;
			}
		}
		ITag ITagList.this[object e]
		{
			get
			{
				return this[e];
			}
		}
    }
}

namespace JaldaRex.Reporting.ReportingApp.Excel
{
	/// <summary>
	/// Exposes the wrapped cell's row, column and value to the shared cell type; AfterConstruction
	/// runs once the base constructor is done.
	/// </summary>
	public class AsposeExcelCell : ExcelCellEx<IWrappedCell>
	{
        public AsposeExcelCell() : base()
        {
            base.AfterConstruction();
        }

        protected override  int GetColumn()
        {
            return Cell.Column;
        }
        protected override int GetRow()
        {
            return Cell.Row;
        }
        protected override object GetValue()
        {
            return Cell.Value;
        }
    }

	/// <summary>
	/// Enumerates tag occurrences on one sheet. FCell holds the current cell and the tag's index in
	/// its text, and several tags in one cell are reported in turn before the search moves to the
	/// next cell.
	/// </summary>
	public class AsposeExcelFindOptions : ExcelFindOptions<IWrappedWorksheet>
	{
		private IWrappedWorksheet FSheet;
		private IWrappedCell FFirstCell;
		private AsposeExcelCell FCell;
		private Aspose.Cells.FindOptions FFindOptions;
		private String FText;
		private Regex FRegEx;
		/// <summary>
		/// Stays null when the sheet has no pivot tables, and IsCellInPivotTables then returns
		/// false at once.
		/// </summary>
		private List<CellRect> FPivotTablesArea = null;
		/// <summary>
		/// Set by VerifyText and read by the callers to get the matched tag text, so it must be
		/// checked right after each VerifyCell or VerifyText call.
		/// </summary>
		private Match match;

        /// <summary>
        /// Returns -1 for a null cell, a formula cell or a cell inside a pivot table; otherwise it
        /// returns the position of the first tag in the cell's value text.
        /// </summary>
        private Int32 VerifyCell(IWrappedCell _Cell)
        {
            Int32 Result = -1;
            if (_Cell != null && !_Cell.IsFormula && !IsCellInPivotTables(_Cell))
			{
                
                Object val = _Cell.Value;

                Result = VerifyText(val.ToString(), 0);
            }
			return Result;
        }

        /// <summary>
        /// Returns the index of the first match starting at or after FromIndex, or -1. For
        /// "&lt;a&gt; &lt;b&gt;" with FromIndex 1, the match at 0 is skipped and 4 is returned,
        /// with match.Value "&lt;b&gt;".
        /// </summary>
        private Int32 VerifyText(String text, int FromIndex)
		{
			int Result = -1;
			match = FRegEx.Match(text);
			if (match.Success == false)
			{
				return Result;
			}
			while (match.Success == true)
			{
				if (match.Index < FromIndex)
				{
					match = match.NextMatch();
				}
				else
				{
                    return match.Index;
                }
			}
            return -1;
        }

        /// <summary>
        /// Tests a one-cell rectangle against each pivot table's TableRange2 captured in the
        /// constructor.
        /// </summary>
        private bool IsCellInPivotTables(IWrappedCell _Cell)
		{
			if (FPivotTablesArea == null)
			{
				return false;
			}
			CellRect _CellRange = new CellRect(_Cell.Row, _Cell.Column, 1, 1);
			for (int i = 0; i < FPivotTablesArea.Count; i++)
			{
				if (_CellRange.IsIntersecting(FPivotTablesArea[i]))
				{
					return true;
				}
			}
			return false;
		}

		public AsposeExcelFindOptions(IWrappedWorksheet Sheet, string Find, string RegEx) : base()
		{
			FText = Find;
			FSheet = Sheet;
			FCell = new AsposeExcelCell();
			FRegEx = new Regex(RegEx);
			// Pivot areas are captured once here, so pivot tables added to the sheet later are not
			// skipped.
			if (Sheet.PivotTables.Count > 0)
			{
				FPivotTablesArea = new List<CellRect>();
				for (int i = 0; i < Sheet.PivotTables.Count; i++)
				{					
					FPivotTablesArea.Add(Sheet.PivotTables[i].TableRange2);                    
                }
			}
		}
		public override ExcelCell GetCell()
		{
			return FCell;
		}
		/// <summary>
		/// Searches values in column order, case-insensitively, by wildcard rather than regex,
		/// across the sheet's used cell range. The first hit is kept in FFirstCell so FindNext can
		/// tell when the search wraps around.
		/// </summary>
		public override void FindFirst()
		{
			FFindOptions = new Aspose.Cells.FindOptions();            
            IWrappedCells _WrappedCells = FSheet.Cells;
            CellRect _cr = new CellRect(_WrappedCells.MinRow, _WrappedCells.MinColumn, _WrappedCells.MaxRow + 1, _WrappedCells.MaxColumn + 1);
            FFindOptions.SetRange(_cr);
            FFindOptions.SearchNext = true;
			FFindOptions.SeachOrderByRows = false;
			FFindOptions.LookInType = LookInType.Values;
			FFindOptions.LookAtType = LookAtType.EntireContent;
            FFindOptions.RegexKey = false;            
            FFindOptions.CaseSensitive = false;            
            FFirstCell = _WrappedCells.Find(FText, null, FFindOptions);
            _WrappedCells = null;
            // Cleared so that a stale match from an earlier search is not read when VerifyCell
            // returns early.
            match = null;
            Int32 MatchIndex = VerifyCell(FFirstCell);                        
            if (match != null && match.Success == true)
			{
				FCell.Assign(FFirstCell, MatchIndex, match.Value);
			}
			else
			{
				FCell.Assign(FFirstCell, -1, "");
			}			
            // A first cell with no usable tag is skipped by moving on. If nothing was found,
            // FCell.Cell is null and EOF is true at once.
            if (FFirstCell != null && FCell.MatchIndex < 0)
            {
                FindNext();
            }
        }
		/// <summary>
		/// Loops until it finds a cell with a tag or reaches the end. If the current cell has a
		/// tag, it looks for another tag after MatchIndex + 1 in the same text. When none remains,
		/// MatchIndex becomes -1, so the next pass searches onward from that cell.
		/// </summary>
		public override void FindNext()
		{
		    do
		    {
		        if (FCell.MatchIndex >= 0)
		        {
					Int32 MatchIndex = VerifyText(FCell.Value.ToString(), FCell.MatchIndex + 1);
					if (match != null && match.Success == true)
		            {
		                FCell.Assign(FCell.Cell, MatchIndex, match.Value);
		            }
		            else
		            {
		                FCell.Assign(FCell.Cell, -1, "");
		            }
		        }
		        else
		        {
		            IWrappedCell _Cell = FSheet.Cells.Find(FText, FCell.Cell, FFindOptions);
		            // Find wraps back to the first hit after the last cell, so returning
		            // FFirstCell ends the enumeration with a null cell.
		            if (_Cell == FFirstCell)
		            {
		                FCell.Assign(null, -1, "");
                        return;
		            }
					Int32 MatchIndex = VerifyCell(_Cell);
					if (match != null && match.Success == true)
		            {
		                FCell.Assign(_Cell, MatchIndex, match.Value);
		            }
		            else
		            {
		                FCell.Assign(_Cell, -1, "");
		            }
		        }
		    } while (FCell.Cell != null && FCell.MatchIndex < 0);
		}

		public override bool EOF()
		{			
            return FCell.Cell == null;
        }
	}

	/// <summary>
	/// Abstract base for tag groups. PrepareOutput, Produce and PostPrepareOutput do nothing here,
	/// and child tags are kept sorted by the nested Comparer.
	/// </summary>
	public abstract class ExcelEntityGroup : ExcelEntityRangeGroup<IWrappedWorksheet, AsposeRange>, JaldaRex.Reporting.Interfaces.ITag, JaldaRex.Reporting.Interfaces.ITagGroup
	{
		protected bool FInited;
		public ExcelEntityGroup(IWrappedWorksheet ws) : base (ws)
		{ }
		public virtual void PrepareOutput(JaldaRex.Reporting.Interfaces.IReportingFile Output)
		{ }
		public virtual void Produce()
		{ }
        /// <summary>
        /// Same reference gives 0. Entities that support IExcelTag sort before those that don't,
        /// and two non-tags are equal. Two tags compare by start column: columns 5 and 2 give 3, so
        /// x goes after y. The non-short-circuit '|' makes both lookups run so both out values are
        /// set.
        /// </summary>
        private class Comparer : Comparer<JaldaRex.Reporting.ReportingApp.Excel.Commons.ExcelEntity>
        {
            public override int Compare(ExcelEntity x, ExcelEntity y)
            {
                IExcelTag xcell = null;
                IExcelTag ycell = null;
                if ((object)x == (object)y)
                {
                    return 0;
                }
                if (!UnknownExExtensions.UnknownSupports<IExcelTag>(x, out xcell) | !UnknownExExtensions.UnknownSupports<IExcelTag>(y, out ycell))
                {
                    if (xcell != null)
                    {
                        return -1;
                    }
                    else if (ycell != null)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {                    
                    JaldaRex.Reporting.ReportingApp.Excel.Commons.ExcelCellArea Area = xcell.SheetEntity.Area;
                    int Result = Area.StartColumn;
                    JaldaRex.Reporting.ReportingApp.Excel.Commons.ExcelCellArea Area1 = ycell.SheetEntity.Area;
                    return Result - Area1.StartColumn;
                }
            }
        }
        private JaldaRex.Reporting.Interfaces.TagList Get_Tags()
        {            
            return UnknownExExtensions.UnknownAs<JaldaRex.Reporting.Interfaces.TagList>(Tags);
        }
        /// <summary>
        /// Deletes rows for the deletion tags the helper reports as not yet run. If the helper
        /// returns anything but that list type, nothing happens; the moved-row count is discarded.
        /// </summary>
        public virtual void FinalizeOutput()
        {                        
            if (ExcelEntityRangeGroupHelper.GetMissingDeletionTags(this) is List<JaldaRex.Reporting.ReportingApp.Excel.Commons.ExcelEntity> _Entities)
            {
				Int32 movedRows;
                for (int i = 0; i < _Entities.Count; i++)
                {
                    ExcelEntityHelper.DeleteUndeletedRowsEx(_Entities[i], out movedRows);
                }
            }
        }

        protected override ListOfExcelEntity CreateTags()
        {            
            ExcelEntityGroup.Comparer comparer = new ExcelEntityGroup.Comparer();
            return new ExcelFileTagList(comparer, true);
        }
        void ITagGroup.PostPrepareOutput()
        {}
        TagList ITagGroup.Tags
        {
            get
            {
                return Get_Tags();
            }
        }

        internal override void ExpandRows(int Index, int RowCount)
        {
            // The false argument is passed unchanged to the standard helper; the expand overrides
            // below all hand the work to the shared helpers.
            ExcelEntityRangeHelper.StandardExpandRows(this, Index, RowCount, false);
        }

        internal override void ExpandColumns(int Index, int ColCount)
        {
            ExcelEntityRangeHelper.StandardExpandColumns(this, Index, ColCount);
        }

        protected override void ExpandRowsTo(int Index, int TotalRows)
        {
            ExcelEntityRangeHelper.InnerExpandRowsTo(this, Index, TotalRows);
        }

        protected override void ExpandColumnsTo(int Index, int TotalCols)
        {
            ExcelEntityRangeHelper.InnerExpandColumnsTo(this, Index, TotalCols);
        }

        protected override void RegenerateOutputRange(ref AsposeRange Range)
		{
			// An unassigned range is left untouched.
			if(Range.Assigned)
			{
                Range.Refresh();
            }
        }

        internal override void ExpandColumnsAround(int ColCount, ref MultipleCellArea MCellArea, ref int ChildStartRow, ref int ChildEndRow)
        {
            base.ExpandColumnsAround(ColCount, ref MCellArea, ref ChildStartRow, ref ChildEndRow);
        }

        internal override void ExpandRowsAround(int RowCount, ref MultipleCellArea MCellArea, ref int StartRow, ref int ChildStartColumn, ref int ChildEndColumn)
        {
            base.ExpandRowsAround(RowCount, ref MCellArea, ref StartRow, ref ChildStartColumn, ref ChildEndColumn);
        }

        internal override int GetExpandRowIndex()
        {
            // New rows go directly under the group's output range.
            return OutputRange.EndRow + 1;
        }

        internal override bool GetDeletionEffectedArea(ref MultipleCellArea MCellArea, ref int LastEffectedRow, ref int ChildStartColumn, ref int ChildEndColumn)
        {
            return base.GetDeletionEffectedArea(ref MCellArea, ref LastEffectedRow, ref ChildStartColumn, ref ChildEndColumn);
        }

        internal override void DeleteRows(ExcelEntity Entity, int Index, int RowCount)
        {
            base.DeleteRows(Entity, Index, RowCount);
        }

        /// <summary>
        /// Reports that no rows were moved or deleted and returns the last output row.
        /// </summary>
        internal override int DeleteUndeletedRows(out int MovedRows, out bool RowsHasBeenDeleted)
        {
            MovedRows = 0;
            RowsHasBeenDeleted = false;
            return OutputRange.EndRow;
        }

        internal override int GetDeleteRowIndex()
        {
            return -1;
        }

	}
}
