/*
 * Maps SmtpConfiguration with FluentNHibernate, storing server, credentials and TLS/SSL flags.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    internal class SmtpConfigurationMap : ClassMap<SmtpConfiguration>
    {
        public SmtpConfigurationMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            // Host is capped at 1024 characters, unlike the unbounded text columns.
            Map(x => x.Host).Length(1024).Not.Nullable();
            Map(x => x.Port).Not.Nullable();
            Map(x => x.Username).CustomSqlType("text").Nullable();
            Map(x => x.EncryptedPassword).CustomSqlType("text").Nullable();
            Map(x => x.EnableTls).Not.Nullable();
            Map(x => x.EnableSsl).Not.Nullable();
            // Cascade.All: saving or deleting a configuration also saves or deletes its default
            // sender.
            References(x => x.DefaultSender).Nullable().Cascade.All();
        }
    }
}
