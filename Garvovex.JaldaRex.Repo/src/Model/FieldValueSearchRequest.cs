/*
 * A search for values of one named field on a connection, carried with its status and results as a
 * cache item keyed by its own Id. ExpireAfter treats zero as unset and falls back to thirty
 * minutes.
 */
using Garvovex.JaldaRex.Repo.Service;
using System;

namespace Garvovex.JaldaRex.Repo.Model {
    public class FieldValueSearchRequest : ICacheItem {
        static readonly TimeSpan DefaultExpireAfter = TimeSpan.FromMinutes(30);

        public Guid Id { get; set; }
        public Guid ConnectionId { get; set; }
        public string FieldQvName { get; set; }
        public string Query { get; set; }

        public FieldValueSearchRequestStatus Status { get; set; }
        public FieldValueSearchResultItem[] Results { get; set; }

        // IcachingService related
        public Guid CacheKey {
            get { return Id; }
        }

        TimeSpan _expireAfter = TimeSpan.Zero;
        public TimeSpan ExpireAfter {
            get {
                // Setting ExpireAfter to zero restores the default rather than expiring
                // immediately.
                return _expireAfter == TimeSpan.Zero ? DefaultExpireAfter : _expireAfter;
            }
            set {
                _expireAfter = value;
            }
        }
    }

    public class FieldValueSearchResultItem {
        public double? NumericValue { get; set; }
        public string DisplayValue { get; set; }
    }
}
