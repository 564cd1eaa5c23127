/*
 * Renders a data table tag into a Word document. Produce gets the data as a BIFF workbook or, when
 * that export is absent, as a semicolon-separated CSV. It drops the first row if headers are off
 * and converts the first worksheet into a Word table. If the tag paragraph sits in a table of
 * exactly one row and one cell, the result either replaces that table's rows or grows out of the
 * template cell, depending on KeepSourceFormats. Otherwise the table goes after the tag paragraph
 * and the tag text is removed. TagProperties holds ShowHeaders and WrapText.
 */
using Aspose.Cells;
using Aspose.Words;
using Aspose.Words.Tables;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Word.BaseTags;
using System;
using System.Linq;
using JaldaRex.Reporting.CustomProperties;
using JaldaRex.Reporting.ReportingApp.Word.Properties;
using System.Windows.Forms;
using Telmerio.NET.DelphiInterop;

namespace JaldaRex.Reporting.ReportingApp.Word.Tags
{
	using Cell = Aspose.Words.Tables.Cell;
	using Row = Aspose.Words.Tables.Row;
	using LoadFormat = Aspose.Words.LoadFormat;
	using SaveFormat = Aspose.Words.SaveFormat;

	/// <summary>
	/// Defines the WordTable to get the object of the design class Table
	/// </summary>
	internal class WordTable : BaseWordEntityObject<ITemplateTable>
	{
		public class TagProperties : BaseWordObject.TagProperties
		{
			/// <summary>
			/// AskToResetColumns limits the question to once per TagProperties instance.
			/// ResetColumns holds the outcome and decides whether the ShowHeaders setter also
			/// writes to every column.
			/// </summary>
			private bool AskToResetColumns;
			private bool ResetColumns;

			#region TagProperties

			public TagProperties(IPropertyValueList PropertyValues) : base(PropertyValues) { AskToResetColumns = true; ResetColumns = false; }

			private ReportingPropertyValue<bool>[] GetShowHeaderValueList()
			{
				return ShowHeaderValues;
			}

