/*
 * Exposes two paged read paths over a page-producing delegate. Get takes a one-based page number
 * and a single sort field, while GetDataList takes offset, limit, a comma-separated sort list, an
 * optional app id and filters, all checked by ApiParametersHelper. Both map view filters to
 * repository filters through AutoMapper and run inside the HTTP helper's
 * WithSessionAndErrorHandling. ApiPagedController only forwards its constructor arguments, taking
 * an ApiHttpHelper as its HTTP helper.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.ServiceModel;
using AutoMapper;
using FluentNHibernate.Conventions;
using log4net.Core;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Controllers.API;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using QueryFilter = Garvovex.JaldaRex.Repo.Model.QueryFilter;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    public partial class PagedController<TV, TD>
    {
        private readonly HttpHelper _httpHelper;
        private readonly IMapper _mapper;
        private readonly IPagedService<TD> _service;
        private readonly ISessionManager _sessionManager;
        private NPLog _log;
        /// <summary>
        /// Called with offset, limit, sort pairs and repository filters to fetch a page; also the
        /// fallback for GetDataList.
        /// </summary>
        private readonly Func<int, int, IList<KeyValuePair<string, bool>>, QueryFilter[], DataPage<TD>> _action;

        public delegate PagedController<TV, TD> ActionFactory(Func<int, int, IList<KeyValuePair<string, bool>>, 
            QueryFilter[], DataPage<TD>> action);

        public delegate PagedController<TV, TD> Factory(IPagedService<TD> service);

        /// <summary>
        /// The HTTP helper given here serves both read paths, and the mapper is the one that
        /// converts view filters to repository filters.
        /// </summary>
        public PagedController(NPLog logger, ISessionManager sessionManager, IMapper mapper,
            Func<int, int, IList<KeyValuePair<string, bool>>, QueryFilter[], DataPage<TD>> action, HttpHelper httpHelper)
        {
            _log = logger;
            _sessionManager = sessionManager;
            _mapper = mapper;
            _action = action;
            _httpHelper = httpHelper;
        }

        public virtual HttpResponseMessage Get(HttpRequestMessage request, int page, int count, string orderBy,
            Model.QueryFilter[] filters = null)
        {
            return _httpHelper.WithSessionAndErrorHandling<PagedResponse<TV>, DataPage<TD>>(request, "Id not found", () =>
            {
                // Only one sort field is supported here, with no allow-list: "name" becomes (name,
                // true) and "-date" becomes (date, false); an empty or null orderBy means no
                // sorting.
                var sort = new List<KeyValuePair<string, bool>>();
                if (!string.IsNullOrEmpty(orderBy))
                {
                    if (orderBy[0].IsNotAny('+', '-')) // adding '+' sign for any orderBy field that does not have it
                    {
                        orderBy = "+" + orderBy;
                    }
                    sort.Add(new KeyValuePair<string, bool>(orderBy.Substring(1), orderBy.IndexOf('+') >= 0));
                }

                var f = _mapper.Map<QueryFilter[]>(filters);

                // page is one-based, so page 1 reaches the delegate as 0.
                var res = _action(page - 1, count, sort, f);

                return res;
            });
        }

        public virtual HttpResponseMessage GetDataList(HttpRequestMessage request, string offset, string limit, 
            string orderBy, List<string> allowedSortingValues, string appId = null, Model.QueryFilter[] filters = null)
        {
            return _httpHelper.WithSessionAndErrorHandling<ApiPagedResponse<TV>, ApiDataPage<TD>>(request, "Id not found",
                () =>
                {
                    int convertedOffset, convertedLimit;
                    Guid? convertedAppId;
                    IList<KeyValuePair<string, bool>> convertedSorting;

                    ApiParametersHelper.GetParametersInTheRightForm(offset, limit, orderBy, allowedSortingValues,
                        appId, out convertedOffset, out convertedLimit, out convertedSorting, out convertedAppId);

                    Model.QueryFilter appIdFilter = ApiParametersHelper.CreateAppFilter(convertedAppId);

                    // Array.Resize copies into a new array, leaving the caller's array as it was;
                    // the app filter is appended last.
                    if (appIdFilter != null)
                    {
                        if (filters != null)
                            Array.Resize(ref filters, filters.Length + 1);
                        else
                            filters = new Model.QueryFilter[1];

                        filters[filters.Length - 1] = appIdFilter;
                    }

                    var convertedFilters = _mapper.Map<QueryFilter[]>(filters);

                    // _listAction takes precedence when set; otherwise the same delegate as Get is
                    // used.
                    var res = (_listAction ?? _action)(convertedOffset, convertedLimit, convertedSorting, convertedFilters);

                    // Offset and Limit are the parsed request values, echoed back with the rows
                    // and total.
                    var dataPage = new ApiDataPage<TD>
                    {
                        Result = res.Result,
                        Total = res.Total,
                        Offset = convertedOffset,
                        Limit = convertedLimit
                    };
                    return dataPage;
                });
        }
    }
}

namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    internal class ApiPagedController<TV, TD> : PagedController<TV, TD>
    {
        
        public ApiPagedController(NPLog logger, ISessionManager sessionManager, IMapper mapper,
            Func<int, int, IList<KeyValuePair<string, bool>>, QueryFilter[], DataPage<TD>> action, ApiHttpHelper httpHelper) : base(logger, sessionManager, mapper, action, httpHelper)
        {
        }

        public ApiPagedController(NPLog logger, ISessionManager sessionManager, IMapper mapper,
            IPagedService<TD> service, ApiHttpHelper httpHelper) : base(logger, sessionManager, mapper, service, httpHelper)
        {
        }

    }
}
