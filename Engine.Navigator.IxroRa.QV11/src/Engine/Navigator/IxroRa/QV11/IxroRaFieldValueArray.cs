/*
 * Presents the values of one field as a read-only, indexable collection that is filled on demand
 * in fixed-size chunks. The constructor turns the requested value states and an optional set
 * analysis into one final set analysis, normalises the sort order, and digests the field's natural
 * sort formats into grouped FormatsData. Count comes from a count evaluator, and the indexer loads
 * whole chunks through a page reader that is built once. Loaded chunks are cached in a jagged
 * array guarded by striped locks, and the nested Enumerator walks the collection through the
 * indexer.
 */
namespace Engine.Navigator.IxroRa.QV11 {
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Threading;
    using Engine.Navigator.SolriRex;
    using Engine.Navigator.SolriRex.Expressions;
    using Engine.Navigator.SolriRex.SetAnalysis;
    using Engine.Navigator.IxroRa.QV11.Expressions;

    internal partial class IxroRaFieldValueArray : IIxroRaFieldValueArray<IxroRaFieldValue> {
        /// <summary>
        /// Count evaluator signature: takes the evaluation context, the field and the final set
        /// analysis, and yields the expression that is evaluated as an int for Count.
        /// </summary>
        private static readonly Func<GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.IContext, IxroRaField, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.Dual> GetCount;
        /// <summary>
        /// Sort expression signature: the same context, field and set analysis, plus the normalised
        /// sort order and the grouped natural-sort format data. The result is written once as a
        /// partial expression and handed to ReadPage for every chunk.
        /// </summary>
        private static readonly Func<
            GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.IContext,
                IxroRaField,
                GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis,
                IxroRaFieldSortBy[],
                IGrouping<string, FormatsData>[],
                GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.Dual> GetSortExpressions;

        /// <summary>
        /// Striped lock objects. A chunk uses _syncs[chunk % length], so loads of different chunks
        /// can run in parallel, while two threads loading the same chunk always share a lock.
        /// </summary>
        private readonly object[] _syncs;

        private readonly IxroRaField _field;
        /// <summary>
        /// Number of values per chunk, never below 10.
        /// </summary>
        private readonly int _chunkSize;
        private readonly IxroRaDocument _doc;
        /// <summary>
        /// Total number of values in the final set; GetItem's bounds check and the chunk table size
        /// both depend on it.
        /// </summary>
        private readonly Garvovex.IReadProperty<int> _count;
        /// <summary>
        /// Loads one chunk by chunk index and returns its values in sort order.
        /// </summary>
        private readonly Func<int, IxroRaFieldValue[]> _getPage;

        /// <summary>
        /// Chunk table, created on first GetItem with Count/_chunkSize + 1 slots; a null slot means
        /// that chunk is not loaded yet. Example: Count 2500 with chunk size 1024 gives 3 slots,
        /// and chunk 2 holds items 2048 to 2499.
        /// </summary>
        private IxroRaFieldValue[][] _values;

