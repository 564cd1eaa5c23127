/*
 * Builds the import/export form of a report. It maps the report with AutoMapper, then collects
 * every data connection the report depends on: from its template tree, the tree's node filters,
 * the report filters, variables, cycle fields and the IxroRa entity. Each source adds mapped
 * connections to a single list, and that list is deduplicated at the end with
 * ReportImportDataConnectionIdComparer. The template tree is converted first because the
 * connection and filter ids come from it, and the NHibernate session is used only to load those
 * connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Model.ImportExport;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Printing.Trees;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public class ReportExportUtils
    {
        private readonly IFilterService _filterService;
        private readonly IMapper _mapper;
        private readonly ITemplateTreeUtils _templateTreeUtils;

        public ReportExportUtils(IMapper mapper, ITemplateTreeUtils templateTreeUtils, IFilterService filterService) {
            _mapper = mapper;
            _templateTreeUtils = templateTreeUtils;
            _filterService = filterService;
        }

        public ReportImport ToReportImport(Report report, NHibernate.ISession session)
        {
            var reportImport = _mapper.Map<ReportImport>(report);
            TemplateTree templateTree = _templateTreeUtils.ToTemplateTree(report.TemplateTree);

            // When the conversion yields null, connections and filters from the tree are skipped.
            // Report filters, variables, cycle fields and the entity are still collected.
            if (templateTree != null)
            {
                IEnumerable<Guid> connectionIds = _templateTreeUtils.GetAllConnectionIds(templateTree);
                foreach (var connectionId in connectionIds)
                {
                    // NHibernate's Load can return an uninitialised proxy, so a missing row
                    // surfaces only when the mapper reads the connection's fields.
                    var conn = session.Load<DataConnection>(connectionId);
                    reportImport.DataConnections.Add(_mapper.Map<ReportImportDataConnection>(conn));
                }

                IEnumerable<Guid> filterIds = _templateTreeUtils.GetAllNodeFilterIds(templateTree);
                foreach (var filterId in filterIds)
                {
                    var filter = _filterService.Get(filterId);
                    // A deleted filter stops the whole export instead of being skipped, so the
                    // export does not refer to a filter it doesn't contain.
                    if (filter == null) throw new ServiceException($"Cannot export report {report.Title}. Object filter with id {filterId} has been deleted. Remove it from report template.", ServiceExceptionCode.ExportReportGenericError);

                    var reportImportFilter = _mapper.Map<Filter, ReportImportFilter>(filter);
                    reportImport.ObjectFilters.Add(reportImportFilter);

                    // Each field of an exported filter points to a connection, and that connection
                    // must be exported with the report as well.
                    foreach (var fieldFilter in filter.Fields)
                    {
                        reportImport.DataConnections.Add(_mapper.Map<ReportImportDataConnection>(fieldFilter.DataConnection));
                    }
                }
            }

            var connections = report.Filters
                .SelectMany(f => f.Filter.Fields)
                .Select(ff => ff.DataConnection);
            foreach (var connection in connections)
            {
                reportImport.DataConnections.Add(_mapper.Map<ReportImportDataConnection>(connection));
            }

            // Only IxroRaVariable and FieldVariable entries contribute connections. OfType passes
            // over other variable types and null variables.
            if (report.VariableSequence != null && report.VariableSequence.Variables.IsNotEmpty())
            {
                var ixroRaVariables = report.VariableSequence.Variables
                    .Select(v => v.Variable)
                    .OfType<IxroRaVariable>();

                foreach (var ixroRaVariable in ixroRaVariables)
                {
                    reportImport.DataConnections.Add(_mapper.Map<ReportImportDataConnection>(ixroRaVariable.DataConnection));
                }

                var fieldVariables = report.VariableSequence.Variables
                    .Select(v => v.Variable)
                    .OfType<FieldVariable>();

                foreach (var fieldVariable in fieldVariables)
                {
                    reportImport.DataConnections.Add(_mapper.Map<ReportImportDataConnection>(fieldVariable.DataConnection));
                }
            }

            // Cycle fields count only when HasCycle is set, so fields left on a non-cycle report
            // are ignored.
            if (report.HasCycle && !report.CycleFields.IsEmpty())
            {
                foreach (var cycleField in report.CycleFields)
                {
                    reportImport.DataConnections.Add(_mapper.Map<ReportImportDataConnection>(cycleField.DataConnection));
                }
            }

            // The entity's connection is included only for IxroRa reports, even if another
            // report type still holds an entity.
            if (report.IxroRaEntity != null && report.ReportTypeId == ReportTypeId.IxroRa)
            {
                reportImport.DataConnections.Add(_mapper.Map<ReportImportDataConnection>(report.IxroRaEntity.DataConnection));
            }

            // The same connection can be reached from several sources, for example a tree node and
            // a report filter. Distinct keeps the first occurrence, so the copy found earliest in
            // the order above is kept.
            reportImport.DataConnections = reportImport.DataConnections.Distinct(new ReportImportDataConnectionIdComparer()).ToList();
            // The app name is read from the owning app, so report.App must be non-null at this
            // point.
            reportImport.AppName = report.App.Name;

            return reportImport;
        }
    }
}
