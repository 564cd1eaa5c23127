/*
 * Maps EmailAddress with a generated Guid key and a unique, non-null text Email column.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
  internal class EmailAddressMap : ClassMap<EmailAddress>
  {
    public EmailAddressMap()
    {
      Id(x => x.Id).GeneratedBy.Guid();
      Map(x => x.Email).CustomSqlType("text").Unique().Not.Nullable();
    }
  }
}