			/// <summary>
			/// Runs when ShowHeaders is edited. On the first real change, the current table value
			/// is compared with each column's ShowHeader, and the user is asked at the first column
			/// that differs; Yes returns true and No returns false. If no column differs, true is
			/// returned. Later edits return the stored answer without asking.
			/// </summary>
			public Boolean OnShowHeadersChange(IPropertyDef Property_, IPropertyDefList Properties)
			{
				bool val = ShowHeaders;
				if (val != (bool)Property_.Value && AskToResetColumns)
				{
					ResetColumns = true;
					AskToResetColumns = false;

					// Go through all columns and ask questions
					ITemplateTable values = Values.UnknownAs<ITemplateTable>();
					if (values != null)
					{
						for (int i = 0; i < values.Columns.Count; i++)
						{
							if (values.Columns[i].UnknownSupports<IPropertyValueList>(out IPropertyValueList p))
							{
								WordColumn.TagProperties column = new WordColumn.TagProperties(p);
								if (column.ShowHeader != val)
								{
									if (MessageBox.Show(Resources.ShowHeaderQuestion, Resources.ShowHeaderQuestionHeader,
										MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
									{
										ResetColumns = true;
										return ResetColumns;
									}
									else
									{
										ResetColumns = false;
										return ResetColumns;
									}
								}
							}
						}
					}
				}
				return ResetColumns;
			}

			/// <summary>
			/// Gets or sets ShowHeaders.
			/// </summary>
			[ReportingPropertyLabel(typeof(Resources), "ColumnTagShowHeaderLabel")]
			[ReportingOnChangeMethod("OnShowHeadersChange")]
			[ReportingValueListMethod(ValueListType.Method, "GetShowHeaderValueList")]
			public Boolean ShowHeaders
			{
				get
				{
					return Values.GetValue<bool>("ExcelColumnTag.ShowHeader", true);
				}
				set
				{
					Values.Bools["ExcelColumnTag.ShowHeader"] = value;
					if (ResetColumns)
					{
						// When the reset was accepted, every column exposing a property list gets
						// the same ShowHeader value.
						ITemplateTable prj = Values.UnknownCast<ITemplateTable>();
						for (int i = 0; i < prj.Columns.Count; i++)
						{
							if(prj.Columns[i].UnknownSupports<IPropertyValueList>(out IPropertyValueList p))
							{
								WordColumn.TagProperties column = new WordColumn.TagProperties(p);
								column.ShowHeader = value;
							}
						}
					}
				}
			}

			/// <summary>
			/// Gets or sets WrapText.
			/// </summary>
			[ReportingPropertyLabel(typeof(Resources), "TableTagWrapTextLabel")]
			public Boolean WrapText
			{
				get
				{
					return Values.GetValue<bool>("ExcelTableTag.WrapText", true);
				}
				set
				{
					Values.Bools["ExcelTableTag.WrapText"] = value;
				}
			}

			#endregion

			#region Values to Value List

			private static readonly ReportingPropertyValue<Boolean>[] ShowHeaderValues = new ReportingPropertyValue<Boolean>[]
			{
				new ReportingPropertyValue<Boolean>() { Description = Resources.ColumnTagShowHeaderTrue, Value = true},
				new ReportingPropertyValue<Boolean>() { Description = Resources.ColumnTagShowHeaderFalse, Value = false}
			};

			#endregion
		}
		#region Properties

		private readonly TagProperties properties;

		#endregion

		public WordTable(BaseWordObject Parent, ITemplateTable TemplateTable, Node TemplateNode, string TagName, int[] TagIndex) :
			base(Parent, TemplateTable, TemplateNode, TagName, TagIndex)
		{
			properties = new TagProperties(Entity.UnknownAs<IPropertyValueList>());
		}

		protected override void PrepareOutput()
		{
		}

		protected override void Produce()
		{
			if (TrueOutputNode != null && TrueOutputNode.ParentNode != null)
			{
				// If the export throws before assigning, nameFile stays empty and the exception is
				// swallowed. The empty-or-null check below then skips output entirely.
				string nameFile = "";

				// Starts as an empty workbook so the CSV path has a first sheet to import into.
				Workbook WB = new Workbook();
				bool keepSourceFormats = Entity.KeepSourceFormats;
				try
				{
					if (Entity.DataTable.UnknownAs<IExportToBiff>() != null)
					{
						nameFile = Entity.DataTable.UnknownAs<IExportToBiff>().ExportToBiff();

						if (nameFile != null)
							WB = new Workbook(nameFile);

					}
					else
					{
						nameFile = Entity.DataTable.UnknownAs<IExportToCsv>().ExportToCsv();

						if (nameFile != null)
						{
							// Splits fields on ';', converts numeric text and imports from cell A1
							// of the first sheet.
							WB.Worksheets[0].Cells.ImportCSV(nameFile, ";", true, 0, 0);
						}
					}
				}
				catch (Exception) { }

				if (nameFile != "" && nameFile != null)
				{
					ConverterXls2Doc ch = new ConverterXls2Doc();
					if (!properties.ShowHeaders)
					{
						// Hiding headers means the first worksheet row is removed before
						// conversion.
						WB.Worksheets[0].Cells.DeleteRow(0);
					}
					Table tab = ch.gettable(WB, TrueOutputNode.Document as Document, properties.WrapText );
					// True only when the tag paragraph's cell is alone in its row and that row is
					// alone in its table.
					if (TrueOutputNode.ParentNode is Cell && TrueOutputNode.ParentNode.NextSibling == null &&
						TrueOutputNode.ParentNode.PreviousSibling == null && TrueOutputNode.ParentNode.ParentNode.NextSibling == null &&
						TrueOutputNode.ParentNode.ParentNode.PreviousSibling == null)
					{
						if (keepSourceFormats) //preserve source format
						{
							InsertTableByInsertingRows(tab);
						}
						else
						{
							InsertTableByFillingTable(tab);
						}
					}
					else
					{
						TrueOutputNode.ParentNode.InsertAfter(tab, TrueOutputNode);
						bool j = false;
						// Strips the tag from each run, preferring UniqueTagName. Any non-run
						// child sets j, which keeps the paragraph.
						foreach (Node element in (Paragraph)TrueOutputNode)
						{
							if (element is Run)
							{
								if (element.GetText().Contains(UniqueTagName))
								{
									((Run)element).Text = DeleteJustATag(element.GetText().ToString(), UniqueTagName);
								}
								else
								{
									((Run)element).Text = DeleteJustATag(element.GetText().ToString(), TagName);
								}
							}
							else
							{
								j = true;
							}
						}
						// The paragraph is removed only when it held nothing but runs and only its
						// paragraph mark remains.
						if (TrueOutputNode.Range.Text == "\r" && !j)
						{
							TrueOutputNode.Remove();
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes plain text only, so formatting from the converted table is not carried over. Cell
		/// (0,0) goes into the template paragraph's first run. Row 0's other cells are inserted
		/// after the template cell, and each later row is a new Row after the previous one, filled
		/// by appending cells. Example: for a 2×2 result, (0,1) follows the template cell, one row
		/// is added, and (1,0) and (1,1) are appended to it.
		/// </summary>
		private void InsertTableByFillingTable(Table tab)
		{
			Paragraph par = (Paragraph)TrueOutputNode;
			Cell currentCell = Helper.GetParent<Cell>(par);
			Row currentRow = Helper.GetParent<Row>(currentCell);
			Table currentTabled = Helper.GetParent<Table>(currentRow);
			Node run = new Run(OutputDocument);
			if (par.FirstChild == null)
			{
				run = par.AppendChild(new Run(OutputDocument));
			}
			else
			{
				run = par.FirstChild;
			}
			((Run)run).Text = tab.Rows[0].Cells[0].ToString(SaveFormat.Text);
			for (int i = 0; i < tab.Rows.Count; i++)
			{
				for (int j = 0; j < tab.Rows[i].Cells.Count; j++)
				{
					if (i == 0 && j == 0)
					{
						// Skips column 0 of row 0; the template cell already holds its text.
						continue;
					}
					if (j == 0)
					{
						currentCell = (Cell)currentRow.AppendChild(new Cell(OutputDocument));
					}
					else
					{
						currentCell = (Cell)currentRow.InsertAfter(new Cell(OutputDocument), currentCell);
					}
					par = (Paragraph)currentCell.AppendChild(new Paragraph(OutputDocument));
					run = par.AppendChild(new Run(OutputDocument));
					((Run)run).Text = tab.Rows[i].Cells[j].ToString(SaveFormat.Text);
				}
				if (i != tab.Rows.Count - 1)
				{
					currentRow = (Row)currentTabled.InsertAfter(new Row(OutputDocument), currentRow);
				}
			}
			// TO HAVE CONSISTENCE WITH THE TEMPLATE
			if ((TrueOutputNode.Document as Document).OriginalLoadFormat == LoadFormat.Docx)
			{
				currentTabled.ClearBorders();
				currentTabled.ClearShading();
			}
		}

		/// <summary>
		/// Empties the template table and appends deep clones of every converted row, which keeps
		/// the converted formatting.
		/// </summary>
		private void InsertTableByInsertingRows(Table tab)
		{
			Table tpl_table = Helper.GetParent<Table>(TrueOutputNode);
			tpl_table.RemoveAllChildren();
			for (int i = 0; i < tab.Rows.Count; i++)
			{
				tpl_table.AppendChild(tab.Rows[i].Clone(true));
			}
		}

		/// <summary>
		/// Removes only the first occurrence and returns the input unchanged if the tag is absent.
		/// For example, "A[t]B[t]" with "[t]" gives "AB[t]".
		/// </summary>
		string DeleteJustATag(string BeforeReplacing, string TagReplaced)
		{
			int creator = BeforeReplacing.IndexOf(TagReplaced);

			if (creator > -1)
			{
				return BeforeReplacing.Substring(0, creator) + BeforeReplacing.Substring(creator + TagReplaced.Length);
			}

			return BeforeReplacing;
		}
	}
}
