/*
 * Provides the report's data source as one master record plus a schema tree built from path IDs.
 * Tags register datasets and fields through AddDataset and AddField. Master turns these into
 * nested detail nodes and read-only property descriptors, and GetItemProperties serves that schema
 * to the binding engine. Values live in CacheRecord objects: a record stores values by cache ID,
 * falls back to its parent record for missing keys, and becomes the parent of any child record or
 * record array added to it. The outer IList exposes exactly one item, the master record, and
 * refuses every change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using DevExpress.Data;
using DevExpress.XtraReports.UI;
using DevExpress.Xpo;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    partial class SimpleDataSource : ITypedList, IList
    {
        /// <summary>
        /// Root of the schema tree; Clear replaces it, so the registered datasets and fields are
        /// lost along with the cache.
        /// </summary>
        private Master master;

        protected SimpleDataSource(string dataSourceName)
        {
            this.master = new Master(dataSourceName);
        }

        /// <summary>
        /// The default name "DS" is what GetListName returns for the root list.
        /// </summary>
        public SimpleDataSource(): this("DS")
        {
        }

        /// <summary>
        /// The finalizer disposes the cached values and resets the schema through Clear.
        /// </summary>
        ~SimpleDataSource()
        {
            Clear();
        }

        /// <summary>
        /// Holds one row's values by tag. Lookups fall back to the parent record, so a row inside a
        /// nested dataset can read values cached on any enclosing row.
        /// </summary>
        public class CacheRecord : ICacheRecord
        {

            /// <summary>
            /// Only this record's own entries; ancestor values are reached through parentRecord,
            /// never copied here.
            /// </summary>
            private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();
            /// <summary>
            /// Set through ICacheRecord.SetParentRecord when this record is added to another
            /// record; null for the master record or a record not yet attached.
            /// </summary>
            private CacheRecord parentRecord;

            public bool TryGetCachedObject(string tag, out object cachedObj)
            {
                // Searches this record first, then each ancestor in turn, so a value cached nearer
                // the row wins. When no record has the key, cachedObj is null and false is
                // returned.
                return _cache.TryGetValue(tag, out cachedObj) || (parentRecord != null && parentRecord.TryGetCachedObject(tag, out cachedObj));
            }

            public bool TryGetCachedObject<T>(string tag, out T cachedObj)
            {
                object cachedValue;
                var result = TryGetCachedObject(tag, out cachedValue);

                // A missing key gives default(T); a found value that is not a T throws here.
                cachedObj = result ? (T) cachedValue : default(T);

                return result;
            }

            public void AddCachedObject(string tag, object objToCache)
            {
                // The first value stored for a tag wins; a later add with the same tag is ignored
                // without error.
                if (_cache.ContainsKey(tag))
                    return;

                _cache.Add(tag, objToCache);

                // Child records and record collections are re-parented to this record so their
                // lookups fall through to it. A CacheRecordArray is itself an ICacheRecord and
                // takes the first branch, which also re-parents its items; a plain CacheRecord[]
                // takes the second branch.
                if (objToCache is ICacheRecord)
                {
                    var childRecord = objToCache as ICacheRecord;
                    childRecord.SetParentRecord(this);
                }
                else if (objToCache is IEnumerable<CacheRecord>)
                {
                    var childRecords = objToCache as IEnumerable<CacheRecord>;
                    foreach (ICacheRecord cr in childRecords)
                        cr.SetParentRecord(this);
                }
            }

            /// <summary>
            /// Returns null for a missing tag, so a stored null can't be told apart from an absent
            /// one here; TryGetCachedObject tells them apart.
            /// </summary>
            public object this[string tag]
            {
                get
                {
                    object result;
                    return TryGetCachedObject(tag, out result) ? result : null;
                }
            }

            void ICacheRecord.SetParentRecord(CacheRecord parentRecord)
            {
                this.parentRecord = parentRecord;
            }
            /// <summary>
            /// Disposes each disposable value and every non-null record inside a plain record
            /// collection, then empties this record. A CacheRecordArray is disposable and goes
            /// through its own Dispose. The parent link is kept.
            /// </summary>
            void IDisposable.Dispose()
            {
                foreach (var obj in _cache.Values)
                    if (obj is IDisposable)
                        (obj as IDisposable).Dispose();
                    else if (obj is IEnumerable<CacheRecord>)
                        foreach(IDisposable d in obj as IEnumerable<CacheRecord>)
                            if (d != null)
                                d.Dispose();
                _cache.Clear();
            }
        }

        /// <summary>
        /// List of child records that can be cached as a single value. Its parent link is passed to
        /// every item it holds and to any item added later by IncreaseCountTo.
        /// </summary>
        public class CacheRecordArray: List<CacheRecord>, ICacheRecord {

            CacheRecord parentRecord;

            public CacheRecordArray() : base()
            {
            }

            /// <summary>
            /// Copies the list into a new array that holds the same record objects.
            /// </summary>
            public static explicit operator CacheRecord[] (CacheRecordArray array)
            {
                return array.ToArray();
            }

            /// <summary>
            /// Grows the list to newCount with fresh records parented like the existing ones; it
            /// never shrinks. With a Count of 2 and a newCount of 5, three records are appended;
            /// with a newCount of 1 nothing changes.
            /// </summary>
            public void IncreaseCountTo(int newCount)
            {
                var result = (CacheRecord[])new CacheRecordArray();
                var i = newCount - this.Count;
                if(i > 0)
                {
                    var rr = Enumerable.Range(0, i).Select(delegate(int index) { return new CacheRecord(); }).ToArray();
                    AddRange(rr);
                    foreach(ICacheRecord r in rr)
                        r.SetParentRecord(this.parentRecord);
                }
            }

            #region ICacheRecord Members

            /// <summary>
            /// Keeps the parent so later IncreaseCountTo calls can parent new items, and points
            /// each current item straight at it; the array itself is not part of the lookup chain.
            /// </summary>
            void ICacheRecord.SetParentRecord(CacheRecord parentRecord)
            {
                this.parentRecord = parentRecord;
                foreach (ICacheRecord cr in this)
                    cr.SetParentRecord(parentRecord);
            }

            #endregion

            #region IDisposable Members

            /// <summary>
            /// Disposes each item, skipping null entries, then empties the list.
            /// </summary>
            void IDisposable.Dispose()
            {
                foreach (IDisposable d in this)
                    if(d != null)
                        d.Dispose();
                Clear();
            }

            #endregion
        }

        public string Name
        {
            get
            {
                return this.master.Name;
            }
        }

        /// <summary>
        /// Disposes the values cached on the master record, which cascades into nested records and
        /// arrays. The record object itself and the schema in master stay.
        /// </summary>
        public void ClearCache()
        {
            ((IDisposable) masterRecord).Dispose();
        }

        /// <summary>
        /// Utils.StringToIDs splits the id into path segments, and any missing intermediate detail
        /// nodes are created along the way.
        /// </summary>
        public void AddDataset(string id, Type TemplateEntityType, string cacheID)
        {
            this.master.AddDetail(id, TemplateEntityType, cacheID);
        }

        public void Clear()
        {
            ClearCache();
            // Only the name survives; every dataset and field has to be registered again.
            this.master = new Master(this.master.Name);
        }


        /// <summary>
        /// Base for schema columns; it records the template entity type a column was registered for
        /// and passes no attributes.
        /// </summary>
        public abstract class TemplateEntityPropertyDescriptor : PropertyDescriptor
        {
            protected TemplateEntityPropertyDescriptor(string name) : base(name, null)
            {
            }

            public Type TemplateEntityType { get; protected set; }
        }

        private partial class Master : ITypedList
        {
            /// <summary>
            /// Read-only column whose value the supplied function computes from a CacheRecord row.
            /// </summary>
            private class SimpleFieldDescriptor<T> : TemplateEntityPropertyDescriptor
            {
                protected Func<CacheRecord, T> _method;

                public SimpleFieldDescriptor(string name, Type TemplateEntityType, Func<CacheRecord, T> method) : base(name)
                {
                    this._method = method;
                    this.TemplateEntityType = TemplateEntityType;
                }
                
                protected object GetValue(CacheRecord record)
                {
                    return this._method(record);
                }

                public override object GetValue(object component)
                {
                    // component must be a CacheRecord, either the master record or a detail row,
                    // or the cast throws.
                    return this._method((CacheRecord) component);
                }
                
                public override Type ComponentType
                {
                    get
                    {
                        // Reports SimpleDataSource as the component type, although values are read
                        // from CacheRecord rows.
                        return typeof (SimpleDataSource);
                    }
                }

                public override Type PropertyType
                {
                    get
                    {
                        return typeof (T);
                    }
                }

                public override bool CanResetValue(object component)
                {
                    return false;
                }

                public override void ResetValue(object component)
                {
                    throw new InvalidOperationException("ResetValue");
                }

                public override bool IsReadOnly
                {
                    get
                    {
                        return true;
                    }
                }

                public override void SetValue(object component, object value)
                {
                    throw new InvalidOperationException("ResetValue");
                }

                public override bool ShouldSerializeValue(object component)
                {
                    return false;
                }

                public override string DisplayName
                {
                    get
                    {
                        return base.DisplayName;
                    }
                }
            }

            private partial class DetailFieldDescriptor : SimpleFieldDescriptor<IList>
            {
                /// <summary>
                /// Schema node for this detail's rows; GetItemProperties and GetListName descend
                /// into it.
                /// </summary>
                public Master Detail { get; private set; }

                public override Type PropertyType
                {
                    get
                    {
                        return typeof(IList);
                    }
                }

                /// <summary>
                /// Read-only list of a detail's rows that also reports that detail's schema, so
                /// nested bands can bind to it. The records are copied into a new list at
                /// construction, so later changes to the source are not seen, and null gives an
                /// empty list. Every mutating member throws InvalidOperationException.
                /// </summary>
                private sealed class CacheRecordTypedList : ITypedList, IList, IList<CacheRecord>
                {
                    private Master master;
                    private List<CacheRecord> records;

                    public CacheRecordTypedList(Master master, IEnumerable<CacheRecord> records)
                    {
                        this.master = master;
                        this.records = records != null ? new List<CacheRecord>(records) : new List<CacheRecord>();
                    }

                    #region IList<CacheRecord> Members

                    int IList<CacheRecord>.IndexOf(CacheRecord item)
                    {
                        return this.records.IndexOf(item);
                    }

                    void IList<CacheRecord>.Insert(int index, CacheRecord item)
                    {
                        throw new InvalidOperationException();
                    }

                    void IList<CacheRecord>.RemoveAt(int index)
                    {
                        throw new InvalidOperationException();
                    }

                    CacheRecord IList<CacheRecord>.this[int index]
                    {
                        get
                        {
                            return this.records[index];
                        }
                        set
                        {
                            throw new InvalidOperationException();
                        }
                    }

                    #endregion

                    #region ICollection<CacheRecord> Members

                    void ICollection<CacheRecord>.Add(CacheRecord item)
                    {
                        throw new InvalidOperationException();
                    }

                    void ICollection<CacheRecord>.Clear()
                    {
                        throw new InvalidOperationException();
                    }

                    bool ICollection<CacheRecord>.Contains(CacheRecord item)
                    {
                        return this.records.Contains(item);
                    }

                    void ICollection<CacheRecord>.CopyTo(CacheRecord[] array, int arrayIndex)
                    {
                        this.records.CopyTo(array, arrayIndex);
                    }

                    int ICollection<CacheRecord>.Count
                    {
                        get { return this.records.Count; }
                    }

                    bool ICollection<CacheRecord>.IsReadOnly
                    {
                        get { return true; }
                    }

                    bool ICollection<CacheRecord>.Remove(CacheRecord item)
                    {
                        throw new InvalidOperationException();
                    }

                    #endregion

                    #region IEnumerable<CacheRecord> Members

                    IEnumerator<CacheRecord> IEnumerable<CacheRecord>.GetEnumerator()
                    {
                        return this.records.GetEnumerator();
                    }

                    #endregion

                    #region IEnumerable Members

                    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                    {
                        return this.records.GetEnumerator();
                    }

                    #endregion

                    #region ITypedList Members

                    /// <summary>
                    /// Resolves listAccessors relative to this detail node, not the root.
                    /// </summary>
                    PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
                    {
                        return this.master.GetItemProperties(listAccessors);
                    }

                    string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
                    {
                        return this.master.GetListName(listAccessors);
                    }

                    #endregion

                    #region IList Members

                    int IList.Add(object value)
                    {
                        throw new InvalidOperationException();
                    }

                    void IList.Clear()
                    {
                        throw new InvalidOperationException();
                    }

                    bool IList.Contains(object value)
                    {
                        return ((IList) this.records).Contains(value);
                    }

                    int IList.IndexOf(object value)
                    {
                        return ((IList)this.records).IndexOf(value);
                    }

                    void IList.Insert(int index, object value)
                    {
                        throw new InvalidOperationException();
                    }

                    bool IList.IsFixedSize
                    {
                        get { return true; }
                    }

                    bool IList.IsReadOnly
                    {
                        get { return true; }
                    }

                    void IList.Remove(object value)
                    {
                        throw new InvalidOperationException();
                    }

                    void IList.RemoveAt(int index)
                    {
                        throw new InvalidOperationException();
                    }

                    object IList.this[int index]
                    {
                        get
                        {
                            return this.records[index];
                        }
                        set
                        {
                            throw new InvalidOperationException();
                        }
                    }

                    #endregion

                    #region ICollection Members

                    void ICollection.CopyTo(Array array, int index)
                    {
                        ((IList)this.records).CopyTo(array, index);
                    }

                    int ICollection.Count
                    {
                        get { return this.records.Count; }
                    }

                    bool ICollection.IsSynchronized
                    {
                        get { return ((IList)this.records).IsSynchronized; }
                    }

                    object ICollection.SyncRoot
                    {
                        get { return ((IList)this.records).SyncRoot; }
                    }

                    #endregion
                }
            }

            /// <summary>
            /// Column collection built lazily by GetItemProperties; each new detail or field resets
            /// it to null so the next call rebuilds it.
            /// </summary>
            PropertyDescriptorCollection propertiesDescriptors;            

            /// <summary>
            /// Child dataset nodes by segment name; each one also has a DetailFieldDescriptor
            /// column in fields under the same key.
            /// </summary>
            private readonly Dictionary<string, Master> details = new Dictionary<string, Master>();
            /// <summary>
            /// All columns, detail and plain, in insertion order; GetItemProperties builds its
            /// column order from this.
            /// </summary>
            private readonly OrderedDictionary fields = new OrderedDictionary();


            public Master(string name) {
                this.Name = name;
            }

            public string Name { get; private set; }

            /// <summary>
            /// Walks down one node per segment, creating any that are missing, and returns the node
            /// for the last segment. Existing nodes are reused, so the first registration's type
            /// and cache ID stay. Every node created in one call gets the same TemplateEntityType
            /// and cacheID. For segments A and B, A is found or made under this node, then B under
            /// A.
            /// </summary>
            protected Master AddDetail(string[] id, Type TemplateEntityType, string cacheID)
            {
                string test = (id[0]);
                Master detail;
                if (!this.details.TryGetValue(test, out detail))
                {
                    this.propertiesDescriptors = null;
                    detail = new Master((test));
                    var column = new DetailFieldDescriptor(detail, TemplateEntityType, cacheID);
                    this.details.Add((test), detail);
                    this.fields.Add((object)(test), column);
                }
                return id.Length > 1 ? detail.AddDetail(id.Skip(1).ToArray(), TemplateEntityType, cacheID) : detail;
            }


            public void AddDetail(string id, Type TemplateEntityType, string cacheID)
            {
                AddDetail(Utils.StringToIDs(id), TemplateEntityType, cacheID);
            }

            /// <summary>
            /// Collects the names of detail nodes that match id. totKey holds this node's path from
            /// the root joined with dots and is empty at the root. At the root only an exact key
            /// match is listed; deeper down, a node is listed when its full path contains id. The
            /// walk enters a child when either string contains the other. For id "A.B" over A with
            /// child B, "A" is skipped but entered, then "B" is listed, giving ["B"].
            /// </summary>
            public List<string> GetDetailMaster(string id, string totKey = "")
            {
                List<string> list = new List<string>();

                foreach (var pair in this.details) {
                    if (totKey != "")
                    {
                        if ((totKey + "." + pair.Key).Contains(id))
                        {
                            list.Add(pair.Key);
                        }
                    }
                    else if (pair.Key == id)
                    { 
                        list.Add(pair.Key);
                    }
                    if (
                        id.Contains(totKey != "" ? totKey + "." + pair.Key : pair.Key) ||
                        (totKey != "" ? totKey + "." + pair.Key : pair.Key).Contains(id)
                    )
                    {
                        foreach (var x in pair.Value.GetDetailMaster(id, totKey != "" ? totKey + "." + pair.Key : pair.Key))
                        {
                            list.Add(x);
                        }
                    }
                }

                return list;
            }
            
            /// <summary>
            /// Checks only this node's own columns, so it matches a root-level name, either a plain
            /// field or a top-level detail.
            /// </summary>
            public List<string> GetFieldMaster(string id)
            {
                List<string> list = new List<string>();
                if (this.fields.Contains((object)(id)))
                {
                    list.Add(id);
                }
                return list; 
            }
           

            /// <summary>
            /// The last segment names the field. Earlier segments are found or created as detail
            /// nodes with no type or cache ID, and the field is added to the last of them. A name
            /// already used at the target node, by a field or a detail, is ignored.
            /// </summary>
            public void AddField<T>(string id, Type TemplateEntityType, string cacheID)
            {
                var ids = Utils.StringToIDs(id);
                id = ids.Last();
                if (ids.Length == 1)
                {
                    if (this.fields.Contains((object) (id)))
                        return;
                    this.propertiesDescriptors = null;
                    // The getter looks up cacheID on the row and its ancestors and casts the
                    // result to T; a value of another type gives default(T) instead of throwing.
                    this.fields.Add((object) (id), new SimpleFieldDescriptor<T>((id), TemplateEntityType, @record =>
                    {
                        try
                        {
                            return (T) @record[cacheID];
                        }
                        catch (InvalidCastException)
                        {
                            return default(T);
                        }
                    }));
                }
                else this.AddDetail(ids.Take(ids.Length - 1).ToArray(), null, null).AddField<T>(id, TemplateEntityType, cacheID);
            }

            #region ITypedList Members

            /// <summary>
            /// With no accessors, returns this node's columns with details first and each group in
            /// reverse insertion order: for x, detail D, then y, the order is D, y, x. This result
            /// is cached until the next add. With accessors, the first one names a detail column
            /// here and the rest are resolved inside that detail; an unknown name gives an empty
            /// collection.
            /// </summary>
            public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
            {
                if (listAccessors == null || listAccessors.Length == 0)
                {
                    DetailFieldDescriptor[] details =
                        this.fields.Values.OfType<DetailFieldDescriptor>().Reverse().ToArray();
                    return this.propertiesDescriptors ??
                           (this.propertiesDescriptors =
                               new PropertyDescriptorCollection(
                                   details.Concat(
                                       this.fields.Values.OfType<PropertyDescriptor>().Except(details).Reverse().
                                           ToArray()).ToArray(), true));
                }
                var descriptor = this.fields[listAccessors[0].Name] as PropertyDescriptor;
                return descriptor != null ? ((DetailFieldDescriptor) descriptor).Detail.GetItemProperties(listAccessors.Skip(1).ToArray()) : new PropertyDescriptorCollection(new PropertyDescriptor[0], true);
            }

            public string GetListName(PropertyDescriptor[] listAccessors)
            {
                // With no accessors this node's own name is returned; otherwise the name of the
                // detail named by the last accessor.
                return listAccessors == null || listAccessors.Length == 0 ? Name : ((DetailFieldDescriptor)listAccessors.Last()).Detail.GetListName(null);
            }

            #endregion

            #region SaveDatasetsToArray

            /// <summary>
            /// Yields the path of every detail node depth-first, each parent before its children;
            /// for A with child B it yields [A] and then [A, B].
            /// </summary>
            public IEnumerable<string[]> SaveDatasetsToArray(string[] prevMasters)
            {
                if (prevMasters == null)
                    prevMasters = new string[0];

                return this.details.Values.SelectMany(delegate (Master m)
                {
                    var prevMasters_sub = prevMasters.Concat(new string[] { m.Name }).ToArray();
                    return (new string[][] { prevMasters_sub }).Concat(m.SaveDatasetsToArray(prevMasters_sub));
                });
            }

            #endregion
        }


        /// <summary>
        /// Lets records and record arrays take a parent and be disposed through one interface.
        /// </summary>
        private interface ICacheRecord : IDisposable
        {
            void SetParentRecord(CacheRecord parentRecord);
        }

        /// <summary>
        /// The single row this list exposes; it is never replaced, and ClearCache only empties it.
        /// </summary>
        private readonly CacheRecord masterRecord = new CacheRecord();

        /// <summary>
        /// Returns matching detail names from the whole tree, followed by a root-level column
        /// match; a top-level detail asked for by its own name appears twice.
        /// </summary>
        public List<string> GetEntitiesName(string DataMember)
        {
            List<string> res = new List<string>();

            foreach (var r in this.master.GetDetailMaster(DataMember, ""))
                res.Add(r);

            foreach (var r in this.master.GetFieldMaster(DataMember))
                res.Add(r);

            return res;
        }

        public void AddField(string id, Type TemplateEntityType, string cacheID)
        {
            // Fields added without a type are exposed with property type object.
            this.master.AddField<object>(id, TemplateEntityType, cacheID);
        }

        public void AddField<T>(string id, Type TemplateEntityType, string cacheID)
        {
            this.master.AddField<T>(id, TemplateEntityType, cacheID);
        }

        public string[] SaveDatasetsToArray()
        {
            // Joins each detail path back into one string with Utils.IDsToString.
            return this.master.SaveDatasetsToArray(null).Select(delegate(string[] ms)
            {
                return Utils.IDsToString(ms);
            }).ToArray();
        }

        #region ITypedList Members

        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return ((ITypedList)this.master).GetItemProperties(listAccessors);
        }

        string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
        {
            return ((ITypedList)this.master).GetListName(listAccessors);
        }

        #endregion

        #region IList Members

        int IList.Add(object value)
        {
            throw new InvalidOperationException();
        }

        void IList.Clear()
        {
            throw new InvalidOperationException();
        }

        bool IList.Contains(object value)
        {
            // Only the master record is a member, compared by reference.
            return value == this.masterRecord;
        }

        int IList.IndexOf(object value)
        {
            return value == this.masterRecord ? 0 : -1;
        }

        void IList.Insert(int index, object value)
        {
            throw new InvalidOperationException();
        }

        bool IList.IsFixedSize
        {
            get { return true; }
        }

        bool IList.IsReadOnly
        {
            get { return true; }
        }

        void IList.Remove(object value)
        {
            throw new InvalidOperationException();
        }

        void IList.RemoveAt(int index)
        {
            throw new InvalidOperationException();
        }

        object IList.this[int index]
        {
            get
            {
                // Index 0 is the master record; any other index throws.
                if(index == 0)
                    return this.masterRecord;
                else
                    throw new ArgumentOutOfRangeException("index");
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        #endregion

        #region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
            // Writes the single record at index, so the array must have room there.
            array.SetValue(this.masterRecord, index);
        }

        int ICollection.Count
        {
            get { return 1; }
        }

        bool ICollection.IsSynchronized
        {
            get { return true; }
        }

        object ICollection.SyncRoot
        {
            get { return this.masterRecord; }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates a one-element array holding the master record.
            return new CacheRecord[] { this.masterRecord }.GetEnumerator();
        }

        #endregion
    }
}
