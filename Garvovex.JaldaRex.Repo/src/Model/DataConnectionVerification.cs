/*
 * Records one check of a connection string, where the results from several engines are kept as one
 * JSON log keyed by engine id. SetLogOfEngine reads that JSON, merges the new step outcomes for
 * one engine with any stored ones, writes the JSON back in sorted order and then sets Status from
 * every engine's log. EngineLogs reads the same JSON without changing it. New instances start as
 * InProgress until a call to SetLogOfEngine sets Status again.
 */
using FluentNHibernate.Mapping;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Model {
    public class DataConnectionVerification : IHasLastUpdate {
        public enum VerificationStatus {
            InProgress = 0, Ok = 1, Warning = 2, Error = 3
        }

        public DataConnectionVerification() {
            Status = VerificationStatus.InProgress;
        }

        public virtual Guid Id { get; set; }
        public virtual string ConnectionString { get; set; }
        public virtual VerificationStatus Status { get; set; }
        public virtual string Log { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual DateTime LastUpdate { get; set; }

        /// <summary>
        /// Returns an empty dictionary instead of null when Log is unset or deserializes to
        /// nothing, so callers can index it directly.
        /// </summary>
        public virtual Dictionary<string, DiagnoseResponseMessage.EngineLog> EngineLogs() {
            var engineList = JsonConvert
                .DeserializeObject<Dictionary<string, DiagnoseResponseMessage.EngineLog>>(Log ?? "") 
                ?? new Dictionary<string, DiagnoseResponseMessage.EngineLog>();
 
            return engineList;
        }

        /// <summary>
        /// Mutates the passed-in log in place when merging, so the caller's object ends up holding
        /// the combined outcomes.
        /// </summary>
        public virtual void SetLogOfEngine(string engineId, DiagnoseResponseMessage.EngineLog logs) {
            // Deserialize JSON to Dictionary<engine name, Logs>
            var engineList = JsonConvert
                .DeserializeObject<Dictionary<string, DiagnoseResponseMessage.EngineLog>>(Log ?? "") 
                ?? new Dictionary<string, DiagnoseResponseMessage.EngineLog>();
            // If the engine has an old log, merge the logs

            if (engineList.TryGetValue(engineId, out DiagnoseResponseMessage.EngineLog logsOld) && logsOld != null) {
                // A null new log for an engine that already has a log keeps the old one rather
                // than erasing it.
                if (logs == null) {
                    logs = logsOld;
                } else {
                    // Pairs steps from the old and new logs by key, so a step present in either
                    // side is kept.
                    var mergertedLogs = logsOld.FullGroupJoin(
                        logs,
                        pl => pl.Key,
                        cl => cl.Key,
                        (step, pls, cls) => {
                            var outcomes = pls.Select(pl => pl.Value).Union(cls.Select(cl => cl.Value)).ToArray();
                            // A step succeeds only if every outcome for it, old or new, succeeded.
                            var success = outcomes.All(a => a.Success);
                            if (success) {
                                return new { step, success = true, error = default(string) };
                            }
                            // Distinct failure messages are joined with newlines, skipping a
                            // message already contained in the text so far: "timeout at host" then
                            // "timeout" gives just "timeout at host".
                            var errors = outcomes
                                .Where(a => !a.Success)
                                .Select(a => a.ErrorMessage)
                                .Distinct()
                                .Aggregate((a, b) => a.Contains(b) ? a : a + "\n" + b);
                            return new { step, success = false, error = errors };
                        }
                    ).ToArray();
                    foreach (var m in mergertedLogs) {
                        logs[m.step] = new DiagnoseResponseMessage.Outcome(m.success, m.error);
                    }
                }
            }

            // A null log can be stored here, which keeps the status below at InProgress.
            engineList[engineId] = logs;

            // Sort result logs based on engine name
            var sortedList = new SortedDictionary<string, DiagnoseResponseMessage.EngineLog>(engineList);
            
            // Serializing from the sorted copy keeps the JSON ordered by engine id regardless of
            // insertion order.
            Log = JsonConvert.SerializeObject(sortedList);
           
            // Based on the combination of logs we can set the verification `Status`
            var inProgress = engineList.Values.Any(log =>
                log == null ||
                !log.ContainsKey(DiagnoseStep.DecryptionOfPasswords) ||
                !log[DiagnoseStep.DecryptionOfPasswords].Success
            );
            // An engine counts as still running if it has no log, or its password decryption step
            // is missing or failed; this check runs first, so later branches can assume every log
            // is non-null.
            if (inProgress) {
                Status = VerificationStatus.InProgress;
                return;
            }

            var allSucceeded = !engineList.Values.Any(log =>
                log.Values.Any(outcome => !outcome.Success)
            );
            // Ok only when no engine has any failed step.
            if (allSucceeded) {
                Status = VerificationStatus.Ok;
                return;
            }

            var anyFailed = engineList.Values.Count == engineList.Values.Count(log =>
                log.Values.Any(outcome => !outcome.Success)
            );
            // Error when every engine has at least one failed step; with three engines, failures
            // in all three give Error while failures in two give Warning.
            if (anyFailed) {
                Status = VerificationStatus.Error;
                return;
            }

            Status = VerificationStatus.Warning;
        }
    }

    public class DataConnectionVerificationMap : ClassMap<DataConnectionVerification> {
        public DataConnectionVerificationMap() {
            Id(x => x.Id).GeneratedBy.Guid();

            // The enum is stored in a text column.
            Map(x => x.Status).CustomSqlType("text").Not.Nullable();
            Map(x => x.ConnectionString).CustomSqlType("text").Not.Nullable();
            Map(x => x.Log).CustomSqlType("text").Nullable();
            // The database fills Created on insert and NHibernate never writes it.
            Map(x => x.Created).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();
          
            // Unlike Created, LastUpdate gets a database default but is still written by the
            // application.
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
        }
    }
}
