// Stands in for NHibernate.Envers: integrating the audit configuration adds a revinfo table and
// one <table>_aud table per audited entity (its key, rev, revtype and its own audited columns) to
// the schema, and event listeners that write a revision row plus the entity's state on every
// insert (revtype 0), update (1) and delete (2).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NHibernate.Engine;
using NHibernate.Envers.Configuration.Fluent;
using NHibernate.Event;
using NHibernate.Mapping;
using NHibernate.Persister.Entity;

namespace NHibernate.Envers
{
    /// <summary>
    /// Unlike NHibernate Envers, which puts all changes made in one transaction under a single
    /// revision when that transaction completes, this stub writes a new revinfo row for each
    /// audited insert, update or delete. Its table and revision SQL is also fixed PostgreSQL text
    /// rather than SQL built through the configured dialect.
    /// </summary>
    public static class ConfigurationExtensions
    {
        public static NHibernate.Cfg.Configuration IntegrateWithEnvers(this NHibernate.Cfg.Configuration configuration, FluentConfiguration auditConfiguration)
        {
            var dialect = NHibernate.Dialect.Dialect.GetDialect(configuration.Properties);
            var mapping = configuration.BuildMapping();
            var tables = new List<AuditTable>();
            // Auxiliary objects are created in the order they are added, so revinfo comes before
            // the audit tables that reference it.
            configuration.AddAuxiliaryDatabaseObject(new SimpleAuxiliaryDatabaseObject(
                "CREATE TABLE revinfo (rev serial PRIMARY KEY, revtstmp bigint)", "DROP TABLE IF EXISTS revinfo CASCADE"));
            foreach (var audited in auditConfiguration.Audited)
            {
                var persistentClass = configuration.GetClassMapping(audited.Key);
                if (persistentClass == null)
                    continue;
                var table = new AuditTable
                {
                    EntityType = audited.Key,
                    Name = dialect.QuoteForTableName(persistentClass.Table.Name + "_aud"),
                    KeyColumns = persistentClass.Key.ColumnIterator.OfType<Column>().ToList(),
                };
                foreach (var property in persistentClass.PropertyIterator)
                {
                    // Collection properties get no audit data in this stub, whereas Envers records
                    // audited collections in separate audit tables.
                    if (audited.Value.Contains(property.Name) || property.Value is NHibernate.Mapping.Collection || !(property.Value is SimpleValue))
                        continue;
                    var columns = property.ColumnIterator.OfType<Column>().ToList();
                    if (columns.Count == 0)
                        continue;
                    table.Properties.Add(property.Name);
                    table.Columns.AddRange(columns);
                }

                var columnDefinitions = table.KeyColumns.Concat(table.Columns)
                    .Select(c => c.GetQuotedName(dialect) + " " + c.GetSqlType(dialect, mapping))
                    .ToList();
                var keyNames = table.KeyColumns.Select(c => c.GetQuotedName(dialect)).ToList();
                var create = "CREATE TABLE " + table.Name + " (" +
                             string.Join(", ", columnDefinitions.Take(keyNames.Count)) +
                             ", rev integer NOT NULL REFERENCES revinfo (rev), revtype smallint" +
                             string.Concat(columnDefinitions.Skip(keyNames.Count).Select(d => ", " + d)) +
                             ", PRIMARY KEY (" + string.Join(", ", keyNames) + ", rev))";
                table.InsertSql = "INSERT INTO " + table.Name + " (" +
                                  string.Join(", ", keyNames.Concat(new[] { "rev", "revtype" }).Concat(table.Columns.Select(c => c.GetQuotedName(dialect)))) +
                                  ") VALUES (" +
                                  string.Join(", ", Enumerable.Range(0, keyNames.Count + 2 + table.Columns.Count).Select(i => "@p" + i)) + ")";
                configuration.AddAuxiliaryDatabaseObject(new SimpleAuxiliaryDatabaseObject(create, "DROP TABLE IF EXISTS " + table.Name));
                tables.Add(table);
            }

            var listener = new AuditEventListener(tables);
            var listeners = configuration.EventListeners;
            listeners.PostInsertEventListeners = listeners.PostInsertEventListeners.Concat(new IPostInsertEventListener[] { listener }).ToArray();
            listeners.PostUpdateEventListeners = listeners.PostUpdateEventListeners.Concat(new IPostUpdateEventListener[] { listener }).ToArray();
            listeners.PostDeleteEventListeners = listeners.PostDeleteEventListeners.Concat(new IPostDeleteEventListener[] { listener }).ToArray();
            return configuration;
        }
    }

