/*
 * Finds, for each data connection in a report import, which existing data connections of the
 * target app can serve it. GetMatchingConnections loads the target app's connections once, then
 * calls ConnectionMatch for every pair of import connection and existing connection.
 * ConnectionMatch fills a DataConnectionMatching with the ids of template objects, filter fields,
 * dynamic-name variables, cycle fields and the entity that the existing connection lacks. Pairs
 * that ConnectionMatches() rejects are logged as warnings listing those ids, and the rest are
 * returned keyed by import connection id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Model.ImportExport;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public class DataConnectionsMatchingService : BaseService, IDataConnectionsMatchingService
    {
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(DataConnectionsMatchingService));

        /// <summary>
        /// Used only by ConnectionMatch, to rebuild the import's template tree and read the object
        /// ids tied to one import connection.
        /// </summary>
        private readonly ITemplateTreeUtils _templateTreeUtils;

        /// <summary>
        /// Both dependencies are rejected when null, but sessionManager has already been passed to
        /// the base constructor before its check runs.
        /// </summary>
        public DataConnectionsMatchingService(ISessionManager sessionManager, ITemplateTreeUtils templateTreeUtils) : base(sessionManager)
        {
            if (sessionManager == null)
            {
                throw new ArgumentNullException("sessionManager");
            }

            if (templateTreeUtils == null)
            {
                throw new ArgumentNullException("templateTreeUtils");
            }

            _templateTreeUtils = templateTreeUtils;
        }

        public Dictionary<Guid, List<DataConnection>> GetMatchingConnections(ReportImport reportImportModel)
        {
            var result = new Dictionary<Guid, List<DataConnection>>();

            // Loaded once and reused for every import connection, so only connections of the
            // target app are candidates; if none exist, every import connection maps to an empty
            // list.
            var databaseConnections = GetSession().QueryOver<DataConnection>().Where(c => c.App.Id == reportImportModel.TargetAppId).List();

            foreach (var connectionToImport in reportImportModel.DataConnections)
            {
                // Scores every existing connection against the current import connection;
                // ConnectionMatch rebuilds the template tree on each call, so the work grows with
                // import connections times existing connections.
                var matches = databaseConnections.ToDictionary(dbc => dbc, dbc => ConnectionMatch(reportImportModel, connectionToImport, dbc));
                var matchingDataconnections = matches.Where(dbc => dbc.Value.ConnectionMatches()).Select(dbc => dbc.Key).ToList();
                var nonMatchingDataconnections = matches.Where(dbc => !dbc.Value.ConnectionMatches()).Select(dbc => dbc.Key).ToList();
                
                foreach (var dbc in nonMatchingDataconnections)
                {
                    // The header is followed by one line per non-empty category; for example, a
                    // connection lacking only two filter fields gets the header plus a single
                    // "Missing filter fields: a, b" line.
                    var message = $"Trying to import connection {connectionToImport.Name}. Data connection {dbc.Name} does not match\n";

                    var matching = matches[dbc];
                    if (matching.MissingTemplateObjectIds.Any())
                    {
                        message += $"Missing objects from template: {string.Join(", ", matching.MissingTemplateObjectIds)}\n";
                    }

                    if (matching.MissingFilterFieldIds.Any())
                    {
                        message += $"Missing filter fields: {string.Join(", ", matching.MissingFilterFieldIds)}\n";
                    }

                    if (matching.MissingVariableIds.Any())
                    {
                        message += $"Missing variable from dynamic naming: {string.Join(", ", matching.MissingVariableIds)}\n";
                    }

                    if (matching.MissingIxroRaEntityIds.Any())
                    {
                        message += $"Missing garvovex view entity for entity report: {string.Join(", ", matching.MissingIxroRaEntityIds)}\n";
                    }

                    if (matching.MissingCycleFieldsIds.Any())
                    {
                        message += $"Missing fields used in cycles: {string.Join(", ", matching.MissingCycleFieldsIds)}\n";
                    }

                    _log.Warn(message, null);
                }

                // Every import connection gets an entry, even when nothing matches (an empty
                // list); a repeated import connection id overwrites the earlier entry.
                result[connectionToImport.Id] = matchingDataconnections;
            }

            return result;
        }

        /// <summary>
        /// Each category is checked independently and none stops early, so the result gathers every
        /// missing id for this pair rather than only the first one found.
        /// </summary>
        public DataConnectionMatching ConnectionMatch(ReportImport report, ReportImportDataConnection importConnection, DataConnection dbConnection)
        {
            var result = new DataConnectionMatching();

            var importTemplateTree = _templateTreeUtils.ToTemplateTree(report.TemplateTree);
            // When the tree converts to null, the template-object check is skipped and adds
            // nothing.
            if (importTemplateTree != null)
            {
                var objectIds = _templateTreeUtils.GetObjectIds(importTemplateTree, importConnection.Id);
                // A template object counts as present if it is a field, a live entity or a live
                // IxroRa variable, checked in that order.
                foreach (var objectId in objectIds)
                {
                    //Check on fields
                    if (dbConnection.Fields != null && dbConnection.Fields.Any(f => f.QvId == objectId))
                    {
                        continue;
                    }

                    //Check on entities
                    if (dbConnection.QvEntities != null && dbConnection.QvEntities.Any(e => e.QvId == objectId && e.DeletedFromDocument == false))
                    {
                        continue;
                    }

                    //Check on variables
                    if (dbConnection.Variables != null && dbConnection.Variables.OfType<IxroRaVariable>().Any(v => v.SourceId == objectId && v.DeletedFromDocument == false))
                    {
                        continue;
                    }

                    // Reached only when the id is not a field, not a live entity and not a live
                    // IxroRa variable; an id repeated in objectIds is added once per occurrence.
                    result.MissingTemplateObjectIds.Add(objectId);
                }
            }

            // Filter fields bound to other import connections are ignored; a field is missing when
            // no existing field shares its QvId.
            foreach (var filter in report.Filters)
            {
                var filterFields = filter.Fields.Where(ff => ff.DataConnection.Id == importConnection.Id);
                foreach (var filterField in filterFields)
                {
                    // Despite its name, this flag is true when no existing field has the same
                    // QvId, that is, when the field is missing.
                    var correspondingDatabaseField = dbConnection.Fields.All(f => f.QvId != filterField.QvId);
                    if (correspondingDatabaseField)
                    {
                        result.MissingFilterFieldIds.Add(filterField.QvId);
                    }
                }
            }

            // Object filters feed the same MissingFilterFieldIds list, so a missing field used by
            // both a filter and an object filter is listed twice.
            foreach (var filter in report.ObjectFilters)
            {
                var filterFields = filter.Fields.Where(ff => ff.DataConnection.Id == importConnection.Id);
                foreach (var filterField in filterFields)
                {
                    var correspondingDatabaseField = dbConnection.Fields.All(f => f.QvId != filterField.QvId);
                    if (correspondingDatabaseField)
                    {
                        result.MissingFilterFieldIds.Add(filterField.QvId);
                    }
                }
            }

            // Only reports with dynamic names check the variable sequence; both variable kinds are
            // recorded in MissingVariableIds by name.
            if (report.HasDynamicName)
            {
                //dynamic naming with variable
                var variablesToMatch = report.VariableSequence.Variables.Select(v => v.Variable).Where(v => v.VariableType == "IxroRa" && v.DataConnection.Id == importConnection.Id);
                foreach (var importVariable in variablesToMatch)
                {
                    // A null Variables collection counts as missing, and deleted IxroRa variables
                    // are not accepted as matches.
                    var correspondingDatabaseVariable = dbConnection.Variables != null && dbConnection.Variables.OfType<IxroRaVariable>().Any(v => v.Name == importVariable.Name && !v.DeletedFromDocument);

                    if (!correspondingDatabaseVariable)
                    {
                        result.MissingVariableIds.Add(importVariable.Name);
                    }
                }

                //dynamic naming with field
                var fieldsToMatch =
                    report.VariableSequence.Variables.Select(v => v.Variable).Where(v => v.VariableType == "Field" && v.DataConnection.Id == importConnection.Id);
                foreach (var importField in fieldsToMatch)
                {
                    // The double negative is true when some field's QvId equals the variable's
                    // Name; a null Fields collection counts as missing.
                    var correspondingDatabaseVariable = dbConnection.Fields != null && !dbConnection.Fields.All(f => f.QvId != importField.Name);

                    if (!correspondingDatabaseVariable)
                    {
                        result.MissingVariableIds.Add(importField.Name);
                    }
                }
            }

            if (report.HasCycle)
            {
                var cycleFields = report.CycleFields.Where(cf => cf.DataConnection.Id == importConnection.Id);
                foreach (var cycleField in cycleFields)
                {
                    // A null Fields collection marks every cycle field of this connection as
                    // missing.
                    var correspondingDatabaseField = dbConnection.Fields == null || dbConnection.Fields.All(f => f.QvId != cycleField.QvId);

                    if (correspondingDatabaseField)
                    {
                        result.MissingCycleFieldsIds.Add(cycleField.QvId);
                    }
                }
            }

            var importIxroRaEntity = report.IxroRaEntity;
            // Checked only when the report's entity belongs to this import connection; entities
            // flagged DeletedFromDocument are skipped, and a null QvEntities counts as missing.
            if (importIxroRaEntity != null && importConnection.Id == importIxroRaEntity.DataConnection.Id)
            {
                var correspondingDatabaseEntity = dbConnection.QvEntities == null || dbConnection.QvEntities.Where(e => e.DeletedFromDocument == false).All(e => e.QvId != importIxroRaEntity.QvId);

                if (correspondingDatabaseEntity)
                {
                    result.MissingIxroRaEntityIds.Add(importIxroRaEntity.QvId);
                }
            }

            return result;
        }
    }
}
