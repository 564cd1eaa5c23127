/*
 * Hands out row wrappers for one sheet and keeps, per row index, a weak reference to the wrapper
 * last handed out. A row asked for again therefore returns the same object while that object is
 * still referenced elsewhere, and a collected wrapper is replaced by a new one on the next lookup.
 * When rows are inserted or deleted, IncRowReferences and DecRowReferences re-key the live
 * wrappers and move them to their new index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Cells;
using Garvovex.Utilities;

namespace Garvovex.Cells.Wrapper
{
    public class WrappedRowCollection : IWrappedRowCollection
    {
        private Aspose.Cells.RowCollection _asposeRowCollection;
        public Aspose.Cells.RowCollection AsposeRowCollection { get { return _asposeRowCollection; } }
        public WrappedCells _wrappedcells;

        public WrappedRowCollection(WrappedCells wrappedcells, RowCollection rc)
        {
            _wrappedcells = wrappedcells;
            _asposeRowCollection = rc;
            WrappedList = new Dictionary<int, WeakWrappedRow>();
        }

        /// <summary>
        /// Wraps a WeakReference so the map can hold wrappers without keeping them alive.
        /// </summary>
        private class WeakWrappedRow
        {
            System.WeakReference wr;

            private WeakWrappedRow(WrappedRow row)
            {
                wr = new System.WeakReference(row);
            }

            public WeakWrappedRow(WrappedRowCollection rows, Row row) : this(new WrappedRow(rows, row)) { }

            /// <summary>
            /// Lets a WrappedRow be stored straight into the map, as the indexer and the
            /// reference-shifting methods do.
            /// </summary>
            public static implicit operator WeakWrappedRow(WrappedRow row) => new WeakWrappedRow(row);

            public bool IsAlive => wr.IsAlive;

            /// <summary>
            /// Null once the wrapper has been collected.
            /// </summary>
            public WrappedRow Row => (WrappedRow)wr.Target;

            public bool TryGetRow(out WrappedRow row)
            {
                row = null;
                // Target is read once into row, so a wrapper collected between the IsAlive check
                // and the read yields false instead of a null row.
                return wr.IsAlive && ((row = (WrappedRow)wr.Target) != null);
            }
        }

        /// <summary>
        /// Keyed by row index.
        /// </summary>
        System.Collections.Generic.Dictionary<int, WeakWrappedRow> WrappedList;

        /// <summary>
        /// Example: with index 3 and rowCount 2, wrappers at rows 2, 3 and 5 end up at rows 2, 5
        /// and 7.
        /// </summary>
        public void IncRowReferences(int index, int rowCount)
        {
            /* This function is called when adding row(s) at a specific index. */
            var cts = WrappedList.Where(x => (x.Key >= index)).Select(pair => new g<int, WrappedRow>(pair.Key, pair.Value.Row)).ToArray();
            // Rows whose move threw are collected here and left out of the map.
            var null_wr = new List<WrappedRow>();
            foreach (var r in cts)
            {
                // Every matching entry is removed before any is re-added, so a moved row cannot
                // overwrite an entry that has not been shifted yet; entries whose wrapper was
                // collected are simply dropped.
                WrappedList.Remove(r.Key);
                if (r.Row != null)
                {
                    try
                    {
                        r.Row.UnlinkRow(r.Key + rowCount);
                    }
                    catch
                    {
                        null_wr.Add(r.Row);
                    }
                }
            }
            // Re-keyed by each row's updated Index; collected wrappers and those in null_wr are
            // skipped.
            foreach (WrappedRow wr in cts.Select(pair => pair.Row).Except(null_wr).Where(r => r != null)) //Re add rows
            {
                WrappedList[wr.Index] = wr;
            }
        }

        /// <summary>
        /// Example: with index 4 and RowCount 2, the wrappers at rows 4 and 5 leave the map, and
        /// those at rows 6 and 9 move to rows 4 and 7.
        /// </summary>
        public void DecRowReferences(int index, int RowCount)
        {
            int[] toRem = WrappedList.Keys.Where(x => x >= index && x < (index + RowCount)).ToArray();
            foreach (int i in toRem)
                WrappedList.Remove(i);

            // ToArray takes a snapshot because the loop below changes the dictionary, which would
            // break a live enumeration of it.
            var cts = WrappedList.Where(x => x.Key >= (index + RowCount)).Select(pair => new g<int, WrappedRow>(pair.Key, pair.Value.Row)).ToArray();
            foreach (g<int, WrappedRow> r in cts)
            {
                WrappedList.Remove(r.Key);
                if (r.Row != null)
                {
                    // Unlike the insert case, a move that throws here is not caught and ends the
                    // method.
                    r.Row.UnlinkRow(r.Key - RowCount);
                }
            }
            foreach (var wr in cts.Where(pair => pair.Row != null))
                WrappedList[wr.Row.Index] = wr.Row;
        }

        int IWrappedRowCollection.Count => this.AsposeRowCollection.Count;

        /// <param name="rowIndex">Index of Row in RowCollection</param>
        /// <returns>Wrapped Row</returns>
        public WrappedRow this[int rowIndex]
        {
            get
            {
                Row r = AsposeRowCollection[rowIndex];
                return this[r];
            }
        }

        public WrappedRow this[Row AsposeRow]
        {
            get
            {
                // A null library row gives null instead of a wrapper.
                if (AsposeRow == null)
                    return null;

                WeakWrappedRow wr;
                WrappedRow AsposeRow_;
                int i = AsposeRow.Index;
                // A live cached wrapper for this index is reused; otherwise a new one replaces the
                // missing or dead entry.
                if (WrappedList.TryGetValue(i, out wr) && wr.TryGetRow(out AsposeRow_))
                {
                    return AsposeRow_;
                }
                else
                {
                    AsposeRow_ = new WrappedRow(this, AsposeRow);
                    WrappedList[i] = AsposeRow_;
                    return AsposeRow_;
                }
            }
        }

        IWrappedRow IWrappedRowCollection.this[int rowIndex] => this[rowIndex];
    }
}
