/*
 * Turns a chart's main expression definition into column metadata, following the same pattern as
 * the dimension info. The constructor resolves the id, header, enable and visible rules into
 * stored expressions and evaluating delegates, and every accessor reads one Fields struct. It
 * differs in three ways: it carries a GroupIndex and the raw definition, it falls back to the
 * definition as header text, and it reads the show condition only for straight table boxes.
 * InnerClone and Clone copy the struct by value and build a new instance, leaving the source
 * unchanged.
 */
using System;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.IxroRa11;
using Engine.Navigator.SolriRex;
using ColumnType = Garvovex.Reporting.Engine.Messages.ColumnType;

namespace Engine.Navigator.IxroRa.QV11
{
	internal class IxroRaExpressionInfo : IxroRaColumnInfo
	{
		readonly Fields _fields;

		/// <summary>
		/// Uses the trimmed label, or the trimmed definition when the label is empty. For example,
		/// label "" and definition " Sum(Sales)" on CH01 give "CH01.med.Sum(Sales)".
		/// </summary>
		static string GetExpressionId(IxroRaSheetObject sheetObject, INPMainExpressionData mainExpressionData)
		{
			var med = mainExpressionData;
			var label = med.ExpressionVisual.Label.Trim();
			if (string.IsNullOrEmpty(label))
				label = med.ExpressionData.Definition.Trim();
			return sheetObject.ObjectId + ".med." + label;
		}

		IxroRaExpressionInfo(ref Fields otherFields)
		{
			_fields = otherFields;
		}

		public IxroRaExpressionInfo(IxroRaSheetObject sheetObject, INPMainExpressionData mainExpressionData, int collectionIndex, int groupIndex)
		{
			#region Fields
			{
				_fields.CollectionIndex = collectionIndex;
				_fields.GroupIndex = groupIndex;
				_fields.Id = GetExpressionId(sheetObject, mainExpressionData);
			}
			#endregion
			{
				var med = mainExpressionData;
				var ed = med.ExpressionData;
				var ev = med.ExpressionVisual;
				#region Header part
				{
					_fields.Definition = ed.Definition;
					_fields.Comment = ed.Comment;
					var label = ev.Label ?? "";
					// The "=" test runs on the label before the fallback below. So an empty label
					// with definition "=Sum(x)" stays static and shows "=Sum(x)" as plain text;
					// only a "$(" in the definition makes it calculated.
					_fields.IsHeaderCalculated = label.StartsWith("=");
					if (label == "")
						label = _fields.Definition;
					_fields.IsHeaderCalculated = _fields.IsHeaderCalculated || label.Contains("$(");
					// Calculated headers use two wrappings. A label starting with "=" is embedded
					// directly in the dollar expansion; any other label is quoted as string text
					// inside it.
					_fields.HeaderExpression = _fields.IsHeaderCalculated
						? label.StartsWith("=") ? @"='$(" + label + @")'" : @"='$(=" + IxroRaHelper.QuoteExpression(@"'&" + IxroRaHelper.QuoteExpression(label, false) + @"&'", false) + @")'"
						: null;
					_fields.GetCurrentHeader = _fields.IsHeaderCalculated ? (doc) => doc.Evaluate(_fields.HeaderExpression).DisplayValue : doc => label;
				}
				#endregion
				#region Enable part
				// A false ed.Enable disables the column whatever its condition. When it is true,
				// only a Conditional condition is evaluated, and any other type, False included,
				// leaves the column enabled. An evaluated value equal to double 0 disables it.
				if (ed.Enable)
				{
					var ec = med.EnableCondition;
					_fields.IsEnableConditional = ec.Type == CondExDefType.Conditional;
					if (_fields.IsEnableConditional)
					{
						_fields.EnableCondition = GarvovexHelper<IxroRaCommonHelper>.Default.DollarExpansion(ec.Expression, true);
						_fields.GetCurrentEnable = (doc) => !object.Equals(doc.Evaluate(_fields.EnableCondition).Value, 0D);
					}
					else
					{
						_fields.EnableCondition = null;
						_fields.GetCurrentEnable = (doc) => true;
					}
				}
				else
				{
					_fields.IsEnableConditional = false;
					_fields.EnableCondition = null;
					_fields.GetCurrentEnable = (doc) => false;
				}
				#endregion
				#region Visible part
				// Only straight table boxes read the expression's show condition, using the same
				// three cases as enable. On every other sheet object the expression is always
				// visible.
				switch (sheetObject)
				{
					case IxroRaSheetObject.StraightTableBox _:
						{
							var show = ed.Show;
							switch (show.Type)
							{
								case CondExDefType.False:
									_fields.IsVisibleConditional = false;
									_fields.VisibleCondition = null;
									_fields.GetCurrentVisible = (doc) => false;
									break;
								case CondExDefType.True:
									_fields.IsVisibleConditional = false;
									_fields.VisibleCondition = null;
									_fields.GetCurrentVisible = (doc) => true;
									break;
								case CondExDefType.Conditional:
									_fields.IsVisibleConditional = true;
									_fields.VisibleCondition = GarvovexHelper<IxroRaCommonHelper>.Default.DollarExpansion(show.Expression, true);
									_fields.GetCurrentVisible = (doc) => !object.Equals(doc.Evaluate(_fields.VisibleCondition).Value, 0D);
									break;
							}
						}
						break;
					default:
						_fields.IsVisibleConditional = false;
						_fields.VisibleCondition = null;
						_fields.GetCurrentVisible = (doc) => true;
						break;
				}
				#endregion
				#region Alignment part
				_fields.HorizontalNumberAlignment = ev.NumAdjust;
				_fields.HorizontalTextAlignment = ev.TextAdjust;
				_fields.HorizontalLabelAlignment = ev.LabelAdjust;
				#endregion
			}
		}

