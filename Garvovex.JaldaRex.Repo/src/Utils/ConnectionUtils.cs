/*
 * Parses a data connection's stored connection string through an injected factory, then either
 * returns its navigator name or narrows it to one of two concrete connection-string types. Each
 * method returns null when the connection has no connection string. The typed getters also return
 * null when the parsed result is not of the requested type. The string is parsed again on every
 * call and nothing is cached.
 */
using System;
using Engine.Navigator.SelneTro;
using Engine.Navigator.IxroRa;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public class ConnectionUtils
    {
        /// <summary>
        /// Turns the raw string into a ConnectionString; the runtime type it returns decides which
        /// of the typed getters give a result.
        /// </summary>
        private readonly Func<string, ConnectionString> _connectionStringFactory;

        public ConnectionUtils(Func<string, ConnectionString> connectionStringFactory)
        {
            _connectionStringFactory = connectionStringFactory;
        }

        /// <summary>
        /// Gets the navigator for a data connection.
        /// </summary>
        /// <param name="connection">A data connection.</param>
        /// <returns>A navigator name for the data connection.</returns>
        public virtual string GetNavigator(DataConnection connection)
        {
            // A null string returns before the factory is called; the connection object itself
            // must be non-null.
            if (connection.ConnectionString == null)
                return null;

            var cs = _connectionStringFactory(connection.ConnectionString);
            return cs.Navigator;
        }

        /// <summary>
        /// Gets the connection type for a data connection.
        /// </summary>
        /// <param name="connection">A data connection.</param>
        /// <returns>A navigator type for the data connection.</returns>
        public virtual IxroRaConnectionType? GetConnectionType(DataConnection connection)
        {
            if (connection.ConnectionString == null)
                return null;

            var cs = _connectionStringFactory(connection.ConnectionString);
            // Only IxroRa connection strings carry a connection type, so any other parsed type
            // yields null rather than an error.
            var qvcs = cs as IxroRaConnectionString;
            if (qvcs != null)
                return qvcs.GetConnectionType();

            return null;
        }

        public IxroRaConnectionString GetIxroRaConnectionString(DataConnection connection, IxroRaConnectionType type)
        {
            if (connection.ConnectionString == null)
                return null;

            var cs = _connectionStringFactory(connection.ConnectionString);
            var qvcs = cs as IxroRaConnectionString;
            // Both checks must pass: an IxroRa string whose connection type differs from the
            // requested type still gives null.
            if (qvcs != null && type == qvcs.GetConnectionType())
                return qvcs;

            return null;
        }

        public SelneTroConnectionString GetSelneTroConnectionString(DataConnection connection)
        {
            if (connection.ConnectionString == null)
                return null;

            var cs = _connectionStringFactory(connection.ConnectionString);
            // Because this is an as-cast, a string parsed to any other type gives null.
            return cs as SelneTroConnectionString;
        }
    }
}
