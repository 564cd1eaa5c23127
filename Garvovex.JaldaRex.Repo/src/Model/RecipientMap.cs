/*
 * Maps Recipient with a unique name and a version column; roles are read from role_recipient, but
 * since that side is inverse here, Role writes the links.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Map of <see cref="Recipient"/> to table "recipient".
    /// </summary>
    internal class RecipientMap : ClassMap<Recipient>
    {        
        public RecipientMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();

            Map(x => x.Name).CustomSqlType("text").Unique().Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            Version(x => x.Version).Not.Nullable();

            HasManyToMany(x => x.Roles).AsBag().Table("role_recipient").Inverse();
            // Filters load sorted by the index column, and removing one from the collection
            // deletes it.
            HasMany(x => x.Filters).OrderBy("index ASC").Cascade.AllDeleteOrphan();
            HasMany(x => x.PublishReportTaskRecipients).AsBag().Inverse().Cascade.AllDeleteOrphan();
        }
    }
}
