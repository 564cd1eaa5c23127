/*
 * Describes one table box column built from a table column layout entry, with a fixed header and
 * unconditional enable and visibility settings. Every value lives in one Fields struct filled by
 * the public constructor. InnerClone copies that struct and changes only the id, while Clone
 * accepts only arguments that match the stored values and returns the same instance. All four
 * column index properties report the collection index, and NewColumn creates the matching
 * IxroRaTableColLayout for a table box.
 */
using System;
using System.Globalization;

namespace Engine.Navigator.IxroRa.QV11
{
	class IxroRaTableColLayoutInfo : IxroRaColumnInfo
	{
		/// <summary>
		/// Kept as a struct so that assigning it copies every value, which InnerClone relies on to
		/// change the id without touching the source instance.
		/// </summary>
		private struct Fields
		{
			public int CollectionIndex;
			public string Id;
			public Garvovex.Reporting.Engine.Messages.ColumnType? ColumnType;
			public string FieldName;
			public string Label;
			public Garvovex.IxroRa11.IxroRaHorizontalAlignment HorizontalNumberAlignment;
			public Garvovex.IxroRa11.IxroRaHorizontalAlignment HorizontalTextAlignment;
			public Garvovex.IxroRa11.IxroRaHorizontalAlignment HorizontalLabelAlignment;
		}

		private readonly Fields _fields;

		/// <summary>
		/// Builds an id from the box's ObjectId and either the trimmed label or, when the trimmed
		/// label is empty, the numeric field type and trimmed field name. Example: ObjectId "TB1",
		/// field "Sales" of type 2 and a blank label give "TB1.ltcl2.Sales"; label "Total" gives
		/// "TB1.ltcl.Total".
		/// </summary>
		private static string GetTableColLayoutId(IxroRaSheetObject.TableBox tableBox, Garvovex.IxroRa11.INPLTableColLayout lTableColLayout)
		{
			var label = lTableColLayout.Label.Trim();
			var field = lTableColLayout.Field;
			var fieldName = field.Name.Trim();
			var type = field.Type;

			if (label == "")
			{
				// no label
				return tableBox.ObjectId + ".ltcl" + ((int)type).ToString(CultureInfo.InvariantCulture) + "." + fieldName;
			}

			// with label
			return tableBox.ObjectId + ".ltcl." + label;
		}

		private IxroRaTableColLayoutInfo(ref Fields otherFields)
		{
			_fields = otherFields;
		}

		public IxroRaTableColLayoutInfo(IxroRaSheetObject.TableBox tableBox, Garvovex.IxroRa11.INPLTableColLayout lTableColLayout, Garvovex.Reporting.Engine.Messages.ColumnType columnType, int collectionIndex)
		{
			_fields.CollectionIndex = collectionIndex;
			_fields.Id = GetTableColLayoutId(tableBox, lTableColLayout);
			_fields.ColumnType = columnType;
			_fields.FieldName = lTableColLayout.Field.Name;
			// The stored label is not trimmed, so a label of only spaces is kept here even though
			// the id treats it as empty; likewise FieldName keeps spaces that the id drops.
			_fields.Label = lTableColLayout.Label;
			if (_fields.Label == "")
			{
				_fields.Label = _fields.FieldName;
			}
			_fields.HorizontalNumberAlignment = lTableColLayout.NumAdjust;
			_fields.HorizontalTextAlignment = lTableColLayout.TextAdjust;
			_fields.HorizontalLabelAlignment = lTableColLayout.LabelAdjust;
		}

		public override string Id
		{
			get { return _fields.Id; }
		}

		public override string Comment
		{
			get { return ""; }
		}

		public override bool IsHeaderCalculated
		{
			get { return false; }
		}

		public override string HeaderExpression
		{
			get { return null; }
		}

		public override bool IsEnableConditional
		{
			get { return false; }
		}

		public override string EnableExpression
		{
			get { return null; }
		}

		public override bool IsVisibleConditional
		{
			get { return false; }
		}

		public override string VisibleExpression
		{
			get { return null; }
		}

		public override string GetCurrentHeader(IxroRaDocument document)
		{
			return _fields.Label;
		}

		public override bool GetCurrentEnable(IxroRaDocument document)
		{
			return true;
		}

		public override bool GetCurrentVisible(IxroRaDocument document)
		{
			return true;
		}

		/// <summary>
		/// newFields is a copy of the struct, so this instance keeps its own id.
		/// </summary>
		public override IxroRaColumnInfo InnerClone(string newId)
		{
			var newFields = _fields;
			newFields.Id = newId;
			return new IxroRaTableColLayoutInfo(ref newFields);
		}

		public override IxroRaColumnInfo Clone(string header, Garvovex.Reporting.Engine.Messages.ColumnType columnType, bool enable,
			bool visible, int dbTableColumnIndex, int cellColumnIndex, int graphicalColumnIndex)
		{
			// No changed column can be produced: each argument must equal the stored value, both
			// flags must be true and all three indices must equal CollectionIndex, or an
			// ArgumentException naming the argument is thrown.
			if (header != _fields.Label)
				throw new ArgumentException("header");
			if (columnType != _fields.ColumnType)
				throw new ArgumentException("columnType");
			if (!enable)
				throw new ArgumentException("enable");
			if (!visible)
				throw new ArgumentException("visible");
			if (dbTableColumnIndex != _fields.CollectionIndex)
				throw new ArgumentException("dbTableColumnIndex");
			if (cellColumnIndex != _fields.CollectionIndex)
				throw new ArgumentException("cellColumnIndex");
			if (graphicalColumnIndex != _fields.CollectionIndex)
				throw new ArgumentException("graphicalColumnIndex");
			return this;
		}

		public override IxroRaColumn NewColumn(IxroRaSheetObject sheetObject)
		{
			// The cast throws InvalidCastException when sheetObject is not a TableBox.
			return new IxroRaTableColLayout(((IxroRaSheetObject.TableBox)sheetObject), this);
		}

		public override int CollectionIndex
		{
			get { return _fields.CollectionIndex; }
		}

		public override int? DbTableColumnIndex
		{
			get { return _fields.CollectionIndex; }
		}

		public override int? CellColumnIndex
		{
			get { return _fields.CollectionIndex; }
		}

		public override int? GraphicalColumnIndex
		{
			get { return _fields.CollectionIndex; }
		}

		public override Garvovex.IxroRa11.IxroRaHorizontalAlignment HorizontalTextAlignment
		{
			get { return _fields.HorizontalTextAlignment; }
		}

		public override Garvovex.IxroRa11.IxroRaHorizontalAlignment HorizontalLabelAlignment
		{
			get { return _fields.HorizontalLabelAlignment; }
		}

		public override Garvovex.IxroRa11.IxroRaHorizontalAlignment HorizontalNumberAlignment
		{
			get { return _fields.HorizontalNumberAlignment; }
		}

		public string FieldName
		{
			get { return _fields.FieldName; }
		}

		public override Garvovex.Reporting.Engine.Messages.ColumnType? ColumnType
		{
			get { return _fields.ColumnType; }
		}
	}
}
