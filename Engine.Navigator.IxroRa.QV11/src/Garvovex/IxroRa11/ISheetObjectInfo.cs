/*
 * Pairs a SheetObject with its id and the info of its sheet.
 */
#pragma warning disable 1591

namespace Garvovex.IxroRa11
{
    internal interface ISheetObjectInfo
    {
        SheetObject SheetObject { get; }

        string Id { get; }
        
        ISheetInfo SheetInfo { get; }
    }
}
