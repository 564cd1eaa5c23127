/*
 * Maps OnDemandRequest with FluentNHibernate; the database default fills Created on insert and the
 * mapping never writes it back.
 */
using FluentNHibernate.Mapping;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Model
{
    internal class OnDemandRequestMap : ClassMap<OnDemandRequest>
    {
        public OnDemandRequestMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Map(x => x.Created).Not.Nullable().Generated.Insert().Default("current_timestamp").ReadOnly();
            Map(x => x.Type).Not.Nullable();
            Map(x => x.Title).CustomSqlType("text").Nullable();
            Map(x => x.Downloaded).Not.Nullable();
            // A request needs a user, while its report may be absent.
            References(x => x.User).Not.Nullable();
            References(x => x.Report).Nullable();
            // GenericEnumMapper stores the enum in a text column; the status uses the task
            // execution status values.
            Map(x => x.Status).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<TaskExecution.TaskExecutionStatus>>();
            Map(x => x.OutputFormat).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<ReportOutputFormatId>>();
            Map(x => x.ErrorCode).CustomSqlType("text").Nullable();
            Map(x => x.ErrorMessage).CustomSqlType("text").Nullable();
            Map(x => x.RequestSourceType).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<RequestSourceType>>();
            // Deleting a request also deletes its response file.
            References(x => x.ResponseFile).Nullable().Cascade.Delete();
        }
    }
}
