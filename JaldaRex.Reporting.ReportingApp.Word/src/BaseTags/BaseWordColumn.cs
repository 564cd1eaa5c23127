/*
 * Turns one data column into Word content at a tag's position. Produce gets exported spreadsheet
 * data and a column index from the subclass, loads them into an Aspose.Cells workbook, then picks
 * one of three layouts. With source formats kept, a table converted from the workbook supplies
 * ready-formatted cells, which are stacked down the rows of a WordColumnGroup or built into a new
 * standalone table. Without source formats, display strings are written into the group's existing
 * cells, or, outside a group, as lines of text. Subclass hooks decide the header row, text
 * wrapping and how far the data extends.
 */
using System;
using System.Collections.Generic;
using Aspose.Cells;
using Aspose.Words;
using Aspose.Words.Tables;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Word.Tags;

namespace JaldaRex.Reporting.ReportingApp.Word.BaseTags
{
	using Cell = Aspose.Words.Tables.Cell;
	using Row = Aspose.Words.Tables.Row;
	using LoadFormat = Aspose.Words.LoadFormat;

	internal abstract class BaseWordColumn<T> : BaseWordEntityObject<T> where T : ITemplateEntity
	{
		public BaseWordColumn (BaseWordObject Parent, T TemplateEntity, Node TemplateNode, string TagName, int[] TagIndex) : base(Parent, TemplateEntity, TemplateNode, TagName, TagIndex) { }

		protected  abstract int GetMaxDataRow(Workbook WB);

		protected  abstract int GetMaxDataColumn(Workbook WB);

		protected abstract bool GetShowHeader();

		protected abstract bool GetKeepSourceFormats();
		
		protected abstract bool GetWrapText();
		
		/// <summary>
		/// Returns the exported data to load, where null or empty gives a blank workbook. ColIndex
		/// returns the worksheet column that holds this tag's values.
		/// </summary>
		protected abstract string Export(out int ColIndex);

		protected override void PrepareOutput()
		{

		}

		/// <summary>
		/// Sealed so every column tag goes through the same load-then-layout sequence; subclasses
		/// only supply data through the abstract hooks.
		/// </summary>
		protected sealed override void Produce()
		{
			bool SourceFormat = GetKeepSourceFormats();
			int Col;
			string Biff = Export(out Col);
			Workbook WB = null;
			// An empty export still yields a workbook, so the layout methods always receive one.
			if (!string.IsNullOrEmpty(Biff))
				WB = new Workbook(Biff);
			else
				WB = new Workbook();

			// Output is produced only when there is an output node and Helper.GetParent with depth
			// 2 returns a node for it.
			if (TrueOutputNode != null && Helper.GetParent(TrueOutputNode, 2) != null)
			{
				// Produce
				if (SourceFormat)
					ProduceKeepingSourceFormat(WB, Col);
				else
					ProduceNotKeepingSourceFormat(WB, Col);
			}
		}

