/*
 * COM contract for a worksheet table: its start and end rows and columns, its data as an
 * IWrappedRange, its display name, a header-row switch, and Resize to new bounds.
 */
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper {
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9F435EDB-3FDF-4A2E-8E80-FF57C4A98C79")]
    public interface IWrappedListObject
    {
        IWrappedRange DataRange { get; }

        int EndColumn { get; }

        int EndRow { get; }

        int StartColumn { get; }

        int StartRow { get; }

        bool ShowHeaderRow { get; set; }

        void Resize(int startRow, int startColumn, int endRow, int endColumn, bool hasHeaders);

        string DisplayName { get; }
    }
}
