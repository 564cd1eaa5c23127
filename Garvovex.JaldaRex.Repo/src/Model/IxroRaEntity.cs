/*
 * Describes a named, typed object identified by QvId and tied to a required DataConnection, with a
 * flag for deletion from its document. The mapping gives it a generated Guid key and a version
 * column.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class IxroRaEntity
    {
        public virtual Guid Id { get; set; }
        public virtual int Version { get; set; }

        public virtual string QvId { get; set; }
        public virtual string Name { get; set; }
        public virtual string ObjectType { get; set; }
        public virtual bool DeletedFromDocument { get; set; }

        public virtual DataConnection DataConnection { get; set; }
    }

    internal class IxroRaEntityMap : ClassMap<IxroRaEntity>
    {
        public IxroRaEntityMap()
        {
            this.Id(x => x.Id).GeneratedBy.Guid();
            // NHibernate checks and raises Version on each update, so a write based on a stale
            // copy of the row fails instead of overwriting newer data.
            this.Version(x => x.Version).Not.Nullable();
            this.Map(x => x.Name).CustomSqlType("text").Nullable();
            this.Map(x => x.QvId).CustomSqlType("text").Not.Nullable();
            this.Map(x => x.ObjectType).CustomSqlType("text").Not.Nullable();
            // The default only shapes the generated column; a new object already holds false in
            // memory.
            this.Map(x => x.DeletedFromDocument).Not.Nullable().Default("false");
            this.References(x => x.DataConnection).Not.Nullable();
        }
    }
}
