/*
 * Implements a chart dimension column on a graph sheet object. The backing field is resolved from
 * the dimension info's definition type and name: a `Field` kind looks up that field, and group
 * kinds use the group's active field. Value and format questions are delegated to that field, with
 * false or null answers when no field exists. `ModifyProperties` opens the field's own property
 * session, when there is one, and wraps it in a `RuntimeDimensionProperties`. That object's
 * `MultipleChange` takes the dimension's lock, reads the graph properties from the sheet object,
 * runs the caller's code and writes the properties back.
 */
namespace Engine.Navigator.IxroRa.QV11 {
    using System;
    using System.Collections.Generic;
    using Garvovex.IxroRa11;
    using Engine.Navigator.SolriRex.Expressions;
    using Engine.Navigator.SolriRex.SetAnalysis;
    using Engine.Navigator.IxroRa.QV11.Expressions;
    using Garvovex.Printing.Filters;

    internal partial class IxroRaDimension : IxroRaColumn.Column<IxroRaDimensionInfo, IxroRaDimension.DimensionProperties> {
        /// <summary>
        /// One lock per dimension, shared by every properties object made for it, so the
        /// read-modify-write cycles in `MultipleChange` do not interleave.
        /// </summary>
        private readonly object _propertiesSync = new object();

        public IxroRaDimension(IxroRaSheetObject.GraphBasics graphBasics, IxroRaDimensionInfo dimensionInfo) : base(graphBasics, dimensionInfo) {
        }

        public override void InitializeObject() {
        }

        #region IxroRa Interface

        /// <summary>
        /// The cast holds because the public constructor accepts only a `GraphBasics` sheet object.
        /// </summary>
        public IxroRaSheetObject.GraphBasics GraphBasics => (IxroRaSheetObject.GraphBasics)SheetObject;

        public override DimensionKind DimensionKind => ColumnInfo.PseudoDefType;

        public override IxroRaGroup GetGroup() {
            return Document.GetGroup(ColumnInfo.PseudoDefName);
        }

        public override IxroRaField GetField() {
            // For example, a `CyclicGroup` dimension returns whichever field is active in its
            // group at call time, and an expression dimension returns null.
            switch (ColumnInfo.PseudoDefType) {
                case DimensionKind.Field:
                    return Document.GetField(ColumnInfo.PseudoDefName);
                case DimensionKind.CyclicGroup:
                case DimensionKind.DrillDownGroup:
                    return GetGroup().ActiveField;
                default:
                    return null;
            }
        }

        public override T ExecuteCodeAsNumericFormat<T>(Func<T> code) {
            // Runs `code` inside a properties session in which `FormatType` has been set to
            // `Real`, and returns the result of `code`.
            return ModifyProperties(props => {
                props.FormatType = IxroraFormatType.Real;
                return code();
            });
        }

        public override T ExecuteCodeAsDefaultFormat<T>(Func<T> code) {
            // No format change is needed for the default format, so `code` runs directly.
            return code();
        }

        public override bool HasTrueEmptyStrings() {
            var field = GetField();
            // Returns true only when no field backs the dimension.
            return field == null;
        }

        public override bool HasTrueNulls() {
            return true;
        }

        public override bool HasNullAsEmptyStringBug(bool useCurrentSelections) {
            IxroRaField field = GetField();
            return field != null && field.ContainsEmptyStrings(useCurrentSelections);
        }

        public override bool ValuesHaveDistinctTextRepresentations(string customFormat = null) {
            IxroRaField field = GetField();
            // Without a custom format, the field's `(true, null)` overload is used; with one, the
            // format string is passed through.
            if (customFormat == null) {
                return field != null && field.ValuesHaveDistinctTextRepresentations(true, null);
            } else {
                return field != null && field.ValuesHaveDistinctTextRepresentations(customFormat);
            }
        }

        public override bool NumbersHaveDistinctTextRapresentations(string customFormat = null) {
            IxroRaField field = GetField();
            return field != null && field.NumbersHaveDistinctTextRapresentations(customFormat);
        }

        /// <summary>
        /// Only a dimension over a field has values to search.
        /// </summary>
        public override bool CanSearchFor {
            get { return GetField() != null; }
        }

        public override IEnumerable<IxroRaColumnValue> SearchFor(Func<IxroRaField, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis> setAnalysisFunc, string customFormat = null) {
            var field = GetField();
            // Callers should check `CanSearchFor` first, because a dimension without a field
            // throws here.
            if (field == null) {
                throw new NotSupportedException();
            }
            return SearchFieldValues(field, setAnalysisFunc(field), customFormat);
        }

        public override bool CanChangeFormat {
            // Always false for dimensions.
            get { return false; }
        }

