/*
 * Declares a COM-visible collection of Aspose pictures with the list, search and capacity members
 * of ICollectionBase, declared again on this interface so COM clients can reach them. Pictures are
 * added at an upper-left cell from either a Stream or a file name. They can also be bounded by a
 * lower-right cell or scaled by width and height values, and each Add returns an int.
 */
using Aspose.Cells.Drawing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("530B33C6-C478-422B-867C-246E8CE2BAFC")]
    public interface IPictureCollection  : ICollectionBase<Aspose.Cells.Drawing.Picture>, IList<Aspose.Cells.Drawing.Picture>, ICollection<Aspose.Cells.Drawing.Picture>, IEnumerable<Aspose.Cells.Drawing.Picture>, ICollection, IEnumerable
    {
        int Count { get; }
        bool IsReadOnly { get; }
        void Clear();
        bool Contains(Aspose.Cells.Drawing.Picture item);
        void CopyTo(Aspose.Cells.Drawing.Picture[] array, int arrayIndex);
        Aspose.Cells.Drawing.Picture this[int index] { get; }
        int IndexOf(Aspose.Cells.Drawing.Picture item);
        void RemoveAt(int index);
        int BinarySearch(Aspose.Cells.Drawing.Picture item);
        void CopyTo(Aspose.Cells.Drawing.Picture[] array);
        void CopyTo(int index, Aspose.Cells.Drawing.Picture[] array, int arrayIndex, int count);
        int IndexOf(Aspose.Cells.Drawing.Picture item, int index);
        int IndexOf(Aspose.Cells.Drawing.Picture item, int index, int count);
        int LastIndexOf(Aspose.Cells.Drawing.Picture item);
        int LastIndexOf(Aspose.Cells.Drawing.Picture item, int index);
        int LastIndexOf(Aspose.Cells.Drawing.Picture item, int index, int count);
        int Capacity { get; set; }
        /// <summary>
        /// This pair fixes both corners by cell, and each variant takes the image as either a
        /// Stream or a file name.
        /// </summary>
        int Add(int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn, Stream stream);
        int Add(int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn, string fileName);
        int Add(int upperLeftRow, int upperLeftColumn, Stream stream);
        int Add(int upperLeftRow, int upperLeftColumn, string fileName);
        /// <summary>
        /// These overloads take integer width and height scale values instead of a lower-right
        /// cell.
        /// </summary>
        int Add(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale);
        int Add(int upperLeftRow, int upperLeftColumn, string fileName, int widthScale, int heightScale);
    }
}
