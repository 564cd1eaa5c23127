/*
 * Defines the abstract base for one column of a sheet object. It holds a materialized column-info
 * record and exposes that record's indexes, alignments, header and data type. Field and group
 * lookup, format switching, property editing and value search are left to subclasses. The nested
 * generic `Column` classes give subclasses a typed view of the column info and a typed properties
 * entry point. Each `Action` overload wraps its work in a `Func` that returns null, so subclasses
 * implement only one form.
 */
namespace Engine.Navigator.IxroRa.QV11 {
    using System;
    using System.Collections.Generic;
    using Garvovex.IxroRa11;
    using Engine.Navigator.SolriRex.SetAnalysis;
    using Engine.Navigator.IxroRa.QV11.Expressions;
    using Engine.Navigator.IxroRa.QV;

    using Garvovex.Reporting.Engine.Messages;

    internal abstract partial class IxroRaColumn : IxroRaObject, IIxroRaColumn {
        #region internals
        /// <summary>
        /// Sheet object that owns this column; its `Document` is also handed to the base object.
        /// </summary>
        private readonly IxroRaSheetObject _sheetObject;
        /// <summary>
        /// Assigned only by the protected constructor, after the info has been checked as non-null
        /// and materialized.
        /// </summary>
        private readonly IxroRaColumnInfo _columnInfo;

        /// <summary>
        /// Lets a subclass read its own column-info type without casting at every use.
        /// </summary>
        public abstract class Column<TColumnInfo> : IxroRaColumn where TColumnInfo : IxroRaColumnInfo {

            protected Column(IxroRaSheetObject sheetObject, TColumnInfo columnInfo) : base(sheetObject, columnInfo) {
            }

            protected new TColumnInfo ColumnInfo {
                // The cast succeeds because the only constructor path stores the `TColumnInfo` it
                // was given in `_columnInfo`.
                get { return (TColumnInfo)base.ColumnInfo; }
            }
        }

        public abstract class Column<TColumnInfo, TProperties> : Column<TColumnInfo>, IIxroRaColumn<TProperties> where TColumnInfo : IxroRaColumnInfo where TProperties : IColumnProperties<TProperties>, IColumnProperties {
            /// <summary>
            /// Subclasses decide where the properties object comes from and how edits to it are
            /// applied.
            /// </summary>
            public abstract T ModifyProperties<T>(Func<TProperties, T> code);

            protected Column(IxroRaSheetObject sheetObject, TColumnInfo columnInfo) : base(sheetObject, columnInfo) {
            }

            public void ModifyProperties(Action<TProperties> code) {
                // Adapts the `Action` to the generic `Func` form by returning null, so one
                // implementation serves both overloads.
                ModifyProperties<object>(
                    props => {
                        code(props);
                        return null;
                    }
                );
            }
        }

        /// <summary>
        /// Number-format settings that every column properties type exposes.
        /// </summary>
        public interface IColumnProperties<out TObjectProperties> : IObjectProperties<TObjectProperties> where TObjectProperties : IColumnProperties<TObjectProperties> {
            IxroraFormatType FormatType { get; set; }
            string Format { get; set; }
            string DecimalSeparator { get; set; }
            string ThousandSeparator { get; set; }
        }

        #endregion

        private IxroRaColumn(IxroRaSheetObject sheetObject, string columnId) : base(sheetObject.Document, 'O', columnId, "") {
            _sheetObject = sheetObject;
        }

        /// <summary>
        /// A column can only be built from column info that is non-null and reports
        /// `IsMaterialized`; otherwise this constructor throws.
        /// </summary>
        protected IxroRaColumn(IxroRaSheetObject sheetObject, IxroRaColumnInfo columnInfo) : this(sheetObject, columnInfo.Id) {
            if (columnInfo == null) {
                throw new ArgumentNullException(nameof(columnInfo));
            }
            if (!columnInfo.IsMaterialized) {
                throw new ArgumentException(nameof(columnInfo));
            }

            _columnInfo = columnInfo;
        }

        protected IxroRaColumnInfo ColumnInfo {
            get { return _columnInfo; }
        }

        public abstract DimensionKind DimensionKind { get; }

        public void ModifyProperties<TProperties>(Action<TProperties> code) where TProperties : IColumnProperties<TProperties> {
            ((IIxroRaObject<TProperties>)this).ModifyProperties(code);
        }

        public TResult ModifyProperties<TProperties, TResult>(Func<TProperties, TResult> code) where TProperties : IColumnProperties<TProperties> {
            return ((IIxroRaObject<TProperties>)this).ModifyProperties(code);
        }

