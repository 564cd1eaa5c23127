/*
 * Runs connection-string diagnostics across engines and records their results. VerificationRequest
 * builds the connection string from a DataConnection, stores an in-progress
 * DataConnectionVerification seeded with one log per enabled engine, and sends a
 * DiagnoseRequestMessage through the queue. The OnResponse handler set up in the constructor later
 * writes each engine's log into that same record, found by the message's RequestId.
 * VerificationRequestStatus reads the record back. Both writers hold _updateSync, so a response is
 * not written while a request is still being set up.
 */
using log4net.Util;
using NHibernate;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Garvovex.JaldaRex.Common.Queues;
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using Engine.Navigator.IxroRa;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class ConnectionStringDiagnoserService : BaseService, IDisposable
    {
        private readonly ConnectionStringDiagnoserQueue _connectionStringDiagnoserQueue;
        private readonly IIxroRaStringCipher _ixroRaStringCipher;
        /// <summary>
        /// Shared by the response handler and VerificationRequest to serialize their writes to
        /// verification records.
        /// </summary>
        private readonly object _updateSync = new object();
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(ConnectionStringDiagnoserService));

        public ConnectionStringDiagnoserService(
            ISessionManager sessionManager
            ,
            ConnectionStringDiagnoserQueue connectionStringDiagnoserQueue,
            IIxroRaStringCipher ixroRaStringCipher)
            : base(sessionManager)
        {
            _connectionStringDiagnoserQueue = connectionStringDiagnoserQueue;
            _ixroRaStringCipher = ixroRaStringCipher;
            // The handler opens its own session with WithSession at ReadCommitted and finds the
            // record by the message's RequestId, which is the verification Id sent with the
            // request.
            _connectionStringDiagnoserQueue.OnResponse += (sender, message) =>
                {
                    Log.Debug("Received Diagnostic Response from Engine :" + JsonConvert.SerializeObject(message));
                    lock (_updateSync)
                    {
                        GetSessionManager().WithSession(
                            session =>
                                {
                                    Log.Debug("Writing Diagnostic Response from Engine :" + JsonConvert.SerializeObject(message));
                                    var dataConnectionVerificationDb = session.Get<DataConnectionVerification>(message.RequestId);
                                    var enabledEngines = GetEnabledEngines(session);
                                    // Responses from engines that are not currently enabled and
                                    // Online or Running are dropped without writing anything.
                                    var engine = enabledEngines.FirstOrDefault(e => e.Id == message.EngineId);
                                    if (engine == null) return;
                                    // The engine's Host is the key, matching the placeholder
                                    // entries written in VerificationRequest.
                                    dataConnectionVerificationDb.SetLogOfEngine(engine.Host, message.Log);
                                    Log.Debug("Written Diagnostic Data Connection Verification:" + JsonConvert.SerializeObject(dataConnectionVerificationDb));
                                    session.Merge(dataConnectionVerificationDb);
                                }, IsolationLevel.ReadCommitted);
                    }
                    
                };
            _connectionStringDiagnoserQueue.ConnectProducer();
        }

        private List<Model.Engine> GetEnabledEngines(ISession session)
        {
            // Enabled engines are those with Enabled true and Status Online or Running. The
            // request path and the response path both use this same set.
            var enabledEnginesQuery = session.QueryOver<Model.Engine>().Where(p => p.Enabled == true)
             .And(p => p.Status == EngineStatus.Online || p.Status == EngineStatus.Running);
            var enabledEngines = enabledEnginesQuery.List().ToList();
            return enabledEngines;
        }

        void IDisposable.Dispose()
        {

        }

        public Guid VerificationRequest(DataConnection cn)
        {
            var connectionString = BuildConnectionString.FromDataConnection(cn, _ixroRaStringCipher);
            lock (_updateSync)
            {
                DataConnectionVerification dataConnectionVerification = GetSessionManager().WithSession(session =>
                {
                    DataConnectionVerification verification = new DataConnectionVerification()
                    {
                        ConnectionString = connectionString,
                        Status = DataConnectionVerification.VerificationStatus.InProgress
                    };

                    // Merge returns the persistent copy carrying the Id, so its result must
                    // replace the local object. The loop below does the same.
                    verification = session.Merge(verification);

                    var enabledEngines = GetEnabledEngines(session);
                    // With no enabled engine nothing could answer, so the request fails here,
                    // before any message is sent.
                    if (enabledEngines.Count == 0)
                    {
                        throw new Exception("No Enabled Engines to perform Verification.");
                    }

                    foreach (var engine in enabledEngines)
                    {
                        // Each engine starts with a single DiagnoseStep.Any outcome marked true
                        // with an empty message. The engine's response later replaces it.
                        verification.SetLogOfEngine(engine.Host,
                            new DiagnoseResponseMessage.EngineLog
                            {
                                {
                                    DiagnoseStep.Any, new DiagnoseResponseMessage.Outcome(true, "")
                                }
                            });
                        verification = session.Merge(verification);
                    }

                    // The verification Id becomes the message's request id, which responses carry
                    // back as RequestId.
                    var requestMessage = new DiagnoseRequestMessage(verification.Id, connectionString);
                    _connectionStringDiagnoserQueue.SendRequest(requestMessage);

                    return verification;
                }, IsolationLevel.ReadCommitted);

                return dataConnectionVerification.Id;
            }
        }

        public DataConnectionVerification VerificationRequestStatus(Guid requestId)
        {
            var session = GetSession();
            // Get gives null for an unknown id, and that null is returned as is.
            var dataConnectionVerificationDb = session.Get<DataConnectionVerification>(requestId);
            return dataConnectionVerificationDb;
        }
    }
}
