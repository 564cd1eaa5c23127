/*
 * Stores a named text value under a generated Guid key, with both columns required.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class Setting
    {
        public virtual Guid Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Value { get; set; }
    }

    internal class SettingMap : ClassMap<Setting>
    {
        public SettingMap()
        {
            this.Id(x => x.Id).GeneratedBy.Guid();

            // No unique key is declared on Name, so the schema allows several rows with the same
            // name.
            this.Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            this.Map(x => x.Value).CustomSqlType("text").Not.Nullable();
        }
    }
}
