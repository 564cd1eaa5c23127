/*
 * Maps Role with a unique name and three many-to-many bags that own role_recipient, role_app and
 * role_action; with no cascade, linked entities are saved separately.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class RoleMapping : ClassMap<Role>
    {
        public RoleMapping()            
        {
            Id(x => x.Id).GeneratedBy.Guid();            

            Map(x => x.Name).CustomSqlType("text").UniqueKey("idx_role_name").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            Map(x => x.Enabled).Not.Nullable();
            Map(x => x.HasAllActions).Not.Nullable();
            Map(x => x.HasAllApps).Not.Nullable();            
            Map(x => x.IsSystemRole).Not.Nullable();


            // RecipientMap marks this table inverse, so membership changes persist only through
            // Role.Recipients.
            HasManyToMany(x => x.Recipients).AsBag().Table("role_recipient").Cascade.None();
            HasManyToMany(x => x.Apps).AsBag().Table("role_app").Cascade.None();
            HasManyToMany(x => x.Actions).AsBag().Table("role_action").Cascade.None();
        }
    }
}
