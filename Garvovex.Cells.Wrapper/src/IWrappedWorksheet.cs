/*
 * COM contract for one worksheet: its cells as IWrappedCells and its tables as
 * IWrappedListObjectCollection. The Aspose.Cells Workbook, PageSetup, pivot tables, shapes and
 * pictures are returned unwrapped. It also covers renaming, copying from another sheet, row
 * auto-fit, protection, the sheet type, and moving the sheet to a new position.
 */
using System.Runtime.InteropServices;
using Aspose.Cells;

namespace Garvovex.Cells.Wrapper
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("a9eb6664-2531-439a-a3c0-3186066d7cba")]
    public interface IWrappedWorksheet
    {
        IWrappedCells Cells { get; }

        Workbook Workbook { get; }

        string Name { get; set; }

        void Copy(IWrappedWorksheet sourceSheet);

        PageSetup PageSetup { get; }

        string ActiveCell { get; set; }

        IPivotTableCollection PivotTables { get; }

        void AutoFitRows();

        void AutoFitRows(AutoFitterOptions options);

        void AutoFitRows(bool onlyAuto);

        void AutoFitRows(int startRow, int endRow);

        void AutoFitRows(int startRow, int endRow, AutoFitterOptions options);

        IShapeCollection Shapes { get; }

        void Protect(ProtectionType type);

        void Protect(ProtectionType type, string password, string oldPassword);

        IWrappedListObjectCollection ListObjects { get;  }

        int Index { get; }

        SheetType Type { get; set; }

        void MoveTo(int index);
        IPictureCollection Pictures { get; }
    }
}
