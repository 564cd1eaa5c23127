/*
 * Extends the NHibernate PostgreSQL dialect so that Guid columns are created with the native uuid
 * type.
 */
using System;
using NHibernate.Dialect;

namespace Garvovex.JaldaRex.Repo
{
  class ExtendendPostgresqlDialect : PostgreSQLDialect
  {
    public ExtendendPostgresqlDialect()
      : base()
    {
      RegisterColumnType(System.Data.DbType.Guid, "uuid");
    }
  }
}
