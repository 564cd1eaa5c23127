/*
 * Defines a table-box column bound to a document field, whose properties report number formatting
 * from the column's own layout entry when that entry sets a number presentation type, and from the
 * field's properties otherwise. Edits go through the field's MultipleChange. Inside it, under a
 * lock shared by one column, a fresh property view is built over the sheet object's current
 * properties, handed to caller code and then written back. Runtime views hold no properties
 * object, so they read the sheet object on every access, and they back up and restore the whole
 * table-box properties. Field-level queries such as searching, distinct text forms and format
 * changes go to the field looked up by name.
 */
using Engine.Navigator.SolriRex.Expressions;
using Engine.Navigator.SolriRex.SetAnalysis;
using Engine.Navigator.IxroRa.QV11.Expressions;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Garvovex;
using Garvovex.IxroRa11;
using System;
using System.Collections.Generic;
using static Garvovex.CachingProperty;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class IxroRaTableColLayout : IxroRaColumn.Column<IxroRaTableColLayoutInfo, IxroRaTableColLayout.TableColLayoutProperties>
    {
        /// <summary>
        /// Lock shared by every TableColLayoutProperties built for this column, since the
        /// constructor copies it into _sync, so concurrent MultipleChange calls on one column run
        /// one at a time.
        /// </summary>
        private readonly object _propertiesSync = new object();

        public IxroRaTableColLayout(IxroRaSheetObject.TableBox tableBox, IxroRaTableColLayoutInfo tableColLayoutInfo) : base(tableBox, tableColLayoutInfo)
        {
        }

        public override void InitializeObject()
        {
        }

        #region Properties

        public class TableColLayoutProperties : IxroRaColumn.IColumnProperties<TableColLayoutProperties>, IxroRaColumn.IColumnProperties
        {
            /// <summary>
            /// properties may be null; then reads fetch the sheet object's current properties on
            /// each call, and writes open a MultipleChange instead of editing a held object.
            /// </summary>
            protected TableColLayoutProperties(IxroRaTableColLayout tableColLayout, IxroRaField.FieldProperties fieldProperties, ITableBoxProperties properties)
            {
                _tableColLayout = tableColLayout;
                _fieldProperties = fieldProperties;
                _properties = properties;
                _sync = _tableColLayout._propertiesSync;

                // ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
                var customzied = IxroRaCachingProperty.New(() => GetColumnLayoutProperty(l =>
                    l.NumberPresentation.GetTypeEx() != FieldAttributesType.Unknown));

                // customzied is true when this column's layout entry has a number presentation
                // type other than Unknown, and all four format values choose between the layout
                // entry and the field properties by this one flag; e.g. a layout type of Unknown
                // makes Format return _fieldProperties.Format.
                _formatType = IxroRaCachingProperty.New(() => customzied.Value
                    ? (IxroraFormatType) GetColumnLayoutProperty(l => l.NumberPresentation.Type)
                    : _fieldProperties.FormatType);
                _format = IxroRaCachingProperty.New(() => customzied.Value
                    ? GetColumnLayoutProperty(props => props.NumberPresentation.Fmt)
                    : _fieldProperties.Format);
                _decimalSeparator = IxroRaCachingProperty.New(() => customzied.Value
                    ? GetColumnLayoutProperty(props => props.NumberPresentation.Dec)
                    : _fieldProperties.DecimalSeparator);
                _thousandSeparator = IxroRaCachingProperty.New(() => customzied.Value
                    ? GetColumnLayoutProperty(props => props.NumberPresentation.Thou)
                    : _fieldProperties.ThousandSeparator);
            }

            private readonly IxroRaTableColLayout _tableColLayout;
            private readonly IxroRaField.FieldProperties _fieldProperties;
            /// <summary>
            /// The table-box properties this view reads and edits; null means every access goes to
            /// the sheet object.
            /// </summary>
            private readonly ITableBoxProperties _properties;
            private readonly object _sync;

            #region Garvovex properties

            private IReadProperty<IxroraFormatType> _formatType;
            private IReadProperty<string> _format;
            private IReadProperty<string> _decimalSeparator;
            private IReadProperty<string> _thousandSeparator;

            protected ITableBoxProperties GetProperties()
            {
                return _tableColLayout.TableBox.SheetObject.GetProperties();
            }

            protected void SetProperties(ITableBoxProperties properties)
            {
                _tableColLayout.TableBox.SheetObject.SetProperties(properties);
            }

            /// <summary>
            /// With a held properties object the edit is applied to it directly; without one the
            /// edit runs inside MultipleChange on a fresh copy that is then written back to the
            /// sheet object.
            /// </summary>
            private void SetProperty(Action<ITableBoxProperties> code)
            {
                if (_properties != null)
                    code(_properties);
                else
                    MultipleChange((TableColLayoutProperties props) => code(props._properties));
            }

            private T GetProperty<T>(Func<ITableBoxProperties, T> code)
            {
                return code(_properties ?? GetProperties());
            }

            /// <summary>
            /// Indexes the layout list by this column's IxroRaCollectionIndex, so the list needs an
            /// entry at that position for any format value to be read.
            /// </summary>
            private T GetColumnLayoutProperty<T>(Func<ILTableColLayout, T> code)
            {
                return GetProperty(props => code(props.Layout.ColLayouts[_tableColLayout.IxroRaCollectionIndex]));
            }

            private void SetColumnLayoutProperty(Action<ILTableColLayout> code)
            {
                SetProperty(props => code(props.Layout.ColLayouts[_tableColLayout.IxroRaCollectionIndex]));
            }

            #endregion

            public void MultipleChange(Action<TableColLayoutProperties> code)
            {
                MultipleChange((TableColLayoutProperties prop) =>
                {
                    code(prop);
                    return null as object;
                });
            }

            /// <summary>
            /// Runs inside the field's MultipleChange and under the column lock, builds a view over
            /// the sheet object's current properties, passes it to code, then writes its properties
            /// back and returns code's result. The write-back happens even when code changes
            /// nothing, and it is skipped if code throws.
            /// </summary>
            public T MultipleChange<T>(Func<TableColLayoutProperties, T> code)
            {
                return _fieldProperties.MultipleChange(fieldProps =>
                {
                    lock (_sync)
                    {
                        var props = new TableColLayoutProperties(_tableColLayout, fieldProps, GetProperties());
                        var result = code(props);

                        SetProperties(props._properties);

                        return result;
                    }
                });
            }

            #region Garvovex properties

                /// <summary>
                /// The four format values are read-only here; assigning any of them throws
                /// NotSupportedException.
                /// </summary>
                public IxroraFormatType FormatType
                {
                    get => _formatType.Value;
                    set => throw new NotSupportedException();
                }
                public string         Format
                {
                    get => _format.Value;
                    set => throw new NotSupportedException();
                }
                public string         DecimalSeparator
                {
                    get => _decimalSeparator.Value;
                    set => throw new NotSupportedException();
                }
                public string         ThousandSeparator
                {
                    get => _thousandSeparator.Value;
                    set => throw new NotSupportedException();
                }

            /// <summary>
            /// Forwards to the typed MultipleChange, so callers using IColumnProperties get the
            /// same lock and write-back.
            /// </summary>
            public void MultipleChange(Action<IxroRaColumn.IColumnProperties> code)
            {
                MultipleChange((TableColLayoutProperties props) => code(props));
            }

            public T MultipleChange<T>(Func<IxroRaColumn.IColumnProperties, T> code)
            {
                return MultipleChange((TableColLayoutProperties props) => code(props));
            }

            #endregion
        }

        /// <summary>
        /// Built with null properties, so every read hits the sheet object's current state and
        /// every write goes through MultipleChange.
        /// </summary>
        private class RuntimeTableColLayoutProperties : TableColLayoutProperties, IxroRaObject.IBackuppableObjectProperties<TableColLayoutProperties>
        {
            public RuntimeTableColLayoutProperties(IxroRaTableColLayout tableColLayout,
                IxroRaField.FieldProperties props) : base(tableColLayout, props, null)
            {
            }

            /// <summary>
            /// The backup is the sheet object's current properties object, and RestoreBackup casts
            /// it back to ITableBoxProperties, so it only accepts what Backup produced.
            /// </summary>
            object IxroRaObject.IBackuppableObjectProperties<TableColLayoutProperties>.Backup()
            {
                return GetProperties();
            }

            void IxroRaObject.IBackuppableObjectProperties<TableColLayoutProperties>.RestoreBackup(object backup)
            {
                SetProperties((ITableBoxProperties) backup);
            }
        }

        public override DimensionKind DimensionKind => DimensionKind.Field;

        /// <summary>
        /// The field is looked up on the document by the column info's field name on each call; the
        /// query members below all go through it.
        /// </summary>
        public override IxroRaField GetField()
        {
            return Document.GetField(ColumnInfo.FieldName);
        }

        public override T ExecuteCodeAsNumericFormat<T>(Func<T> code)
        {
            return UnlockProperties(props =>
            {
                props.FormatType = IxroraFormatType.Real;
                return code();
            });
        }

        /// <summary>
        /// The default format needs no property change, so code runs directly.
        /// </summary>
        public override T ExecuteCodeAsDefaultFormat<T>(Func<T> code)
        {
            return code();
        }

        public override bool HasTrueEmptyStrings()
        {
            return true;
        }

        public override bool HasTrueNulls()
        {
            return false;
        }

        public override bool HasNullAsEmptyStringBug(bool useCurrentSelections)
        {
            return false;
        }

        public override bool ValuesHaveDistinctTextRepresentations(string customFormat = null)
        {
            var field = GetField();
            return field.ValuesHaveDistinctTextRepresentations(customFormat);
        }

        public override bool NumbersHaveDistinctTextRapresentations(string customFormat = null)
        {
            var field = GetField();
            return field.NumbersHaveDistinctTextRapresentations(customFormat);
        }

        public override bool CanSearchFor
        {
            get { return true; }
        }

        /// <summary>
        /// The set-analysis function receives the resolved field, and its result drives
        /// SearchFieldValues over that same field.
        /// </summary>
        public override IEnumerable<IxroRaColumnValue> SearchFor(Func<IxroRaField, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis> setAnalysisFunc, string customFormat = null)
        {
            var field = GetField();
            return SearchFieldValues(field, setAnalysisFunc(field), customFormat);
        }

        public override bool CanChangeFormat
        {
            get { return GetField().CanChangeFormat; }
        }

        #endregion

        public IxroRaSheetObject.TableBox TableBox
        {
            get { return (IxroRaSheetObject.TableBox) SheetObject; }
        }

        /// <summary>
        /// Opens the field's ModifyProperties and wraps code with ProtectedProperties, whose
        /// factory builds a runtime view from the field properties it receives.
        /// </summary>
        public T UnlockProperties<T>(Func<TableColLayoutProperties, T> code)
        {
            return GetField().ModifyProperties(props =>
                ProtectedProperties(code, () => new RuntimeTableColLayoutProperties(this, props)));
        }

        public void UnlockProperties(Action<TableColLayoutProperties> code)
        {
            UnlockProperties(props =>
            {
                code(props);
                return null as object;
            });
        }

        /// <summary>
        /// Follows the same path as UnlockProperties&lt;T&gt;.
        /// </summary>
        public override TResult ModifyProperties<TResult>(Func<TableColLayoutProperties, TResult> code)
        {
            return GetField().ModifyProperties(props =>
                ProtectedProperties(code, () => new RuntimeTableColLayoutProperties(this, props)));
        }
    }
}