		private void ProduceKeepingSourceFormat(Workbook workbook, int col)
		{
			// Group case: the tag sits directly in a table cell and the parent is a
			// WordColumnGroup.
			if (TrueOutputNode.ParentNode is Cell && Parent is WordColumnGroup)
			{
				// Row 0 of the converted data is the header, so starting at 1 skips it.
				int i = (GetShowHeader()) ? 0 : 1;
				Node curNode = TrueOutputNode.ParentNode;
				// Blanks the tag text in the first run of the starting cell.
				if (((Cell)curNode).FirstParagraph.Runs.Count > 0)
					((Cell)curNode).FirstParagraph.Runs[0].Text = "";

				int totalRows = GetMaxDataRow(workbook);
				int totalCols = GetMaxDataColumn(workbook);
				// Both maxima must be at least zero, so a worksheet that reports a negative
				// maximum index produces nothing.
				if (totalRows+1 > 0 && totalCols+1 > 0)
				{
					ConverterXls2Doc CT = new ConverterXls2Doc();
					// The group is grown to as many rows as will be filled: all converted rows
					// when the header is shown, one fewer when it is not. For example, 5 converted
					// rows with the header hidden expands to 4 and the loop runs i = 1..4.
					Table table = CT.gettable(workbook, TrueOutputNode.Document as Document, GetWrapText());

					((WordColumnGroup) Parent).Expand((GetShowHeader()) ? table.Rows.Count : table.Rows.Count - 1, TrueOutputNode.ParentNode as Cell);

					// Original cells are removed only after the loop, because the walk below
					// navigates from each current cell's row; removing them earlier would break
					// that navigation.
					List<Cell> cells = new List<Cell>(); // to remove at the end 
					Cell width = new Cell(TrueOutputNode.Document);
					while (i != table.Rows.Count)
					{
						cells.Add(curNode as Cell);

						// The converted cell for the data column is moved in right after the
						// current cell; the last one inserted is remembered for its width.
						if (table.Rows[i] != null && table.Rows[i].Cells[col] != null)
							width = curNode.ParentNode.InsertAfter(table.Rows[i].Cells[col], curNode) as Cell;

						i++;

						// The walk ends early when the group has no further row, even if converted
						// rows remain.
						if (curNode.ParentNode.NextSibling == null)
							break;
						// Moves to the next row's first cell, then steps right as many times as
						// the starting cell's index in its row, stopping early on a shorter row,
						// so the walk stays in the tag's column.
						curNode = (((curNode as Cell).ParentRow).NextSibling as Row).FirstCell;
						for (int c = 0; c < (TrueOutputNode.ParentNode.ParentNode as Row).IndexOf(TrueOutputNode.ParentNode as Cell); c++)
						{
							if (curNode.NextSibling != null)
								curNode = curNode.NextSibling;
						}
					}
					// Captured from the last visited cell before the original cells are removed.
					Table table_ = ((curNode.ParentNode).ParentNode) as Table;

					foreach (Cell c in cells)
					{
						if (c.ParentNode != null)
							c.Remove();
					}

					// Gives the column the width of the last inserted cell
					if (width != null && width.ParentRow != null)
					{
						// The width is copied only to rows with the same cell count as the
						// inserted cell's row, where the same index points at the same column.
						for (int jj = 0; jj < table_.Rows.Count; jj++)
						{
							if (width.ParentRow.Cells.Count == table_.Rows[jj].Cells.Count)
								table_.Rows[jj].Cells[width.ParentRow.IndexOf(width)].CellFormat.Width = width.CellFormat.Width;
						}
					}
				}
			}
			else
			{
				// this is for standalone tag, not in table
				int i = (GetShowHeader()) ? 0 : 1;
				int totalRows = GetMaxDataRow(workbook);
				int totalCols = GetMaxDataColumn(workbook);
				if (totalRows + 1 > 0 && totalCols + 1 > 0)
				{
					ConverterXls2Doc CT = new ConverterXls2Doc();
					Table table = CT.gettable(workbook, TrueOutputNode.Document as Document, GetWrapText());
					string prefix = "";
					// Prefix is the text before the tag. For "Total: <<Col>>" with the tag at
					// index 7, the prefix is "Total: ". A tag at index 0, or one that is not
					// found, leaves the prefix empty.
					if (TrueOutputNode.Range.Text.IndexOf(TagName) > 0)
						prefix = TrueOutputNode.Range.Text.Substring(0, TrueOutputNode.Range.Text.Length - TrueOutputNode.Range.Text.Substring(TrueOutputNode.Range.Text.IndexOf(TagName)).Length);

					if (prefix != "")
					{
						// The prefix is kept as its own paragraph above the new table.
						Paragraph p1 = TrueOutputNode.ParentNode.InsertBefore(new Paragraph(TrueOutputNode.Document), TrueOutputNode) as Paragraph;
						p1.Runs.Add(new Run(TrueOutputNode.Document, prefix));
					}

					Node n = TrueOutputNode;
					// The new table is placed before the tag paragraph and starts with one empty
					// row.
					n = n.ParentNode.InsertBefore(new Table(TrueOutputNode.Document), TrueOutputNode);
					(n as Table).AppendChild(new Row(TrueOutputNode.Document));
					n = (n as Table).FirstRow;

					// Each converted row gives its data-column cell to the current row, then a
					// fresh row is appended. The table therefore ends with one more row than the
					// number of loop passes.
					for (; i != table.Rows.Count; i++)
					{
						if (table.Rows[i].Cells.Count > 0)
							(n as Row).InsertAfter(table.Rows[i].Cells[col], (n as Row).FirstCell);

						n = n.ParentNode.InsertAfter(new Row(TrueOutputNode.Document), n);
					}

				    bool check = false;

					// The tag is removed together with its prefix, because the prefix now lives in
					// its own paragraph. Both the plain and the unique tag names are cleared.
					TrueOutputNode.Range.Replace(prefix + TagName, "", false, false);
					TrueOutputNode.Range.Replace(prefix + UniqueTagName, "", false, false);

					// Any child that is not a run marks the paragraph as holding other content.
					foreach (Node p in (Paragraph) TrueOutputNode)
					{
						if (!(p is Run))
						{
							check = true;
							break;
						}
					}

 				   // Only a paragraph left empty and made solely of runs is removed, so paragraphs
 				   // holding other inline nodes are kept.
 				   if (TrueOutputNode.Range.Text == "\r" && !check)
						TrueOutputNode.Remove();

					(n.ParentNode as Table).AutoFit(AutoFitBehavior.AutoFitToContents);
				}
			}
		}

