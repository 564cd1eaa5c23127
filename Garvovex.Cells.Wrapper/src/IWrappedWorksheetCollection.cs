/*
 * COM contract for a workbook's sheets: lookup by index or name, adding, inserting at a position,
 * removing by index or name, and the active sheet index.
 */
using System.Runtime.InteropServices;
using Aspose.Cells;

namespace Garvovex.Cells.Wrapper {
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("08b2c51a-ee3a-4db3-a0a7-f9fd0ba326a0")]
    public interface IWrappedWorksheetCollection
    {

        IWrappedWorksheet this[int index] { get; }

        IWrappedWorksheet this[string sheetName] { get; }

        /// <summary>
        /// Add overloads without a name return an int, while the named Add and both Insert
        /// overloads return the sheet itself.
        /// </summary>
        int Add();

        int Add(SheetType type);

        IWrappedWorksheet Add(string sheetName);

        int Count { get; }

        void RemoveAt(int index);

        void RemoveAt(string name);

        int ActiveSheetIndex { get; set; }

        IWrappedWorksheet Insert(int index, SheetType sheetType);

        IWrappedWorksheet Insert(int index, SheetType sheetType, string sheetName);
    }
}
