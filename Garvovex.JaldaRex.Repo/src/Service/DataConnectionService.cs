/*
 * Stores data connections through NHibernate and keeps each connection's metadata cache in step
 * with its connection string. Create, OnUpdate and OnDelete check app-level permissions, reject
 * duplicate names within an app, and manage the connection's cache file, field rows and
 * GenerateConnectionCacheTask. A reload is queued through RunGenerateCacheTask when an enabled
 * online engine exists, the app is enabled and the user may reload metadata. The reload's results
 * come back through UpdateCacheStatus, SaveCacheStream and the SaveConnection methods, which
 * change entities in the current session rather than flushing them. Per-connection sub-services
 * and trigger services are built fresh on each call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Util;
using NodaTime;
using AutoMapper;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using ConnectionString = Garvovex.Printing.ConnectionString;
using Engine.Navigator.IxroRa;
using ISession = NHibernate.ISession;
using FluentNHibernate.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    /// <summary>
    /// Extends the generic CRUD base: Create is replaced outright, while updates and deletes go
    /// through the OnUpdate and OnDelete hooks.
    /// </summary>
    public class DataConnectionService : BaseCrudService<DataConnection>, IDataConnectionService
    {
        static NPLog _log = NPLogManager.GetLogger(typeof(DataConnectionService));
        readonly IAuthorizationService _authorizationService;
        readonly IAuthenticationService _authenticationService;
        readonly FileNameResolver _fileNameResolver;
        readonly IFileService _fileService;
        readonly IDbCache<FieldValueSearchRequest> _searchRequestCache;
        readonly ITaskExecutionService _taskExecutionService;
        readonly ITemplateTreeUtils _templateTreeUtils;
        readonly IStringCipher _stringCipher;
        /// <summary>
        /// Turns a stored connection string into a typed ConnectionString; both the nsq file
        /// builder and the credential lookup in RunGenerateCacheTask use it.
        /// </summary>
        readonly Func<string, ConnectionString> _connectionStringFactory;
        readonly IIxroRaStringCipher _ixroRaStringCipher;
        readonly ConnectionUtils _connectionUtils;
        readonly QueryUtils _queryUtils;
        /// <summary>
        /// Built once in the constructor and shared by every trigger service that GetTriggerService
        /// returns.
        /// </summary>
        readonly TimeBasedTriggerPermissionFilter<GenerateConnectionCacheTask> _triggerPermissionFilter;
        readonly IDateTimeZoneProvider _tzProvider;

        public DataConnectionService(
            ISessionManager sessionManager,
            IAuthorizationService authorizationService,
            IAuthenticationService authenticationService,
            ITaskExecutionService taskExecutionService,
            QueryUtils queryUtils,
            ITemplateTreeUtils templateTreeUtils,
            FileNameResolver fileNameResolver,
            IFileService fileService,
            IDbCache<FieldValueSearchRequest> searchRequestCache,
            ICrudPermissionFilter<DataConnection> permissionFilter,
            IStringCipher stringCipher,
            Func<string, ConnectionString> connectionStringFactory,
            IIxroRaStringCipher ixroRaStringCipher,
            ConnectionUtils connectionUtils,
            QueryUtils queryUtils1,
            IDateTimeZoneProvider tzProvider)
            : base(sessionManager, queryUtils, permissionFilter)
        {
            _taskExecutionService = taskExecutionService;
            _templateTreeUtils = templateTreeUtils;
            _authorizationService = authorizationService;
            _authenticationService = authenticationService;
            _fileNameResolver = fileNameResolver;
            _fileService = fileService;
            _searchRequestCache = searchRequestCache;
            _stringCipher = stringCipher;
            _connectionStringFactory = connectionStringFactory;
            _ixroRaStringCipher = ixroRaStringCipher;
            _connectionUtils = connectionUtils;
            // The second QueryUtils argument is kept for trigger services, while the first goes to
            // the base class and reaches the sub-services as QueryUtils.
            _queryUtils = queryUtils1;
            _triggerPermissionFilter = new TimeBasedTriggerPermissionFilter<GenerateConnectionCacheTask>(
                sessionManager,
                new GenerateConnectionCacheTaskPermissionFilter(authenticationService, authorizationService));
            _tzProvider = tzProvider;
        }

        public void SaveCacheStream(Guid connectionId, Stream cacheStream)
        {
            var session = GetSession();

            // Load returns a proxy for the connection, which is first read when the file name
            // resolver uses it.
            var conn = session.Load<DataConnection>(connectionId);
            var folder = _fileNameResolver.GetQvConnectionCacheFolder(conn);
            var path = _fileNameResolver.GetQvConnectionCacheFile(conn);
            var ext = System.IO.Path.GetExtension(path);
            // The file extension is passed without its dot, so a path ending ".cache" gives
            // "cache" and a path with no extension gives null.
            var file = _fileService.SaveOrUpdate($"connection_{conn.Id:N}.cache",
                string.IsNullOrEmpty(ext) ? null : ext.Remove(0, 1), folder, path, cacheStream);
            // The new file is only attached to the tracked connection; it is written to the
            // database when the session flushes.
            conn.CacheFile = file;
        }

        public void DeleteCacheStream(Guid connectionId)
        {
            var session = GetSession();

            var conn = session.Load<DataConnection>(connectionId);
            // The timestamp is cleared even when there is no file, so GetCacheStream reports no
            // cache from now on.
            conn.LastCacheUpdate = null;

            if (conn.CacheFile != null)
            {
                var id = conn.CacheFile.Id;
                // The reference is dropped before the file is deleted, so the connection never
                // points at a removed file.
                conn.CacheFile = null;
                _fileService.Delete(id);
            }
        }

        public FileStream GetCacheStream(Guid connectionId)
        {
            var conn = Get(connectionId);
            var file = conn.CacheFile;

            // A null LastCacheUpdate means there is no valid cache, so any file left over is
            // detached and deleted before returning null.
            if (conn.LastCacheUpdate == null)
            {
                if (file != null)
                {
                    conn.CacheFile = null;
                    try
                    {
                        _fileService.Delete(file.Id);
                    }
                    catch (Exception e)
                    {
                        // A failed delete is only logged, so the caller still gets null and the
                        // file reference stays cleared.
                        _log.Warn($"Unable to delete obsolete cache file of connection {conn.Id}", e);
                    }
                }

                return null;
            }

            // A timestamp without a file is reset, so later calls go down the no-cache branch
            // above.
            if (file == null)
            {
                conn.LastCacheUpdate = null;
                return null;
            }

            // The caller owns the returned stream and must dispose it.
            return _fileService.Read(file.Id);
        }


        public void SaveConnectionFields(Guid connectionId, List<DataConnectionField> fields)
        {
            var session = GetSession();

            var conn = session.Load<DataConnection>(connectionId);

            // This replaces all fields: every existing field row is deleted and the collection is
            // emptied before the new fields are added.
            conn.Fields.ForEach(session.Delete);
            conn.Fields.Clear();

            // Flushing here sends the deletes to the database before any of the new field rows are
            // inserted.
            session.Flush();

            foreach (var field in fields)
            {
                conn.Add(field);
                // Each field and each of its values is saved explicitly; nothing here relies on
                // saving cascading from the connection.
                session.Save(field);

                foreach (var value in field.Values)
                {
                    session.Save(value);
                }
            }
        }

        public void SaveConnectionVariables(Guid connectionId, List<IxroRaVariable> variables)
        {
            var session = GetSession();

            var conn = session.Load<DataConnection>(connectionId);

            // Merges the incoming variables into the stored ones; for example, stored {A,B} and
            // incoming {B,C} update B, mark A deleted and insert C.
            IList<IxroRaVariable> dbVariables = session.Query<IxroRaVariable>()
                .Where(v => v.DataConnection.Id == connectionId)
                .ToList();

            var checkedVariables = new List<IxroRaVariable>();

            foreach (var currentVariable in dbVariables)
            {
                // Matches by ContentEquals; if two incoming entries match, only the first is
                // consumed and the other is saved as a new row.
                var dbVariable = variables.FirstOrDefault(v => v.ContentEquals(currentVariable));

                if (dbVariable != null)
                {
                    currentVariable.IsSystem = dbVariable.IsSystem;
                    currentVariable.DeletedFromDocument = false;
                    session.Update(currentVariable);
                    checkedVariables.Add(currentVariable);
                    // Removing the match from the caller's list leaves only unmatched entries in
                    // it, and those are inserted as new rows below.
                    variables.Remove(dbVariable);
                }
            }

            var unusedConnectionVariables = dbVariables.Except(checkedVariables);

            foreach (var unusedConnectionVariable in unusedConnectionVariables)
            {
                // Stored variables missing from the input are flagged rather than deleted, so
                // their rows and any references to them stay.
                unusedConnectionVariable.DeletedFromDocument = true;
                session.Update(unusedConnectionVariable);
            }

            foreach (var variable in variables)
            {
                var now = DateTime.UtcNow;
                variable.DataConnection = conn;
                variable.LastUpdate = now;
                session.Save(variable);
            }
        }

        public void SaveConnectionEntities(Guid connectionId, List<IxroRaEntity> entities)
        {
            var session = GetSession();

            var conn = session.Load<DataConnection>(connectionId);

            // Uses the same merge as for variables, but matches entities by QvId and copies Name
            // and ObjectType onto the stored row.
            var dbEntities = session.Query<IxroRaEntity>()
                .Where(e => e.DataConnection.Id == connectionId)
                .ToList();

            var checkedEntities = new List<IxroRaEntity>();

            foreach (var currentEntity in dbEntities)
            {
                var dbEntity = entities.FirstOrDefault(e => e.QvId == currentEntity.QvId);

                if (dbEntity != null)
                {
                    currentEntity.Name = dbEntity.Name;
                    currentEntity.ObjectType = dbEntity.ObjectType;
                    currentEntity.DeletedFromDocument = false;
                    session.Update(currentEntity);
                    checkedEntities.Add(currentEntity);
                    entities.Remove(dbEntity);
                }
            }

            var unusedConnectionEntities = dbEntities.Except(checkedEntities);

            foreach (var unusedConnectionEntity in unusedConnectionEntities)
            {
                unusedConnectionEntity.DeletedFromDocument = true;
                session.Update(unusedConnectionEntity);
            }

            // Entities left in the caller's list had no stored match and are saved as new rows.
            // Unlike variables, they get no LastUpdate.
            foreach (var entity in entities)
            {
                entity.DataConnection = conn;
                session.Save(entity);
            }
        }

        public void UpdateCacheStatus(Guid connectionId, DataConnection.CacheStatusEnum status, string statusDescription = null)
        {
            var session = GetSession();
            var db = session.Load<DataConnection>(connectionId);

            // Timestamps are set only on entering a state, so repeated Generated reports keep the
            // first completion time.
            if (status == DataConnection.CacheStatusEnum.Generated && 
                db.CacheStatus != DataConnection.CacheStatusEnum.Generated)
            {
                db.LastCacheUpdate = DateTime.UtcNow;
            }

            if (status == DataConnection.CacheStatusEnum.Generating &&
                db.CacheStatus != DataConnection.CacheStatusEnum.Generating)
            {
                db.LastCacheUpdateStart = DateTime.UtcNow;
            }

            db.CacheStatus = status;

            // The description is always overwritten, and the default null clears the previous one.
            db.StatusDescription = statusDescription;
        }

        DataConnection FindDuplicateDataConnection(Guid id, string name, Guid appId)
        {
            var session = GetSession();

            // The connection's own id is excluded, so renaming a connection to its current name is
            // not a duplicate.
            var db = session.QueryOver<DataConnection>()
                .Where(r => r.Name == name)
                .Where(r => r.App.Id == appId)
                .Where(r => r.Id != id)
                .SingleOrDefault();

            return db;
        }

        public override DataConnection Create(DataConnection cn)
        {
            var session = GetSession();
            // The permission check comes before the duplicate check and before anything is saved.
            _authorizationService.CheckAppPermission(cn.App.Id, ActionSection.Connection, ActionName.Create);

            if (FindDuplicateDataConnection(cn.Id, cn.Name, cn.App.Id) != null)
            {
                throw new ServiceException("Duplicate Data Connection Name",
                                            ServiceExceptionCode.DuplicateDataConnection);
            }

            // Replaces the App on the incoming object with the session's instance, so the saved
            // connection refers to the persistent app.
            cn.App = session.Get<App>(cn.App.Id);

            // The connection string is built before the base create, so it is stored with the new
            // row.
            cn.ConnectionString = BuildConnectionString.FromDataConnection(cn, _ixroRaStringCipher);
            cn = base.OnCreate(cn);

            // Every connection created here gets a cache task, which RunGenerateCacheTask
            // requires.
            var task = new GenerateConnectionCacheTask
            {
                Name = $"Cache rebuild task for connection {cn.Name}",
                App = cn.App,
                Connection = cn,
                Enabled = true
            };
            cn.CacheTask = task;
            session.Save(task);

            var onlineEnginesCount = session
                .QueryOver<Model.Engine>()
                .Where(e => e.Enabled && e.Status == EngineStatus.Online)
                .RowCount();

            // An initial reload is queued only with an enabled online engine, an enabled app and
            // reload permission; otherwise the connection stays without cache.
            if (onlineEnginesCount > 0 && cn.App.Enabled &&
                _authorizationService.HasAppPermission(cn.App.Id, ActionSection.Connection, ActionName.ReloadMetadata))
            {
                Guid id = cn.Id;
                RunGenerateCacheTask(id, false);
            }

            return cn;
        }

        public IDataConnectionFieldsService GetFieldsCacheService(Guid connectionId)
        {
            return new DataConnectionFieldsService(GetSessionManager(), QueryUtils, connectionId);
        }

        public IDataConnectionFieldValuesService GetValuesCacheService(Guid connectionId, Guid fieldId)
        {
            // Unlike the other sub-services, the field values service also gets the search request
            // cache and the task execution service.
            return new DataConnectionFieldValuesService(GetSessionManager(), _searchRequestCache, _taskExecutionService, QueryUtils, connectionId, fieldId);
        }

        public IDataConnectionVariablesService GetVariablesService(Guid connectionId)
        {
            return new DataConnectionVariablesService(GetSessionManager(), QueryUtils, connectionId);
        }

        public IDataConnectionQvEntityService GetQvEntityService(Guid connectionId)
        {
            return new DataConnectionQvEntityService(GetSessionManager(), QueryUtils, connectionId);
        }

        public IDataConnectionReportsService GetReportsService(Guid connectionId)
        {
            return new DataConnectionReportsService(GetSessionManager(), _templateTreeUtils, connectionId);
        }

        /// <summary>
        /// Throws if the connection has no cache task. The task config carries the serialized
        /// connection file and, for a IxroRa connection string, its credentials, which are
        /// null for other connection types. The connectionStringEdited flag is not read here.
        /// </summary>
        public DataConnection RunGenerateCacheTask(Guid connectionId, bool connectionStringEdited)
        {
            var conn = Get(connectionId);
            _authorizationService.CheckAppPermission(conn.App.Id, ActionSection.Connection, ActionName.ReloadMetadata);
            if (conn.CacheTask == null)
            {
                _log.Error($"Fail to reload metadata because connection {connectionId} has not a reload task associated",
                    new NPLoggingContext
                    {
                        ConnectionId = connectionId,
                        UserId = _authenticationService.GetCurrentUserId(),
                        WebEngineRequestId = _authenticationService.GetCurrentUserRequestGuid()
                    });
                throw new Exception("Connection has not a reload task associated");
            }

            // The task config carries the serialized nsq file as a byte array, built in memory.
            using (var ms = new MemoryStream())
            {
                var nsqFileBuilder = new NsqFileBuilder(_stringCipher, _connectionStringFactory);
                nsqFileBuilder.Add(conn);
                nsqFileBuilder.Write(ms);
                ms.Seek(0, SeekOrigin.Begin);

                var c = _connectionStringFactory(conn.ConnectionString);
                // Only an IxroRa connection string yields credentials; for any other type the cast
                // gives null and both config fields stay null.
                var qv = c as IxroRaConnectionString;

                var cfg = new GenerateConnectionCacheTaskConfig
                {
                    TaskId = conn.CacheTask.Id,
                    ConnectionId = connectionId,
                    Nsq = ms.ToArray(),
                    Username = qv?.Username,
                    Password = qv?.Password
                };

                var opts = new SchedulingOptions { Priority = 1000 };

                // Enqueued sets neither timestamp in UpdateCacheStatus and clears the previous
                // status description.
                UpdateCacheStatus(connectionId, DataConnection.CacheStatusEnum.Enqueued, "");

                // With LastCacheUpdate null, GetCacheStream deletes the old cache file and returns
                // null until a new generation finishes.
                conn.LastCacheUpdate = null; //needed when editing connection

                var taskExecution = _taskExecutionService.EnqueueTask(cfg, opts);
                _log.Info($"Reload metadata task {cfg.TaskId} sent to queue",
                    new NPLoggingContext
                    {
                        ConnectionId = connectionId,
                        TaskId = cfg.TaskId,
                        ExecutionId = taskExecution.Id,
                        UserId = _authenticationService.GetCurrentUserId(),
                        WebEngineRequestId = _authenticationService.GetCurrentUserRequestGuid()
                    });

                return conn;
            }
        }

        public DataConnection AbortAllReloads(Guid connectionId)
        {
            var conn = Get(connectionId);
            _authorizationService.CheckAppPermission(conn.App.Id, ActionSection.Connection, ActionName.ReloadMetadata);
            if (conn.CacheTask == null)
            {
                return conn;
            }

            // Only executions still running or waiting in the queue are killed; finished
            // executions are left alone.
            var sentMessages = conn
                .CacheTask.TaskExecutions
                .Where(te => te.Status == TaskExecution.TaskExecutionStatus.Running ||
                             te.Status == TaskExecution.TaskExecutionStatus.Enqueued);

            foreach (var task in sentMessages)
            {
                _taskExecutionService.Kill(task.Id);
            }

            _log.Debug($"Aborted all metadata reload executions for connection {conn.Id}",
                new NPLoggingContext
                {
                    ConnectionId = connectionId,
                    UserId = _authenticationService.GetCurrentUserId(),
                    WebEngineRequestId = _authenticationService.GetCurrentUserRequestGuid()
                });

            return conn;
        }

        void UpdateIxroRaConnectionCredentials(IxroRaConnection qvConn, IxroRaConnectionType type, DataConnection dbConn)
        {
            // When the submitted connection uses connection-level authentication and
            // ChangePassword is false, no new password was entered, so the stored one is copied
            // back.
            var passwordHasBeenChanged = qvConn != null && qvConn.HasAuthentication == IxroRaAutheticationType.Connection &&
                                           !qvConn.ChangePassword;

            if (passwordHasBeenChanged)
            {
                var cs = _connectionUtils.GetIxroRaConnectionString(dbConn, type);

                // The stored password is reused only if the stored connection string also uses
                // connection-level authentication; otherwise qvConn keeps whatever it carried.
                var shouldUpdatePassword = cs != null && cs.HasAuthentication() == IxroRaAutheticationType.Connection;

                if (shouldUpdatePassword)
                {
                    qvConn.Password = cs.Password;
                }
            }
        }

        protected override bool OnUpdate(DataConnection newConn)
        {
            var session = GetSession();
            // The stored connection is loaded so that only chosen properties are copied from the
            // submitted object.
            var conn = session.Get<DataConnection>(newConn.Id);

            if (FindDuplicateDataConnection(newConn.Id, newConn.Name, newConn.App.Id) != null)
            {
                throw new ServiceException("Duplicate Data Connection Name",
                                            ServiceExceptionCode.DuplicateDataConnection);
            }

            conn.Name = newConn.Name;
            conn.Description = newConn.Description;
            conn.ApplyUserSessionAccess = newConn.ApplyUserSessionAccess;
            // The cache task's name is kept in step with the connection's name.
            conn.CacheTask.Name = $"Cache rebuild task for connection {newConn.Name}";

            // Credentials must be restored before the string is rebuilt below, so an unchanged
            // password gives an equal string and triggers no reload.
            UpdateIxroRaConnectionCredentials(newConn.IxroRaLocalConnection, IxroRaConnectionType.Local, conn);
            UpdateIxroRaConnectionCredentials(newConn.IxroRaServerConnection, IxroRaConnectionType.Server, conn);

            //update the conn string 
            newConn.ConnectionString = BuildConnectionString.FromDataConnection(newConn, _ixroRaStringCipher);

            // Any change to the connection string invalidates the cache: the timestamp and file
            // are cleared, field rows are deleted and the status is reset.
            if (conn.ConnectionString != newConn.ConnectionString)
            {
                conn.LastCacheUpdate = null;
                conn.ConnectionString = newConn.ConnectionString;

                if (conn.CacheFile != null)
                {
                    var id = conn.CacheFile.Id;
                    conn.CacheFile = null;
                    _fileService.Delete(id);
                }

                conn.Fields.ForEach(session.Delete);
                conn.ConnectionStatus = DataConnection.DataConnectionStatus.Unknown;
                conn.LastCacheUpdate = null;
                conn.StatusDescription = "";

                var onlineEnginesCount = session
                    .QueryOver<Model.Engine>()
                    .Where(e => e.Enabled && e.Status == EngineStatus.Online)
                    .RowCount();

                if (onlineEnginesCount > 0 && conn.App.Enabled &&
                    _authorizationService.HasAppPermission(conn.App.Id, ActionSection.Connection, ActionName.ReloadMetadata))
                {
                    Guid id = conn.Id;
                    // Passes true for connectionStringEdited, and uses the same engine, app and
                    // permission checks as Create.
                    RunGenerateCacheTask(id, true);
                }
            }
            // Returns true on every path that gets here; a duplicate name throws instead.
            return true;
        }

        protected override DataConnection OnDelete(Guid id)
        {
            var session = GetSession();
            var conn = session.Get<DataConnection>(id);

            // Deleting requires the Delete permission on the connection's app.
            _authorizationService.CheckAppPermission(conn.App.Id, ActionSection.Connection, ActionName.Delete);

            var cacheTask = conn.CacheTask;
            if (cacheTask != null)
            {
                // The cache task is deleted and detached before the connection is deleted.
                session.Delete(cacheTask);
                conn.CacheTask = null;
            }

            // Reports that point at any of this connection's entities are unlinked, so deleting
            // the connection leaves no report referencing them.
            conn.QvEntities.ForEach(qvEntity =>
            {
                var reports = session.Query<Report>()
                    .Where(r => r.IxroRaEntity.Id == qvEntity.Id);
                reports.Each(r => r.IxroRaEntity = null);
            });

            // Flush writes the task deletion and the report changes. Clear then evicts all tracked
            // entities, so the connection deleted and returned is no longer tracked.
            session.Flush();
            session.Clear();

            session.Delete(conn);

            return conn;
        }

        public ITimeBasedTriggerService GetTriggerService(Guid taskId)
        {
            // Each call builds a new trigger service for the given task, using the shared
            // permission filter and the time zone provider.
            return new TimeBasedTriggerService<GenerateConnectionCacheTask>(GetSessionManager(), _queryUtils, _tzProvider, taskId, _triggerPermissionFilter);
        }
    }
}
