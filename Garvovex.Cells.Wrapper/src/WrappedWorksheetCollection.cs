/*
 * Presents an Aspose worksheet collection as wrapped worksheets, keeping one WrappedWorksheet per
 * Aspose sheet in a dictionary. Lookups by index or by name, and the results of adding or
 * inserting by name, all end in the indexer keyed by the Aspose worksheet. That indexer returns
 * the cached wrapper, or on a miss resynchronises the cache and tries once more. Wrappers survive
 * resynchronisation, so a sheet keeps the same wrapper object while it remains.
 */
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.Cells.Wrapper
{
    public class WrappedWorksheetCollection : IWrappedWorksheetCollection
    {
        private Workbook _wrappedWorkbook;
        private Aspose.Cells.WorksheetCollection SheetsCollection;
        /// <summary>
        /// Cache from each Aspose sheet to its wrapper; it can lag behind SheetsCollection until
        /// the next Sync, so Count reads the Aspose collection instead.
        /// </summary>
        private Dictionary<Aspose.Cells.Worksheet, WrappedWorksheet> WrappedWorksheets;

        public WrappedWorksheetCollection(Workbook wrappedWorkbook, Aspose.Cells.WorksheetCollection asposesheets)
        {
            _wrappedWorkbook = wrappedWorkbook;
            SheetsCollection = asposesheets;
            WrappedWorksheets = new Dictionary<Aspose.Cells.Worksheet, WrappedWorksheet>();
        }

        /// <summary>
        /// Rebuilds the cache from the current sheets, keeping wrappers whose sheet is still
        /// present and creating one for each sheet that has none. Example: with wrappers for sheets
        /// A and B and current sheets B and C, B's wrapper is kept, C gets a new one and A's is
        /// dropped.
        /// </summary>
        private void Sync()
        {
            var joinresult = WrappedWorksheets.Values.Join(
                SheetsCollection.OfType<Aspose.Cells.Worksheet>(),
                ww => ww.AsposeWorksheet,
                w => w,
                (ww, w) => ww);
            var newsheets = SheetsCollection.OfType<Aspose.Cells.Worksheet>().Except(joinresult.Select(ww => ww.AsposeWorksheet))
                .Select(w => new WrappedWorksheet(_wrappedWorkbook, w));
            WrappedWorksheets = joinresult.Union(newsheets).ToDictionary(ww => ww.AsposeWorksheet);
        }

        /// <summary>
        /// Returns null when the sheet still has no wrapper after a Sync.
        /// </summary>
        internal WrappedWorksheet this[Aspose.Cells.Worksheet worksheet]
        {
            get
            {
                WrappedWorksheet result;
                if (WrappedWorksheets.TryGetValue(worksheet, out result))
                {
                    return result;
                }
                else
                {
                    // doesn't have it. Sync and see if we are missing something.
                    Sync();
                    if (WrappedWorksheets.TryGetValue(worksheet, out result))
                        return result;
                    return null;
                }
            }
        }

        public WrappedWorksheet this[int index]
        {
            get
            {
                return this[SheetsCollection[index]];
            }
        }

        IWrappedWorksheet IWrappedWorksheetCollection.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        public WrappedWorksheet this[string sheetName]
        {
            get
            {
                Aspose.Cells.Worksheet worksheet = SheetsCollection[sheetName];
                return worksheet == null ? null : this[worksheet];
            }
        }

        IWrappedWorksheet IWrappedWorksheetCollection.this[string sheetName]
        {
            get
            {
                return this[sheetName];
            }
        }

        /// <summary>
        /// These two overloads only return the Aspose result; no wrapper is made until the new
        /// sheet is first looked up.
        /// </summary>
        public int Add()
        {
            return SheetsCollection.Add();
        }

        public int Add(Aspose.Cells.SheetType type)
        {
            return SheetsCollection.Add(type);
        }

        /// <summary>
        /// The sheet returned by Aspose goes through the worksheet indexer, whose Sync creates its
        /// wrapper.
        /// </summary>
        public WrappedWorksheet Add(string sheetName)
        {
            return this[SheetsCollection.Add(sheetName)];
        }

        IWrappedWorksheet IWrappedWorksheetCollection.Add(string sheetName)
        {
            return Add(sheetName);
        }

        public int Count
        {
            get { return SheetsCollection.Count; }
        }

        /// <summary>
        /// Syncing after the removal drops the removed sheet's wrapper from the cache.
        /// </summary>
        public void RemoveAt(int index)
        {
            SheetsCollection.RemoveAt(index);
            Sync();
        }

        public void RemoveAt(string name)
        {
            SheetsCollection.RemoveAt(name);
            Sync();
        }

        public int ActiveSheetIndex
        {
            get
            {
                return SheetsCollection.ActiveSheetIndex;
            }
            set
            {
                SheetsCollection.ActiveSheetIndex = value;
            }
        }

        public WrappedWorksheet Insert(int index, Aspose.Cells.SheetType sheetType)
        {
            return this[SheetsCollection.Insert(index, sheetType)];
        }

        IWrappedWorksheet IWrappedWorksheetCollection.Insert(int index, Aspose.Cells.SheetType sheetType)
        {
            return Insert(index, sheetType);
        }

        public WrappedWorksheet Insert(int index, Aspose.Cells.SheetType sheetType, string sheetName)
        {
            return this[SheetsCollection.Insert(index, sheetType, sheetName)];
        }

        IWrappedWorksheet IWrappedWorksheetCollection.Insert(int index, Aspose.Cells.SheetType sheetType, string sheetName)
        {
            return Insert(index, sheetType, sheetName);
        }
    }
}
