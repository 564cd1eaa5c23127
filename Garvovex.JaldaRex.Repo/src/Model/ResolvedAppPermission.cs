/*
 * Reads effective per-app permissions from a database view that expands roles, their apps and
 * actions, and group membership into rows of app, user and action. The class has no key of its
 * own. Its identity is the composite of those four columns, so Equals and GetHashCode compare the
 * same values, which NHibernate relies on for composite ids. The mapping sets SchemaAction.None,
 * so schema generation does not build the view. CreateSql and DropSql hold the DDL to create and
 * drop it instead.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class ResolvedAppPermission
    {
        public virtual App App { get; set; }
        public virtual User User { get; set; }
        public virtual ActionSection ActionSection { get; set; }
        public virtual ActionName ActionName { get; set; }


        protected bool Equals(ResolvedAppPermission other)
        {
            // App and User are compared by Id, so two separate loads of the same row count as
            // equal. Both objects must have App and User set.
            return Equals(App.Id, other.App.Id) && Equals(User.Id, other.User.Id) && ActionSection == other.ActionSection && ActionName == other.ActionName;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ResolvedAppPermission)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null App or User contributes 0. Each step multiplies by the prime 397 before
                // xoring in the next part, so the order of the parts affects the hash.
                var hashCode = (App != null ? App.Id.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (User != null ? User.Id.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)ActionSection;
                hashCode = (hashCode * 397) ^ (int)ActionName;
                return hashCode;
            }
        }
    }

    internal class ResolvedAppPermissionMap : ClassMap<ResolvedAppPermission>
    {
        /// <summary>
        /// role_1 matches roles linked to the app or flagged has_all_apps, and role_2 matches roles
        /// linked to the action or flagged has_all_actions. The WHERE clause ties both to role_3,
        /// keeps only app actions and requires the role to be enabled. A role's recipients are
        /// either users or groups expanded to their members; COALESCE takes the direct user first,
        /// and DISTINCT merges rows reached by several paths.
        /// </summary>
        public const string CreateSql =
            @"CREATE OR REPLACE VIEW vw_resolved_app_permission AS 
 SELECT DISTINCT ""app"".id AS app_id,
    COALESCE(users.recipient_id, users_of_groups.recipient_id) AS user_id,
    ""action"".section AS action_section,
    ""action"".name AS action_name
   FROM ""app""
   LEFT JOIN role_app ON role_app.app_id = ""app"".id
   LEFT JOIN ""role"" role_1 ON role_app.role_id = role_1.id OR role_1.has_all_apps,
    ""action""
   LEFT JOIN role_action ON role_action.action_id = ""action"".id
   LEFT JOIN ""role"" role_2 ON role_action.role_id = role_2.id OR role_2.has_all_actions,
    ""role"" role_3
   JOIN role_recipient role_recipient_1 ON role_3.id = role_recipient_1.role_id
   LEFT JOIN user_group_to_usr groups ON role_recipient_1.recipient_id = groups.user_group_id
   LEFT JOIN ""usr"" users_of_groups ON users_of_groups.recipient_id = groups.user_id
   LEFT JOIN ""usr"" users ON role_recipient_1.recipient_id = users.recipient_id
  WHERE ""action"".is_app_action AND role_1.id = role_2.id AND role_2.id = role_3.id AND role_1.enabled";

        public const string DropSql = "DROP VIEW vw_resolved_app_permission";

        public ResolvedAppPermissionMap()
        {
            this.SchemaAction.None();
            // ReadOnly stops NHibernate from inserting or updating rows in the view.
            this.ReadOnly();
            this.Table("vw_resolved_app_permission");
            // The four key parts match the fields that Equals and GetHashCode compare.
            this.CompositeId()
                .KeyReference(x => x.App, "app_id")
                .KeyReference(x => x.User, "user_id")
                .KeyProperty(x => x.ActionSection, "action_section")
                .KeyProperty(x => x.ActionName, "action_name");

            this.References(x => x.App).Column("app_id").Not.Nullable().ReadOnly();
            this.References(x => x.User).Column("user_id").Not.Nullable().ReadOnly();
            this.Map(x => x.ActionSection).Column("action_section").CustomSqlType("text").CustomType<GenericEnumMapper<ActionSection>>().Not.Nullable().ReadOnly();
            this.Map(x => x.ActionName).Column("action_name").CustomSqlType("text").CustomType<GenericEnumMapper<ActionName>>().Not.Nullable().ReadOnly();

        }
    }
}
