/*
 * Holds a pending password reset for a user, found by its unique hash and token, and judges the
 * request's age by comparing LastUpdate with the current UTC time.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class PasswordResetRequest : IHasLastUpdate
    {
        public virtual Guid Id { get; set; }
        public virtual string Hash { get; set; }
        public virtual string Token { get; set; }
        public virtual string NewPassword { get; set; }

        public virtual User User { get; set; }

        /// <summary>
        /// Is this request expired?
        /// </summary>
        public virtual bool IsExpired
        {
            get
            {
                var diff = DateTime.UtcNow - LastUpdate;
                // For example, a request with LastUpdate at 10:00 UTC counts as expired from 11:00
                // onward.
                return diff.TotalHours >= 1.0; // 1 hour
            }
        }

        public virtual bool IsTooRecent
        {
            get
            {
                var diff = DateTime.UtcNow - LastUpdate;
                // True for the first 60 seconds, inclusive: a request stamped 10:00:00 stays too
                // recent until 10:01:00.
                return diff.TotalSeconds <= 60.0; // 1 minute
            }
        }

        public virtual DateTime LastUpdate { get; set; }
    }

    internal class PasswordResetRequestMap : FluentNHibernate.Mapping.ClassMap<PasswordResetRequest>
    {
        public PasswordResetRequestMap()
        {
            this.Id(x => x.Id).GeneratedBy.Guid();

            this.Map(x => x.Hash).Unique().Not.Nullable();
            this.Map(x => x.Token).Unique().Not.Nullable();
            // ReadOnly keeps LastUpdate out of inserts and updates, so the database default
            // supplies it and the object sees that value only after the row is read back.
            this.Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp").ReadOnly();

            // Unique allows at most one reset request row per user.
            this.References(x => x.User).Unique().LazyLoad().Cascade.None();
        }
    }
}
