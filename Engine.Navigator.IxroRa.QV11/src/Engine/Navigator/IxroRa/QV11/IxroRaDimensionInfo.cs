/*
 * Turns a chart dimension definition into column metadata for a sheet object: an id, a header,
 * enable and visible rules and three alignments. The public constructor resolves each rule once.
 * It stores the rule's source expression and also a delegate that evaluates it against an
 * IxroRaDocument, so GetCurrentHeader, GetCurrentEnable and GetCurrentVisible only invoke stored
 * delegates. All state lives in one Fields struct. InnerClone and Clone copy that struct by value,
 * edit the copy and pass it to the private constructor, so the source instance is never changed.
 * NewColumn then builds the runtime dimension column from this info.
 */
using System;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.IxroRa11;
using Engine.Navigator.SolriRex;
using ColumnType = Garvovex.Reporting.Engine.Messages.ColumnType;

namespace Engine.Navigator.IxroRa.QV11
{
	internal class IxroRaDimensionInfo : IxroRaColumnInfo
	{
		/// <summary>
		/// Written only by the constructors, so an instance does not change after construction;
		/// each clone gets its own copy.
		/// </summary>
		readonly Fields _fields;

		/// <summary>
		/// Builds the id from the object id and a ".cddd" key. A shown, non-blank title wins: title
		/// "Sales " on CH01 gives "CH01.cddd.Sales". A blank title puts the numeric pseudo-def type
		/// before the dot, as in "CH01.cddd&lt;type&gt;.Region". A non-blank title that is not
		/// shown falls back to "CH01.cddd.Region", with no type.
		/// </summary>
		static string GetDimensionId(IxroRaSheetObject sheetObject, INPChartDimensionDataDef chartDimensionDataDef)
		{
			var showLabel = chartDimensionDataDef.ShowLabel;
			var label = chartDimensionDataDef.Title;
			if (showLabel && !string.IsNullOrWhiteSpace(label))
				return sheetObject.ObjectId + ".cddd." + label.Trim();
			var pd = chartDimensionDataDef.PseudoDef;
			if (string.IsNullOrWhiteSpace(label))
				return sheetObject.ObjectId + ".cddd" + ((int)pd.Type).ToString(System.Globalization.CultureInfo.InvariantCulture) + "." + pd.Name.Trim();
			return sheetObject.ObjectId + ".cddd." + pd.Name.Trim();
		}

		IxroRaDimensionInfo(ref Fields otherFields)
		{
			_fields = otherFields;
		}

