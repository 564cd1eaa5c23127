/*
 * Plain association linking a user group to an ImportUserTask, with an OriginalId string and a
 * Guid key.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class UserGroupImportAssoc
    {
        public virtual Guid Id { get; set; }
        public virtual UserGroup Group { get; set; }
        public virtual ImportUserTask ImportTask { get; set; }
        public virtual string OriginalId { get; set; }
    }
}
