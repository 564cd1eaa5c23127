/*
 * Groups column tags that share one template table row and grows that row downward so it holds as
 * many rows as the largest request. totalExpand records the row count reached so far, so repeated
 * Expand calls from member columns add only the missing rows. The new rows are clones of the
 * node's row with the text cleared. ResetProduce clears totalExpand for a new pass, and the four
 * production hooks do nothing here.
 */
using Aspose.Words;
using Aspose.Words.Tables;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Word.BaseTags;

namespace JaldaRex.Reporting.ReportingApp.Word.Tags
{
	internal class WordColumnGroup : BaseWordGroupObject
	{
		private int totalExpand;
		private Node templateNode;

		public WordColumnGroup(BaseWordObject Parent) : base(Parent)
		{
		}

		protected override void PrepareOutput() { }
		protected override void PostPrepareOutput() { }
		protected override void Produce() {	}
		protected override void FinalizeOutput() { }

		/// <summary>
		/// Example: the first call with 3 inserts 2 rows, giving 3. A later call with 5 moves Node
		/// down 2 rows to the last row and inserts 2 more, giving 5. A call with 3 or fewer then
		/// inserts nothing.
		/// </summary>
		public void Expand(int NumberOfRow, Cell Node)
		{
			int numberOfExpansions = 0;

			if (totalExpand != 0)
			{
				if (NumberOfRow - totalExpand > 0)
				{
					numberOfExpansions = NumberOfRow - totalExpand + 1;

					for (int i = 0; i < totalExpand - 1; i++)
					{
						// Moves to the cell at the same position in the next row, so after
						// totalExpand − 1 steps Node is in the last row already produced.
						Node = ((Row)Node.ParentRow.NextSibling).Cells[Node.ParentRow.IndexOf(Node)];
					}
					totalExpand = NumberOfRow;
				}
			}
			else
			{
				totalExpand = NumberOfRow;
				numberOfExpansions = NumberOfRow;
			}

			for (int i = 0; i < numberOfExpansions - 1; i++)
			{
				// Each clone is inserted directly after Node's row and is built from that row's
				// current content.
				Node.ParentRow.ParentTable.InsertAfter(BuildRow(Node.ParentRow), Node.ParentRow);
			}
		}

		/// <summary>
		/// Deep-clones the row, then sets every run's text in the clone to empty. The row keeps its
		/// cells, paragraphs and run formatting but carries no text.
		/// </summary>
		private Row BuildRow(Row OldRow)
		{
			Row tplRow = OldRow.Clone(true) as Row;
			for (int i = 0; i < OldRow.Cells.Count; i++)
			{
				for (int j = 0; j < OldRow.Cells[i].Paragraphs.Count; j++)
				{
					for (int p = 0; p < tplRow.Cells[i].Paragraphs.Count; p++)
					{
						for (int z = 0; z < tplRow.Cells[i].Paragraphs[p].Runs.Count; z++)
						{
							tplRow.Cells[i].Paragraphs[p].Runs[z].Text = "";
						}
					}
				}
			}
			return tplRow;
		}

		public override void ResetProduce()
		{
			base.ResetProduce();
			totalExpand = 0;
			ResetChildrenProduce();
		}

		/// <summary>
		/// Resolved on first use to the table Row containing the first member tag's template node,
		/// then cached. It returns null while there are no tags, and that null is not cached.
		/// </summary>
		public override Node TemplateNode
		{
			get
			{
				if (templateNode == null)
					templateNode = Tags.Count > 0 ? Helper.GetParent<Row>((Tags[0] as BaseWordObject).TemplateNode) : null;

				return templateNode;
			}
		}
	}
}
