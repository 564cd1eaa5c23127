/*
 * Wraps Aspose.Cells collections of pictures, columns, pivot tables and shapes behind the
 * library's own collection interfaces. An abstract generic base holds the Aspose collection and
 * forwards the list queries (count, search, find, copy, enumerate, capacity) straight to it. Each
 * concrete wrapper supplies Clear, RemoveAt and the integer indexer, and adds its own Add or
 * shape-creation methods. No state is kept besides the wrapped Aspose collection, so a change made
 * through a wrapper is a change to the workbook's own collection, and the items handed out are the
 * Aspose objects themselves, not wrapped ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Garvovex.Cells.Wrapper;

namespace Garvovex.Cells.Wrapper
{
   /// <summary>
   /// Base for every wrapper here. The constraint ties the wrapped type to
   /// Aspose.Cells.CollectionBase of the same item type, which lets the members below call Count,
   /// IndexOf, Find, BinarySearch and the rest without casts. Clear, RemoveAt and the integer
   /// indexer stay abstract so each subclass picks which Aspose member they reach.
   /// </summary>
   internal abstract class CollectionBase<TAsposeCollection, TCollectionItem> : ICollectionBase<TCollectionItem>  
      where TAsposeCollection : Aspose.Cells.CollectionBase<TCollectionItem>
   {
      /// <summary>
      /// The wrapper's only state; set once in the constructor and reached by subclasses through
      /// AsposeCollection.
      /// </summary>
      private readonly TAsposeCollection _collectionBase;

      /// <summary>
      /// No null check is made; a null collection is stored as is, and the first forwarded call
      /// then throws NullReferenceException.
      /// </summary>
      protected CollectionBase(TAsposeCollection collectionBase)
      {
         _collectionBase = collectionBase;
      }

      /// <summary>
      /// Exposes the wrapped collection so subclasses can call Aspose-only members, and so
      /// ShapeCollection can unwrap a peer wrapper before passing it to Aspose.
      /// </summary>
      public TAsposeCollection AsposeCollection
      {
         get { return _collectionBase; }
      }
      #region IList<TCollectionItem> Members

      /// <summary>
      /// Abstract so each subclass decides whether to call the concrete Aspose type's member or the
      /// one on Aspose.Cells.CollectionBase; ColumnCollection casts to reach the base one.
      /// </summary>
      public abstract void Clear();
      public abstract void RemoveAt(int index);

      /// <summary>
      /// Hands back the Aspose collection's own enumerator; no copy of the items is made here.
      /// </summary>
      public IEnumerator<TCollectionItem> GetEnumerator()
      {
         return _collectionBase.GetEnumerator();
      }

      /// <summary>
      /// Non-generic enumeration routes through the generic overload above, so both yield the same
      /// items.
      /// </summary>
      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      /// <summary>
      /// Explicit, so only an ICollection&lt;T&gt; reference can call it; the concrete wrappers
      /// expose their own typed Add overloads instead. The cast sends the call to the Aspose
      /// collection's ICollection&lt;T&gt;.Add.
      /// </summary>
      void global::System.Collections.Generic.ICollection<TCollectionItem>.Add(TCollectionItem item)
      {
         ((global::System.Collections.Generic.ICollection<TCollectionItem>)_collectionBase).Add(item);
      }

      public bool Contains(TCollectionItem item)
      {
         return _collectionBase.Contains(item);
      }

      public void CopyTo(TCollectionItem[] array, int arrayIndex)
      {
         _collectionBase.CopyTo(array, arrayIndex);
      }

      /// <summary>
      /// Same pattern as Add: visible only through ICollection&lt;T&gt; and forwarded to the Aspose
      /// collection's interface implementation.
      /// </summary>
      bool global::System.Collections.Generic.ICollection<TCollectionItem>.Remove(TCollectionItem item)
      {
         return ((global::System.Collections.Generic.ICollection<TCollectionItem>)_collectionBase).Remove(item);
      }

      /// <summary>
      /// Serves non-generic ICollection callers and goes through the Aspose collection's
      /// ICollection implementation rather than the typed CopyTo overloads.
      /// </summary>
      void ICollection.CopyTo(Array array, int index)
      {
         ((ICollection)_collectionBase).CopyTo(array, index);
      }

      /// <summary>
      /// Abstract so each subclass can route its setter through Aspose.Cells.CollectionBase while
      /// its getter uses the concrete Aspose type's indexer.
      /// </summary>
      public abstract TCollectionItem this[int index] { get; set; }
     
      /// <summary>
      /// Read from the Aspose collection on every call, so it tracks additions made through the
      /// wrapper or through the Aspose object directly.
      /// </summary>
      public int Count
      {
         get { return _collectionBase.Count; }
      }

      /// <summary>
      /// SyncRoot and IsSynchronized come from the wrapped collection, so locking on SyncRoot locks
      /// the same object that code using the Aspose collection would lock.
      /// </summary>
      object ICollection.SyncRoot
      {
         get { return ((ICollection)_collectionBase).SyncRoot; }
      }

      bool ICollection.IsSynchronized
      {
         get { return ((ICollection)_collectionBase).IsSynchronized; }
      }

      /// <summary>
      /// Forwarded through the Aspose collection's ICollection&lt;T&gt; implementation; the
      /// IsReadOnly members of the concrete wrappers reach this one by casting themselves to
      /// ICollection&lt;T&gt;.
      /// </summary>
      bool global::System.Collections.Generic.ICollection<TCollectionItem>.IsReadOnly
      {
         get { return ((global::System.Collections.Generic.ICollection<TCollectionItem>)_collectionBase).IsReadOnly; }
      }

      public int IndexOf(TCollectionItem item)
      {
         return _collectionBase.IndexOf(item);
      }

      /// <summary>
      /// Explicit like Add: only an IList&lt;T&gt; reference can call Insert, and it goes to the
      /// Aspose collection's IList&lt;T&gt; implementation.
      /// </summary>
      void global::System.Collections.Generic.IList<TCollectionItem>.Insert(int index, TCollectionItem item)
      {
         ((global::System.Collections.Generic.IList<TCollectionItem>)_collectionBase).Insert(index, item);
      }

      /// <summary>
      /// The BinarySearch overloads assume the items are already sorted in the order the given or
      /// default comparer uses; nothing here sorts them.
      /// </summary>
      public int BinarySearch(TCollectionItem item)
      {
         return _collectionBase.BinarySearch(item);
      }

      public int BinarySearch(TCollectionItem item, IComparer<TCollectionItem> comparer)
      {
         return _collectionBase.BinarySearch(item, comparer);
      }

      public int BinarySearch(int index, int count, TCollectionItem item, IComparer<TCollectionItem> comparer)
      {
         return _collectionBase.BinarySearch(index, count, item, comparer);
      }

      /// <summary>
      /// The CopyTo overloads write into the caller's array, which must have room for the copied
      /// items from the given start position.
      /// </summary>
      public void CopyTo(TCollectionItem[] array)
      {
         _collectionBase.CopyTo(array);
      }

      public void CopyTo(int index, TCollectionItem[] array, int arrayIndex, int count)
      {
         _collectionBase.CopyTo(index, array, arrayIndex, count);
      }

      /// <summary>
      /// Exists and the Find family pass the predicate unchanged to the Aspose collection; the
      /// startIndex and count arguments of the other overloads are passed through unchanged as
      /// well.
      /// </summary>
      public bool Exists(Predicate<TCollectionItem> match)
      {
         return _collectionBase.Exists(match);
      }

      public TCollectionItem Find(Predicate<TCollectionItem> match)
      {
         return _collectionBase.Find(match);
      }

      public List<TCollectionItem> FindAll(Predicate<TCollectionItem> match)
      {
         return _collectionBase.FindAll(match);
      }

      public int FindIndex(Predicate<TCollectionItem> match)
      {
         return _collectionBase.FindIndex(match);
      }

      public int FindIndex(int startIndex, Predicate<TCollectionItem> match)
      {
         return _collectionBase.FindIndex(startIndex, match);
      }

      public int FindIndex(int startIndex, int count, Predicate<TCollectionItem> match)
      {
         return _collectionBase.FindIndex(startIndex, count, match);
      }

      public TCollectionItem FindLast(Predicate<TCollectionItem> match)
      {
         return _collectionBase.FindLast(match);
      }

      public int FindLastIndex(Predicate<TCollectionItem> match)
      {
         return _collectionBase.FindLastIndex(match);
      }

      public int FindLastIndex(int startIndex, Predicate<TCollectionItem> match)
      {
         return _collectionBase.FindLastIndex(startIndex, match);
      }

      public int FindLastIndex(int startIndex, int count, Predicate<TCollectionItem> match)
      {
         return _collectionBase.FindLastIndex(startIndex, count, match);
      }

      /// <summary>
      /// The index and count arguments of the IndexOf and LastIndexOf overloads go straight to
      /// Aspose, which decides how they bound the search.
      /// </summary>
      public int IndexOf(TCollectionItem item, int index)
      {
         return _collectionBase.IndexOf(item, index);
      }

      public int IndexOf(TCollectionItem item, int index, int count)
      {
         return _collectionBase.IndexOf(item, index, count);
      }


      public int LastIndexOf(TCollectionItem item)
      {
         return _collectionBase.LastIndexOf(item);
      }

      public int LastIndexOf(TCollectionItem item, int index)
      {
         return _collectionBase.LastIndexOf(item, index);
      }

      public int LastIndexOf(TCollectionItem item, int index, int count)
      {
         return _collectionBase.LastIndexOf(item, index, count);
      }

      /// <summary>
      /// Read and written on the Aspose collection itself, so setting it presizes the workbook's
      /// own list.
      /// </summary>
      public int Capacity
      {
         get
         {
            return _collectionBase.Capacity;
         }
         set
         {
            _collectionBase.Capacity = value;
         }
      }

      #endregion IList<TCollectionItem> Members
   }

   /// <summary>
   /// Wraps an Aspose picture collection; the Add overloads pass their arguments straight through
   /// and return Aspose's int result unchanged.
   /// </summary>
   internal class PictureCollection : CollectionBase<Aspose.Cells.Drawing.PictureCollection, Aspose.Cells.Drawing.Picture>, IPictureCollection
   {
      public PictureCollection(Aspose.Cells.Drawing.PictureCollection collectionBase)
         : base(collectionBase)
      {
      }

      #region IPictureCollection Members

      /// <summary>
      /// Casting this to ICollection&lt;Picture&gt; reaches the explicit IsReadOnly in the base
      /// class, which forwards to the Aspose collection; the cast is needed because that member is
      /// explicit and not callable by name.
      /// </summary>
      bool IPictureCollection.IsReadOnly
      {
         get { return ((ICollection<Aspose.Cells.Drawing.Picture>)this).IsReadOnly; }
      }

      #endregion

      #region ICollectionBase<Aspose.Cells.Drawing.Picture> Members

      /// <summary>
      /// Calls the concrete Aspose type's Clear directly, unlike ColumnCollection, which goes
      /// through the base type.
      /// </summary>
      public override void Clear()
      {
         AsposeCollection.Clear();
      }

      public override void RemoveAt(int index)
      {
         AsposeCollection.RemoveAt(index);
      }

      #endregion

      #region IPictureCollection Members

      /// <summary>
      /// The overloads differ in placement: by upper-left cell only, by upper-left and lower-right
      /// cells, or by upper-left cell with width and height scales; each form takes the image as a
      /// stream or a file name.
      /// </summary>
      public int Add(int upperLeftRow, int upperLeftColumn, Stream stream)
      {
         return this.AsposeCollection.Add(upperLeftRow, upperLeftColumn, stream);
      }

      public int Add(int upperLeftRow, int upperLeftColumn, string fileName)
      {
         return this.AsposeCollection.Add(upperLeftRow, upperLeftColumn, fileName);
      }

      public int Add(int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn, Stream stream)
      {
         return this.AsposeCollection.Add(upperLeftRow, upperLeftColumn, lowerRightRow, lowerRightColumn, stream);
      }

      public int Add(int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn, string fileName)
      {
         return this.AsposeCollection.Add(upperLeftRow, upperLeftColumn, lowerRightRow, lowerRightColumn, fileName);
      }

      public int Add(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale)
      {
         return this.AsposeCollection.Add(upperLeftRow, upperLeftColumn, stream, widthScale, heightScale);
      }

      public int Add(int upperLeftRow, int upperLeftColumn, string fileName, int widthScale, int heightScale)
      {
         return this.AsposeCollection.Add(upperLeftRow, upperLeftColumn, fileName, widthScale, heightScale);
      }

      #endregion
      /// <summary>
      /// The getter uses PictureCollection's own indexer; the setter casts to
      /// Aspose.Cells.CollectionBase so the assignment goes through the indexer declared on that
      /// base type.
      /// </summary>
      public override Aspose.Cells.Drawing.Picture this[int index]
      {
         get
         {
            return AsposeCollection[index];
         }
         set
         {
            ((Aspose.Cells.CollectionBase<Aspose.Cells.Drawing.Picture>)AsposeCollection)[index] = value;
         }
      }
   }

   /// <summary>
   /// Wraps an Aspose column collection. Clear and RemoveAt cast to Aspose.Cells.CollectionBase, so
   /// they run the base list operations rather than any same-named members declared on
   /// Aspose.Cells.ColumnCollection.
   /// </summary>
   internal class ColumnCollection : CollectionBase<Aspose.Cells.ColumnCollection, Aspose.Cells.Column>, IColumnCollection
   {
      public ColumnCollection(Aspose.Cells.ColumnCollection collectionBase)
         : base(collectionBase)
      {
      }

      public override void Clear()
      {
         ((Aspose.Cells.CollectionBase<Aspose.Cells.Column>)AsposeCollection).Clear();
      }

      #region IColumnCollection Members

      bool IColumnCollection.IsReadOnly
      {
         get { return ((ICollection<Aspose.Cells.Column>)this).IsReadOnly; }
      }

      public Aspose.Cells.Column GetColumnByIndex(int index)
      {
         return this.AsposeCollection.GetColumnByIndex(index);
      }

      #endregion
      #region ICollectionBase<Aspose.Cells.Column> Members

      public override void RemoveAt(int index)
      {
         ((Aspose.Cells.CollectionBase<Aspose.Cells.Column>)AsposeCollection).RemoveAt(index);
      }

      #endregion

      public override Aspose.Cells.Column this[int index]
      {
         get
         {
            return AsposeCollection[index];
         }
         set
         {
            ((Aspose.Cells.CollectionBase<Aspose.Cells.Column>)AsposeCollection)[index] = value;
         }
      }
   }

   /// <summary>
   /// Wraps an Aspose pivot table collection. The Add overloads place a table by destination cell
   /// name or by row and column, built from a source range string, an array of source ranges with
   /// page fields, or an existing pivot table, and return Aspose's result unchanged.
   /// </summary>
   internal class PivotTableCollection : CollectionBase<Aspose.Cells.Pivot.PivotTableCollection, Aspose.Cells.Pivot.PivotTable>, IPivotTableCollection
   {
      public PivotTableCollection(Aspose.Cells.Pivot.PivotTableCollection collectionBase) : base(collectionBase)
      {
      }

      public override void RemoveAt(int index)
      {
         this.AsposeCollection.RemoveAt(index);
      }

      public override Aspose.Cells.Pivot.PivotTable this[int index]
      {
         get
         {
            return AsposeCollection[index];
         }
         set
         {
            ((Aspose.Cells.CollectionBase<Aspose.Cells.Pivot.PivotTable>)AsposeCollection)[index] = value;
         }
      }

      public int Add(Aspose.Cells.Pivot.PivotTable pivotTable, string destCellName, string tableName)
      {
         return AsposeCollection.Add(pivotTable, destCellName, tableName);
      }

      public int Add(string sourceData, string destCellName, string tableName)
      {
         return AsposeCollection.Add(sourceData, destCellName, tableName);
      }

      public int Add(Aspose.Cells.Pivot.PivotTable pivotTable, int row, int column, string tableName)
      {
         return AsposeCollection.Add(pivotTable, row, column, tableName);
      }

      public int Add(string sourceData, int row, int column, string tableName)
      {
         return AsposeCollection.Add(sourceData, row, column, tableName);
      }

      public int Add(string sourceData, string destCellName, string tableName, bool useSameSource)
      {
         return AsposeCollection.Add(sourceData, destCellName, tableName, useSameSource);
      }

      public int Add(string[] sourceData, bool isAutoPage, Aspose.Cells.Pivot.PivotPageFields pageFields, string destCellName, string tableName)
      {
         return AsposeCollection.Add(sourceData, isAutoPage, pageFields, destCellName, tableName);
      }

      public int Add(string sourceData, int row, int column, string tableName, bool useSameSource)
      {
         return AsposeCollection.Add(sourceData, row, column, tableName, useSameSource);
      }

      public int Add(string[] sourceData, bool isAutoPage, Aspose.Cells.Pivot.PivotPageFields pageFields, int row, int column, string tableName)
      {
         return AsposeCollection.Add(sourceData, isAutoPage, pageFields, row, column, tableName);
      }

       /// <summary>
       /// Explicit members reachable only through IPivotTableCollection; the name lookup and the
       /// row and column lookup forward to the matching Aspose indexers and have no setter.
       /// </summary>
       Aspose.Cells.Pivot.PivotTable IPivotTableCollection.this[string name]
      {
         get { return AsposeCollection[name]; }
      }

       Aspose.Cells.Pivot.PivotTable IPivotTableCollection.this[int row, int column]
      {
         get { return AsposeCollection[row,column]; }
      }

       public override void Clear()
       {
           this.AsposeCollection.Clear();
       }

       bool IPivotTableCollection.IsReadOnly
       {
           get { return ((ICollection<Aspose.Cells.Pivot.PivotTable>)this).IsReadOnly; }
       }
   }

   /// <summary>
   /// Wraps an Aspose shape collection. Each Add method creates the shape inside Aspose and returns
   /// the Aspose shape object itself; methods taking upperLeftRow and upperLeftColumn anchor to a
   /// cell with top and left offsets, while the InChart variants take positions only.
   /// </summary>
   internal class ShapeCollection : CollectionBase<Aspose.Cells.Drawing.ShapeCollection, Aspose.Cells.Drawing.Shape>, IShapeCollection
   {
      public ShapeCollection(Aspose.Cells.Drawing.ShapeCollection collectionBase)
         : base(collectionBase)
      {
      }

      public override void RemoveAt(int index)
      {
         AsposeCollection.RemoveAt(index);
      }

      public override Aspose.Cells.Drawing.Shape this[int index]
      {
         get
         {
             return AsposeCollection[index];
         }
         set
         {
             ((Aspose.Cells.CollectionBase<Aspose.Cells.Drawing.Shape>)AsposeCollection)[index] = value;
         }
      }
      #region ICollectionBase<Aspose.Cells.Drawing.Shape> Members

      public override void Clear()
      {
         AsposeCollection.Clear();
      }

        bool IShapeCollection.IsReadOnly
        {
            get { return ((ICollection<Aspose.Cells.Drawing.Shape>)this).IsReadOnly; }
        }

        #endregion

        #region IShapeCollection Members

        /// <summary>
        /// Argument order is row, top, column, left, height, width, shared by the cell-anchored Add
        /// methods; keep it when adding new ones, since swapped int arguments still compile.
        /// </summary>
        public ArcShape AddArc(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddArc(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public Shape AddAutoShape(AutoShapeType type, int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddAutoShape(type, upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public Shape AddAutoShapeInChart(AutoShapeType type, int top, int left, int height, int width)
        {
            return this.AsposeCollection.AddAutoShapeInChart(type, top, left, height, width);
        }

        public Button AddButton(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddButton(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public CheckBox AddCheckBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddCheckBox(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public ComboBox AddComboBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddComboBox(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public Shape AddCopy(Shape sourceShape, int upperLeftRow, int top, int upperLeftColumn, int left)
        {
            return this.AsposeCollection.AddCopy(sourceShape, upperLeftRow, top, upperLeftColumn, left);
        }

        public Shape AddFreeFloatingShape(MsoDrawingType type, int top, int left, int height, int width, byte[] imageData, bool isOriginalSize)
        {
            return this.AsposeCollection.AddFreeFloatingShape(type, top, left, height, width, imageData, isOriginalSize);
        }

        public GroupBox AddGroupBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddGroupBox(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public Label AddLabel(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddLabel(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public Label AddLabelInChart(int top, int left, int height, int width)
        {
            return AsposeCollection.AddLabelInChart(top, left, height, width);
        }

        public LineShape AddLine(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddLine(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public Picture AddLinkedPicture(int upperLeftRow, int upperLeftColumn, int height, int width, string sourceFullName)
        {
            return this.AsposeCollection.AddLinkedPicture(upperLeftRow, upperLeftColumn, height, width, sourceFullName);
        }

        public ListBox AddListBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddListBox(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public OleObject AddOleObject(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width, byte[] imageData)
        {
            return this.AsposeCollection.AddOleObject(upperLeftRow, top, upperLeftColumn, left, height, width, imageData);
        }

        public OleObject AddOleObjectWithLinkedImage(int upperLeftRow, int upperLeftColumn, int height, int width, string sourceFullName)
        {
            return this.AsposeCollection.AddOleObjectWithLinkedImage(upperLeftRow, upperLeftColumn, height, width, sourceFullName);
        }

        public Oval AddOval(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddOval(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public Picture AddPicture(int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn, Stream stream)
        {
            return this.AsposeCollection.AddPicture(upperLeftRow, upperLeftColumn, lowerRightRow, lowerRightColumn, stream);
        }

        public Picture AddPicture(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale)
        {
            return this.AsposeCollection.AddPicture(upperLeftRow, upperLeftColumn, stream, widthScale, heightScale);
        }

        public Picture AddPictureInChart(int top, int left, Stream stream, int widthScale, int heightScale)
        {
            return AsposeCollection.AddPictureInChart(top, left, stream, widthScale, heightScale);
        }

        public RadioButton AddRadioButton(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddRadioButton(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public RectangleShape AddRectangle(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddRectangle(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public ScrollBar AddScrollBar(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddScrollBar(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public Shape AddShape(MsoDrawingType type, int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddShape(type, upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        /// <summary>
        /// The placement and the left, top, right, bottom box are passed unchanged; the second
        /// overload also hands imageData to Aspose.
        /// </summary>
        public Shape AddShapeInChart(MsoDrawingType type, PlacementType placement, int left, int top, int right, int bottom)
        {
            return AsposeCollection.AddShapeInChart(type, placement, left, top, right, bottom);
        }

        public Shape AddShapeInChart(MsoDrawingType type, PlacementType placement, int left, int top, int right, int bottom, byte[] imageData)
        {
            return AsposeCollection.AddShapeInChart(type, placement, left, top, right, bottom, imageData);
        }

        public Spinner AddSpinner(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddSpinner(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public TextBox AddTextBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddTextBox(upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public TextBox AddTextBoxInChart(int top, int left, int height, int width)
        {
            return AsposeCollection.AddTextBoxInChart(top, left, height, width);
        }

        public Shape AddTextEffect(MsoPresetTextEffect effect, string text, string fontName, int size, bool fontBold, bool fontItalic, int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            return this.AsposeCollection.AddTextEffect(effect, text, fontName, size, fontBold, fontItalic, upperLeftRow, top, upperLeftColumn, left, height, width);
        }

        public Shape AddTextEffectInChart(MsoPresetTextEffect effect, string text, string fontName, int size, bool fontBold, bool fontItalic, int top, int left, int height, int width)
        {
            return AsposeCollection.AddTextEffectInChart(effect, text, fontName, size, fontBold, fontItalic, top, left, height, width);
        }

        /// <summary>
        /// The shapes argument must be a ShapeCollection from this namespace: it is cast to reach
        /// its Aspose collection, so any other IShapeCollection implementation throws
        /// InvalidCastException, and null throws NullReferenceException when AsposeCollection is
        /// read.
        /// </summary>
        public void CopyCommentsInRange(IShapeCollection shapes, CellArea ca, int destRow, int destColumn)
        {
            this.AsposeCollection.CopyCommentsInRange(((ShapeCollection)shapes).AsposeCollection, ca, destRow, destColumn);
        }

        /// <summary>
        /// The same unwrapping rule applies to sourceShapes; the call runs on this collection's
        /// Aspose object with the source's Aspose object as argument.
        /// </summary>
        public void CopyInRange(IShapeCollection sourceShapes, CellArea ca, int destRow, int destColumn, bool isContained)
        {
            this.AsposeCollection.CopyInRange(((ShapeCollection)sourceShapes).AsposeCollection, ca, destRow, destColumn, isContained);
        }

        public void DeleteInRange(CellArea ca)
        {
            this.AsposeCollection.DeleteInRange(ca);
        }

        public void DeleteShape(Shape shape)
        {
            this.AsposeCollection.DeleteShape(shape);
        }

        /// <summary>
        /// Takes Aspose shapes directly, not wrapped ones, and returns the Aspose group shape.
        /// </summary>
        public GroupShape Group(Shape[] groupItems)
        {
            return this.AsposeCollection.Group(groupItems);
        }

        public void Ungroup(GroupShape group)
        {
            this.AsposeCollection.Ungroup(group);
        }

        public void UpdateSelectedValue()
        {
            AsposeCollection.UpdateSelectedValue();
        }

        #endregion
        /// <summary>
        /// Read-only lookup by name through the Aspose indexer, separate from the integer indexer
        /// overridden above.
        /// </summary>
        public Shape this[string name]
        {
            get { return AsposeCollection[name]; }
        }
    }

}
