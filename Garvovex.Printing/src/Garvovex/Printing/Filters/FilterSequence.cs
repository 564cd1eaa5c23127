using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Garvovex.Printing.Filters
{
    /// <summary>
    /// The selections to make before content is read: first the bookmark InitialBookmarkId (when
    /// set), then each filter in order. A sequence holding a void filter selects nothing and is
    /// void. Immutable: AddFilters and Concat return new sequences. Sequences compare
    /// by content, so they can key caches.
    /// </summary>
    public partial class FilterSequence : IEquatable<FilterSequence>
    {
        private readonly Filter[] _filters;

        public FilterSequence()
            : this((string)null)
        {
        }

        public FilterSequence(string initialBookmarkId)
            : this(null, initialBookmarkId)
        {
        }

        [JsonConstructor]
        public FilterSequence(IEnumerable<Filter> filters, string initialBookmarkId)
        {
            _filters = (filters ?? Enumerable.Empty<Filter>()).Where(f => f != null).ToArray();
            InitialBookmarkId = initialBookmarkId;
        }

        public string InitialBookmarkId { get; }

        public IReadOnlyList<Filter> Filters
        {
            get { return _filters; }
        }

        [JsonIgnore]
        public bool IsVoid
        {
            get { return _filters.Any(f => f.IsVoid); }
        }

        public FilterSequence AddFilters(params Filter[] filters)
        {
            return AddFilters((IEnumerable<Filter>)filters);
        }

        public FilterSequence AddFilters(IEnumerable<Filter> filters)
        {
            return new FilterSequence(_filters.Concat(filters ?? Enumerable.Empty<Filter>()), InitialBookmarkId);
        }

        /// <summary>
        /// The sequence that applies this one and then next. Applying a bookmark replaces every
        /// selection made before it, so when next starts from a bookmark the result is next alone.
        /// </summary>
        public FilterSequence Concat(FilterSequence next)
        {
            if (next == null) return this;
            if (next.InitialBookmarkId != null) return next;
            return new FilterSequence(_filters.Concat(next._filters), InitialBookmarkId);
        }

        public bool Equals(FilterSequence other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(InitialBookmarkId, other.InitialBookmarkId) && _filters.SequenceEqual(other._filters);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FilterSequence);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return _filters.Aggregate(InitialBookmarkId != null ? InitialBookmarkId.GetHashCode() : 0,
                    (hashCode, filter) => (hashCode * 397) ^ filter.GetHashCode());
            }
        }

        public override string ToString()
        {
            var filters = string.Join(" > ", _filters.Select(f => f.ToString()));
            return InitialBookmarkId == null ? filters : string.Format("bookmark {0} > {1}", InitialBookmarkId, filters);
        }
    }
}
