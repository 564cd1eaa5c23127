/*
 * COM contract for a sheet's tables, looked up by position or by table name; Count is a method
 * here, not a property.
 */
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper {
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("B171C89A-4FE8-4A98-AACE-4BEA4BC24431")]
    public interface IWrappedListObjectCollection
    {

        int Count();

        IWrappedListObject this[int index] { get; }

        IWrappedListObject this[string tableName] { get; }
    }
}
