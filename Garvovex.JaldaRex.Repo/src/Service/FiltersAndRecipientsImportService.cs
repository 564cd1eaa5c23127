/*
 * Imports filters, user groups and users from one data object into the database, and can delete
 * filters and users that an earlier run of the same task created but that are missing from the new
 * data. ImportData opens one session and runs the filter, group and user imports in that order, so
 * users can link to filters and groups created moments before. Each import sends its records
 * through ExecuteBatchAction, which works in batches, reports progress through the callback and
 * checks between records whether the execution was aborted. All steps write to a shared ResultLog,
 * and any logged error makes the import end with an exception and Success set to false.
 */
using Autofac.Features.Indexed;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Repo.Model;
using Castle.Core.Internal;
using System.Globalization;
using NHibernate;
using NHibernate.Linq;
using Newtonsoft.Json;
using NHibernate.Criterion;
using Garvovex.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    /// <summary>
    /// One instance serves one run of one task: it holds that task, the batch size and the progress
    /// callback, and every import step reads them.
    /// </summary>
    public class FiltersAndRecipientsImportService
    {
        #region ResultLog

        /// <summary>
        /// Gathers the messages of one import run, with errors and infos kept in separate lists
        /// that callers read after ImportData returns.
        /// </summary>
        public class ResultLog
        {
            public ResultLog()
            {
                this.Infos = new List<string>();
                this.Errors = new List<string>();
            }

            public List<string> Errors { get; set; }

            /// <summary>
            /// Lines added by WriteInfo, stored exactly as given with no prefix.
            /// </summary>
            public List<string> Infos;

            /// <summary>
            /// ImportData sets this only at the end, to true exactly when no error was logged.
            /// </summary>
            public bool Success { get; set; }

            #region WriteError

            internal void WriteError(string errMessage)
            {
                // Every error overload ends here, so each stored error begins with this prefix
                // whatever its source.
                this.Errors.Add(string.Format("ERROR message : {0}", errMessage));
            }

            internal void WriteError(string entityType, string errorMessage)
            {
                this.WriteError(string.Format("importing {0} : {1}", entityType, errorMessage));
            }

            /// <summary>
            /// For a FILTER named Sales failing with "x", the stored text is "ERROR message :
            /// importing FILTER with name 'Sales' : x".
            /// </summary>
            internal void WriteError(string entityType, string entityName, string errorMessage)
            {
                this.WriteError(string.Format("importing {0} with name '{1}' : {2}", entityType, entityName, errorMessage));
            }

            internal void WriteError(string entityType, string entityName, Exception err)
            {
                this.WriteError(string.Format("importing {0} with name '{1}' : {2}", entityType, entityName, err.Message));
            }

            /// <summary>
            /// Used by the removal passes, which know only the id of the record being deleted.
            /// </summary>
            internal void WriteError(string entityType, Guid entityId, Exception err)
            {
                this.WriteError(string.Format("importing {0} with id '{1}' : {2}", entityType, entityId, err.Message));
            }

            #endregion WriteError

            #region WriteInfo

            internal void WriteInfo(string infoMessage)
            {
                this.Infos.Add(infoMessage);
            }

            /// <summary>
            /// Id-based form used when a filter or user is marked for removal.
            /// </summary>
            internal void WriteInfo(string entityType, Guid entityId, string info)
            {
                this.WriteInfo(string.Format("Importing {0} with id '{1}' : {2}", entityType, entityId, info));
            }

            internal void WriteInfo(string entityType, string entityName, string info)
            {
                this.WriteInfo(string.Format("Importing {0} with name '{1}' : {2}", entityType, entityName, info));
            }

            #endregion WriteInfo
        }

        #endregion ResultLog

        #region Costructors

        /// <summary>
        /// Autofac delegate factory: ISessionManager is not among its parameters, so the container
        /// supplies it while the caller passes the services, the task, the batch size and the
        /// callback.
        /// </summary>
        public delegate FiltersAndRecipientsImportService Factory(
            IFilterService filterService,
            IUserService userService,
            ILicenseService licenseService,
            ISettingsService settingsService,
            ImportFiltersAndRecipientsTask task,
            int batchSize,
            Action<float> callbackAction
        );

        public FiltersAndRecipientsImportService(ISessionManager sessionManager, IFilterService filterService, IUserService userService, ILicenseService licenseService, ISettingsService settingsService, ImportFiltersAndRecipientsTask task, int batchSize, Action<float> callbackAction)
        {
            _sessionManager = sessionManager;
            _filterService = filterService;
            _userService = userService;
            _licenseService = licenseService;
            _settingsService = settingsService;
            _task = task;
            _batchSize = batchSize;
            _callbackAction = callbackAction;
        }

        #endregion Costructors

        #region Methods

        /// <summary>
        /// Runs the whole import and always returns a ResultLog instead of throwing; any exception
        /// that leaves the session work is caught below and its message logged. A null data object
        /// returns at once with one error and Success false.
        /// </summary>
        public ResultLog ImportData(ImportFiltersAndRecipientsData data, Guid executionId)
        {
            // Success starts false so that the early return for null data reports a failure.
            ResultLog result = new ResultLog { Success = false };
            if (data == null)
            {
                result.WriteError("no data to import");
                return result;
            }

            var task = _task;

            try
            {
                // Total used for progress fractions; a null Filters, Users or Groups list throws
                // here, and the outer catch logs the message.
                int totRecords = data.Filters.Count + data.Users.Count + data.Groups.Count;
                int recordCounter = 0;
                _sessionManager.WithSession(s =>
                    {
                        // With commit flush mode, NHibernate writes pending changes only at commit
                        // or at the explicit Flush that ExecuteBatchAction runs at the end of each
                        // import.
                        s.FlushMode = FlushMode.Commit;
                        // Runs each batch on the one session opened here, so all three imports
                        // share a single session and transaction.
                        Func<Func<ISession, bool>, bool> strategy = f => f(s);

                        try
                        {
                            // Filters and groups come before users because ImportUsers looks up
                            // filters and groups by name and must find those created in this run.
                            // Group import always passes true for both the create and the update
                            // flag.
                            ImportFilters(strategy, executionId, data.Filters, task.FilterImportCreated, task.FilterImportUpdated, task.FilterRemoveNonExistent, task.FilterRemoveNonExistentFields, result, totRecords, ref recordCounter);
                            ImportGroups(strategy, executionId, data.Groups, true, true, result, totRecords, ref recordCounter);
                            ImportUsers(strategy, executionId, data.Users, task.UserImportCreated, task.UserImportUpdated, task.UserRemoveNonExistent, task.UserRemoveNonExistentAssociations, result, ref totRecords, ref recordCounter);
                        }
                        catch (AbortException)
                        {
                            // Abort raised by CheckExecutionStatus is rethrown with a readable
                            // message; the outer catch stores that message.
                            throw new AbortException("Import task execution aborted. No data was saved.");
                        }
                        catch (Exception e)
                        {
                            // When the inner exception message contains the code 23505, a hint
                            // about name clashes between entity kinds is added.
                            if (e.InnerException != null && e.InnerException.Message.Contains("23505"))
                            {
                                result.WriteError("Tip: Please verify that there are not existing entities of a different kind (Users,Groups,..) with that same name.");
                            }
                            // The onError handlers of ExecuteBatchAction have usually logged a
                            // specific error already; the generic message is added only when
                            // nothing was logged, so the same failure is not listed twice.
                            if (result.Errors.Count == 0)
                            {
                                result.WriteError(e.Message);
                            }
                        }
                        // Any error, including those from ImportUsers validation, ends the session
                        // work with an exception so the license checks and admin check below do
                        // not run; the outer catch then logs the rollback message as well.
                        if (result.Errors.Count > 0)
                        {
                            const string rollbackMessage = "Import task execution failed. No data was saved.";
                            throw new InvalidProgramException(rollbackMessage);
                        }
                        // Limits are checked only after all imports, so a run that takes the user
                        // or developer count above the license maximum ends with a
                        // LicenseServiceException.
                        if (_licenseService.GetCurrentUsersCount() > _licenseService.MaxUsers)
                        {
                            throw new LicenseServiceException("Max Users Limit reached per active license",
                                ServiceExceptionCode.MaxUsersExceeded, _licenseService.MaxUsers);
                        }
                        if (_licenseService.GetCurrentDevelopersCount() > _licenseService.MaxDevelopers)
                        {
                            throw new LicenseServiceException("Max Developers limit reached for this license",
                                ServiceExceptionCode.MaxDevelopersExceeded, _licenseService.MaxDevelopers);
                        }
                        _userService.CheckAdminUsers(null);
                    },
                    System.Data.IsolationLevel.ReadCommitted);

                if (_callbackAction != null)
                {
                    // A value of 1 reports completion; the batches report fractions below or up to
                    // this.
                    _callbackAction(1);
                }

                result.WriteInfo("Import completed succesfully.");
            }
            catch (Exception e)
            {
                result.WriteError(e.Message);
            }

            // Set last so that errors logged by the outer catch also turn the result into a
            // failure.
            result.Success = result.Errors.Count == 0;

            return result;
        }

        #region Filters

        /// <summary>
        /// Creates or updates each filter in the data, replaces its field values, and records which
        /// task imported it. When removeNonExistent is set, filters linked to this task that are
        /// absent from the data are deleted afterwards. totRecords is a copy here, so increasing it
        /// affects only this method's progress fractions.
        /// </summary>
        private void ImportFilters(Func<Func<ISession, bool>, bool> strategy, Guid executionId, List<ImportFilter> filters, bool importCreated, bool importUpdated, bool removeNonExistent, bool removeNonExistentFields, ResultLog log, int totRecords, ref int recordCounter)
        {
            var filtersToRemove = new List<Guid>();

            if (removeNonExistent)
            {
                // Loads, in its own stateless session, the ids of all filters linked to this task
                // by an import association; each filter matched in the data is taken off this list
                // below.
                _sessionManager.WithStatelessSession(session =>
                {
                    filtersToRemove = session.Query<FilterImportAssoc>().Where(a => a.ImportTask.Id == _task.Id).Select(a => a.Filter.Id).ToList();
                    return true;
                }, System.Data.IsolationLevel.ReadCommitted);
            }

            // Later occurrences of the same name and app; the first occurrence is imported and the
            // rest are skipped. The query is deferred, so each Contains call below runs it again
            // over the whole list.
            IEnumerable<ImportFilter> duplicates = FindDuplicates(filters);

            this.ExecuteBatchAction(
                strategy,
                executionId,
                filters,
                (s, f) =>
                {
                    // Records with no name or no app name are only logged and skipped, so they
                    // never save a filter from removal.
                    if (String.IsNullOrEmpty(f.Name))
                    {
                        log.WriteInfo("FILTER", "", "skipped because the filter name is empty");
                        return;
                    }
                    if (string.IsNullOrEmpty(f.AppName))
                    {
                        log.WriteInfo("FILTER", "", "skipped because the app name is empty");
                        return;
                    }
                    // Contains compares against the deferred duplicate query; a filter that is the
                    // first of its group is not in it and goes on.
                    if (duplicates.Contains(f))
                    {
                        log.WriteInfo("FILTER", f.Name, "skipped because another filter with the same name and app exists in the import data");
                        return;
                    }

                    // App names are compared in lower case, so "Sales" in the data matches an app
                    // stored as "SALES"; a missing app throws, and onError logs it under the
                    // filter name.
                    var dbApp = s.Query<App>().FirstOrDefault(dbS => dbS.Name.ToLowerInvariant() == f.AppName.ToLowerInvariant());
                    if (dbApp == null)
                    {
                        throw new InvalidOperationException(string.Format("filter is invalid because the app '{0}' does not exist.", f.AppName));
                    }

                    Filter dbF = null;

                    // Filters are matched by app and lower-cased name, so the same name under two
                    // apps gives two separate filters.
                    IQueryable<Filter> existingFilters = s.Query<Filter>().Where(dbF2 => dbF2.App == dbApp && dbF2.Name.ToLowerInvariant() == f.Name.ToLowerInvariant());
                    dbF = existingFilters.FirstOrDefault();

                    if (dbF != null)
                    {
                        // Taken off the removal list before the flag checks, so a filter present
                        // in the data survives even when it is skipped for its flags.
                        filtersToRemove.Remove(dbF.Id);
                    }

                    // With both flags off, nothing is written for this filter, its fields are not
                    // touched, and it is still kept from removal.
                    if (!importCreated && !importUpdated)
                    {
                        log.WriteInfo("FILTER", f.Name, "skipped because importCreated and importUpdated flags are false");
                        return;
                    }
                    if (dbF != null)
                    {
                        if (!importUpdated)
                        {
                            log.WriteInfo("FILTER", f.Name, "skipped because importUpdated flag is false");
                            return;
                        }

                        dbF.Description = f.Description;
                        dbF.Enabled = f.Enabled;

                        // An existing filter that some other task created is linked to this task
                        // too, so a later run of this task with removeNonExistent can delete it.
                        var association = dbF.Imports.FirstOrDefault(ass => ass.ImportTask.Id == _task.Id);

                        if (association == null)
                        {
                            // The filter is referenced through Load by id, which gives NHibernate
                            // a reference without reading the row again.
                            var newAssociation = new FilterImportAssoc
                            {
                                ImportTask = _task,
                                Filter = s.Load<Filter>(dbF.Id)
                            };

                            s.SaveOrUpdate(newAssociation);
                        }
                        log.WriteInfo("FILTER", dbF.Name, "marked for update");
                    }
                    else
                    {
                        if (!importCreated)
                        {
                            log.WriteInfo("FILTER", f.Name, "skipped because importCreated flag is false");
                            return;
                        }

                        dbF = new Filter
                        {
                            Name = f.Name,
                            App = dbApp,
                            Description = f.Description,
                            Enabled = f.Enabled
                        };

                        // The new filter is saved before the association that points at it, and
                        // the association uses a Load reference to the task by id.
                        s.Save(dbF);

                        var association = new FilterImportAssoc
                        {
                            ImportTask = s.Load<ImportFiltersAndRecipientsTask>(_task.Id),
                            Filter = dbF
                        };

                        s.Save(association);

                        log.WriteInfo("FILTER", dbF.Name, "marked for creation");
                    }

                    DataConnection conn = null;
                    if (!string.IsNullOrEmpty(f.ConnectionName))
                    {
                        // The connection name is trimmed and compared in lower case within the
                        // same app; a name that matches nothing throws and stops the import.
                        conn = s.Query<DataConnection>().FirstOrDefault(dbConn => dbConn.App == dbApp && dbConn.Name.ToLowerInvariant() == f.ConnectionName.Trim().ToLowerInvariant());
                        if (conn == null)
                        {
                            throw new InvalidOperationException(string.Format("values can not be imported because the connection '{0}' does not exist", f.ConnectionName));
                        }
                    }

                    // Reached for both new and updated filters; conn stays null when the data
                    // names no connection, which ImportFilterFields rejects if the filter has any
                    // values.
                    ImportFilterFields(s, dbF, conn, f, removeNonExistentFields, log);
                },
                (e, filter) =>
                {
                    // A null filter comes only from the final flush in ExecuteBatchAction, which
                    // has no single record to name, so the inner exception message is used when
                    // there is one.
                    if (filter == null)
                    {
                        log.WriteError("FILTER",
                            e.InnerException != null ? e.InnerException.Message : e.Message);
                    }
                    else
                    {
                        log.WriteError("FILTER", filter.Name, e);
                    }
                },
                totRecords,
                ref recordCounter);

            if (removeNonExistent)
            {
                // Adds the ids left after the import pass, so the progress fraction covers the
                // removals too.
                totRecords += filtersToRemove.Count;

                this.ExecuteBatchAction(
                    strategy,
                    executionId,
                    filtersToRemove,
                    (s, id) =>
                    {
                        // Deletion goes through the filter service rather than the batch session.
                        _filterService.Delete(id);
                        log.WriteInfo("FILTER", id, "marked for removal");
                    },
                    (e, id) =>
                    {
                        if (id == Guid.Empty)
                        {
                            log.WriteError("FILTER", e.InnerException != null ? e.InnerException.Message : e.Message);
                        }
                        else
                        {
                            log.WriteError("FILTER", id, e);
                        }
                    },
                    totRecords,
                    ref recordCounter);
            }
        }

        private IEnumerable<ImportFilter> FindDuplicates(IEnumerable<ImportFilter> values)
        {
            // Groups by lower-cased name and app and returns every record after the first of each
            // group; for Sales/App1, sales/app1 and Sales/App2 it returns only the second one.
            // Records with a null name or app are left out here and skipped elsewhere for being
            // empty.
            return values.Where(v => v.Name != null && v.AppName != null).GroupBy(v => new { Name = v.Name.ToLowerInvariant(), AppName = v.AppName.ToLowerInvariant() }).Where(v => v.Count() > 1).SelectMany(v => v.Skip(1));
        }

        /// <summary>
        /// Brings a filter's fields in line with the import record: fields that have values get all
        /// their stored values replaced, fields named with no values are deleted or not created,
        /// and with removeNonExistentFields the fields not named at all are deleted.
        /// </summary>
        private void ImportFilterFields(ISession s, Filter dbF, DataConnection conn, ImportFilter importFilter, bool removeNonExistentFields, ResultLog log)
        {
            // Starts with every existing field id when removal is on; each field named in the data
            // is taken off, and whatever is left is deleted at the end.
            List<Guid> fieldsIdsToRemove = removeNonExistentFields ? dbF.Fields.Select(f => f.Id).ToList() : new List<Guid>();

            List<string> fieldNames = GetFilterFieldsNames(importFilter).ToList();
            // A filter can be imported without values and without a connection, but any field
            // value needs a connection to bind the field to.
            if (fieldNames.Any() && conn == null)
            {
                throw new InvalidOperationException("Connection name must not be empty");
            }

            foreach (string fieldName in fieldNames)
            {
                var textValues = GetFieldValues(importFilter.TextValues, fieldName).ToList();
                var numericValues = GetFieldValues(importFilter.NumericValues, fieldName).ToList();
                var formulaValues = GetFieldValues(importFilter.FormulaValues, fieldName).ToList();

                // A field is matched by filter, connection and lower-cased name, so the same name
                // under another connection counts as a different field.
                var field = s.Query<FilterField>().FirstOrDefault(dbField => dbField.Filter == dbF && dbField.DataConnection == conn && dbField.Name.ToLowerInvariant() == fieldName.ToLowerInvariant());

                // A field that is not stored yet is created only when it has at least one value.
                if (field == null)
                {
                    //If there are no values we do not create the field.
                    if (!textValues.Any() && !numericValues.Any() && !formulaValues.Any())
                    {
                        log.WriteInfo("FILTER FIELD", fieldName, String.Format("field of filter with name '{0}' skipped because it has no values", dbF.Name));
                        continue;
                    }

                    // QvId is the field name with an "F\" prefix, so a field named Region gets
                    // "F\Region".
                    field = new FilterField
                    {
                        Filter = dbF,
                        Name = fieldName,
                        DataConnection = conn,
                        QvId = "F\\" + fieldName,
                    };

                    s.Save(field);
                    log.WriteInfo("FILTER FIELD", fieldName, String.Format("filter with name '{0}' marked for creation", dbF.Name));
                }
                else
                {
                    // Taken off the removal list before the empty-values check, so a field named
                    // with no values is deleted just once, here.
                    fieldsIdsToRemove.Remove(field.Id);

                    // A field named in the data but with no values in any of the three lists is
                    // deleted from both the filter collection and the session.
                    if (!textValues.Any() && !numericValues.Any() && !formulaValues.Any())
                    {
                        dbF.Fields.Remove(field);
                        s.Delete(field);
                        log.WriteInfo("FILTER FIELD", field.Name, String.Format("field of filter with name '{0}' marked for removal because it has no values", dbF.Name));
                        continue;
                    }

                    IQueryable<FilterFieldValue> existingValues = s.Query<FilterFieldValue>().Where(dbFieldValue => dbFieldValue.FilterField == field);

                    // The query is read into an array before the loop, so all old values are
                    // deleted and then fully replaced by the values below.
                    foreach (FilterFieldValue item in existingValues.ToArray())
                    {
                        s.Delete(item);
                    }

                    log.WriteInfo("FILTER FIELD", fieldName, String.Format("filter with name '{0}' pruned of all field values", dbF.Name));
                }

                // The same field can receive text, numeric and formula values; each list is saved
                // with its own IsNumeric and Evaluate flags.
                ImportFieldValues(s, field, textValues, false, false, v => v, log);
                // Numbers are written with the invariant culture, so 1.5 is stored as "1.5"
                // whatever the server's culture is.
                ImportFieldValues(s, field, numericValues, false, true, d => d.ToString(NumberFormatInfo.InvariantInfo), log);
                ImportFieldValues(s, field, formulaValues, true, false, v => v, log);

                log.WriteInfo("FILTER FIELD", fieldName, String.Format("filter with name '{0}' updated with new field values", dbF.Name));
            }

            if (removeNonExistentFields)
            {
                // Each id left over belongs to a field the data did not name at all, and it is
                // loaded again by id before it is removed and deleted.
                foreach (var fieldToRemove in fieldsIdsToRemove.Select(f => s.Get<FilterField>(f)))
                {
                    dbF.Fields.Remove(fieldToRemove);
                    s.Delete(fieldToRemove);
                    log.WriteInfo("FILTER FIELD", fieldToRemove.Name, String.Format("field of filter with name '{0}' marked for removal", dbF.Name));
                }
            }
        }

        private IEnumerable<string> GetFilterFieldsNames(ImportFilter filter)
        {
            // Joins the field names of the three value lists, treating a null list as empty;
            // Distinct compares exactly, so Region and region count as two names here.
            return
                new string[]
                {
                }
                     .Concat(filter.TextValues != null ? filter.TextValues.Select(v => v.FieldName) : new List<string>())
                    .Concat(filter.NumericValues != null ? filter.NumericValues.Select(v => v.FieldName) : new List<string>())
                    .Concat(filter.FormulaValues != null ? filter.FormulaValues.Select(v => v.FieldName) : new List<string>())
                    .Distinct();
        }

        private IEnumerable<T> GetFieldValues<T>(IEnumerable<ImportFilterValue<T>> filterValues, string fieldName)
        {
            if (filterValues == null)
            {
                return new List<T>();
            }

            // Field names are matched exactly, so only values written with the same case as
            // fieldName are returned; a null FieldValues list adds nothing.
            return filterValues.Where(v => v.FieldName == fieldName).SelectMany(v => v.FieldValues ?? new List<T>());
        }

        private void ImportFieldValues<T>(ISession s, FilterField dbField, IEnumerable<T> values, bool isFormula, bool isNumeric, Func<T, string> converter, ResultLog log)
        {
            if (values == null)
            { return; }

            // Value and DisplayValue both hold the converted text; one FilterFieldValue row is
            // saved for each value, duplicates included.
            foreach (FilterFieldValue dbFv in values.Select(v => new FilterFieldValue
            {
                FilterField = dbField,
                Value = converter(v),
                DisplayValue = converter(v),
                IsNumeric = isNumeric,
                Evaluate = isFormula
            }))
            {
                s.Save(dbFv);
            }
        }

        #endregion Filters

        #region Groups

        /// <summary>
        /// Creates or updates user groups by name, changing only the description on update; groups
        /// are never deleted. ImportData passes true for both flags, so both the create and the
        /// update branch can run.
        /// </summary>
        private void ImportGroups(Func<Func<ISession, bool>, bool> strategy, Guid executionId, List<ImportGroup> groups, bool importCreated, bool importUpdated, ResultLog log, int totRecords, ref int recordCounter)
        {
            // An empty or null list logs one info line and returns before ExecuteBatchAction,
            // which would also do nothing.
            if (groups == null || !groups.Any())
            {
                log.WriteInfo("GROUP", "", "no groups to import");
                return;
            }

            IEnumerable<ImportGroup> duplicates = FindDuplicates(groups);

            this.ExecuteBatchAction(
                strategy,
                executionId,
                groups,
                (s, g) =>
                {
                    if (string.IsNullOrEmpty(g.Name))
                    {
                        log.WriteInfo("GROUP", "", "skipped because the group name is empty");
                        return;
                    }
                    // Later groups whose lower-cased name matches an earlier one are skipped; the
                    // first one is imported.
                    if (duplicates.Contains(g))
                    {
                        log.WriteInfo("GROUP", g.Name, "skipped because another group with the same name exists in the import data");
                        return;
                    }

                    UserGroup dbgroup = null;

                    // Lower-cased name comparison, so a group in the data updates a stored group
                    // that differs only in case.
                    var existingGroups = s.Query<UserGroup>().Where(dbGroup => dbGroup.Name.ToLowerInvariant() == g.Name.ToLowerInvariant());
                    dbgroup = existingGroups.FirstOrDefault();

                    if (dbgroup != null)
                    {
                        if (!importUpdated)
                        {
                            log.WriteInfo("GROUP", dbgroup.Name, "skipped because importUpdated flag is false");
                            return;
                        }

                        // An update changes only the description; the Enabled flag of an existing
                        // group stays as it is.
                        dbgroup.Description = g.Description;

                        log.WriteInfo("GROUP", dbgroup.Name, "marked for update");
                    }
                    else
                    {
                        if (!importCreated)
                        {
                            log.WriteInfo("GROUP", g.Name, "skipped because importCreated flag is false");
                            return;
                        }

                        // New groups always start enabled, whatever the data says.
                        dbgroup = new UserGroup
                        {
                            Name = g.Name,
                            Description = g.Description,
                            Enabled = true
                        };

                        s.Save(dbgroup);

                        log.WriteInfo("GROUP", dbgroup.Name, "marked for creation");
                    }
                },
                (e, group) =>
                {
                    if (group == null)
                    {
                        log.WriteError("GROUP",
                            e.InnerException != null ? e.InnerException.Message : e.Message);
                    }
                    else
                    {
                        log.WriteError("GROUP", group.Name, e);
                    }
                },
                totRecords,
                ref recordCounter);
        }

        private IEnumerable<ImportGroup> FindDuplicates(IEnumerable<ImportGroup> values)
        {
            // Returns every group after the first among those that share a lower-cased name; null
            // names are ignored here and skipped in the import for being empty.
            return values.Where(v => v.Name != null).GroupBy(v => v.Name.ToLowerInvariant()).Where(v => v.Count() > 1).SelectMany(v => v.Skip(1));
        }

        #endregion Groups

        #region Users

        /// <summary>
        /// Validates the user list, creates or updates users with their groups, filters and roles,
        /// and links each one to this task. With removeNonExistent it then deletes users linked to
        /// this task but missing from the data, provided an enabled admin who can log in remains.
        /// totRecords is passed by ref, so the removal count is added to the caller's total.
        /// </summary>
        private void ImportUsers(Func<Func<ISession, bool>, bool> strategy, Guid executionId, List<ImportUser> users, bool importCreated, bool importUpdated, bool removeNonExistent, bool removeNonExistentAssociations, ResultLog log, ref int totRecords, ref int recordCounter)
        {
            // Validation errors are logged one by one and a generic exception follows; ImportData
            // sees that errors exist and does not log this exception's message.
            var validationErrors = Validate(users);
            if (validationErrors.Any())
            {
                validationErrors.ForEach(e => log.WriteError("USER", e));
                throw new Exception("The import users list is invalid.");
            }

            var usersToRemove = new List<Guid>();

            if (removeNonExistent)
            {
                _sessionManager.WithStatelessSession(session =>
                {
                    // Soft-deleted users are left out, so they are never deleted again by this
                    // pass.
                    usersToRemove = session.Query<UserImportAssoc>().Where(a => a.ImportTask.Id == _task.Id && !a.User.Deleted).Select(a => a.User.Id).ToList();
                    return true;
                }, System.Data.IsolationLevel.ReadCommitted);
            }

            IEnumerable<ImportUser> duplicates = FindDuplicates(users);

            this.ExecuteBatchAction(
                strategy,
                executionId,
                users,
                (s, u) =>
                {
                    if (string.IsNullOrEmpty(u.Name))
                    {
                        log.WriteInfo("USER", "", "skipped because the user name is empty");
                        return;
                    }
                    // The same name in other case counts as a duplicate, and only the first user
                    // of such a group is imported.
                    if (duplicates.Contains(u))
                    {
                        log.WriteInfo("USER", u.Name, "skipped because another user with the same name exists in the import data");
                        return;
                    }

                    // Users are matched by lower-cased name, and soft-deleted users match too.
                    var dbU = s.Query<User>().FirstOrDefault(dbUser => dbUser.Name.ToLowerInvariant() == u.Name.ToLowerInvariant());
                    if (dbU != null)
                    {
                        // Taken off the removal list before the flag checks, so a user present in
                        // the data is kept even when skipped.
                        usersToRemove.Remove(dbU.Id);
                    }

                    // An existing user that is not deleted counts as an update and needs
                    // importUpdated.
                    if (dbU != null && !dbU.Deleted && !importUpdated)
                    {
                        log.WriteInfo("USER", dbU.Name, "skipped because importUpdated flag is false");
                        return;
                    }
                    // A missing user or a soft-deleted one counts as a creation and needs
                    // importCreated; a deleted user that passes is revived through the update
                    // branch below with Deleted set to false.
                    if (dbU == null || dbU.Deleted)
                    {
                        if (!importCreated)
                        {
                            log.WriteInfo("USER", u.Name, "skipped because importCreated flag is false");
                            return;
                        }
                    }

                    // The stored user is reused when found, so every field below overwrites the
                    // stored value, including the password.
                    var user = dbU ?? new User();
                    user.Company = u.Company;
                    user.Department = u.Department;
                    user.DomainAccount = u.DomainAccount;
                    user.Email = u.Email;
                    user.Enabled = u.Enabled;
                    user.JobTitle = u.JobTitle;
                    user.Locale = u.Locale;
                    user.Name = u.Name;
                    user.Nickname = u.Nickname;
                    user.Office = u.Office;
                    user.Password = u.Password;
                    user.Timezone = u.Timezone;
                    user.Title = u.Title;
                    user.Deleted = false;

                    var filters = new List<Filter>();
                    
                    if (u.FilterNames != null && u.FilterNames.Any())
                    {
                        u.FilterNames.ForEach(n =>
                        {
                            if (!string.IsNullOrEmpty(n))
                            {
                                // Filter, group and role names are looked up case-insensitively;
                                // empty names and names that match nothing are dropped without any
                                // log entry, and a filter is matched by name alone across all
                                // apps.
                                var filter = s.Query<Filter>().FirstOrDefault(f => f.Name.ToLowerInvariant() == n.ToLowerInvariant());
                                if (filter != null)
                                {
                                    filters.Add(filter);

                                }
                            }
                        });
                    };

                    var groups = new List<UserGroup>();

                    if (u.GroupNames != null && u.GroupNames.Any())
                    {
                        u.GroupNames.ForEach(n =>
                        {
                            if (!string.IsNullOrEmpty(n))
                            {
                                var group = s.Query<UserGroup>().FirstOrDefault(f => f.Name.ToLowerInvariant() == n.ToLowerInvariant());
                                if (group != null)
                                {
                                    groups.Add(group);
                                }
                            }
                        });
                    };

                    var roles = new List<Role>();

                    if (u.RoleNames != null && u.RoleNames.Any())
                    {
                        u.RoleNames.ForEach(n =>
                        {
                            if (!string.IsNullOrEmpty(n))
                            {
                                var role = s.Query<Role>().FirstOrDefault(f => f.Name.ToLowerInvariant() == n.ToLowerInvariant());
                                if (role != null)
                                {
                                    roles.Add(role);
                                }
                            }
                        });
                    };

                    // Taken for every stored user, including a soft-deleted one being revived.
                    if (dbU != null)
                    {
                        if (removeNonExistentAssociations)
                        {
                            // With removeNonExistentAssociations, the user's current roles, groups
                            // and filter links are cleared first, so afterwards the user has only
                            // what the data lists.
                            CleanUpUserCollections(dbU);
                        }

                        groups.ForEach(g => user.AddUserGroup(g));

                        filters.ForEach(f =>
                        {
                            // A filter already linked is not added twice, and new links get the
                            // next index after the existing ones, so they go at the end of the
                            // order.
                            if (user.Filters.All(fr => fr.Filter != f))
                            {
                                user.AddRecipientFilter(new FilterToRecipient { Index = user.Filters.Count, Filter = f });
                            }
                        });

                        roles.ForEach(r => user.AddRole(r));

                        // Each updated user is flagged with ChangePassword before the user service
                        // saves it.
                        user.ChangePassword = true;
                        _userService.Update(user);

                        // A user first created by another task, or by hand, gets linked to this
                        // task here, so a later removal pass of this task can reach it.
                        var association = user.Imports.FirstOrDefault(ass => ass.ImportTask.Id == _task.Id);

                        if (association == null)
                        {
                            var newAssociation = new UserImportAssoc
                            {
                                ImportTask = _task,
                                User = s.Load<User>(user.Id)
                            };

                            s.SaveOrUpdate(newAssociation);
                        }

                        log.WriteInfo("USER", user.Name, "marked for update");
                    }
                    else
                    {
                        groups.ForEach(g => user.AddUserGroup(g));

                        filters.ForEach(f =>
                        {
                            // On creation each filter link gets its position in the resolved list
                            // as Index, so the order follows the order of names in the data.
                            user.AddRecipientFilter(new FilterToRecipient { Index = filters.IndexOf(f), Filter = f });
                        });

                        roles.ForEach(r => user.AddRole(r));

                        // The user is created through the user service, and the association points
                        // at the object that Create returns.
                        dbU = _userService.Create(user);

                        var association = new UserImportAssoc
                        {
                            ImportTask = s.Load<ImportFiltersAndRecipientsTask>(_task.Id),
                            User = dbU
                        };

                        s.Save(association);

                        log.WriteInfo("USER", user.Name, "marked for creation");
                    }
                },
                (e, user) =>
                {
                    if (user == null)
                    {
                        log.WriteError("USER",
                            e.InnerException != null ? e.InnerException.Message : e.Message);
                    }
                    else
                    {
                        log.WriteError("USER", user.Name, e);
                    }
                },
                totRecords,
                ref recordCounter);

            if (removeNonExistent)
            {
                // Adds the users to delete to the shared total, so both the progress fraction and
                // the caller's count include them.
                totRecords += usersToRemove.Count;

                _sessionManager.WithStatelessSession(session =>
                {
                    if (!usersToRemove.Any())
                    {
                        return true;
                    }

                    bool authEnabled = _settingsService.Get<bool>(Settings.AuthJaldaRexEnabled);
                    // Counts the users that would stay: not in the removal list, enabled, and
                    // holding a system role with all actions and all apps. Each Where call adds
                    // its restriction to the same query.
                    var remainingAdmins = session.QueryOver<User>().WhereRestrictionOn(usr => usr.Id).Not.IsIn(usersToRemove.ToArray());
                    if (!authEnabled)
                    {
                        // When the built-in authentication is off, only remaining users with a Sid
                        // count as admins who can log in.
                        remainingAdmins.Where(usr => usr.Sid != null);
                    }

                    remainingAdmins.Where(usr => usr.Enabled).JoinQueryOver<Role>(us => us.Roles).Where(r => r.HasAllActions && r.HasAllApps && r.IsSystemRole);

                    // With no such admin left, the error is logged and the throw stops the removal
                    // before any user is deleted.
                    if (remainingAdmins.RowCount() == 0)
                    {
                        string message = "There must be at least one active user with administrative rights able to login.";
                        log.WriteError(string.Format("removing {0}: {1}", "USER", message));
                        throw new InvalidOperationException(message);
                    }

                    return true;
                }, System.Data.IsolationLevel.ReadCommitted);

                // Deletion goes through the user service; the removal list was already set down by
                // the admin check above.
                this.ExecuteBatchAction(
                    strategy,
                    executionId,
                    usersToRemove,
                    (s, id) =>
                    {
                        _userService.Delete(id);
                        log.WriteInfo("USER", id, "marked for removal");
                    },
                    (e, id) =>
                    {
                        if (id == Guid.Empty)
                        {
                            log.WriteError("USER", e.InnerException != null ? e.InnerException.Message : e.Message);
                        }
                        else
                        {
                            log.WriteError("USER", id, e);
                        }
                    },
                    totRecords,
                    ref recordCounter);
            }
        }

        private IEnumerable<ImportUser> FindDuplicates(IEnumerable<ImportUser> values)
        {
            // Returns every user after the first among those that share a lower-cased name; users
            // with a null name are skipped elsewhere for being empty.
            return values.Where(v => v.Name != null).GroupBy(v => v.Name.ToLowerInvariant()).Where(v => v.Count() > 1).SelectMany(v => v.Skip(1));
        }

        /// <summary>
        /// Validates the specified import user list.
        /// </summary>
        /// <param name="values">The users.</param>
        /// <returns>Errors or an empty list.</returns>
        private IList<string> Validate(IList<ImportUser> values)
        {
            var errors = new List<string>();

            if (values == null || ! values.Any())
            {
                return errors;
            }

            // Keeps the first user of each lower-cased name and drops empty names, so skipped
            // duplicates are not validated and not reported twice.
            values = values.Where(v => !string.IsNullOrEmpty(v.Name)).GroupBy(v => v.Name.ToLowerInvariant()).Select(v => v.First()).ToList();

            // Each missing required value gives one error listing all users that lack it, joined
            // as 'a', 'b'.
            var users = values.Where(v => string.IsNullOrEmpty(v.Email)).Select(v => v.Name).ToList();
            if (users.Any())
            {
                errors.Add(string.Format("Email must not be empty on users: '{0}'", string.Join("', '", users)));
            }
            users = values.Where(v => string.IsNullOrEmpty(v.Password)).Select(v => v.Name).ToList();
            if (users.Any())
            {
                errors.Add(string.Format("Password must not be empty on users: '{0}'", string.Join("', '", users)));
            }
            users = values.Where(v => string.IsNullOrEmpty(v.Timezone)).Select(v => v.Name).ToList();
            if (users.Any())
            {
                errors.Add(string.Format("Timezone must not be empty on users: '{0}'", string.Join("', '", users)));
            }

            // Domain accounts and emails are compared in lower case; each shared value gives one
            // error that names every user holding it.
            values.Where(v => !string.IsNullOrEmpty(v.DomainAccount)).GroupBy(v => v.DomainAccount.ToLowerInvariant()).Where(v => v.Count() > 1).ToDictionary(v => v.Key, v => string.Join("', '", v.Select(u => u.Name))).ForEach(t => errors.Add(string.Format("Duplicate Domain Account '{0}' for users: '{1}'", t.Key, t.Value)));
            values.Where(v => !string.IsNullOrEmpty(v.Email)).GroupBy(v => v.Email.ToLowerInvariant()).Where(v => v.Count() > 1).ToDictionary(v => v.Key, v => string.Join("', '", v.Select(u => u.Name))).ForEach(t => errors.Add(string.Format("Duplicate Email '{0}' for users: '{1}'", t.Key, t.Value)));

            return errors;
        }

        /// <summary>
        /// Removes the user from each of its roles and groups through the role and group methods,
        /// then clears its filter links. Lists are copied first because the removals change the
        /// collections being walked.
        /// </summary>
        private void CleanUpUserCollections(User dbUser)
        {
            List<Role> dbRoles = dbUser.Roles.ToList();
            foreach (Role dbRole in dbRoles)
            {
                dbRole.RemoveRecipient(dbUser);
            }

            List<UserGroup> dbGroups = dbUser.Groups.ToList();
            foreach (UserGroup dbGroup in dbGroups)
            {
                dbGroup.RemoveUser(dbUser);
            }

            // Filter links are cleared on the user itself, whereas roles and groups are removed
            // from the other side.
            dbUser.Filters.Clear();
        }

        #endregion Users

        #region Utilities

        /// <summary>
        /// Same batching as ExecuteBatchAction, but each batch gets its own stateless session and
        /// there is no error callback, abort check or final flush.
        /// </summary>
        private void ExecuteBatchActionWithStatelessSession<T>(IList<T> records, Action<IStatelessSession, T> action, int totRecords, ref int recordCounter)
        {
            int rem;
            // Batch count uses integer division; a _batchSize of zero throws DivideByZeroException
            // here.
            int div = Math.DivRem(records.Count, _batchSize, out rem);

            // The loop runs div + 1 times so that the remainder batch is handled as well.
            for (int j = 0; j <= div; j++)
            {
                int min = _batchSize * j;
                int max = Math.Min((_batchSize * (j + 1)), records.Count);
                int processedCount = 0;

                // Each batch's work runs inside its own WithStatelessSession call.
                _sessionManager.WithStatelessSession(session =>
                {
                    for (int i = min; i < max; i++)
                    {
                        action(session, records[i]);
                        processedCount++;
                    }

                    return true;
                },
                    System.Data.IsolationLevel.ReadCommitted);

                recordCounter += processedCount;
                if (_callbackAction != null)
                {
                    _callbackAction((float)recordCounter / totRecords);
                }
            }
        }

        /// <summary>
        /// Runs action for every record in batches of _batchSize on the session that strategy
        /// gives. On the first failing record it calls onError and rethrows, which ends the whole
        /// import. Between records it checks for an abort, after each batch it reports progress,
        /// and at the end it flushes and clears the session.
        /// </summary>
        private void ExecuteBatchAction<T>(Func<Func<ISession, bool>, bool> strategy, Guid executionId, IList<T> records, Action<ISession, T> action, Action<Exception, T> onError, int totRecords, ref int recordCounter)
        {
            // A null or empty list returns at once, without progress reports and without the final
            // flush.
            if (records == null || !records.Any())
            {
                return;
            }

            int rem;
            int div = Math.DivRem(records.Count, _batchSize, out rem);

            // With 250 records and a batch size of 100, div is 2 and the batches cover 0-99,
            // 100-199 and 200-249. With 200 records the third pass has min equal to max, processes
            // nothing, and still reports progress.
            for (int j = 0; j <= div; j++)
            {
                int min = _batchSize * j;
                int max = Math.Min((_batchSize * (j + 1)), records.Count);
                int processedCount = 0;

                strategy(s =>
                {
                    for (int i = min; i < max; i++)
                    {
                        try
                        {
                            // onError gets the failing record so the handler can log it by name or
                            // id; the rethrow ends the batch, and the rest of the records are not
                            // processed.
                            action(s, records[i]);
                        }
                        catch (Exception e)
                        {
                            onError(e, records[i]);
                            throw;
                        }
                        processedCount++;
                        // Runs after each successful record, so an abort request is noticed within
                        // one record's work.
                        this.CheckExecutionStatus(s, executionId);
                    }

                    return true;
                });

                // processedCount counts only the records finished in this batch; the fraction is
                // the running count over totRecords, for example 150 of 300 gives 0.5.
                recordCounter += processedCount;
                if (_callbackAction != null)
                {
                    _callbackAction((float)recordCounter / totRecords);
                }
            }

            //flush at the end
            strategy(s =>
            {
                try
                {
                    // Writes every change made in the batches, then clears the session so that the
                    // next import step starts with an empty first-level cache.
                    s.Flush();
                    s.Clear();
                    return true;
                }
                catch (Exception e)
                {
                    // default(T) is null for record objects and Guid.Empty for id lists, which is
                    // what the onError handlers test for to tell a flush failure from a record
                    // failure.
                    onError(e, default(T));
                    throw;
                }
            });
        }

        private void CheckExecutionStatus(ISession s, Guid executionId)
        {
            // Evicting the cached execution and loading it again makes NHibernate read the row
            // anew, so a status set by another process is seen.
            s.Evict(s.Get<TaskExecution>(executionId));
            var execution = s.Get<TaskExecution>(executionId);
            if (execution == null)
            {
                return;
            }

            // Throws outside the action's try block, so onError is not called and the
            // AbortException reaches ImportData directly.
            if (execution.Status == TaskExecution.TaskExecutionStatus.Aborting || execution.Status == TaskExecution.TaskExecutionStatus.Aborted)
            {
                throw new AbortException(null);
            }
        }

        #endregion Utilities

        #endregion Methods

        /// <summary>
        /// Records per batch in ExecuteBatchAction and ExecuteBatchActionWithStatelessSession; it
        /// is also the divisor for the batch count.
        /// </summary>
        private readonly int _batchSize;

        /// <summary>
        /// Gets progress as a fraction of totRecords after each batch and 1 on success; it may be
        /// null, and every call site checks for that.
        /// </summary>
        private readonly Action<float> _callbackAction;

        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// The task whose flags ImportData reads and whose id ties filters and users to it through
        /// import associations.
        /// </summary>
        private readonly ImportFiltersAndRecipientsTask _task;

        private readonly IFilterService _filterService;

        private readonly IUserService _userService;

        private readonly ILicenseService _licenseService;

        private readonly ISettingsService _settingsService;
    }
}
