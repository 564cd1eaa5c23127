using System;

namespace Garvovex.Printing
{
    public abstract partial class ConnectionString
    {
        /// <summary>
        /// Collects the parameters of a new connection string of one navigator; GetConnectionString
        /// checks them and returns the connection string.
        /// </summary>
        public abstract class Builder
        {
            public abstract string Navigator { get; }

            public abstract string Identity { get; set; }

            public ConnectionString GetConnectionString()
            {
                return GetConnectionStringCore();
            }

            protected abstract ConnectionString GetConnectionStringCore();
        }

        /// <summary>
        /// Works on an unchecked instance of the navigator's connection string; the validating
        /// GetConnectionString(string) of the subclass builds the result from its parameters.
        /// </summary>
        public abstract class Builder<TConnectionString> : Builder
            where TConnectionString : ConnectionString
        {
            protected Builder(TConnectionString connectionString)
            {
                if (connectionString == null) throw new ArgumentNullException(nameof(connectionString));
                ConnectionString = connectionString;
            }

            protected TConnectionString ConnectionString { get; }

            public override string Navigator
            {
                get { return ConnectionString.Navigator; }
            }

            public override string Identity
            {
                get { return ConnectionString.Identity; }
                set { ConnectionString.Identity = value; }
            }

            public new TConnectionString GetConnectionString()
            {
                return GetConnectionString(ConnectionString.FormatParameters());
            }

            protected override ConnectionString GetConnectionStringCore()
            {
                return GetConnectionString();
            }

            protected abstract TConnectionString GetConnectionString(string connectionString);
        }
    }
}
