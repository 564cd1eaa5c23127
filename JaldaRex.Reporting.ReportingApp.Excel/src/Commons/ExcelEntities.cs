/*
 * Defines the building blocks for template entities on a sheet. ExcelCell and its two generic
 * forms wrap a found cell together with its match text and index, while ExcelCellCoordinate and
 * ExcelCellArea hold positions and inclusive rectangles. ExcelEntity is the base of a parent chain
 * in which growth and row-deletion requests pass upward until an entity with no parent ends them.
 * ExcelEntityRange adds a sheet plus a cached output range and coordinates computed relative to
 * the parent's RelativeParent. ExcelEntityRangeGroup owns a ListOfExcelEntity whose additions set
 * the child's Parent back to the group, keeping both links in step.
 */
namespace JaldaRex.Reporting.ReportingApp.Excel.Commons
{
    using System;
    using System.Linq;
    using Garvovex.Cells.Wrapper;
    using JaldaRex.Reporting.Interfaces;


    public abstract class ExcelCell
    {
        /// <summary>
        /// True when the trimmed value equals MatchText exactly, that is, when the cell holds
        /// nothing but the match. The cast throws for a non-string value, and a null value throws
        /// on Trim.
        /// </summary>
        private bool GetCellIsTag()
        {
            return ((string)this.Value).Trim() == this.MatchText;
        }

        protected abstract int GetColumn();

        protected abstract int GetRow();

        protected abstract object GetValue();

        /// <summary>
        /// The default index is 1; ExcelCellEx replaces it with the index given to Assign.
        /// </summary>
        protected virtual int GetMatchIndex()
        {
            return 1;
        }

        /// <summary>
        /// By default the whole value is the match text, so CellIsTag holds unless the value has
        /// surrounding whitespace.
        /// </summary>
        protected virtual string GetMatchText()
        {
            return (string)this.GetValue();
        }

        public abstract void AfterConstruction();

        public int Row
        {
            get
            {
                return this.GetRow();
            }
        }

        public int Column
        {
            get
            {
                return this.GetColumn();
            }
        }

        public object Value
        {
            get
            {
                return this.GetValue();
            }
        }

        public int MatchIndex
        {
            get
            {
                return this.GetMatchIndex();
            }
        }

        public string MatchText
        {
            get
            {
                return this.GetMatchText();
            }
        }

        public bool CellIsTag
        {
            get
            {
                return this.GetCellIsTag();
            }
        }



        /// <summary>
        /// Calls the virtual AfterConstruction before any derived constructor body runs, so
        /// overrides may only reset their own state and must not rely on anything a derived
        /// constructor sets.
        /// </summary>
        public ExcelCell()
        {
            this.AfterConstruction();
        }
    }

    /// <summary>
    /// Keeps the default match index of 1 and takes the match text from the value; only the wrapped
    /// cell is supplied, through Assign.
    /// </summary>
    public abstract class ExcelCell<C> : ExcelCell
    {
        protected C Cell { get; private set; }

        /// <summary>
        /// Runs from the base constructor and clears Cell, which stays at its default until Assign
        /// is called.
        /// </summary>
        public override void AfterConstruction()
        {
            this.Cell = default(C);
        }

        public virtual void Assign(C cell)
        {
            this.Cell = cell;
        }

        protected ExcelCell()
        {
        }
    }

    /// <summary>
    /// Unlike ExcelCell&lt;C&gt;, stores the match index and text given to Assign instead of
    /// deriving them from the value. Until Assign they are -1 and empty, so CellIsTag is then true
    /// only for a value that trims to empty.
    /// </summary>
    public abstract class ExcelCellEx<C> : ExcelCell
    {
        internal C Cell { get; private set; }

        /// <summary>
        /// These private fields hide the inherited properties of the same name only inside this
        /// class. Callers still reach the values through the base properties, which route to the
        /// overrides below.
        /// </summary>
        private int MatchIndex;
        private string MatchText;

        protected override int GetMatchIndex()
        {
            return this.MatchIndex;
        }

        protected override string GetMatchText()
        {
            return this.MatchText;
        }

        public override void AfterConstruction()
        {
            this.Cell = default(C);
            this.MatchIndex = -1;
            this.MatchText = "";
        }

        public void Assign(C cell, int matchindex, string matchtext)
        {
            this.Cell = cell;
            this.MatchIndex = matchindex;
            this.MatchText = matchtext;
        }

