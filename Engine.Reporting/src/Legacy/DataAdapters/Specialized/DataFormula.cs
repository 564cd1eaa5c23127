/*
 * Adapts formula content nodes to IDataFormula. The value and the display value come from the
 * current node, and assigning Formula narrows the nodes to those whose template formula text
 * matches.
 */
using System;
using Engine.Reporting.Legacy.TemplateAdapters;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{

	internal class DataFormula : SpecializedDataCursor<DataObj, IDataFormula, FormulaNode>, IDataFormula
	{
		public DataFormula(IDataChild interfaceAggregator, System.Collections.Generic.IEnumerable<FormulaNode> contentFormulaNodes) : base(interfaceAggregator, contentFormulaNodes)
		{
		}

		#region IDataFormula
		
		public string DisplayValue
		{
			get { return CurrentNode.DisplayValue; }
		}

		public object Value
		{
			get { return CurrentNode.Value; }
		}

		public string Formula
		{
			get { throw new System.NotSupportedException(); }
			set
			{
				// Compared with string equality, so it needs an exact, case-sensitive match, and
				// null matches only nodes that have no formula.
				FilterNodesByContent(fn => fn.TemplateNode.Settings.Formula == value);
			}
		}

		#endregion
	}
}
