/*
 * Lists the IxroRaVariable rows of one data connection, fixed at construction, that are not marked
 * as deleted from their document. It does this by replacing the base GetDataPage, so that paging,
 * sorting and filters from the caller apply only inside that restriction.
 */
using System;
using System.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Reporting.Engine.Messages;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Transform;
using Garvovex.JaldaRex.Common;
using NOrderBy = NHibernate.Criterion.Order;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Service
{
    internal class DataConnectionVariablesService : BaseCrudService<IxroRaVariable>, IDataConnectionVariablesService
    {
        private readonly Guid _connectionId;
        private readonly QueryUtils _queryUtils;

        public DataConnectionVariablesService( ISessionManager sessionManager, QueryUtils queryUtils, Guid connectionId ) : base( sessionManager, queryUtils )
        {
            _queryUtils = queryUtils;
            _connectionId = connectionId;
        }

        /// <summary>
        /// Overrides the inherited paging. The two chained Where calls join as AND: a variable must
        /// belong to _connectionId and also not be deleted. Callers of GetDataPage on this service
        /// therefore never get the unrestricted set.
        /// </summary>
        public override DataPage<IxroRaVariable> GetDataPage( int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null )
        {
            return _queryUtils.GetDataPage<IxroRaVariable, IxroRaVariable>( GetSession()
                    .QueryOver<IxroRaVariable>()
                    .Where( v => !v.DeletedFromDocument )
                    .Where( v => v.DataConnection.Id == _connectionId ), page, pageSize, sorting, filters );
        }
    }
}