        protected ExcelCellEx()
        {
        }
    }

    /// <summary>
    /// Mutable value type: a returned copy can be changed without affecting the entity it came
    /// from.
    /// </summary>
    public struct ExcelCellCoordinate
    {
        public int Row;

        public int Column;


        public ExcelCellCoordinate(int row, int column)
        {
            this.Row = row;
            this.Column = column;
        }
    }

    /// <summary>
    /// Inclusive rectangle in which a single cell has start equal to end and counts of 1. Setting
    /// RowCount or ColumnCount moves the end while the start stays fixed.
    /// </summary>
    public struct ExcelCellArea
    {
        internal ExcelCellCoordinate StartCellCoordinates;
        internal ExcelCellCoordinate EndCellCoordinates;


        public int StartColumn
        {
            get
            {
                return this.StartCellCoordinates.Column;
            }
        }

        public int EndColumn
        {
            get
            {
                return this.EndCellCoordinates.Column;
            }
            set
            {
                this.EndCellCoordinates.Column = value;
            }
        }

        public int StartRow
        {
            get
            {
                return this.StartCellCoordinates.Row;
            }
        }

        public int EndRow
        {
            get
            {
                return this.EndCellCoordinates.Row;
            }
        }

        public int RowCount
        {
            get
            {
                return this.GetRowCount();
            }
            set
            {
                this.SetRowCount(value);
            }
        }

        public int ColumnCount
        {
            get
            {
                return this.GetColumnCount();
            }
            set
            {
                this.SetColumnCount(value);
            }
        }

        private int GetRowCount()
        {
            // Inclusive count: rows 5 to 7 give 7 - 5 + 1 = 3.
            return this.EndCellCoordinates.Row - this.StartCellCoordinates.Row + 1;
        }

        private void SetRowCount(int Value)
        {
            // Inverse of GetRowCount: a start row of 5 with a count of 3 puts the end at 5 + 3 - 1
            // = 7. A count of 0 puts the end one row above the start.
            this.EndCellCoordinates.Row = this.StartCellCoordinates.Row + Value - 1;
        }

        private int GetColumnCount()
        {
            return this.EndCellCoordinates.Column - this.StartCellCoordinates.Column + 1;
        }

        private void SetColumnCount(int Value)
        {
            this.EndCellCoordinates.Column = this.StartCellCoordinates.Column + Value - 1;
        }

        /// <summary>
        /// Reads the other area through its getters into this struct's fields; as a struct method
        /// it changes only the variable it is called on.
        /// </summary>
        public void CopyFrom(ExcelCellArea area)
        {
            this.StartCellCoordinates.Row = area.StartRow;
            this.StartCellCoordinates.Column = area.StartColumn;
            this.EndCellCoordinates.Row = area.EndRow;
            this.EndCellCoordinates.Column = area.EndColumn;
        }

        public ExcelCellArea(int StartRow, int StartColumn, int EndRow, int EndColumn)
        {
            this.StartCellCoordinates.Row = StartRow;
            this.StartCellCoordinates.Column = StartColumn;
            this.EndCellCoordinates.Row = EndRow;
            this.EndCellCoordinates.Column = EndColumn;
        }

        /// <summary>
        /// With UseCount the last two arguments are counts, so (2, 3, true, 4, 1) spans rows 2 to 5
        /// in column 3. Otherwise they are the end row and end column.
        /// </summary>
        public ExcelCellArea(int StartRow, int StartColumn, bool UseCount, int RowIndex, int ColumnIndex)
        {
            if (UseCount)
            {
                this.StartCellCoordinates.Row = StartRow;
                this.StartCellCoordinates.Column = StartColumn;
                // The end fields are assigned before the count setters run because a struct
                // constructor must assign every field before calling instance members. The setters
                // then overwrite the end from the start.
                this.EndCellCoordinates.Row = StartRow;
                this.EndCellCoordinates.Column = StartColumn;
                this.RowCount = RowIndex;
                this.ColumnCount = ColumnIndex;
            }
            else
            {
                this.StartCellCoordinates.Row = StartRow;
                this.StartCellCoordinates.Column = StartColumn;
                this.EndCellCoordinates.Row = RowIndex;
                this.EndCellCoordinates.Column = ColumnIndex;
            }
        }
    }

