/*
 * Serves one page of API list data: it validates raw offset, limit, sort and app-id values, adds
 * an app-id filter when one is given, maps the filters to repository filters, calls the
 * page-producing delegate given at construction and wraps its rows and total with the requested
 * offset and limit. All of this runs as a lambda inside the HTTP helper's
 * WithSessionAndErrorHandling, so exceptions thrown by ApiParametersHelper surface inside that
 * call.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using AutoMapper;
using log4net.Core;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using System.ServiceModel;
using FluentNHibernate.Conventions;
using System.Collections;
using Garvovex.JaldaRex.WebEngine.Controllers.API;
using Garvovex.JaldaRex.WebEngine.Model.API;
using QueryFilter = Garvovex.JaldaRex.Repo.Model.QueryFilter;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    public class OnDemandPagedController<TV, TD>
    {
        private readonly HttpHelper _httpHelper;
        private readonly IMapper _mapper;
        private readonly IPagedService<TD> _service;
        private readonly ISessionManager _sessionManager;
        private NPLog _log;
        /// <summary>
        /// Produces the data page from offset, limit, sort pairs and repository filters; every list
        /// request goes through it.
        /// </summary>
        private readonly Func<int, int, IList<KeyValuePair<string, bool>>, QueryFilter[], DataPage<TD>> _action;

        public delegate OnDemandPagedController<TV, TD> ActionFactory(
            Func<int, int, IList<KeyValuePair<string, bool>>, QueryFilter[], DataPage<TD>> action);
        public delegate OnDemandPagedController<TV, TD> Factory(IPagedService<TD> service);

        /// <summary>
        /// The ApiHttpHelper is stored as the HttpHelper used for every request.
        /// </summary>
        public OnDemandPagedController(NPLog logger, ISessionManager sessionManager, IMapper mapper, Func<int, int, IList<KeyValuePair<string, bool>>, QueryFilter[], DataPage<TD>> action, ApiHttpHelper httpHelper)
        {
            _log = logger;
            _sessionManager = sessionManager;
            _mapper = mapper;
            _action = action;
            _httpHelper = httpHelper;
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

                    if (appIdFilter != null)
                    {
                        // Array.Resize allocates a new array, so the caller's array is left
                        // unchanged; the app filter always takes the last slot. Example: two
                        // filters plus an app id give three, with the app filter at index 2.
                        if (filters != null)
                            Array.Resize(ref filters, filters.Length + 1);
                        else
                            filters = new Model.QueryFilter[1];

                        filters[filters.Length - 1] = appIdFilter;
                    }

                    var convertedFilters = _mapper.Map<QueryFilter[]>(filters);

                    var res = _action(convertedOffset, convertedLimit, convertedSorting, convertedFilters);

                    // Offset and Limit echo the parsed request values, not anything from the
                    // delegate's result.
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
