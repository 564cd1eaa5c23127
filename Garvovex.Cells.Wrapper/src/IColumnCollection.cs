/*
 * Declares a COM-visible collection of Aspose columns that has the list, search and capacity
 * members of ICollectionBase, plus a lookup of a column by index. Members inherited from the base
 * interfaces are declared again because COM clients see only members declared on the interface
 * itself.
 */
using Aspose.Cells.Drawing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper
{
    /// <summary>
    /// The fixed GUID identifies this interface to COM clients, and an IUnknown interface's slots
    /// follow declaration order, so changing either alters the contract those clients were built
    /// against.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true), Guid("9DDCA0F3-7D71-4B11-90AE-DB7952D50C6C")]
    public interface IColumnCollection : ICollectionBase<Aspose.Cells.Column>, IList<Aspose.Cells.Column>, ICollection<Aspose.Cells.Column>, IEnumerable<Aspose.Cells.Column>, ICollection, IEnumerable
    {
        int Count { get; }
        bool IsReadOnly { get; }
        void Clear();
        bool Contains(Aspose.Cells.Column item);
        void CopyTo(Aspose.Cells.Column[] array, int arrayIndex);
        /// <summary>
        /// Redeclared with only a getter, this indexer hides the settable IList&lt;T&gt; indexer
        /// for callers that hold this interface type.
        /// </summary>
        Aspose.Cells.Column this[int index] { get; }
        int IndexOf(Aspose.Cells.Column item);
        void RemoveAt(int index);
        int BinarySearch(Aspose.Cells.Column item);
        void CopyTo(Aspose.Cells.Column[] array);
        void CopyTo(int index, Aspose.Cells.Column[] array, int arrayIndex, int count);
        int IndexOf(Aspose.Cells.Column item, int index);
        int IndexOf(Aspose.Cells.Column item, int index, int count);
        int LastIndexOf(Aspose.Cells.Column item);
        int LastIndexOf(Aspose.Cells.Column item, int index);
        int LastIndexOf(Aspose.Cells.Column item, int index, int count);
        int Capacity { get; set; }
        Aspose.Cells.Column GetColumnByIndex(int index);
    }
}