    /// <summary>
    /// Only Add raises OnAdd, passing the item itself as sender and null as event args. Insert and
    /// Remove change the list without raising any event.
    /// </summary>
    public class ListOfExcelEntity : System.Collections.Generic.IEnumerable<ExcelEntity>
    {
        protected readonly System.Collections.Generic.List<ExcelEntity> InternalList;

        public event EventHandler OnAdd;


        public ListOfExcelEntity()
        {
            this.InternalList = new System.Collections.Generic.List<ExcelEntity>();
        }

        /// <summary>
        /// Overridable storage step; Add raises OnAdd only after it returns.
        /// </summary>
        protected virtual void InnerAdd(ExcelEntity item)
        {
            this.InternalList.Add(item);
        }

        public void Add(ExcelEntity item)
        {
            this.InnerAdd(item);
            if (this.OnAdd != null)
                this.OnAdd(item, null);
        }

        public ExcelEntity this[int index]
        {
            get
            {
                return this.InternalList[index];
            }
        }

        public int Count
        {
            get
            {
                return this.InternalList.Count;
            }
        }

        public void Insert(int index, ExcelEntity item)
        {
            this.InternalList.Insert(index, item);
        }

        public int IndexOf(ExcelEntity item)
        {
            return this.InternalList.IndexOf(item);
        }

        public bool Remove(ExcelEntity item)
        {
            return this.InternalList.Remove(item);
        }


        System.Collections.Generic.IEnumerator<ExcelEntity> System.Collections.Generic.IEnumerable<ExcelEntity>.GetEnumerator()
        {
            return this.InternalList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.InternalList.GetEnumerator();
        }
    }

    /// <summary>
    /// Base of the entity tree. Here Parent always reads null and setting it does nothing; range
    /// entities override both. Deriving from MarshalByRefObject lets instances be used by reference
    /// across application domain boundaries.
    /// </summary>
    public abstract class ExcelEntity : System.MarshalByRefObject
    {
        public ExcelEntity Parent
        {
            get
            {
                return this.GetParent();
            }
            set
            {
                this.SetParent(value);
            }
        }

        internal virtual ExcelEntity GetParent()
        {
            return null;
        }

        protected virtual void SetParent(ExcelEntity Value)
        {
        }

        /// <summary>
        /// Recurses upward: each entity asks its parent for ParentSheet, so the answer comes from
        /// the first ancestor that overrides this method. When no ancestor does, the chain ends at
        /// a null parent and yields null.
        /// </summary>
        protected virtual ExcelEntity GetParentSheet()
        {
            ExcelEntity parent = this.Parent;
            if (parent != null)
                return parent.ParentSheet;

            return null;
        }

        public ExcelEntity ParentSheet
        {
            get
            {
                return this.GetParentSheet();
            }
        }

        /// <summary>
        /// A child grows by ColCount columns: every entity around it adds the cells that move
        /// right with it. By default the request passes up to the parent; the sheet ends it.
        /// </summary>
        internal virtual void ExpandColumnsAround(int ColCount, ref MultipleCellArea MCellArea, ref int ChildStartRow, ref int ChildEndRow)
        {
            this.Parent?.ExpandColumnsAround(ColCount, ref MCellArea, ref ChildStartRow, ref ChildEndRow);
        }

        /// <summary>
        /// A child grows by RowCount rows: every entity around it adds the cells that move down
        /// with it. By default the request passes up to the parent; the sheet ends it.
        /// </summary>
        internal virtual void ExpandRowsAround(int RowCount, ref MultipleCellArea MCellArea, ref int StartRow, ref int ChildStartColumn, ref int ChildEndColumn)
        {
            this.Parent?.ExpandRowsAround(RowCount, ref MCellArea, ref StartRow, ref ChildStartColumn, ref ChildEndColumn);
        }

        /// <summary>
        /// The row at which this entity inserts rows when it grows; -1 when it never does.
        /// </summary>
        internal virtual int GetExpandRowIndex()
        {
            return -1;
        }

        /// <summary>
        /// Whether whole sheet rows may be deleted for a child. Only the sheet, which has no
        /// parent, allows it; entities that contain the child restrict the area instead.
        /// </summary>
        internal virtual bool GetDeletionEffectedArea(ref MultipleCellArea MCellArea, ref int LastEffectedRow, ref int ChildStartColumn, ref int ChildEndColumn)
        {
            return this.Parent == null;
        }

