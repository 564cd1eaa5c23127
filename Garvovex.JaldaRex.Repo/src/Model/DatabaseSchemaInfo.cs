/*
 * Holds the database schema version as three required integer columns, one row per record, with a
 * generated Guid key.
 */
using FluentNHibernate.Mapping;
using System;

namespace Garvovex.JaldaRex.Repo.Model {
    public class DatabaseSchemaInfo {
        // Observe that the values are Major.Minor.Release
        public virtual Guid Id { get; set; }
        public virtual int MajorVersion { get; set; }
        public virtual int MinorVersion { get; set; }
        public virtual int ReleaseVersion { get; set; }
    }

    internal class DatabaseSchemaInfoMap : ClassMap<DatabaseSchemaInfo> {
        public DatabaseSchemaInfoMap() {
            Id(x => x.Id).GeneratedBy.Guid();

            Map(x => x.MajorVersion).Not.Nullable();
            Map(x => x.MinorVersion).Not.Nullable();
            Map(x => x.ReleaseVersion).Not.Nullable();
        }
    }
}
