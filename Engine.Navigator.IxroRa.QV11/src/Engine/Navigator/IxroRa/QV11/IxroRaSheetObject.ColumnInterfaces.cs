/*
 * Declares helper types nested in IxroRaSheetObject: an out-parameter callback delegate, export
 * kinds, and the contracts for reading a sheet object's columns and data pages.
 */
using System.Collections.Generic;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using Garvovex.IxroRa11;
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV;


namespace Engine.Navigator.IxroRa.QV11
{
    internal abstract partial class IxroRaSheetObject : IxroRaGraphicalObject<INPSheetObjectProperties>, IIxroRaSheetObject, InternalModel.ISheetObject
    {
        public delegate TResult CallBackFunc<T, TResult>(out T arg1);

        private enum ExportType : short
        {
            BIFF,
            CSV,
            IMG,
            // The export settings are chosen under the names of the host's export kinds.
            xls = BIFF,
            jpeg = IMG,
            html
        }

        public interface IColumns
        {
            IEnumerable<IxroRaColumn> GetAllColumns();
            IEnumerable<IxroRaColumn> GetCurrentColumnSet();
            IIxroRaFieldValueList<IxroRaFieldValue> GetData(params IxroRaColumn[] columnSet);
            IxroRaFieldValue GetValue(IxroRaColumn column, int dataRow);
        }

        /// <summary>
        /// Each item is one data row as an array of field values; the out modifier lets a list of a
        /// derived value type serve as this list.
        /// </summary>
        public interface IIxroRaFieldValueList<out TIxroRaFieldValue> : IReadOnlyList<TIxroRaFieldValue[]> where TIxroRaFieldValue : IxroRaFieldValue
        {
            IxroRaObject[] Headers { get; }
            int PageSize { get; }
        }
    }
}
