/*
 * Defines a Tag entity with a Guid id and a required text name, plus its FluentNHibernate mapping.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class Tag
    {
        public virtual Guid Id { get; set; }
        public virtual string Name { get; set; }
    }

    internal class TagMap : ClassMap<Tag>
    {
        public TagMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
        }
    }
}