        public override T ModifyProperties<T>(Func<DimensionProperties, T> code) {
            var field = GetField();
            // With no field, the properties object is built with null field properties. With a
            // field, the field's own property session is opened first, and its properties are
            // passed in so both are edited together.
            if (field == null) {
                return ProtectedProperties(code,
                    () => new RuntimeDimensionProperties(this, null)
                );
            } else {
                return field.ModifyProperties(
                    fieldProps => ProtectedProperties(code,
                        () => new RuntimeDimensionProperties(this, fieldProps)
                    )
                );
            }
        }

        #endregion

        #region IxroRaDimension
        /// <summary>
        /// Edits number-format settings through the field properties and graph settings through the
        /// owning sheet object.
        /// </summary>
        internal class DimensionProperties : IColumnProperties<DimensionProperties>, IColumnProperties {
            private readonly IxroRaDimension _dimension;
            private readonly IxroRaField.FieldProperties _fieldProperties;
            /// <summary>
            /// Null on the object handed out by `ModifyProperties`; set to a fetched snapshot on
            /// the copy made inside `MultipleChange`.
            /// </summary>
            private readonly IGraphProperties _properties;
            private readonly object _sync;

            protected DimensionProperties(IxroRaDimension dimension, IxroRaField.FieldProperties fieldProperties, IGraphProperties properties) {
                _dimension = dimension;
                _fieldProperties = fieldProperties;
                _properties = properties;
                _sync = _dimension._propertiesSync;
            }

            protected IGraphProperties GetProperties() {
                return _dimension.GraphBasics.SheetObject.GetProperties();
            }

            protected void SetProperties(IGraphProperties properties) {
                _dimension.GraphBasics.SheetObject.SetProperties(properties);
            }

            private void SetProperty(Action<IGraphProperties> code) {
                // When no snapshot is held, the change goes through `MultipleChange`, so it is
                // read, edited and written back under the lock.
                if (_properties != null) {
                    code(_properties);
                } else {
                    MultipleChange(props => code(props._properties));
                }
            }

            private T GetProperty<T>(Func<IGraphProperties, T> code) {
                // Reads from the snapshot when one is held; otherwise it fetches the current graph
                // properties.
                return code(_properties ?? GetProperties());
            }

            public void MultipleChange(Action<DimensionProperties> code) {
                MultipleChange<object>(prop => { code(prop); return null; });
            }

            public T MultipleChange<T>(Func<DimensionProperties, T> code) {
                // Nests inside the field's `MultipleChange` and then takes the lock. It builds a
                // copy holding fresh graph properties, runs `code` on that copy, and writes the
                // copy's properties back before returning the result. Field and graph edits are
                // thus applied in one combined step.
                return _fieldProperties.MultipleChange(
                    fieldProps => {
                        lock (_sync) {
                            var columnProps = new DimensionProperties(_dimension, fieldProps, GetProperties());
                            var retVal = code(columnProps);
                            SetProperties(columnProps._properties);
                            return retVal;
                        }
                    }
                );
            }

            /// <summary>
            /// The four format properties forward to the field properties and do not touch the
            /// graph properties.
            /// </summary>
            public IxroraFormatType FormatType {
                get { return _fieldProperties.FormatType; }
                set { _fieldProperties.FormatType = value; }
            }

            public string Format {
                get { return _fieldProperties.Format; }
                set { _fieldProperties.Format = value; }
            }

            public string DecimalSeparator {
                get { return _fieldProperties.DecimalSeparator; }
                set { _fieldProperties.DecimalSeparator = value; }
            }

            public string ThousandSeparator {
                get { return _fieldProperties.ThousandSeparator; }
                set { _fieldProperties.ThousandSeparator = value; }
            }

            public void MultipleChange(Action<IColumnProperties> code) {
                // The `IColumnProperties` overloads forward to the typed versions.
                MultipleChange((DimensionProperties props) => code(props));
            }
            public T MultipleChange<T>(Func<IColumnProperties, T> code) {
                return MultipleChange((DimensionProperties props) => code(props));
            }
        }

        /// <summary>
        /// Properties object handed to callers; it holds no snapshot and supports backup and
        /// restore of the sheet object's graph properties.
        /// </summary>
        private class RuntimeDimensionProperties : DimensionProperties, IBackuppableObjectProperties<DimensionProperties> {
            public RuntimeDimensionProperties(IxroRaDimension dimension, IxroRaField.FieldProperties props) : base(dimension, props, null) {
            }

            object IBackuppableObjectProperties<DimensionProperties>.Backup() {
                // The backup is the graph properties read from the sheet object. `RestoreBackup`
                // casts it back to `IGraphProperties`, so it must be an object returned by this
                // method.
                return GetProperties();
            }

            void IBackuppableObjectProperties<DimensionProperties>.RestoreBackup(object backup) {
                SetProperties((IGraphProperties)backup);
            }
        }
        #endregion
    }
}
