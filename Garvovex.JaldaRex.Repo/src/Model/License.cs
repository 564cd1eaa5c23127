/*
 * Stores the license holder's user name and organization together with the raw LefFile text.
 * LicenseKey is derived from LefFile and is not mapped. LastUpdate defaults to current_timestamp
 * in the database. Unlike Hub's timestamps, it is not read-only, so NHibernate writes whatever
 * value the object holds.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class License : IHasLastUpdate
    {
        public virtual Guid Id { get; set; }
        public virtual int Version { get; set; }

        public virtual string UserName { get; set; }
        public virtual string Organization { get; set; }
        public virtual string LefFile { get; set; }
        public virtual DateTime LastUpdate { get; set; }
        public virtual string LicenseKey
        {
            get
            {
                // LefFile needs at least 16 characters: a 20-character file yields its first 16,
                // while a 15-character or null file yields null.
                if (LefFile != null && LefFile.Length > 15)
                    return LefFile.Substring(0, 16);
                else
                    return null;
            }
            // Assignments are discarded, so the key can only change through LefFile.
            set { }
        }
    }

    internal class LicenseMap : ClassMap<License>
    {
        public LicenseMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Version(x => x.Version).Not.Nullable();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
            Map(x => x.UserName).CustomSqlType("text").Not.Nullable();
            Map(x => x.Organization).CustomSqlType("text").Not.Nullable();
            Map(x => x.LefFile).CustomSqlType("text").Nullable();
        }
    }
}