		public override string Id
		{
			get { return _fields.Id; }
		}

		public override string Comment => _fields.Comment;

		public override int CollectionIndex => _fields.CollectionIndex;

		public override int GroupIndex => _fields.GroupIndex;

		public override int? DbTableColumnIndex => _fields.DbTableColumnIndex;

		public override int? CellColumnIndex => _fields.CellColumnIndex;

		public override int? GraphicalColumnIndex => _fields.GraphicalColumnIndex;

		/// <summary>
		/// Copies the struct and changes only the Id. The delegates are shared with the source, and
		/// the conditional ones read the source's _fields.
		/// </summary>
		public override IxroRaColumnInfo InnerClone(string newId)
		{
			var otherFields = _fields;
			otherFields.Id = newId;
			return new IxroRaExpressionInfo(ref otherFields);
		}

		/// <summary>
		/// Fixes header, enable and visible to the given constants and sets the column type and
		/// indexes; the stored expression strings are copied unchanged.
		/// </summary>
		public override IxroRaColumnInfo Clone(string header, ColumnType columnType, bool enable, bool visible, int dbTableColumnIndex, int cellColumnIndex, int graphicalColumnIndex)
		{
			var otherFields = _fields;
			otherFields.ColumnType = columnType;
			otherFields.IsHeaderCalculated = false;
			otherFields.GetCurrentHeader = doc => header;
			otherFields.IsEnableConditional = false;
			otherFields.GetCurrentEnable = doc => enable;
			otherFields.IsVisibleConditional = false;
			otherFields.GetCurrentVisible = doc => visible;
			otherFields.DbTableColumnIndex = dbTableColumnIndex;
			otherFields.CellColumnIndex = cellColumnIndex;
			otherFields.GraphicalColumnIndex = graphicalColumnIndex;
			return new IxroRaExpressionInfo(ref otherFields);
		}

		#region Header part

		public override bool IsHeaderCalculated
		{
			get { return _fields.IsHeaderCalculated; }
		}

		public override string HeaderExpression
		{
			get { return _fields.HeaderExpression; }
		}

		#endregion

		#region Enable part

		public override bool IsEnableConditional
		{
			get { return _fields.IsEnableConditional; }
		}

		public override string EnableExpression
		{
			get { return _fields.EnableCondition; }
		}

		#endregion

		#region Visible part

		public override bool IsVisibleConditional
		{
			get { return _fields.IsVisibleConditional; }
		}

		public override string VisibleExpression
		{
			get { return _fields.VisibleCondition; }
		}
		#endregion

		#region Alignment part

		public override IxroRaHorizontalAlignment HorizontalTextAlignment
		{
			get { return _fields.HorizontalTextAlignment; }
		}

		public override IxroRaHorizontalAlignment HorizontalNumberAlignment
		{
			get { return _fields.HorizontalNumberAlignment; }
		}

		public override IxroRaHorizontalAlignment HorizontalLabelAlignment
		{
			get { return _fields.HorizontalLabelAlignment; }
		}

		#endregion

		/// <summary>
		/// The definition exactly as read, untrimmed, whereas the id uses it trimmed.
		/// </summary>
		public string Definition
		{
			get { return _fields.Definition; }
		}

		public override string GetCurrentHeader(IxroRaDocument document)
		{
			return _fields.GetCurrentHeader(document);
		}

		public override bool GetCurrentEnable(IxroRaDocument document)
		{
			return _fields.GetCurrentEnable(document);
		}

		public override bool GetCurrentVisible(IxroRaDocument document)
		{
			return _fields.GetCurrentVisible(document);
		}

		public override IxroRaColumn NewColumn(IxroRaSheetObject sheetObject)
		{
			// Throws InvalidCastException when the sheet object is not GraphBasics.
			return new IxroRaExpression((IxroRaSheetObject.GraphBasics)sheetObject, this);
		}

		public override ColumnType? ColumnType => _fields.ColumnType;

		/// <summary>
		/// Copied by value on every clone. ColumnType and the three indexes stay null until Clone
		/// sets them.
		/// </summary>
		struct Fields
		{
			public int CollectionIndex;
			public string Id;
			public ColumnType? ColumnType;
			public int GroupIndex;
			public string Definition;
			public string Comment;
			public IxroRaHorizontalAlignment HorizontalTextAlignment;
			public IxroRaHorizontalAlignment HorizontalNumberAlignment;
			public IxroRaHorizontalAlignment HorizontalLabelAlignment;
			public bool IsHeaderCalculated;
			public string HeaderExpression;
			public Func<IxroRaDocument, string> GetCurrentHeader;
			public bool IsEnableConditional;
			public string EnableCondition;
			public Func<IxroRaDocument, bool> GetCurrentEnable;
			public bool IsVisibleConditional;
			public string VisibleCondition;
			public Func<IxroRaDocument, bool> GetCurrentVisible;
			public int? DbTableColumnIndex;
			public int? CellColumnIndex;
			public int? GraphicalColumnIndex;
		}
	}
}
