/*
 * Links a user to an ImportFiltersAndRecipientsTask, mapped with a generated Guid key.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class UserImportAssoc
    {
        public virtual Guid Id { get; set; }
        public virtual User User { get; set; }
        public virtual ImportFiltersAndRecipientsTask ImportTask { get; set; }

        public virtual void RemoveUser(User user)
        {
            // Uses the user passed in, not the User property, to find the Imports collection to
            // remove this link from.
            user.Imports.Remove(this);
        }
    }

    internal class UserImportAssocMap : ClassMap<UserImportAssoc>
    {
        public UserImportAssocMap ()
        {
            this.Id(x => x.Id).GeneratedBy.Guid();

            // User and ImportTaskId share idx_user_app_import, so each pair is stored only once.
            this.References(x => x.User).Not.Nullable().UniqueKey("idx_user_app_import");
            this.References(x => x.ImportTask).Column("ImportTaskId").Not.Nullable().UniqueKey("idx_user_app_import");
        }

    }
    
}