		/// <summary>
		/// Fills every Fields member except ColumnType and the three column indexes, which stay
		/// null until Clone sets them. Throws ArgumentOutOfRangeException when the enable or show
		/// condition type is not False, True or Conditional.
		/// </summary>
		public IxroRaDimensionInfo(IxroRaSheetObject sheetObject, INPChartDimensionDataDef chartDimensionDataDef, int collectionIndex)
		{
			#region Fields
			{
				_fields.CollectionIndex = collectionIndex;
				_fields.Id = GetDimensionId(sheetObject, chartDimensionDataDef);
			}
			#endregion
			{
				#region Header part
				var pd = chartDimensionDataDef.PseudoDef;
				_fields.Comment = chartDimensionDataDef.Comment.Trim();
				_fields.PseudoDefType = pd.Type;
				_fields.PseudoDefName = pd.Name;
				var showLabel = chartDimensionDataDef.ShowLabel;
				// Only an exactly empty title takes the pseudo-def path. A whitespace-only title
				// goes to the title branch and, lacking "=" or "$(", is shown as is, even though
				// GetDimensionId treats it as blank.
				var label = chartDimensionDataDef.Title ?? "";
				if (label == "")
				{
					string definition = null;
					// Each case builds a quoted definition of the dimension and uses it to decide
					// whether the header must be evaluated. A type not listed here leaves
					// definition null and the header static, returning PseudoDefName.
					switch (_fields.PseudoDefType)
					{
						case FieldDefExType.NotPresent:
						case FieldDefExType.Field:
							definition = IxroRaHelper.ToIxroRaString(IxroRaHelper.ToIxroRaString(_fields.PseudoDefName));
							_fields.IsHeaderCalculated = IxroRaHelper.HasDollarEvaluation(definition);
							break;
						case FieldDefExType.CyclicGroup:
						case FieldDefExType.DrillDownGroup:
							// A group's header is the result of GetCurrentField on the quoted
							// group name, wrapped in quotes, with inner quote characters replaced
							// by a concatenated quote; it is therefore always evaluated.
							definition = IxroRaHelper.Concat(new[] {
								IxroRaHelper.ToIxroRaString("'"),
								IxroRaHelper.Replace(
									$"GetCurrentField({IxroRaHelper.QuoteFieldAndVariableName(_fields.PseudoDefName)})",
									IxroRaHelper.ToIxroRaString("'"),
									IxroRaHelper.ToIxroRaString("'&" + IxroRaHelper.ToIxroRaString("'") + "&'")),
								IxroRaHelper.ToIxroRaString("'")
							});
							_fields.IsHeaderCalculated = true;
							break;
						case FieldDefExType.Variable:
							definition = IxroRaHelper.ToIxroRaString(IxroRaHelper.ToIxroRaString(_fields.PseudoDefName));
							_fields.IsHeaderCalculated = IxroRaHelper.HasDollarEvaluation(definition);
							break;
						case FieldDefExType.Expression:
							var expression = GarvovexHelper<IxroRaCommonHelper>.Default.DenormalizeExpression(_fields.PseudoDefName, false);
							var name = GarvovexHelper<IxroRaCommonHelper>.Default.UnquoteFieldAndVariableName(expression, true);
							// If the unquoted expression names an existing document field, the
							// dimension is reclassified as that Field. PseudoDefType and
							// PseudoDefName then report the field instead of the expression text.
							if (sheetObject.Document.GetField(name) != null)
							{
								_fields.PseudoDefType = FieldDefExType.Field;
								_fields.PseudoDefName = name;
								definition = IxroRaHelper.ToIxroRaString(IxroRaHelper.ToIxroRaString(name));
								_fields.IsHeaderCalculated = IxroRaHelper.HasDollarEvaluation(definition);
							}
							else
							{
								definition = IxroRaHelper.ToIxroRaString(IxroRaHelper.ToIxroRaString(_fields.PseudoDefName));
								_fields.IsHeaderCalculated = IxroRaHelper.HasDollarEvaluation(definition);
							}
							break;
					}
					// A calculated header is wrapped as a dollar expansion of the definition. The
					// lambdas read _fields through this instance at call time, so the static case
					// returns PseudoDefName as set above, and clones that keep these delegates
					// still read this instance's values.
					_fields.HeaderExpression = _fields.IsHeaderCalculated ? "=$(=" + definition + ")" : null;
					_fields.GetCurrentHeader = _fields.IsHeaderCalculated ? (doc) => doc.Evaluate(_fields.HeaderExpression).DisplayValue : doc => _fields.PseudoDefName;
				}
				else
				{
					// A title starting with "=" or containing "$(" counts as calculated. For
					// example, "=Year" gives HeaderExpression "='$(=Year)'", which GetCurrentHeader
					// evaluates.
					_fields.IsHeaderCalculated = label.StartsWith("=") || label.Contains("$(");
					_fields.HeaderExpression = _fields.IsHeaderCalculated
						? label.StartsWith("=") ? @"='$(" + label + @")'" : @"='$(=" + IxroRaHelper.QuoteExpression(@"'&" + IxroRaHelper.QuoteExpression(label, false) + @"&'", false) + @")'"
						: null;
					// A static title is returned untrimmed, exactly as stored in the definition.
					_fields.GetCurrentHeader = _fields.IsHeaderCalculated ? (doc) => doc.Evaluate(_fields.HeaderExpression).DisplayValue : doc => label;
				}
				#endregion
				#region Enable part
				var enableCondition = chartDimensionDataDef.EnableCondition;
				// Enable and visible follow the same pattern. False and True become constant
				// delegates with no expression. Conditional stores the dollar-expanded expression
				// and treats any evaluated value other than one equal to double 0 as true, so a
				// null value also counts as enabled.
				switch (enableCondition.Type)
				{
					case CondExDefType.False:
						_fields.IsEnableConditional = false;
						_fields.EnableCondition = null;
						_fields.GetCurrentEnable = (doc) => false;
						break;
					case CondExDefType.True:
						_fields.IsEnableConditional = false;
						_fields.EnableCondition = null;
						_fields.GetCurrentEnable = (doc) => true;
						break;
					case CondExDefType.Conditional:
						_fields.IsEnableConditional = true;
						_fields.EnableCondition = GarvovexHelper<IxroRaCommonHelper>.Default.DollarExpansion(enableCondition.Expression, true);
						_fields.GetCurrentEnable = (doc) => !object.Equals(doc.Evaluate(_fields.EnableCondition).Value, 0D);
						break;
					default:
						throw new ArgumentOutOfRangeException("INPChartDimensionDataDef.EnableCondition.Type");
				}
				#endregion
				#region Visible part
				var show = chartDimensionDataDef.Show;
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
					default:
						throw new ArgumentOutOfRangeException("INPChartDimensionDataDef.Show.Type");
				}
				#endregion
				#region Alignment part
				_fields.HorizontalNumberAlignment = chartDimensionDataDef.NumAdjust;
				_fields.HorizontalTextAlignment = chartDimensionDataDef.TextAdjust;
				_fields.HorizontalLabelAlignment = chartDimensionDataDef.LabelAdjust;
				#endregion
			}
		}

