/*
 * A generic helper, not itself a controller, that serves id-based subsets of a repository type. It
 * asks the subset service either for rows matching a list of ids or, through NotIds, for a sorted
 * and filtered page, and returns the DataPage through HttpHelper as a PagedResponse of the view
 * type. Instances come from the Factory delegate, which binds a service while the container
 * supplies the other constructor arguments.
 */
using Autofac;
using Autofac.Util;
using Garvovex.JaldaRex.WebEngine.Model;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

using AutoMapper;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    public class SubsetController<TV, TD>
    {
        private readonly HttpHelper _httpHelper;
        private readonly IMapper _mapper;
        private readonly ISubsetService<TD> _service;
        private readonly ISessionManager _sessionManager;
        private Common.Utils.NPLog _log;

        public delegate SubsetController<TV, TD> Factory(ISubsetService<TD> service);

        public SubsetController(Common.Utils.NPLog logger, ISessionManager sessionManager,
            IMapper mapper, ISubsetService<TD> service, HttpHelper httpHelper)
        {
            _log = logger;
            _sessionManager = sessionManager;
            _mapper = mapper;
            _service = service;
            _httpHelper = httpHelper;
        }

        public HttpResponseMessage GetIds(HttpRequestMessage request, Guid[] ids)
        {
            return _httpHelper.WithSessionAndErrorHandling<PagedResponse<TV>, Repo.Model.DataPage<TD>>(
                request,
                "Id not found",
                () =>
                {
                    Repo.Model.DataPage<TD> targetRows = _service.GetIds(ids);

                    return targetRows;
                }
            );
        }

        public virtual HttpResponseMessage NotIds(HttpRequestMessage request, Guid[] ids, int page, int count,
            string orderBy, QueryFilter[] filters = null)
        {
            return _httpHelper.WithSessionAndErrorHandling<PagedResponse<TV>, Repo.Model.DataPage<TD>>(
                request,
                "Id not found",
                () =>
                {
                    // orderBy
                    // initialising an empty list of orderBy
                    IList<KeyValuePair<string, bool>> orderByList = new List<KeyValuePair<string, bool>>();
                    // A missing or empty orderBy leaves the list empty. Otherwise a bare name gets
                    // a '+' prefix, the first character is dropped to form the key, and the flag
                    // is true when a '+' is present: "FirstName" gives (FirstName, true), and
                    // "-LastName" gives (LastName, false).
                    if (!string.IsNullOrEmpty(orderBy))
                    {
                        //appending top '+' e.g orderBy=+FirstName
                        if (orderBy[0].IsNotAny('+', '-'))
                        {
                            orderBy = "+" + orderBy;
                        }
                        //adding orderBy value e.g orderby=FirstName
                        orderByList.Add(new KeyValuePair<string, bool>(orderBy.Substring(1),orderBy.IndexOf('+') >= 0 ));
                    }
                    
                    // Filters are mapped to the repository QueryFilter type; null is the parameter
                    // default when the caller passes none.
                    var dbfilters = _mapper.Map<Repo.Model.QueryFilter[]>(filters);

                    // The page is lowered by one before it reaches the service, so client page 1
                    // arrives as 0.
                    Repo.Model.DataPage<TD> targetRows = _service.NotIds(ids, page - 1, count, orderByList, dbfilters);

                    return targetRows;
                }
            );
        }
    }
}
