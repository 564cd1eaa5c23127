/*
 * Presents one Aspose.Cells table of a wrapped sheet through IWrappedListObject, reading its name,
 * bounds and header flag live from the library object. The data range is wrapped anew on each read
 * and is tied to the sheet given at construction.
 */
using Garvovex.Cells;
using Garvovex.Utilities;

namespace Garvovex.Cells.Wrapper
{
    internal class WrappedListObject : IWrappedListObject
    {
        private WrappedWorksheet _WrappedWorksheet;
        private Aspose.Cells.Tables.ListObject AsposeListObject;

        public WrappedListObject(WrappedWorksheet wrappedsht, Aspose.Cells.Tables.ListObject Listobj)
        {
            _WrappedWorksheet = wrappedsht;
            AsposeListObject = Listobj;
        }

        public string DisplayName => AsposeListObject.DisplayName;
        public IWrappedRange DataRange => new WrappedRange(_WrappedWorksheet, AsposeListObject.DataRange);
        public int EndColumn => AsposeListObject.EndColumn;
        public int EndRow => AsposeListObject.EndRow;
        public int StartColumn => AsposeListObject.StartColumn;
        public int StartRow => AsposeListObject.StartRow;

        public void Resize(int startRow, int startColumn, int endRow, int endColumn, bool hasHeaders)
        {
            // Bounds are passed on unchanged; StartRow, EndRow and the column properties then read
            // the resized values from the library object.
            AsposeListObject.Resize(startRow, startColumn, endRow, endColumn, hasHeaders);
        }

        public bool ShowHeaderRow { get => AsposeListObject.ShowHeaderRow; set => AsposeListObject.ShowHeaderRow = value; }
    }
}