		/// <summary>
		/// Text layout outside a column group: each non-null cell of the data column on the first
		/// worksheet is written at a shallow clone of the tag paragraph, then the tag is cleared.
		/// </summary>
		private void ProduceList(Workbook workbook, int col)
		{
			// List items are forced to the top list level before the clone is taken.
			if (((Paragraph)TrueOutputNode).IsListItem)
				((Paragraph) TrueOutputNode).ListFormat.ListLevelNumber = 0;

			// since replacing must be done after, any list formats will get removed so insert a 
			// similar node with no list formats to use later for ranges.
			Node newTemplateNode = TrueOutputNode.ParentNode.InsertBefore(TrueOutputNode.Clone(false), TrueOutputNode);
			DocumentBuilder builder = new DocumentBuilder(TrueOutputNode.Document as Document);
			builder.MoveTo(newTemplateNode);

			string prefix = "";
			if (TrueOutputNode.Range.Text.IndexOf(TagName) > 0)
			{
				prefix = TrueOutputNode.Range.Text.Substring(0, TrueOutputNode.Range.Text.Length - TrueOutputNode.Range.Text.Substring(TrueOutputNode.Range.Text.IndexOf(TagName)).Length);
				builder.Writeln(prefix);
			}

		    int i = (GetShowHeader()) ? 0 : 1;
			// Iterates every row of the first worksheet from the header or first data row; null
			// cells are skipped entirely.
			for (; i < workbook.Worksheets[0].Cells.Rows.Count; i++)
			{
				if (workbook.Worksheets[0].Cells[i, col].Value != null)
				{
					builder.Write(workbook.Worksheets[0].Cells[i, col].DisplayStringValue.ToString());

					// No paragraph break is written after the last worksheet row.
					if (i != workbook.Worksheets[0].Cells.Rows.Count - 1)
						builder.Writeln();
				}
			}

			bool check = false;

			TrueOutputNode.Range.Replace(prefix + TagName, "", false, false);
			TrueOutputNode.Range.Replace(prefix + UniqueTagName, "", false, false);

			foreach (Node p in (Paragraph)TrueOutputNode)
			{
				if (!(p is Run))
				{
					check = true;
					break;
				}
			}

			// An empty paragraph can read as "\r" or "\f"; either one is removed, but only when it
			// holds nothing except runs.
			if ((TrueOutputNode.Range.Text == "\r" || TrueOutputNode.Range.Text == "\f"))
			{
				if (!check)
				TrueOutputNode.Remove();
			}
		}

		/// <summary>
		/// Without source formats, the values are written as plain display strings into the group's
		/// existing cells, keeping the template run's formatting; outside a group it falls back to
		/// ProduceList.
		/// </summary>
		void ProduceNotKeepingSourceFormat(Workbook workbook, int col)
		{
			if (Parent is WordColumnGroup)
			{
				int i = (GetShowHeader()) ? 0 : 1;
				Node curNode = TrueOutputNode;

				// Set before any DisplayStringValue is read, so the strings are formatted under
				// the default region setting.
				workbook.Settings.Region = CountryCode.Default;
				// With MaxDataRow = 3, a shown header expands the group to 4 rows and the loop
				// writes i = 0..3; a hidden header expands it to 3 rows and writes i = 1..3.
				int totalRows = GetMaxDataRow(workbook);
				((WordColumnGroup) Parent).Expand((GetShowHeader()) ? totalRows + 1 : totalRows , TrueOutputNode.ParentNode as Cell);

				// A do-while, so at least one cell is written even when i already exceeds
				// totalRows.
				do
				{
					string value = (workbook.Worksheets[0].Cells[i, col].Value == null) ? "" : workbook.Worksheets[0].Cells[i, col].DisplayStringValue.ToString();
					// Each target paragraph must have at least one run; a childless clone of it
					// carries the formatting for the new text.
					Run r = ((Run) ((Paragraph) curNode).Runs[0].Clone(false));
					// Newlines become line breaks so multi-line values stay within one paragraph.
					r.Text = value.Replace("\n", ControlChar.LineBreak);

					((Paragraph) curNode).RemoveAllChildren();
					((Paragraph) curNode).AppendChild(r);

					((curNode.ParentNode as Cell)).CellFormat.WrapText = GetWrapText();

					i++;

					// Stops when the group has no further row below the current one.
					if (((curNode.ParentNode.ParentNode)).NextSibling == null)
						break;

					// Same column walk as the source-format branch: next row, then steps right to
					// the tag cell's index, clamped to the row's last cell.
					curNode = ((((curNode.ParentNode as Cell).ParentRow).NextSibling as Row).FirstCell);
					for (int ij = 0; ij < (TrueOutputNode.ParentNode.ParentNode as Row).IndexOf(TrueOutputNode.ParentNode as Cell); ij++)
					{
						if (curNode.NextSibling != null)
							curNode = curNode.NextSibling;
					}
					// The walk lands on a cell, so it descends to that cell's first paragraph for
					// the next write.
					curNode = ((Cell) curNode).FirstParagraph;
				} while (i < totalRows + 1);

                // For documents loaded from DOCX, the table's borders and shading are cleared
                // after filling.
                if ((TrueOutputNode.Document as Document).OriginalLoadFormat == LoadFormat.Docx)
				{
                    (((TrueOutputNode.ParentNode).ParentNode).ParentNode as Table).ClearBorders();
                    (((TrueOutputNode.ParentNode).ParentNode).ParentNode as Table).ClearShading();
				}
			}
			else
				ProduceList(workbook, col);
		}
	}
}
