/*
 * Imports office report definitions from an NSQ project document into Report entities, all inside
 * one session opened by RunInternal. Each report node under the scheduler's OfficeReports property
 * is matched to existing reports by its ID, stored as OriginalRef. The node is then used to
 * update, create or restore a soft-deleted report according to the task's ImportUpdated and
 * ImportCreated flags. The private helpers read named property children of a node through
 * GetProperty and turn missing values into defaults. When RemoveNonexistent is set, reports of
 * this task whose IDs no longer appear in the document are marked deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using NHibernate.Linq;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.Scheduler.Task
{
    [AllowedExecutionLocations(TaskLocation.Engine)]
    public class ImportReportsEngineTask : BaseEngineTask<TaskIdConfig>
    {
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(ImportReportsEngineTask));
        private readonly ISessionManager _sessionManager;

        public ImportReportsEngineTask(ISessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        public override ExecutionComputationStatus RunInternal()
        {
            _sessionManager.WithSession(session =>
            {
                var task = session.Get<ImportReportTask>(Config.TaskId);

                if (task == null)
                {
                     // A missing task row fails the execution and leaves the session callback
                     // without touching any data.
                     FailExecution(new NullReferenceException("task configuration not found"));
                    return;
                }

                XmlDocument doc;
                try
                {
                    doc = NsqUtils.OpenNsqAsXmlDocument(task.NpProjectPath);
                }
                catch (Exception)
                {
                    // Any error while opening or parsing the project is replaced with one generic
                    // failure, and nothing is imported.
                    FailExecution(new Exception("Cannot open NSQ document"));
                    return;
                }

                // Absolute XPath from the document root: each match is one TNSCOfficeReport class
                // element inside the OfficeReports property of the TNSCScheduler class.
                var sourceReportNodes = doc.DocumentElement.SelectNodes(
                    "/classes/class[@classname='TNSCScheduler']/" +
                    "properties/property[@name='OfficeReports']/class[@classname='TNSCOfficeReport']"
                );

                // Collects every ID seen in the document, including inactive reports skipped
                // below, so the removal step never soft-deletes a report that is still present in
                // the source.
                HashSet<string> reportsInSource = new HashSet<string>();
                 
                foreach (XmlNode reportNode in sourceReportNodes)
                {
                    Report report = null;

                    var originalId = GetReportId(reportNode);

                    // Nodes without an ID property cannot be matched, so they are ignored
                    // entirely, including by the removal step.
                    if (originalId == null)
                        continue;

                    reportsInSource.Add(originalId);
                    var active = GetReportActive(reportNode);

                    if (task.ImportActiveOnly && !active)
                        continue;

                    // The lookup matches OriginalRef across all reports, not only the ones
                    // imported by this task.
                    var existentReports = GetExistentReportsByOriginalId(session, originalId);

                    // Zero matches means a new report; more than one match is ambiguous, so that
                    // node is skipped without any change.
                    switch (existentReports.Count)
                    {
                        case 0:
                            report = null;
                            break;
                        case 1:
                            report = existentReports.First();
                            break;
                        default:
                            continue;
                    }

                    try
                    {
                        // Outcomes: an existing live report is updated only with ImportUpdated; a
                        // missing one is created, and a soft-deleted one revived, only with
                        // ImportCreated; a live report with ImportUpdated off is left as it is.
                        if (task.ImportUpdated && report != null && !report.Deleted)
                        {
                            ApplyProperties(report, reportNode, task);
                            session.Update(report);
                        }
                        else if (task.ImportCreated)
                        {
                            if (report == null)
                            {
                                var newReport = new Report();
                                ApplyProperties(newReport, reportNode, task);
                                session.Save(newReport);
                            }
                            else if (report.Deleted)
                            {
                                ApplyProperties(report, reportNode, task);
                                session.Update(report);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ApplyProperties may already have changed some fields before throwing, so
                        // the tracked entity is evicted to keep those partial changes from being
                        // flushed; a new report was never saved and needs no eviction.
                        if (report != null)
                            session.Evict(report);
                        continue;
                    }
                }

                if (task.RemoveNonexistent)
                {
                    var reports = session.Query<Report>()
                        .Where(r => r.ImportTask == task && !r.Deleted)
                        .ToList();

                    // What remains is this task's live reports whose OriginalRef was not in the
                    // document; they are soft-deleted by setting Deleted, not removed from the
                    // database.
                    reports.RemoveAll(r => reportsInSource.Contains(r.OriginalRef));
                    reports.ForEach(r => r.Deleted = true);

                    reports.ForEach(session.Update);
                }
            });

            return ExecutionComputationStatus.Completed;
        }

        private void ApplyProperties(Report report, XmlNode node, ImportReportTask task)
        {
            // Clearing Deleted is what revives a soft-deleted report when it is imported again.
            report.Deleted = false;
            report.App = task.App;
            report.Title = GetName(node);
            report.Description = GetProperty<string>(node, "Description", null, x => !string.IsNullOrEmpty(x) ? x : null);
            report.OriginalRef = GetReportId(node);
            report.Enabled = GetReportActive(node);
            report.ImportTask = task;

            // Upper-cased before parsing; a missing ReportType property yields null, which is
            // passed to FromString as it is.
            var reportType = GetProperty<string>(node, "ReportType", null, x => x.ToUpperInvariant());
            try
            {
                report.ReportTypeId = ReportTypeExtension.FromString(reportType);
            }
            catch (Exception)
            {
                // The parse failure is rethrown with the offending value, so the caller's catch
                // skips just this one report.
                throw new Exception($"{reportType} is an unsupported report type");
            }
        }

        private List<Report> GetExistentReportsByOriginalId(NHibernate.ISession session, string originalId)
        {
            return session.Query<Report>().Where(r => r.OriginalRef == originalId).ToList();
        }

        private string GetReportId(XmlNode node)
        {
            return GetProperty<string>(node, "ID", null, x => x);
        }

        private bool GetReportActive(XmlNode node)
        {
            // A missing Active property counts as active; a present one is true only for the text
            // "true" in any letter case, so "TRUE" is active while "1" or "yes" is not.
            return GetProperty<bool>(node, "Active", true, x => x.ToLowerInvariant().Equals("true"));
        }

        private string GetName(XmlNode node)
        {
            // Label_ wins over Name; an empty value in either counts as missing, and if both are
            // missing or empty the title is null.
            var name = GetProperty<string>(node, "Label_", null, x => !string.IsNullOrEmpty(x) ? x : null);

            return name ?? GetProperty<string>(node, "Name", null, y => !string.IsNullOrEmpty(y) ? y : null);
        }

        /// <summary>
        /// Returns defaultValue when the node has no matching property child, otherwise postFunc
        /// applied to the first match's inner text. The XPath is relative to the given report node,
        /// so only that node's own properties element is searched.
        /// </summary>
        private T GetProperty<T>(XmlNode node, string propName, T defaultValue, Func<string, T> postFunc = null)
        {
            var nodeElement = node.SelectSingleNode($"properties/property[@name='{propName}']");
            if (nodeElement == null) return defaultValue;

            return postFunc(nodeElement.InnerText);
        }
    }
}
