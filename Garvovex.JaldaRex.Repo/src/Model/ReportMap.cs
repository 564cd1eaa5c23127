/*
 * Maps the Report entity with FluentNHibernate: scalar columns, enum columns stored as text
 * through GenericEnumMapper, and the collections and references attached to a report with their
 * cascade rules. Deleting a report therefore also deletes its published reports, starred entries,
 * publish-task links, template file and filter links.
 */
using FluentNHibernate.Mapping;
using System;
using Garvovex.JaldaRex.Common.Model;
using System.Linq.Expressions;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Repo.Model
{
    class ReportMap : ClassMap<Report>
    {
        public ReportMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            // The Version column gives optimistic concurrency: an update carrying a stale Version
            // fails instead of overwriting.
            Version(x => x.Version).Not.Nullable();
            // Created is filled by the database default on insert and read back by NHibernate, and
            // ReadOnly keeps it out of every insert and update; LastUpdate has the same default
            // but is not read back.
            Map(x => x.Created).Not.Nullable().Generated.Insert().Default("current_timestamp").ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp").ReadOnly();
            Map(x => x.ReportTypeId).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<ReportTypeId>>();
            Map(x => x.Title).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            Map(x => x.OriginalRef).CustomSqlType("text").Nullable();
            References(x => x.App).Not.Nullable();
            
            References(x => x.IxroRaEntity).Nullable();

            Map(x => x.Enabled).Not.Nullable();
            Map(x => x.Deleted).Not.Nullable();
            Map(x => x.OnDemandEnabled).Not.Nullable();
            Map(x => x.TemplateFormat).Length(4).Nullable();
            References(x => x.ImportTask).Nullable();
            

            Map(x => x.EntitiesXml)
                .CustomSqlType("text")
                .Not.Nullable()
                .Default(String.Format("'{0}'", "<property name=\"Entities\" type=\"XMLSerializable\" class=\"TNSCOfficeReportEntityList\"/>"));
			
			Map(x => x.TemplateTree).CustomSqlType("text").Nullable();
			Map(x => x.EmptyStrategy).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<ContentNodeEmptyStrategy>>();
			
			HasMany(x => x.OnDemandRequests).AsBag().Inverse();

			HasMany(x => x.PublishedReports).AsBag().Inverse().Cascade.Delete();
			HasMany(x => x.StarredPublishedReports).AsBag().Inverse().Cascade.Delete();
			HasMany(x => x.PublishReportTaskReports).AsBag().Inverse().Cascade.Delete();

			References(x => x.TemplateFile).Nullable().Cascade.Delete();

			// Not inverse, so the report side writes these rows, which are loaded ordered by their
			// index column; entries removed from the collection are deleted.
			HasMany(x => x.Filters).OrderBy("index ASC").Cascade.AllDeleteOrphan();
			HasManyToMany(x => x.EntitiesFilters).AsBag().Inverse().Table("filter_to_entities_report");
			
			Map(x => x.HasDynamicName).Not.Nullable();
			References(x => x.VariableSequence).Nullable().Cascade.All();

			Map(x => x.HasCycle).Not.Nullable();
			HasMany(x => x.CycleFields).AsBag().Inverse().Cascade.AllDeleteOrphan();
        }
    }
}
