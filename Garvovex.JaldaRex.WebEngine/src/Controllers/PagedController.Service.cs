using System;
using System.Collections.Generic;
using AutoMapper;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using QueryFilter = Garvovex.JaldaRex.Repo.Model.QueryFilter;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    public partial class PagedController<TV, TD>
    {
        /// <summary>Counts in rows (offset and limit); set when the controller pages a service.</summary>
        private readonly Func<int, int, IList<KeyValuePair<string, bool>>, QueryFilter[], DataPage<TD>> _listAction;

        /// <summary>
        /// Pages a service: Get counts in pages (GetDataPage), GetDataList in rows (GetDataList).
        /// </summary>
        public PagedController(NPLog logger, ISessionManager sessionManager, IMapper mapper, IPagedService<TD> service, HttpHelper httpHelper)
            : this(logger, sessionManager, mapper, service.GetDataPage, httpHelper)
        {
            _listAction = service.GetDataList;
        }
    }
}