        public IxroRaFieldValueArray(
            IxroRaField field,
            IxroRaFieldValueState states,
            GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis,  IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.Identifier setAnalysis,
            string filter,
            IxroRaFieldSortBy[] sortBy = null,
            int chunkSize = 1024) {
            // Two locks per processor, e.g. 16 on an 8-processor machine.
            _syncs = Enumerable.Range(0, Environment.ProcessorCount * 2).Select(c => new object()).ToArray();
            if(field == null) {
                throw new ArgumentNullException("field");
            }
            // Without an explicit set analysis, the document's Dollar set analysis is used.
            setAnalysis = setAnalysis ?? field.Document.SetAnalysis.Dollar;
            _field = field;
            // Sizes below 10 are raised to 10, e.g. 4 becomes 10.
            _chunkSize = Math.Max(chunkSize, 10);
            _doc = field.Document;
            // Lazily builds the set analysis that restricts _field to the values matching states.
            // It is first forced by the count evaluator or the page reader, not here.
            var lazyFinalSetAnalysis = LazyFactory.New<GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis>(
                () => {
                    // Reference set used by most states. Its Value is read only inside the
                    // modifier lambdas of the cases that mention it, so Possible, Excluded and All
                    // never force it.
                    var allSelectedSetAnalysis = LazyFactory.New(
                        () => {
                            // Self-selection holds when setAnalysis does not clear _field and
                            // either selects in it itself, or the field has selections and
                            // setAnalysis starts from the same identifier as Dollar.
                            var selfSelection = !setAnalysis.HasClearFor(_field) && (setAnalysis.HasSelectionsFor(_field) || (_field.GetHasSelections() && setAnalysis.StartingIdentifier == setAnalysis.Dollar.StartingIdentifier));
                            if(!selfSelection) {
                                // Without self-selection, the reference is setAnalysis with _field
                                // assigned h.V().
                                return setAnalysis.One[h => h[_field] = h.V()];
                            }
                            // With self-selection, the reference starts from setAnalysis and
                            // assigns null to every other field that setAnalysis modifies or that
                            // has current selections. Union drops fields found in both lists, and
                            // _field itself keeps its selection.
                            return _doc.GetFields()
                                .Where(setAnalysis.HasModifierFor)
                                .Union(_doc.GetCurrentSelectionsFields())
                                .Where(f => f != field)
                                .Aggregate(
                                    setAnalysis,
                                    (sa, f) => sa[h => h[f] = null]);
                        });
                    // Each supported state or flag combination maps to one modifier on _field,
                    // built from P or E of setAnalysis and of the reference set; any other
                    // combination of flags throws.
                    switch(states) {
                        case IxroRaFieldValueState.Compatible:
                            return _doc.SetAnalysis.One[h => h[_field] = h.P(setAnalysis) * h.E(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.Selected:
                            return _doc.SetAnalysis.One[h => h[_field] = h.P(setAnalysis) * h.P(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.SelectedExcluded:
                            return _doc.SetAnalysis.One[h => h[_field] = h.E(setAnalysis) * h.P(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.Incompatible:
                            return _doc.SetAnalysis.One[h => h[_field] = h.E(setAnalysis) * h.E(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.Possible:
                            return _doc.SetAnalysis.One[h => h[_field] = h.P(setAnalysis)];
                        case IxroRaFieldValueState.Compatible | IxroRaFieldValueState.SelectedExcluded:
                            return _doc.SetAnalysis.One[h => h[_field] = h.P(setAnalysis) / h.P(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.NotSelected:
                            return _doc.SetAnalysis.One[h => h[_field] = h.E(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.AllSelected:
                            return _doc.SetAnalysis.One[h => h[_field] = h.P(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.Selected | IxroRaFieldValueState.Incompatible:
                            return _doc.SetAnalysis.One[h => h[_field] = h.E(setAnalysis) / h.P(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.Excluded:
                            return _doc.SetAnalysis.One[h => h[_field] = h.E(setAnalysis)];
                        case IxroRaFieldValueState.Compatible | IxroRaFieldValueState.Selected | IxroRaFieldValueState.SelectedExcluded:
                            return _doc.SetAnalysis.One[h => h[_field] = h.P(setAnalysis) + h.P(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.Compatible | IxroRaFieldValueState.Selected | IxroRaFieldValueState.Incompatible:
                            return _doc.SetAnalysis.One[h => h[_field] = h.P(setAnalysis) + h.E(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.Compatible | IxroRaFieldValueState.SelectedExcluded | IxroRaFieldValueState.Incompatible:
                            return _doc.SetAnalysis.One[h => h[_field] = h.E(setAnalysis) + h.E(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.Selected | IxroRaFieldValueState.SelectedExcluded | IxroRaFieldValueState.Incompatible:
                            return _doc.SetAnalysis.One[h => h[_field] = h.E(setAnalysis) + h.P(allSelectedSetAnalysis.Value)];
                        case IxroRaFieldValueState.All:
                            // All applies no modifier to the field.
                            return _doc.SetAnalysis.One;
                        default:
                            throw new ArgumentOutOfRangeException("states", states, null);
                    }
                });
            // A null or empty sort order becomes LoadOrder alone.
            sortBy = sortBy == null || sortBy.Length == 0 ? new[] { IxroRaFieldSortBy.LoadOrder } : sortBy;
            // LoadOrder is appended as the last key unless some entry already contains its flag,
            // so a single other key X becomes [X, LoadOrder].
            if (!sortBy.Any(o => o.HasFlag(IxroRaFieldSortBy.LoadOrder))) {
                sortBy = sortBy.Concat(new[] {IxroRaFieldSortBy.LoadOrder}).ToArray();
            }
            var formats = field
                .NaturalSortFormats
                .Select(format => format)
                .Select(
                    format => {
                        var split = format.Split('0');
                        // Folds the pieces into (separator, count) entries: each piece after the
                        // first adds one placeholder to the last entry, and a non-empty piece then
                        // opens a new entry. Example: "A00-0" splits to "A","","-","" and folds to
                        // (A,2),(-,1); "0A" gives ("",1),(A,0).
                        var splits = split
                            .Skip(1)
                            .Aggregate(
                                new[] { new { separator = split[0], count = 0 } },
                                (a, s) => {
                                    var last = a.Last();
                                    var prev = a.Take(a.Length - 1).Concat(new[] { new { separator = last.separator, count = last.count + 1 } });
                                    if (s != "") {
                                        return prev.Concat(new[] { new { separator = s, count = 0 } }).ToArray();
                                    }
                                    return prev.ToArray();
                                });
                        // Collapses each run of placeholders to a single '0', so "A00-0" and
                        // "A0-000" share the key "A0-0". Formats with equal keys are then grouped,
                        // and their entries are combined position by position into min and max
                        // counts, e.g. (A,1..2),(-,1..3).
                        var compressedFormat = splits.Select(sd => sd.count > 0 ? sd.separator + "0" : sd.separator)
                                                     .Aggregate((s1, s2) => s1 + s2);
                        return new {format, compressedFormat, data = splits};
                    })
                .GroupBy(fd => fd.compressedFormat)
                .Select(
                    fds => new {
                        format = fds.Key,
                        data = fds
                            .Select(fd => fd.data)
                            .ZipMany(
                                datas => new {
                                    separator = datas[0].separator,
                                    min = datas.Min(data => data.count),
                                    max = datas.Max(data => data.count)
                                })
                            .ToArray()
                    })
                .ToArray();
            if(formats.Length > 0) {
                // Length of the longest entry list; each prefix length from 1 up to it is
                // processed in turn.
                var max = formats.Max(cf => cf.data.Length);
                if(max > 0) {
                    // For prefix length n, formats that have at least n entries and share their
                    // first n separators get entry n-1 widened to the group's min and max.
                    // Example: "A0-0" with (A,1..2) and "A0/0" with (A,1..1) both get (A,1..2) at
                    // n=1, but keep their own ranges at n=2 because '-' and '/' differ.
                    formats = Enumerable.Range(1, max).Aggregate(
                        formats,
                        (prev, startSize) =>
                            prev.GroupBy(cf => cf.data.Length < startSize).SelectMany(
                                cfg => {
                                    // Formats too short for this prefix pass through unchanged.
                                    if(!cfg.Key) {
                                        return cfg.GroupBy(
                                            cf => cf.data.Take(startSize).Select(d => d.separator).ToArray(), StructuralEqualityComparer<string[]>.Default).SelectMany(
                                                cfgg => {
                                                    if(cfgg.Count() == 1) {
                                                        return cfgg;
                                                    }
                                                    var s = cfgg.Select(cf => cf.data[startSize - 1]).ToArray();
                                                    var newSeparator = new[] {
                                                        new {
                                                            separator = s[0].separator,
                                                            min = s.Min(s1 => s1.min),
                                                            max = s.Max(s1 => s1.max),
                                                        }
                                                    };
                                                    // The rebuilt element keeps the same shape as the
                                                    // input, so the Aggregate seed type holds across
                                                    // iterations.
                                                    return
                                                        cfgg
                                                            .Select(
                                                                cf => new
                                                                {
                                                                    format = cf.format,
                                                                    data = cf.data.Take(startSize - 1).Concat(newSeparator).Concat(cf.data.Skip(startSize)).ToArray()
                                                                });
                                                });
                                    }
                                    return cfg;
                                }).ToArray());
                }
            }

            // GroupBy keeps source order, so each CaseFormat group lists its formats with the most
            // fields first.
            var formatsData = formats
                .Select(
                    fd => {
                        // Every entry becomes a field except a last entry with no placeholders.
                        // The index i still matches fd.data, because only the last entry can be
                        // dropped.
                        var fields = fd.data.Where((d, i) => i < fd.data.Length - 1 || d.max > 0).Select(
                            (d, i) => {
                                var nextSeparator = i < fd.data.Length - 1 ? fd.data[i + 1].separator : "";
                                // FieldCount is how many times this Opening text occurs in the
                                // preceding separators, plus one. Example: in "A0A0" the second
                                // field opens with "A", which occurs once before it, so FieldCount
                                // is 2.
                                var fieldCount = fd.data.Take(i).Sum(pd => pd.separator.Split(new[] { d.separator }, StringSplitOptions.None).Length - 1) + 1;
                                return new CouplesData { Opening = d.separator, Closing = nextSeparator, FieldCount = fieldCount, Min = d.min, Max = d.max };
                            })
                            .ToArray();
                        // Leading fields of fixed width (Min equals Max) form a prefix that can be
                        // copied as is.
                        var allValued = fields.TakeWhile(fd1 => fd1.Min == fd1.Max).ToArray();
                        if(allValued.Length == 0) {
                            // Format is the collapsed key; its '0's become '*' in WildMatchFormat
                            // and are dropped in CaseFormat, so "A0-0" gives "A*-*" and "A-".
                            return new FormatsData {
                                Format = fd.format,
                                WildMatchFormat = fd.format.Replace('0', '*'),
                                CaseFormat = fd.format.Replace("0", ""),
                                SameAsInput = false,
                                CopyCount = 0,
                                OriginalFieldsCount = fields.Length,
                                Fields = fields.ToArray()
                            };
                        }
                        var remaining = fields.Skip(allValued.Length).ToArray();
                        // Every field is fixed width: SameAsInput is set, CopyCount is the whole
                        // format length, and no fields remain.
                        if(remaining.Length == 0) {
                            return new FormatsData {
                                Format = fd.format,
                                WildMatchFormat = fd.format.Replace('0', '*'),
                                CaseFormat = fd.format.Replace("0", ""),
                                SameAsInput = true,
                                CopyCount = fd.format.Length,
                                OriginalFieldsCount = fields.Length,
                                Fields = remaining.ToArray()
                            };
                        }
                        // Each fixed field adds its opening text plus its digit count. Example:
                        // (A,2..2),(-,1..3) from "A00-0" and "A00-000" gives CopyCount 1+2 = 3 and
                        // leaves only the '-' field.
                        var copyCount = allValued.Sum(fd1 => fd1.Opening.Length + fd1.Max);
                        return new FormatsData {
                            Format = fd.format,
                            WildMatchFormat = fd.format.Replace('0', '*'),
                            CaseFormat = fd.format.Replace("0", ""),
                            SameAsInput = false,
                            CopyCount = copyCount,
                            OriginalFieldsCount = fields.Length,
                            Fields = remaining.ToArray()
                        };
                    }).OrderByDescending(fd => fd.OriginalFieldsCount).GroupBy(fd => fd.CaseFormat).ToArray();
            // The count evaluator is built through the document from GetCount and the final set
            // analysis, deferred through FuncFactory.NewLazy.
            var getCountExpression = FuncFactory.NewLazy(
                () => _doc.BuildJsonEvaluator<int>(ctx => GetCount(ctx, _field, lazyFinalSetAnalysis.Value)));
            _count = IxroRaCachingProperty.New(() => getCountExpression());
            // The factory body forces the final set analysis, writes the sort expression once, and
            // returns a reader that passes any chunk index to ReadPage.
            _getPage = FuncFactory.NewLazy<int, IxroRaFieldValue[]>(
                () => {
                    // Example: the default 1024 gives 511.5; this value goes to ReadPage with
                    // every request.
                    var halfPage = (chunkSize - 1d)/2;
                    var finalSetAnalysis = lazyFinalSetAnalysis.Value;
                    var sortExpression = _doc.WritePartialExpression(
                        ctx => GetSortExpressions(
                            ctx,
                            _field,
                            finalSetAnalysis,
                            sortBy,
                            formatsData));
                    return index => ReadPage(index, halfPage, sortExpression);
                });
        }

        /// <summary>
        /// Returns the value at index and loads its whole chunk on first access; throws
        /// ArgumentOutOfRangeException outside 0..Count-1.
        /// </summary>
        private IxroRaFieldValue GetItem(int index) {
            if(index < 0 || index >= Count) {
                throw new ArgumentOutOfRangeException("index");
            }
            // CompareExchange returns null when this thread installed its array, and _values is
            // then read back; otherwise it returns the array that another thread installed first.
            // Either way, all threads end up sharing one table.
            var values = _values ?? (Interlocked.CompareExchange(ref _values, new IxroRaFieldValue[Count/_chunkSize + 1][], null) ?? _values);
            // Example with chunk size 1024: index 2100 lies in chunk 2 at offset 52.
            var chunk = index/_chunkSize;
            // Chunks that are already loaded are read without locking.
            var currentChunk = values[chunk];
            if(currentChunk != null) {
                return currentChunk[index%_chunkSize];
            }
            var lockTaken = false;
            object sync = null;
            try {
                // The ref lockTaken overload records whether the lock was obtained, so finally
                // exits only a lock that is held.
                Monitor.Enter(sync = _syncs[chunk%_syncs.Length], ref lockTaken);
                // Checked again under the lock, because another thread may have loaded the chunk
                // after the fast-path read; this way each chunk is loaded once.
                if ((currentChunk = values[chunk]) == null)
                {
                    currentChunk = values[chunk] = _getPage(chunk);
                }
            }
            finally {
                if (lockTaken) {
                    Monitor.Exit(sync);
                }
            }
            return currentChunk[index%_chunkSize];
        }

        public IEnumerator<IxroRaFieldValue> GetEnumerator() {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public int Count {
            get { return _count.Value; }
        }

        public IxroRaFieldValue this[int index] {
            get { return GetItem(index); }
        }

        public int PageSize { get { return _chunkSize; } }

        /// <summary>
        /// One digit field of a natural-sort format: the literal text before and after it, which
        /// occurrence of the opening text it is, and its min and max digit count.
        /// </summary>
        private class CouplesData {
            public string Opening { get; set; }
            public string Closing { get; set; }
            public int FieldCount { get; set; }
            public int Min { get; set; }
            public int Max { get; set; }
        }

        /// <summary>
        /// One merged natural-sort format. CopyCount is the length of its fixed-width leading
        /// prefix, Fields holds only the fields after that prefix, and OriginalFieldsCount counts
        /// all fields.
        /// </summary>
        private class FormatsData {
            public string Format { get; set; }
            public string WildMatchFormat { get; set; }
            public string CaseFormat { get; set; }
            public bool SameAsInput { get; set; }
            public int CopyCount { get; set; }
            public int OriginalFieldsCount { get; set; }
            public CouplesData[] Fields { get; set; }
        }

        /// <summary>
        /// Reads through the array's indexer, so enumeration triggers the same chunk loading as
        /// direct indexing.
        /// </summary>
        private class Enumerator : IEnumerator<IxroRaFieldValue> {
            private IxroRaFieldValueArray _array;
            private int _index = -1;
            private IxroRaFieldValue _current;
            /// <summary>
            /// Captured on the first MoveNext or Current and kept for the rest of the enumeration,
            /// including after Reset.
            /// </summary>
            private int? _count = null;

            public Enumerator(IxroRaFieldValueArray array) {
                _array = array;
            }

            /// <summary>
            /// After Dispose, MoveNext, Reset and Current throw ObjectDisposedException.
            /// </summary>
            public void Dispose() {
                _array = null;
                _current = null;
            }

            /// <summary>
            /// Clears the cached value and advances; returns false once the index reaches the
            /// captured count.
            /// </summary>
            public bool MoveNext() {
                if(_array == null) {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                _current = null;
                _index++;
                if (!_count.HasValue) {
                    _count = _array.Count;
                }
                return _index < _count;
            }

            public void Reset() {
                if(_array == null) {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                _current = null;
                _index = -1;
            }

            object IEnumerator.Current { get { return Current; } }

            public IxroRaFieldValue Current {
                get {
                    if(_array == null) {
                        throw new ObjectDisposedException(GetType().FullName);
                    }
                    if (!_count.HasValue) {
                        _count = _array.Count;
                    }
                    if(_index < _count) {
                        // Each position is fetched once and reused on repeated reads of Current.
                        return _current ?? (_current = _array[_index]);
                    }
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