        /// <summary>
        /// Removes RowCount rows ending at Index from this entity's output; a range does it the
        /// standard way, asking its parents whether whole rows may go.
        /// </summary>
        internal virtual void DeleteRows(ExcelEntity Entity, int Index, int RowCount)
        {
            // Acts only when this entity has a parent and its runtime type matches the concrete
            // range type in the pattern; in every other case nothing is deleted here.
            if (this.Parent != null && this is ExcelEntityRange<IWrappedWorksheet, AsposeRange> range)
                ExcelEntityRangeHelper.StandardDeleteRows(range, Index, RowCount);
        }

        /// <summary>
        /// Deletes the rows this entity left unused and returns the last row it still uses; an
        /// entity without such rows deletes nothing.
        /// </summary>
        internal virtual int DeleteUndeletedRows(out int MovedRows, out bool RowsHasBeenDeleted)
        {
            MovedRows = 0;
            RowsHasBeenDeleted = false;
            return -1;
        }

        /// <summary>
        /// The first row this entity left unused, or -1 when it has none to delete.
        /// </summary>
        internal virtual int GetDeleteRowIndex()
        {
            return -1;
        }
    }

    /// <summary>
    /// An entity on sheet S whose output location is derived rather than stored: the output
    /// position of the parent's RelativeParent plus this entity's offset from that reference. The
    /// output range and output coordinates are cached while OutputCachingEnabled is true.
    /// </summary>
    public abstract class ExcelEntityRange<S, R>
      : ExcelEntity
    {
        /// <summary>
        /// The entity whose reference coordinates children measure their offsets from; by default
        /// the entity itself.
        /// </summary>
        public ExcelEntityRange<S, R> RelativeParent
        {
            get
            {
                return this.GetRelativeParent();
            }
        }

        /// <summary>
        /// Hides the base Parent with a typed one. Both setters reach SetRGParent, so setting the
        /// parent through either property also updates the group's Tags.
        /// </summary>
        public ExcelEntityRangeGroup<S, R> Parent
        {
            get
            {
                return this.GetRGParent();
            }
            set
            {
                this.SetRGParent(value);
            }
        }

        public ExcelEntityRangeGroup<S, R> ParentSheet
        {
            get
            {
                return this.GetParentSheetSR();
            }
        }

        public ExcelCellCoordinate Coordinates
        {
            get
            {
                return this.GetReferenceCoordinates();
            }
        }

        public S Sheet { get; private set; }

        public ExcelCellCoordinate OutputCoordinates
        {
            get
            {
                return this.GetOutputCoordinates();
            }
        }

        public R OutputRange
        {
            get
            {
                return this.GetOutputRange();
            }
        }

        /// <summary>
        /// OutCaching turns caching on. OutCached and OutCooChd mark OutRange and OutCoordnt as
        /// computed. RelCooChd marks RelCoo as computed and is never reset by ClearOutputCache.
        /// </summary>
        private bool OutCaching;
        private bool OutCached;

        private R OutRange;

        private bool RelCooChd;
        private ExcelCellCoordinate RelCoo;

        private bool OutCooChd;
        private ExcelCellCoordinate OutCoordnt;

        /// <summary>
        /// Untyped store for the parent group; GetRGParent casts it back.
        /// </summary>
        private object FParent;

        internal abstract void ExpandRows(int Index, int RowCount);

        internal abstract void ExpandColumns(int Index, int ColCount);

        protected abstract void ExpandRowsTo(int Index, int TotalRows);

        protected abstract void ExpandColumnsTo(int Index, int TotalCols);

        public ExcelEntityRange(S sheet)
        {
            this.FParent = null;

            this.OutRange = default(R);
            // Caching starts enabled, with nothing cached yet.
            this.OutCaching = true;
            this.OutCached = false;

            this.RelCooChd = false;
            this.OutCooChd = false;

            this.Sheet = sheet;
        }

        private ExcelEntityRangeGroup<S, R> GetParentSheetSR()
        {
            // Casts through object because base.ParentSheet is typed as ExcelEntity. An ancestor
            // of another type makes the cast throw, while null passes through as null.
            return (ExcelEntityRangeGroup<S, R>)(object)base.ParentSheet;
        }

        private R GetOutputRange()
        {
            // Returns the stored range only when caching is on and a value was stored; otherwise
            // it recomputes through InnerGetOutputRange.
            if (this.OutCaching && this.OutCached)
                return this.OutRange;
            else
            {
                R new_value = this.InnerGetOutputRange();

                // With caching off the flag stays false and the slot is reset, so every read
                // recomputes.
                this.OutCached = this.OutCaching;
                if (this.OutCaching)
                    this.OutRange = new_value;

                else
                    this.OutRange = default(R);

                return new_value;
            }
        }

        protected abstract R InnerGetOutputRange();

        private ExcelCellCoordinate GetOutputCoordinates()
        {
            // Uses the same scheme as GetOutputRange, applied to the output coordinates.
            if (this.OutCaching && this.OutCooChd)
                return this.OutCoordnt;

            else
            {
                ExcelCellCoordinate new_value = this.InnerGetOutputCoordinates();

                this.OutCooChd = this.OutCaching;
                if (this.OutCaching)
                    this.OutCoordnt = new_value;

                else
                    this.OutCoordnt = new ExcelCellCoordinate();

                return new_value;
            }
        }

        internal override ExcelEntity GetParent()
        {
            return this.GetRGParent();
        }

        protected override void SetParent(ExcelEntity Value)
        {
            if (Value != null)
            {
                // A group with the same S and R becomes the parent. Anything else, and null,
                // detaches this entity from its current parent.
                if (Value.GetType().IsAssignableFrom(typeof(ExcelEntityRangeGroup<S, R>)) || (Value is ExcelEntityRangeGroup<S, R>))
                {
                    this.SetRGParent((ExcelEntityRangeGroup<S, R>)(object)Value);

                    return;
                }
            }

            this.SetRGParent(null);
        }

        protected ExcelEntityRangeGroup<S, R> GetRGParent()
        {
            return (ExcelEntityRangeGroup<S, R>)this.FParent;
        }

        protected void SetRGParent(ExcelEntityRangeGroup<S, R> Value)
        {
            // Skipped when the parent is unchanged. Adding to the new group's Tags raises OnAdd,
            // whose handler sets the added entity's Parent to that group and so can re-enter here
            // before FParent changes. The Contains check stops a second add, and a repeated Remove
            // on the old parent simply returns false.
            if ((object)Value != this.FParent)
            {
                ExcelEntityRangeGroup<S, R> oldparent = this.Parent;
                if (Value != null && !Value.Tags.Contains<ExcelEntity>(this))
                    Value.Tags.Add(this);

                if (oldparent != null)
                    oldparent.Tags.Remove(this);

                this.FParent = Value;
            }
        }

        protected bool OutputCachingEnabled
        {
            get
            {
                return this.OutCaching;
            }
            set
            {
                this.OutCaching = value;
            }
        }

        protected abstract ExcelCellCoordinate GetReferenceCoordinates();

        protected virtual ExcelEntityRange<S, R> GetRelativeParent()
        {
            return this;
        }

        /// <summary>
        /// The offset is computed once and cached. Example: a reference at row 10, column 3 under a
        /// relative parent at row 8, column 1 gives an offset of (2, 2). With no parent, or a null
        /// RelativeParent, the absolute reference coordinates are kept instead.
        /// </summary>
        protected ExcelCellCoordinate GetRelativeCoordinates()
        {
            if (this.RelCooChd)
                return this.RelCoo;
            else
            {
                ExcelCellCoordinate cell = this.GetReferenceCoordinates();
                if (this.Parent != null)
                {
                    ExcelEntityRange<S, R> relparent = this.Parent.RelativeParent;
                    if (relparent != null)
                    {
                        ExcelCellCoordinate refcoords = relparent.GetReferenceCoordinates();
                        ExcelCellCoordinate coordinates;

                        coordinates.Row = cell.Row - refcoords.Row;
                        coordinates.Column = cell.Column - refcoords.Column;

                        this.RelCoo = coordinates;
                        this.RelCooChd = true;

                        return coordinates;
                    }
                }

                this.RelCoo = cell;
                this.RelCooChd = true;

                return cell;
            }
        }

        protected virtual ExcelCellCoordinate InnerGetOutputCoordinates()
        {
            ExcelCellCoordinate cell = this.GetRelativeCoordinates();
            // Needs a parent with a non-null RelativeParent; an entity without one throws here
            // unless it overrides this method. Continuing the example, a relative parent output at
            // (20, 1) puts this entity at (22, 3).
            ExcelCellCoordinate parent = this.Parent.RelativeParent.GetOutputCoordinates();

            parent.Row = parent.Row + cell.Row;
            parent.Column = parent.Column + cell.Column;

            return parent;
        }

        protected virtual void RegenerateOutputRange(ref R Range)
        {
        }

        /// <summary>
        /// With caching on, it regenerates the stored range in place if one is cached, otherwise
        /// computes and stores it. With caching off it does nothing.
        /// </summary>
        internal virtual void RefreshRange()
        {
            if (this.OutCaching)
            {
                if (this.OutCached)
                    this.RegenerateOutputRange(ref this.OutRange);

                else
                    this.GetOutputRange();
            }
        }

        /// <summary>
        /// Clears only the output range and coordinates; RelCoo survives. Groups extend this to
        /// clear their children as well.
        /// </summary>
        protected virtual void ClearOutputCache()
        {
            this.OutCached = false;
            this.OutCooChd = false;
        }

        protected virtual void ContainedClearOutputCache()
        {
            this.ClearOutputCache();
        }

        /// <summary>
        /// A group cannot call the protected instance method on a child typed as ExcelEntityRange,
        /// because C# allows that only through the group's own type. This protected static member
        /// gives the group that access.
        /// </summary>
        protected static void ContainedClearOutputCache(ExcelEntityRange<S, R> elem)
        {
            elem.ContainedClearOutputCache();
        }
    }