    internal class AuditTable
    {
        public System.Type EntityType;
        public string Name;
        public List<Column> KeyColumns;
        public readonly List<string> Properties = new List<string>();
        public readonly List<Column> Columns = new List<Column>();
        public string InsertSql;
    }

    internal class AuditEventListener : IPostInsertEventListener, IPostUpdateEventListener, IPostDeleteEventListener
    {
        private readonly List<AuditTable> _tables;

        public AuditEventListener(List<AuditTable> tables)
        {
            _tables = tables;
        }

        public void OnPostInsert(PostInsertEvent @event) => Write(@event.Session, @event.Persister, @event.Entity, @event.Id, @event.State, 0);
        public void OnPostUpdate(PostUpdateEvent @event) => Write(@event.Session, @event.Persister, @event.Entity, @event.Id, @event.State, 1);
        public void OnPostDelete(PostDeleteEvent @event) => Write(@event.Session, @event.Persister, @event.Entity, @event.Id, @event.DeletedState, 2);

        public Task OnPostInsertAsync(PostInsertEvent @event, CancellationToken cancellationToken) { OnPostInsert(@event); return Task.CompletedTask; }
        public Task OnPostUpdateAsync(PostUpdateEvent @event, CancellationToken cancellationToken) { OnPostUpdate(@event); return Task.CompletedTask; }
        public Task OnPostDeleteAsync(PostDeleteEvent @event, CancellationToken cancellationToken) { OnPostDelete(@event); return Task.CompletedTask; }

        private void Write(IEventSource session, IEntityPersister persister, object entity, object id, object[] state, short revisionType)
        {
            var tables = _tables.Where(t => t.EntityType.IsInstanceOfType(entity)).ToList();
            if (tables.Count == 0 || state == null)
                return;

            var revision = Convert.ToInt32(Execute(session, "INSERT INTO revinfo (revtstmp) VALUES (@p0) RETURNING rev",
                c => c.Parameters[0].Value = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), 1, true));
            foreach (var table in tables)
            {
                var keySpan = table.KeyColumns.Count;
                Execute(session, table.InsertSql, c =>
                {
                    persister.IdentifierType.NullSafeSet(c, id, 0, session);
                    c.Parameters[keySpan].Value = revision;
                    c.Parameters[keySpan + 1].Value = revisionType;
                    var index = keySpan + 2;
                    foreach (var property in table.Properties)
                    {
                        var i = System.Array.IndexOf(persister.PropertyNames, property);
                        var type = persister.PropertyTypes[i];
                        type.NullSafeSet(c, state[i], index, session);
                        index += type.GetColumnSpan(session.Factory);
                    }
                }, keySpan + 2 + table.Columns.Count, false);
            }
        }

        private static object Execute(IEventSource session, string sql, Action<DbCommand> bind, int parameterCount, bool scalar)
        {
            using (var command = ((ISession)session).Connection.CreateCommand())
            {
                command.CommandText = sql;
                for (var i = 0; i < parameterCount; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "p" + i;
                    command.Parameters.Add(parameter);
                }
                ((ISession)session).Transaction.Enlist(command);
                bind(command);
                foreach (DbParameter parameter in command.Parameters)
                    if (parameter.Value == null)
                        parameter.Value = DBNull.Value;
                return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
            }
        }
    }
}
