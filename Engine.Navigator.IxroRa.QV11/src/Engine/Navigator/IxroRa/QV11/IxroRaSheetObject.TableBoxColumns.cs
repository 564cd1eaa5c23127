/*
 * Exposes a table box's columns and cell values and serializes edits to its properties. Column
 * lookups and data reads go through the base class, while cell reads go to the wrapped sheet
 * object by each column's cell index and become field values. Property edits fetch the current
 * property set, let caller code change it under a lock, and write it back. The text object and
 * slider types only pass their arguments to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using Garvovex;
using Garvovex.IxroRa11;
using IxroRaObjectType = Engine.Navigator.IxroRa.IxroRaObjectType;
using Aspose.Cells;
using Garvovex.Cells.Wrapper;

namespace Engine.Navigator.IxroRa.QV11
{
    internal abstract partial class IxroRaSheetObject : IxroRaGraphicalObject<INPSheetObjectProperties>, ISheetObject
    {
        #region Nested TableBox

        public partial class TableBox : BaseSheetObject<Garvovex.IxroRa11.TableBox, ITableBoxProperties, global::Engine.Navigator.IxroRa.QV11.IxroRaSheetObject.TableBox>, IColumns, ITable, ICells, ITableSomethingObject
        {
            protected override IxroRaColumnInfo[] GenerateCurrentColumnInfos(IxroRaColumnInfo[][] allColumnInfos)
            {
                // Joins the per-group column arrays in order, so groups [[a,b],[c]] give [a,b,c]
                // and no grouping is kept.
                return allColumnInfos.SelectMany(x => x).ToArray();
            }

            IEnumerable<IxroRaColumn> IColumns.GetAllColumns()
            {
                return GetAllColumns();
            }

            IEnumerable<IxroRaColumn> IColumns.GetCurrentColumnSet()
            {
                return GetCurrentColumnSet();
            }

            IIxroRaFieldValueList<IxroRaFieldValue> IColumns.GetData(params IxroRaColumn[] columnSet)
            {
                return GetData(columnSet);
            }

            /// <summary>
            /// dataRow counts from the first data row, not from the top of the sheet object. With
            /// FirstDataRowCellIndex 1, dataRow 0 reads cell row 1.
            /// </summary>
            public IxroRaFieldValue GetValue(IxroRaColumn column, int dataRow)
            {
                var c = GetCell(FirstDataRowCellIndex + dataRow, column);
                if (c.IsNull) return null;
                // A numeric cell keeps both its number and its displayed text. Any other cell
                // keeps its text only.
                return !c.IsNum ? new IxroRaFieldValue(c.Text) : new IxroRaFieldValue(c.Number, c.Text);
            }

            protected override IRCCell GetCell(int row, IxroRaColumn column)
            {
                return SheetObject.GetCell(row, column.CellColumnIndex);
            }

            /// <summary>
            /// Returns null when nothing was obtained and throws when neither text nor number is
            /// present. A supplied number wins over the cell's number but keeps the cell's text.
            /// Otherwise a numeric cell supplies both, and a non-numeric cell falls back to the
            /// obtained text.
            /// </summary>
            protected override IxroRaFieldValue GetCorrectedFieldValue(IxroRaColumn column, int cellRow, Tuple<string, double?> obtainedValues)
            {
                if (obtainedValues == null) return null;
                if (obtainedValues.Item1 == null && obtainedValues.Item2 == null) throw new ArgumentException("obtainedValues");
                var cell = GetCell(cellRow, column);
                if (obtainedValues.Item2 != null) return new IxroRaFieldValue(cell.Text, obtainedValues.Item2);
                return cell.IsNum
                    ? new IxroRaFieldValue(cell.Text, cell.Number)
                    : new IxroRaFieldValue(obtainedValues.Item1);
            }
        }

        public partial class TableBox
        {
            // мне обязательно нужно, чтобы не случилось параллельного изменения
            public class TableBoxProperties : IxroRaObject.IBackuppableObjectProperties<TableBoxProperties>
            {
                /// <summary>
                /// The owning table box; every read and write goes through its sheet object, not
                /// through this wrapper.
                /// </summary>
                private readonly TableBox _tableBox;
                /// <summary>
                /// Holds the property set that MultipleChange fetched for a temporary wrapper and
                /// then writes back.
                /// </summary>
                private readonly ITableBoxProperties _properties;
                private readonly object _sync = new object();

                protected TableBoxProperties(TableBox tableBox, ITableBoxProperties properties)
                {
                    _tableBox = tableBox;
                    _properties = properties;
                }

                private ITableBoxProperties GetProperties()
                {
                    return _tableBox.SheetObject.GetProperties();
                }

                private void SetProperties(ITableBoxProperties properties)
                {
                    _tableBox.SheetObject.SetProperties(properties);
                }

                /// <summary>
                /// The backup is the property set currently on the sheet object, and restoring it
                /// writes that set back unchanged.
                /// </summary>
                object IxroRaObject.IBackuppableObjectProperties<TableBoxProperties>.Backup()
                {
                    return GetProperties();
                }

                void IxroRaObject.IBackuppableObjectProperties<TableBoxProperties>.RestoreBackup(object backup)
                {
                    SetProperties((ITableBoxProperties)backup);
                }

                public void MultipleChange(Action<TableBoxProperties> code)
                {
                    MultipleChange<object>(prop =>
                    {
                        code(prop);
                        return null;
                    });
                }

                /// <summary>
                /// The lock makes concurrent calls on the same wrapper run one after another. Each
                /// call builds a temporary wrapper around freshly fetched properties, runs the
                /// caller's code on it and writes those properties back. If the code throws,
                /// nothing is written back.
                /// </summary>
                public T MultipleChange<T>(Func<TableBoxProperties, T> code)
                {
                    lock (_sync)
                    {
                        var prop = new TableBoxProperties(_tableBox, GetProperties());
                        var ret = code(prop);
                        SetProperties(prop._properties);
                        return ret;
                    }
                }
            }

            /// <summary>
            /// Built with no property set of its own, so it works only through the sheet object's
            /// current properties.
            /// </summary>
            private class RuntimeTableBoxProperties : TableBoxProperties
            {
                public RuntimeTableBoxProperties(TableBox tableBox)
                    : base(tableBox, null)
                {
                }
            }
        }

        #endregion

        #region TextObject

        public class TextObject : BaseSheetObject<Garvovex.IxroRa11.TextObject, global::Engine.Navigator.IxroRa.QV11.IxroRaSheetObject.TextObject>
        {
            public TextObject(IxroRaDocument ixroRaDocument, string sheetObjectId, Garvovex.IxroRa11.TextObject textObject)
                : base(ixroRaDocument, sheetObjectId, textObject)
            {
            }
        }
        #endregion

        public class Slider : BaseSheetObject<Garvovex.IxroRa11.Slider, global::Engine.Navigator.IxroRa.QV11.IxroRaSheetObject.Slider>, INotPrintableSomethingObject
        {
            public Slider(IxroRaDocument ixroRaDocument, string sheetObjectId, Garvovex.IxroRa11.Slider slider)
                : base(ixroRaDocument, sheetObjectId, slider)
            {
            }
        }
    }
}