        public int DbTableColumnIndex {
            // Reads `.Value`, so this property is usable only when the column info carries this
            // index; the same holds for the cell and graphical indexes.
            get { return _columnInfo.DbTableColumnIndex.Value; }
        }

        public int CellColumnIndex {
            get { return _columnInfo.CellColumnIndex.Value; }
        }

        public int GraphicalColumnIndex {
            get { return _columnInfo.GraphicalColumnIndex.Value; }
        }

        public int IxroRaCollectionIndex {
            get { return _columnInfo.CollectionIndex; }
        }

        public int IxroRaCollectionSubIndex {
            get { return _columnInfo.GroupIndex; }
        }

        public IxroRaHorizontalAlignment HorizontalTextAlignment {
            get { return ColumnInfo.HorizontalTextAlignment; }
        }

        public IxroRaHorizontalAlignment HorizontalNumberAlignment {
            get { return ColumnInfo.HorizontalNumberAlignment; }
        }

        public IxroRaHorizontalAlignment HorizontalLabelAlignment {
            get { return ColumnInfo.HorizontalLabelAlignment; }
        }

        public IxroRaSheetObject SheetObject {
            get { return _sheetObject; }
        }

        public string GetCurrentLabel() {
            // The header is resolved against the document at call time, so it reflects the
            // document's current state.
            return ColumnInfo.GetCurrentHeader(Document);
        }

        /// <summary>
        /// Columns not backed by a group keep this throwing default; only subclasses that have a
        /// group override it.
        /// </summary>
        public virtual IxroRaGroup GetGroup() {
            throw new InvalidOperationException();
        }

        public bool IsAlwaysFilterable() {
            // Field columns are always filterable, and group columns defer to their group; for
            // example, a `CyclicGroup` column answers whatever `GetGroup().IsAlwaysFilterable()`
            // returns. Variables, expressions, `None` and `NotPresent` answer false, and any other
            // kind throws.
            switch (DimensionKind) {
                case DimensionKind.None:
                case DimensionKind.NotPresent:
                case DimensionKind.Variable:
                case DimensionKind.Expression:
                    return false;
                case DimensionKind.Field:
                    return true;
                case DimensionKind.CyclicGroup:
                case DimensionKind.DrillDownGroup:
                    return GetGroup().IsAlwaysFilterable();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public ColumnType DataType {
            get { return ColumnInfo.ColumnType.Value; }
        }

        /// <summary>
        /// Null means no field backs the column; callers such as `HasMixedValues` and the dimension
        /// overrides treat that as the no-field case.
        /// </summary>
        public virtual IxroRaField GetField() {
            return null;
        }

        public virtual bool HasMixedValues() {
            var field = GetField();
            // With no field, the answer is true; otherwise the field decides.
            return field == null || field.HasMixedValues();
        }

        /// <summary>
        /// Run the given code with the column's numeric or default format in effect and return its
        /// result.
        /// </summary>
        public abstract T ExecuteCodeAsNumericFormat<T>(Func<T> code);
        public abstract T ExecuteCodeAsDefaultFormat<T>(Func<T> code);

        public void ExecuteCodeAsNumericFormat(Action code) {
            ExecuteCodeAsNumericFormat<object>(() => { code(); return null; });
        }

        public void ExecuteCodeAsDefaultFormat(Action code) {
            ExecuteCodeAsDefaultFormat<object>(() => { code(); return null; });
        }

        public abstract bool HasTrueEmptyStrings();
        public abstract bool HasTrueNulls();
        [Obsolete]
        public abstract bool HasNullAsEmptyStringBug(bool useCurrentSelections);
        public abstract bool ValuesHaveDistinctTextRepresentations(string customFormat = null);
        public abstract bool NumbersHaveDistinctTextRapresentations(string customFormat = null);

        public abstract bool CanSearchFor { get; }

        public abstract IEnumerable<IxroRaColumnValue> SearchFor(Func<IxroRaField, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis> setAnalysisFunc, string customFormat = null);

        /// <summary>
        /// Builds, for the column's field, a `Dollar` set-analysis expression that applies `*=`
        /// with the given values to that field. It then hands the expression to the abstract
        /// `SearchFor`. For example, values `["A","B"]` become `h[field] *= h[["A","B"]]` inside
        /// `Dollar`.
        /// </summary>
        public IEnumerable<IxroRaColumnValue> SearchFor(IEnumerable<string> valuestoSearchFor, string customFormat = null) {
            return SearchFor((IxroRaField field) => { return Document.SetAnalysis.Dollar[h => h[field] *= h[valuestoSearchFor]]; }, customFormat);
        }

        public abstract bool CanChangeFormat { get; }
    }
}