    /// <summary>
    /// A range that owns child entities in Tags and acts as their Parent.
    /// </summary>
    public abstract class ExcelEntityRangeGroup<S, R>
      : ExcelEntityRange<S, R>
    {
        public ListOfExcelEntity Tags { get; private set; }

        protected ExcelEntityRangeGroup(S sheet)
          : base(sheet)
        {
            this.InitializeTags();
        }

        private void InitializeTags()
        {
            // The handler is attached only after CreateTags returns, so entries an override adds
            // inside CreateTags do not trigger parent assignment.
            this.Tags = this.CreateTags();
            this.Tags.OnAdd += this.OnTagsAdd;
        }

        private void OnTagsAdd(System.Object sender, System.EventArgs e)
        {
            ExcelEntity item;
            // Gets the added entity from the sender through UnknownSupports and points its Parent
            // at this group, so a direct Tags.Add also links the child back.
            UnknownExExtensions.UnknownSupports<ExcelEntity>(sender, out item);
            item.Parent = this;
        }

        protected virtual ListOfExcelEntity CreateTags()
        {
            this.Tags = new ListOfExcelEntity();
            return this.Tags;
        }

        protected override void ClearOutputCache()
        {
            base.ClearOutputCache();

            // Children are cleared too, because their output coordinates derive from their
            // parent's RelativeParent, which by default is this group.
            this.ClearChildrenOutputCache();
        }

        protected void ClearChildrenOutputCache()
        {
            // Children that are not ranges are skipped. A child group clears its own children in
            // turn through its ClearOutputCache override.
            foreach (ExcelEntity child in this.Tags)
                if (child is ExcelEntityRange<S, R>)
                    ExcelEntityRange<S, R>.ContainedClearOutputCache((ExcelEntityRange<S, R>)(object)child);
        }
    }

    /// <summary>
    /// TemplateEntity is kept only for the Custom kind and forced to null otherwise. The match
    /// fields start empty and both flags start false.
    /// </summary>
    public struct ExcelSheetEntity
    {
        public ExcelCellArea Area;
        public ExcelSheetEntityKind Kind;
        public ITemplateEntity TemplateEntity;
        public string MatchedText;
        public int MatchedIndex;
        public bool IsRange;
        public bool IsCompleted;

        public ExcelSheetEntity(ExcelCellArea Area, ExcelSheetEntityKind Kind, ITemplateEntity TemplateEntity)
        {
            this.Area = Area;
            this.Kind = Kind;
            if (Kind == ExcelSheetEntityKind.Custom)
                this.TemplateEntity = TemplateEntity;
            else
                this.TemplateEntity = null;

            this.MatchedText = null;
            this.MatchedIndex = 0;
            this.IsRange = false;
            this.IsCompleted = false;
        }

    }

    /// <summary>
    /// Declares no members beyond what MarshalByRefObject provides.
    /// </summary>
    public class ExcelWorkbook : System.MarshalByRefObject
    {
    }
}