		public override string Id
		{
			get { return _fields.Id; }
		}

		public override string Comment => _fields.Comment;

		public override int CollectionIndex => _fields.CollectionIndex;

		public override int? DbTableColumnIndex => _fields.DbTableColumnIndex;

		public override int? CellColumnIndex => _fields.CellColumnIndex;

		public override int? GraphicalColumnIndex => _fields.GraphicalColumnIndex;

		/// <summary>
		/// Copies the struct by value and changes only the Id; the header, enable and visible
		/// delegates are shared with the source.
		/// </summary>
		public override IxroRaColumnInfo InnerClone(string newId)
		{
			var otherFields = _fields;
			otherFields.Id = newId;
			return new IxroRaDimensionInfo(ref otherFields);
		}

		/// <summary>
		/// Replaces the three dynamic rules with fixed values and sets the column type and indexes.
		/// HeaderExpression, EnableCondition and VisibleCondition keep the source's text, so
		/// HeaderExpression may be non-null while IsHeaderCalculated is false.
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
			return new IxroRaDimensionInfo(ref otherFields);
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
		/// A numeric cast from FieldDefExType, so DimensionKind must keep matching underlying
		/// values.
		/// </summary>
		public DimensionKind PseudoDefType
		{
			get { return (DimensionKind)_fields.PseudoDefType; }
		}

		public string PseudoDefName
		{
			get { return _fields.PseudoDefName; }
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
			// The cast throws InvalidCastException for a sheet object that is not GraphBasics.
			return new IxroRaDimension((IxroRaSheetObject.GraphBasics)sheetObject, this);
		}

		public override ColumnType? ColumnType => _fields.ColumnType;

		/// <summary>
		/// A value type, so assignment copies every member; the strings and delegates inside are
		/// shared references.
		/// </summary>
		struct Fields
		{
            public int CollectionIndex;
            public string Id;
			public ColumnType? ColumnType;
			public string Comment;
			public FieldDefExType PseudoDefType;
			public string PseudoDefName;
			public IxroRaHorizontalAlignment HorizontalNumberAlignment;
			public IxroRaHorizontalAlignment HorizontalTextAlignment;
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
