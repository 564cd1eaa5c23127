/*
 * Builds NHibernate session factories for a PostgreSQL database and, depending on a requested
 * action, creates the database, drops and regenerates its schema, updates it, or validates it
 * against the mappings. The configuration combines Fluent mappings from the model assembly, table
 * and foreign-key conventions, custom insert, update and delete listeners, raw SQL views and
 * indexes registered as auxiliary database objects, and Envers auditing rules. Existence checks
 * and database creation run as plain Npgsql commands against the "postgres" maintenance database,
 * because the target database may not exist yet. Helpers at the end turn LINQ, Criteria and
 * QueryOver queries into the SQL NHibernate would send.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using NHibernate;
using FluentNHibernate;
using FluentNHibernate.Automapping;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using FluentNHibernate.Conventions.Helpers;
using FluentNHibernate.Diagnostics;
using Npgsql;
using Garvovex.JaldaRex.Repo.Mappings;
using ConnectionProvider = NHibernate.Connection.ConnectionProvider;
using NHibernate.Cfg;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Driver;
using NHibernate.Envers;
using NHibernate.Impl;
using NHibernate.Linq;
using NHibernate.Mapping;
using NHibernate.Tool.hbm2ddl;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Configuration = NHibernate.Cfg.Configuration;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public class NHibernateUtils
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(NHibernateUtils));
        /// <summary>
        /// Appended to every connection string this class builds, so each of them gets the same
        /// timeouts and a pool of 10 to 30 connections. The leading semicolon lets it follow a
        /// string that does not end in one.
        /// </summary>
        private const string ExtraConnectionParameters = ";Timeout=1024;CommandTimeout=1024;Pooling=true;" +
                                                         "MinPoolSize=10;MaxPoolSize=30;"; //default vals +additional
        /// <summary>
        /// Convenience overload that only opens an existing database: it uses DbAction.None and
        /// discards the configuration and the new-database flag, so it returns null when the
        /// database is missing.
        /// </summary>
        public static ISessionFactory CreateNHibernateSessionFactory(string host, int port, string username, string password,
            string database)
        {
            Configuration configuration;
            bool isNewDb;
            return CreateNHibernateSessionFactory(host, port, username, password, database, DbAction.None, out configuration, out isNewDb);
        }

        /// <summary>
        /// Builds the full configuration from connection details and hands it back through the out
        /// parameter, so callers can reuse it later, for example with RegenerateDb.
        /// </summary>
        public static ISessionFactory CreateNHibernateSessionFactory(string host, int port, string username, string password,
            string database, DbAction dbAction, out Configuration configuration, out bool isNewDb)
        {
            IPersistenceConfigurer sqlConfigurer = CreatePostgreSqlConfigurer(host, port, username, password, database);
            configuration = CreateFactoryFromSqlConfiguration(sqlConfigurer);
            var props = configuration.Properties;
            // The Fluent connection string carries only host, port, database and credentials. The
            // pooling and timeout settings are added here, after the configuration is built, so
            // the factory's connections use them too.
            props["connection.connection_string"] = props["connection.connection_string"] + ExtraConnectionParameters;

            return CreateNHibernateSessionFactory(host, port, username, password, database, dbAction, configuration, out isNewDb);
        }

        /// <summary>
        /// Decides what to do from two inputs: whether the database already exists and which
        /// DbAction was requested. The result can be null, either for DbAction.None on a missing
        /// database or for an unknown action.
        /// </summary>
        public static ISessionFactory CreateNHibernateSessionFactory(string host, int port, string username, string password,
            string database, DbAction dbAction, Configuration configuration, out bool isNewDb)
        {
            isNewDb = false; //assume none to be on the safe side.
            try
            {
                // Any failure in this check, such as an unreachable server, is logged. With
                // DbAction.None the code then goes on as if the database existed and tries to
                // build a factory. Every other action rethrows, so it cannot create or drop
                // anything based on an unknown state.
                isNewDb = !DatabaseExists(host, port, username, password, database);
            }
            catch (Exception e)
            {
                _log.Error($"The database {database} could not be queried.", e);
                if (dbAction != DbAction.None)
                    throw;
            }
            switch (dbAction)
            {
                case DbAction.None:
                    return isNewDb ? null : configuration.BuildSessionFactory();

                case DbAction.Update:
                case DbAction.Regenerate:
                    // A fresh database has no tables to drop, so the drop step only runs for
                    // Regenerate on a database that already existed; Update on an existing
                    // database only updates the schema below.
                    if (isNewDb)
                    {
                        CreateNewDb(host, port, username, password, database);
                    }
                    else if (dbAction == DbAction.Regenerate)
                    {
                        CleanUp(configuration);
                    }
                    var sessionFactory = configuration.BuildSessionFactory();
                    // Only Update on an existing database keeps its data, through an incremental
                    // SchemaUpdate that runs against the database without printing the script.
                    // Every other path here, such as Update on a new database or Regenerate in
                    // either state, exports the full schema.
                    if (dbAction == DbAction.Update && !isNewDb)
                        new SchemaUpdate(configuration).Execute(false, true);
                    else
                        GenerateNewSchema(configuration, sessionFactory);
                    return sessionFactory;

                case DbAction.ValidateSchema:
                    // A missing database is created with its schema from the mappings; an existing
                    // one must already match them.
                    if (isNewDb)
                    {
                        CreateNewDb(host, port, username, password, database);
                        var newDbFactory = configuration.BuildSessionFactory();
                        GenerateNewSchema(configuration, newDbFactory);
                        return newDbFactory;
                    }
                    // Validate throws when tables or columns differ from the mappings, so an
                    // out-of-date database stops startup here instead of failing later in queries.
                    new SchemaValidator(configuration).Validate();
                    return configuration.BuildSessionFactory();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Connects to the "postgres" maintenance database rather than the target, so the check
        /// works even when the target does not exist. The name is passed as a parameter, and null
        /// is sent as DBNull.
        /// </summary>
        public static bool DatabaseExists(string host, int port, string username, string password, string database)
        {
            string serverConn, mainDbConn; //prepare connection strings
            CreatePostgresConnectionStrings(host, port, username, password, out serverConn, out mainDbConn);
            // check if database exists
            string sql = "SELECT 1 FROM pg_database WHERE datname=@database";
            var ret = ExecuteCmd(sql, mainDbConn, c =>
            {
                c.Parameters.AddWithValue("database", (object)database ?? DBNull.Value);
                return c.ExecuteScalar();
            }) as int?;
            // ExecuteScalar returns null when pg_database has no matching row, so the cast yields
            // no value and the method returns false. A match returns 1, which gives true.
            bool exists = ret.HasValue && ret.Value > 0;
            return exists;
        }
        /// <summary>
        /// PostgreSQL does not accept a parameter for the database name in CREATE or ALTER
        /// DATABASE, so the name is spliced in through QuoteIdentifier instead. Errors, such as a
        /// database that already exists or missing privileges, come back as exceptions from Npgsql,
        /// so a return value of true only means both statements ran.
        /// </summary>
        public static bool CreateNewDb(string host, int port, string username, string password, string database)
        {
            string serverConn, mainDbConn; //prepare connection strings
            CreatePostgresConnectionStrings(host, port, username, password, out serverConn, out mainDbConn);
            //if db wasn't found....
            // create db
            string sql = $"CREATE DATABASE {QuoteIdentifier(database)};";
            // CREATE DATABASE cannot run inside the target database, so both statements use the
            // "postgres" maintenance database connection.
            ExecuteCmd(sql, mainDbConn, c => c.ExecuteNonQuery());
            // alter db
            sql = $"ALTER DATABASE {QuoteIdentifier(database)} SET timezone TO 'utc';";
            // Sets UTC as the default time zone for later sessions on the new database, so
            // timestamp conversions do not depend on the server's own setting.
            ExecuteCmd(sql, mainDbConn, c => c.ExecuteNonQuery());
            return true;
        }

        /// <summary>
        /// serverConn names no database. mainDbConn adds the maintenance database. For example,
        /// host "db" and port 5432 give "Server=db;Port=5432;User
        /// Id=…;Password=…;SslMode=Prefer;;Timeout=1024;…MaxPoolSize=30;Database = postgres;".
        /// </summary>
        public static void CreatePostgresConnectionStrings(string host, int port, string username, string password, out string serverConn, out string mainDbConn)
        {
            serverConn = $"Server={host};Port={port};" +
                                $"User Id={username};" +
                                $"Password={password};" +
                                $"SslMode=Prefer;{ExtraConnectionParameters}";
            mainDbConn = serverConn + "Database = postgres;";
        }
        /// <summary>
        /// Same format as above, but aimed at a named database, with the extra parameters placed
        /// after the Database entry.
        /// </summary>
        public static void CreatePostgresConnectionString(string host, int port, string username, string password, string database, out string dbConn)
        {
            dbConn = $"Server={host};Port={port};" +
                                $"User Id={username};" +
                                $"Password={password};" +
                                $"SslMode=Prefer;Database = {database};{ExtraConnectionParameters}";
        }
        #region Private

        /// <summary>
        /// Wraps the name in double quotes and doubles any embedded quote, so the name is read as a
        /// single identifier with its case kept. For example, sales becomes "sales", my"db becomes
        /// "my""db", and null becomes "".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        private static IPersistenceConfigurer CreatePostgreSqlConfigurer(string host, int port, string username,
            string password, string database)
        {
            // Uses the ExtendendPostgresqlDialect, read-committed transactions and outer-join
            // fetching. The connection string built here does not yet include
            // ExtraConnectionParameters.
            var sqlConfiguration = PostgreSQLConfiguration.Standard
                .ConnectionString(c => c.Host(host).Port(port).Database(database).Username(username).Password(password))
                .Dialect<ExtendendPostgresqlDialect>().IsolationLevel(IsolationLevel.ReadCommitted).UseOuterJoin();
            return sqlConfiguration;
        }

        private static Configuration CreateFactoryFromSqlConfiguration(IPersistenceConfigurer cfg)
        {
            try
            {
                // ExposeConfiguration runs ConfigureEvent while the configuration is being built,
                // so the custom listeners are in place before Envers adds its own below.
                // "thread_static" binds the current session to each thread.
                var fluentCfg = FluentNHibernate.Cfg.Fluently.Configure()
                    .CurrentSessionContext("thread_static")
                    .Database(cfg)
                    .Mappings(m => m.FluentMappings.AddFromAssemblyOf<Model.App>())
                    .Mappings(m => m.FluentMappings.Conventions.Add(new CustomTableConvention()))
                    .Mappings(m => m.FluentMappings.Conventions.Add(new CustomForeignKeyConvention()))
                    .ExposeConfiguration(ConfigureEvent)
                    .Diagnostics(x => x.Enable(false));

                var configuration =
                    fluentCfg.BuildConfiguration()
                        .SetProperty("show_sql", "false") //"true" logs sql as well, but may show passwords a well
                        .SetProperty("connection.release_mode", "on_close");

                // This view is created with the schema export and dropped with the drop script.
                // For app actions, it lists each app, user and action that share one enabled role.
                // That role must grant the app, directly or through has_all_apps, and grant the
                // action, directly or through has_all_actions. The role must also be assigned to
                // the user, either directly or through a user group.
                configuration.AddAuxiliaryDatabaseObject(new SimpleAuxiliaryDatabaseObject(
            "CREATE OR REPLACE VIEW vw_resolved_app_permission AS \r\n" +
 @" SELECT DISTINCT ""app"".id AS app_id,
    COALESCE(users.recipient_id, users_of_groups.recipient_id) AS user_id,
    ""action"".section AS action_section,
    ""action"".name AS action_name
   FROM ""app""
   LEFT JOIN role_app ON role_app.app_id = ""app"".id
   LEFT JOIN ""role"" role_1 ON role_app.role_id = role_1.id OR role_1.has_all_apps,
    ""action""
   LEFT JOIN role_action ON role_action.action_id = ""action"".id
   LEFT JOIN ""role"" role_2 ON role_action.role_id = role_2.id OR role_2.has_all_actions,
    ""role"" role_3
   JOIN role_recipient role_recipient_1 ON role_3.id = role_recipient_1.role_id
   LEFT JOIN user_group_to_usr groups ON role_recipient_1.recipient_id = groups.user_group_id
   LEFT JOIN ""usr"" users_of_groups ON users_of_groups.recipient_id = groups.user_id
   LEFT JOIN ""usr"" users ON role_recipient_1.recipient_id = users.recipient_id
  WHERE ""action"".is_app_action AND role_1.id = role_2.id AND role_2.id = role_3.id AND role_1.enabled",
                "DROP VIEW vw_resolved_app_permission") 
                );
                // Same resolution as the app view above, but for actions that are not app actions.
                // It has no app column, and the role must be enabled.
                configuration.AddAuxiliaryDatabaseObject(new SimpleAuxiliaryDatabaseObject(
                  "CREATE OR REPLACE VIEW vw_resolved_permission AS \r\n" + 
 @" SELECT DISTINCT
    COALESCE(users.recipient_id, users_of_groups.recipient_id) AS user_id,
    ""action"".section AS action_section,
    ""action"".name AS action_name
   FROM ""action""
   LEFT JOIN role_action ON role_action.action_id = ""action"".id
   LEFT JOIN ""role"" role_2 ON role_action.role_id = role_2.id OR role_2.has_all_actions,
    ""role"" role_3
   JOIN role_recipient role_recipient_1 ON role_3.id = role_recipient_1.role_id
   LEFT JOIN user_group_to_usr groups ON role_recipient_1.recipient_id = groups.user_group_id
   LEFT JOIN ""usr"" users_of_groups ON users_of_groups.recipient_id = groups.user_id
   LEFT JOIN ""usr"" users ON role_recipient_1.recipient_id = users.recipient_id
  WHERE not ""action"".is_app_action AND role_2.id = role_3.id AND role_2.enabled",
 "DROP VIEW vw_resolved_permission") 
                );
                // The index SQL lives in the mapping classes and is attached here, so schema
                // export and drop handle these indexes along with the tables.
                configuration.AddAuxiliaryDatabaseObject(new SimpleAuxiliaryDatabaseObject(PublishedReportMap.IndexesCreateSql, PublishedReportMap.IndexesDropSql));
                configuration.AddAuxiliaryDatabaseObject(new SimpleAuxiliaryDatabaseObject(TaskExecutionMap.IndexesCreateSql, TaskExecutionMap.IndexesDropSql));
                configuration.AddAuxiliaryDatabaseObject(new SimpleAuxiliaryDatabaseObject(TaskExecutionLogMap.IndexesCreateSql, TaskExecutionLogMap.IndexesDropSql));

                #region Init NH Envers Auditing
                ConfigureEnversAuditing(configuration);
                #endregion
                // Build
                return configuration;
            }
            catch (Exception e)
            {
                // The message is written to the console before rethrowing, presumably because
                // configuration can fail before logging is usable. The original exception still
                // reaches the caller unchanged.
                Console.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Runs the export on the session's own connection, creating the tables, the auxiliary
        /// views and the indexes without printing the script. The connection and the session are
        /// closed in every case.
        /// </summary>
        private static void GenerateNewSchema(Configuration configuration, ISessionFactory sessionFactory)
        {
            // Open an ADO.NET connection from the ISession:

            ISession session = sessionFactory.OpenSession();
            try
            {
                SchemaExport export = new SchemaExport(configuration); // pass it the configuration since it needs to know allot of stuff including mapping information
                export.Execute(false, true, false, session.Connection, System.IO.TextWriter.Null);
            }
            catch (Exception ex)
            {
                if (session.Transaction.IsActive)
                {
                    session.Transaction.Rollback();
                }
                // Any export failure is wrapped, with the original exception kept as the inner
                // exception.
                throw new InvalidOperationException("Could not export the testing database.", ex);
            }
            finally
            {
                session.Connection.Close();
                session.Close();
            }
        }

        /// <summary>
        /// Uses the connection string with no database, so the server picks the default database
        /// for that user.
        /// </summary>
        public static T ExecuteCmd<T>(string sql, string host, int port, string username, string password, Func<NpgsqlCommand, T> cmd)
        {
            string serverConn, mainDbConn; //prepare connection strings
            CreatePostgresConnectionStrings(host, port, username, password, out serverConn, out mainDbConn);
            return ExecuteCmd(sql, serverConn, cmd);
        }
        //returns object if cmd is ExecuteScalar
        //return int if cmd is ExecuteNonQuery
        public static T ExecuteCmd<T>(string sql, string connectionString, Func<NpgsqlCommand, T> cmd)
        {
            // open a PostgreSQL connection
            var conn = new NpgsqlConnection(connectionString);
            // The connection is closed in finally, even when the delegate throws. So the delegate
            // must finish its work before returning, because a reader returned from it would
            // belong to a closed connection.
            conn.Open();
            try
            {
                var command = new NpgsqlCommand(sql, conn);
                return cmd(command);
            }
            finally
            {
                conn.Close();
            }
        }



        /// <summary>
        /// Drops all mapped objects and then exports the schema again, which wipes the data. The
        /// configuration and the factory must describe the same mappings.
        /// </summary>
        public static bool RegenerateDb(Configuration configuration, ISessionFactory sessionFactory)
        {
            CleanUp(configuration);
            GenerateNewSchema(configuration, sessionFactory);
            return true;
        }

        /// <summary>
        /// Builds a fresh configuration only to produce the drop script. That connection string
        /// lacks ExtraConnectionParameters, because only the three-argument path adds them.
        /// </summary>
        public static bool CleanUp(string host, int port, string username, string password, string database)
        {
            IPersistenceConfigurer sqlConfigurer = CreatePostgreSqlConfigurer(host, port, username, password, database);
            Configuration configuration = CreateFactoryFromSqlConfiguration(sqlConfigurer);
            return CleanUp(configuration);
        }
        private static bool CleanUp(Configuration configuration)
        {
            // Runs the drop script against the database without printing it, removing the tables
            // and the auxiliary views and indexes registered above.
            new SchemaExport(configuration).Drop(false, true);
            return true;
        }

        /// <summary>
        /// None opens only an existing database. Update and Regenerate create a missing database.
        /// ValidateSchema creates a missing database or checks an existing one.
        /// </summary>
        public enum DbAction { None = 0, Update, Regenerate, ValidateSchema }

        #endregion
        /// <summary>
        /// Each Exclude leaves that property out of the audit tables, so changes to it create no
        /// revision. The entities listed here are the only ones Envers audits.
        /// </summary>
        public static void ConfigureEnversAuditing(Configuration config)
        {
            var auditConfiguration = new NHibernate.Envers.Configuration.Fluent.FluentConfiguration();

            auditConfiguration.Audit<App>().Exclude(a => a.DataConnections).Exclude(a => a.SmtpConfiguration).Exclude(a => a.AppTasks)
                .Exclude(a => a.Reports).Exclude(a => a.Filters).Exclude(a => a.Folders).Exclude(a => a.Conditions);

            auditConfiguration.Audit<Recipient>().Exclude(r => r.Filters);
            auditConfiguration.Audit<User>().Exclude(u => u.Filters).Exclude(u => u.EmailAddress)
                .Exclude(u => u.Imports).Exclude(u => u.OnDemandRequests).Exclude(u => u.StarredPublishedReports);
            auditConfiguration.Audit<UserGroup>();
            auditConfiguration.Audit<Role>().Exclude(r => r.Actions);

            auditConfiguration.Audit<PublishReportTask>().Exclude(t => t.Filters).Exclude(t => t.Destinations).Exclude(t => t.Conditions);
            auditConfiguration.Audit<Report>()
                .Exclude(r => r.ImportTask)
                .Exclude(r => r.Filters)
                .Exclude(r => r.EntitiesFilters)
                .Exclude(r => r.OnDemandRequests)
                .Exclude(r => r.StarredPublishedReports)
                .Exclude(r => r.IxroRaEntity)
                .Exclude(r => r.VariableSequence)
                .Exclude(r => r.CycleFields)
                .Exclude(r => r.EmptyStrategy);
            auditConfiguration.Audit<File>();
            auditConfiguration.Audit<PublishReportTaskReport>().Exclude(r => r.Conditions);
            auditConfiguration.Audit<PublishReportTaskRecipient>().Exclude(r => r.ActiveHubDestinations).Exclude(r => r.ActiveFolderDestinations);
            auditConfiguration.Audit<Task>().Exclude(u => u.TaskExecutions).Exclude(u => u.Triggers);
            auditConfiguration.Audit<AppTask>();
            auditConfiguration.Audit<PublishedReport>();

            // Registers the audit mappings and Envers event listeners on the configuration, so
            // this must run before BuildSessionFactory.
            config.IntegrateWithEnvers(auditConfiguration);
        }

        #region Experimental
        private static void ConfigureEvent(Configuration c)
        {
            var lastUpdateListener = new LastUpdateListener();
            // These arrays are assigned, not appended, so they replace any listeners already
            // registered for the pre-update, pre-insert and delete events. One LastUpdateListener
            // instance serves both insert and update.
            c.EventListeners.PreUpdateEventListeners = new NHibernate.Event.IPreUpdateEventListener[] { lastUpdateListener };
            c.EventListeners.PreInsertEventListeners = new NHibernate.Event.IPreInsertEventListener[] { lastUpdateListener };
            c.EventListeners.DeleteEventListeners = new NHibernate.Event.IDeleteEventListener[] { new DeleteListener() };
        }
        #endregion
        #region Mock ISession Query Translation
        /// <summary>
        /// Translates the LINQ expression with the session's factory and enabled filters, and
        /// returns the first translator's SQL. The query is never executed.
        /// </summary>
        public static string GetGeneratedSql(IQueryable queryable, ISession session)
        {
            var sessionImp = (NHibernate.Engine.ISessionImplementor)session;
            var nhLinqExpression = new NhLinqExpression(queryable.Expression, sessionImp.Factory);
            var translatorFactory = new NHibernate.Hql.Ast.ANTLR.ASTQueryTranslatorFactory();
#pragma warning disable 612
            // The obsolete-API warning is disabled only around this call.
            var translators = translatorFactory.CreateQueryTranslators(nhLinqExpression, null, false, sessionImp.EnabledFilters, sessionImp.Factory);
#pragma warning restore 612
            var sqlString = translators[0].SQLString;
            return sqlString;
        }
        public static string GetGeneratedSql(ICriteria criteria)
        {
            // Expects NHibernate's concrete criteria, session and factory types, so any other
            // implementation fails the cast. When the entity name maps to several classes, only
            // the first one's SQL is returned.
            var impl = (CriteriaImpl)criteria;
            var session = (SessionImpl)impl.Session;
            var factory = (SessionFactoryImpl)session.SessionFactory;
            var implementors = factory.GetImplementors(impl.EntityOrClassName);
            var loader = new NHibernate.Loader.Criteria.CriteriaLoader((NHibernate.Persister.Entity.IOuterJoinLoadable)factory.GetEntityPersister(implementors[0]), factory, impl, implementors[0], session.EnabledFilters);
            var sqlString = loader.SqlString.ToString();
            return sqlString;
        }
        public static string GetGeneratedSql(IQueryOver queryOver)
        {
            // QueryOver is built on Criteria, so its SQL comes from the underlying criteria.
            return GetGeneratedSql(queryOver.UnderlyingCriteria);
        }
        #endregion
    }
}
