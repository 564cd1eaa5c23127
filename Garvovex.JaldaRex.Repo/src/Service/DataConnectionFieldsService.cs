/*
 * Pages through the fields of the one data connection given at construction, leaving out system
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Type;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class DataConnectionFieldsService : BaseCrudService<DataConnectionField>, IDataConnectionFieldsService
    {
        private readonly Guid _connectionId;

        public DataConnectionFieldsService(ISessionManager sessionManager, QueryUtils queryUtils, Guid connectionId) : base(sessionManager, queryUtils)
        {
            _connectionId = connectionId;
        }

        public override DataPage<DataConnectionField> GetDataPage(int page = 0, int pageSize = 10000, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();
            // Both conditions are set before the caller's sorting and filters are applied, so
            // callers can only narrow within this connection's non-system fields. The default page
            // size is 10000.
            var query = session.QueryOver<DataConnectionField>().Where(p => p.IsSystem == false).Where(p => p.DataConnection.Id == _connectionId);
            return QueryUtils.GetDataPage(query, page, pageSize, sorting, filters);
        }
    }
}
