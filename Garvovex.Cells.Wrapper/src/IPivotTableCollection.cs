/*
 * Declares a COM-visible collection of Aspose pivot tables with the list, search and capacity
 * members of ICollectionBase, redeclared here so they belong to this interface. A pivot table is
 * added either from an existing PivotTable or from source data text. It is placed by a destination
 * cell name or by a row and column. It can be found by name or by a row and column pair.
 */
using Aspose.Cells.Pivot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("C0406BCC-BFF7-4502-8438-D4D54EFDFEAC")]
    public interface IPivotTableCollection : ICollectionBase<Aspose.Cells.Pivot.PivotTable>, IList<Aspose.Cells.Pivot.PivotTable>, ICollection<Aspose.Cells.Pivot.PivotTable>, IEnumerable<Aspose.Cells.Pivot.PivotTable>, ICollection, IEnumerable
    {
        int Count { get; }
        bool IsReadOnly { get; }
        void Clear();
        bool Contains(Aspose.Cells.Pivot.PivotTable item);
        void CopyTo(Aspose.Cells.Pivot.PivotTable[] array, int arrayIndex);
        Aspose.Cells.Pivot.PivotTable this[int index] { get; }
        int IndexOf(Aspose.Cells.Pivot.PivotTable item);
        void RemoveAt(int index);
        int BinarySearch(Aspose.Cells.Pivot.PivotTable item);
        void CopyTo(Aspose.Cells.Pivot.PivotTable[] array);
        void CopyTo(int index, Aspose.Cells.Pivot.PivotTable[] array, int arrayIndex, int count);
        int IndexOf(Aspose.Cells.Pivot.PivotTable item, int index);
        int IndexOf(Aspose.Cells.Pivot.PivotTable item, int index, int count);
        int LastIndexOf(Aspose.Cells.Pivot.PivotTable item);
        int LastIndexOf(Aspose.Cells.Pivot.PivotTable item, int index);
        int LastIndexOf(Aspose.Cells.Pivot.PivotTable item, int index, int count);
        int Capacity { get; set; }
        /// <summary>
        /// Each placement form exists twice: with a destination cell name and with numeric row and
        /// column.
        /// </summary>
        int Add(Aspose.Cells.Pivot.PivotTable pivotTable, string destCellName, string tableName);
        int Add(string sourceData, string destCellName, string tableName);
        int Add(Aspose.Cells.Pivot.PivotTable pivotTable, int row, int column, string tableName);
        int Add(string sourceData, int row, int column, string tableName);
        /// <summary>
        /// The useSameSource overloads add only a bool flag to the string-source forms.
        /// </summary>
        int Add(string sourceData, string destCellName, string tableName, bool useSameSource);
        /// <summary>
        /// These overloads take several source ranges as a string array, together with an
        /// isAutoPage flag and a PivotPageFields value.
        /// </summary>
        int Add(string[] sourceData, bool isAutoPage, Aspose.Cells.Pivot.PivotPageFields pageFields, string destCellName, string tableName);
        int Add(string sourceData, int row, int column, string tableName, bool useSameSource);
        int Add(string[] sourceData, bool isAutoPage, Aspose.Cells.Pivot.PivotPageFields pageFields, int row, int column, string tableName);
        /// <summary>
        /// Besides the inherited integer indexer, tables can be looked up by name or by a row and
        /// column pair.
        /// </summary>
        Aspose.Cells.Pivot.PivotTable this[string name] { get; }
        Aspose.Cells.Pivot.PivotTable this[int row, int column] { get; }
    }
}
