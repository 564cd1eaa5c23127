/*
 * Reads effective permissions that are not tied to an app from a view joining actions to roles and
 * role recipients, with groups expanded to their users. It yields rows of user, action section and
 * action name. Those three columns form the composite id, and Equals and GetHashCode use the same
 * three values. The mapping only reads, and CreateSql and DropSql hold the DDL for the view.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class ResolvedPermission
    {
        public virtual User User { get; set; }

        public virtual ActionSection ActionSection { get; set; }

        public virtual ActionName ActionName { get; set; }

        protected bool Equals(ResolvedPermission other)
        {
            // Unlike ResolvedAppPermission, User is compared with its own Equals rather than by
            // Id, so the result follows however User defines equality.
            return ActionName == other.ActionName && ActionSection == other.ActionSection && Equals(User, other.User);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ResolvedPermission) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int) ActionName;
                hashCode = (hashCode*397) ^ (int) ActionSection;
                // A null User contributes 0, so permissions that differ only in a missing user
                // hash alike.
                hashCode = (hashCode*397) ^ (User != null ? User.GetHashCode() : 0);
                return hashCode;
            }
        }
    }

    internal class ResolvedPermissionMap : ClassMap<ResolvedPermission>
    {
        /// <summary>
        /// This is the app view without the app and role_1 joins. It keeps only actions that are
        /// not app actions, granted by a role linked to the action or flagged has_all_actions, and
        /// requires that role to be enabled.
        /// </summary>
        public const string CreateSql = @"CREATE OR REPLACE VIEW vw_resolved_permission AS 
 SELECT DISTINCT
    COALESCE(users.recipient_id, users_of_groups.recipient_id) AS user_id,
    ""action"".section AS action_section,
    ""action"".name AS action_name
   FROM ""action""
   LEFT JOIN role_action ON role_action.action_id = ""action"".id
   LEFT JOIN ""role"" role_2 ON role_action.role_id = role_2.id OR role_2.has_all_actions,
    ""role"" role_3
   JOIN role_recipient role_recipient_1 ON role_3.id = role_recipient_1.role_id
   LEFT JOIN user_group_to_usr groups ON role_recipient_1.recipient_id = groups.user_group_id
   LEFT JOIN ""usr"" users_of_groups ON users_of_groups.recipient_id = groups.user_id
   LEFT JOIN ""usr"" users ON role_recipient_1.recipient_id = users.recipient_id
  WHERE not ""action"".is_app_action AND role_2.id = role_3.id AND role_2.enabled";

        public const string DropSql = "DROP VIEW vw_resolved_permission";

        public ResolvedPermissionMap()
        {
            this.SchemaAction.None();
            // The view takes no writes, so this mapping is marked read-only.
            this.ReadOnly();
            this.Table("vw_resolved_permission");
            this.CompositeId()
                .KeyReference(x => x.User,"user_id")
                .KeyProperty(x => x.ActionSection, "action_section")
                .KeyProperty(x => x.ActionName, "action_name");

            this.References(x => x.User).Column("user_id").Not.Nullable().ReadOnly();
            this.Map(x => x.ActionSection).Column("action_section").CustomSqlType("text").CustomType<GenericEnumMapper<ActionSection>>().Not.Nullable().ReadOnly();
            this.Map(x => x.ActionName).Column("action_name").CustomSqlType("text").CustomType<GenericEnumMapper<ActionName>>().Not.Nullable().ReadOnly();

        }
    }
}
