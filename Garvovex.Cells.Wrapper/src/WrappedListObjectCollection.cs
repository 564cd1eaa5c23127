/*
 * Keeps one wrapper per table of a sheet, in library order, so repeated lookups return the same
 * wrapper objects. Both indexers bring the list up to date first, while Count reads the library
 * collection directly.
 */
using System.Collections.Generic;

namespace Garvovex.Cells.Wrapper
{
    /// <summary>
    /// Wrappers are built from the tables present at construction, and wrappers for tables added
    /// later are appended when the indexers are used.
    /// </summary>
    internal class WrappedListObjectCollection : IWrappedListObjectCollection
    {
        private Aspose.Cells.Tables.ListObjectCollection AsposeListObjColl;
        public WrappedWorksheet _WrappedWorksheet;
        private List<WrappedListObject> Listobjs;

        public WrappedListObjectCollection(WrappedWorksheet wrappedsht, Aspose.Cells.Tables.ListObjectCollection listobjcol)
        {
            _WrappedWorksheet = wrappedsht;
            AsposeListObjColl = listobjcol;
            Listobjs = new List<WrappedListObject>();
            foreach (Aspose.Cells.Tables.ListObject listobj in AsposeListObjColl)
            {
                Listobjs.Add(new WrappedListObject(_WrappedWorksheet, listobj));
            }
        }

        /// <summary>
        /// Matches wrappers to tables by position only: with 2 wrappers and 3 library tables it
        /// wraps index 2, and when the list is already as long as the library collection nothing is
        /// added or replaced.
        /// </summary>
        private void SyncListobjs()
        {
            for (int i = Listobjs.Count; i < AsposeListObjColl.Count; i++)
            {
                Listobjs.Add(new WrappedListObject(_WrappedWorksheet, AsposeListObjColl[i]));
            }
        }

        public IWrappedListObject this[int index]
        {
            get
            {
                SyncListobjs();
                // An index outside the list makes List throw ArgumentOutOfRangeException.
                return Listobjs[index];
            }
        }

        public IWrappedListObject this[string tableName] { 
            get
            {
                WrappedListObject Retval = null;
                SyncListobjs();
                // Linear search using case-sensitive ordinal equality; the first table whose name
                // matches wins, and null is returned when none does.
                foreach(var obj in Listobjs)
                {
                    if (obj.DisplayName == tableName)
                    {
                        Retval = obj;
                        break;
                    }
                }
                return Retval;
            }
        }

        public int Count() => AsposeListObjColl.Count;
    }
}
