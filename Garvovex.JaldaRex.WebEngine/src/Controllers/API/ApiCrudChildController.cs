/*
 * Exposes a parent's child records over the API: it lists a page of child ids for a parent, links
 * or unlinks one child, and replaces the whole child set. Each method converts string ids with
 * ApiHttpHelper.ConvertToGuid and calls the ICrudChildService inherited as _service. The method's
 * result comes from a lambda, and WithSessionErrorHandlingNoRemapping turns it into the
 * HttpResponseMessage along with a fallback message. Create, delete and update calls also pass an
 * operation kind and ApiPath, so ApiPath should be set before those endpoints are used.
 */
namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;

    using AutoMapper;

    using Model;

    using Garvovex.JaldaRex.Common.Utils;
    using Garvovex.JaldaRex.Repo.Model;
    using Garvovex.JaldaRex.Repo.Service;

    public class ApiCrudChildController<TParentView, TChildView, TParentModel, TChildModel> : CrudChildController<TParentView, TChildView, TParentModel, TChildModel>
    {
        /// <summary>
        /// Held apart from the base class's HttpHelper; every endpoint in this class goes through
        /// this helper.
        /// </summary>
        private readonly ApiHttpHelper _apiHttpHelper;
        /// <summary>
        /// Passed only with the Create, Delete and Update operations, and it stays null until a
        /// caller assigns it.
        /// </summary>
        public string ApiPath { get; set; }

        public ApiCrudChildController(
            NPLog logger,
            ISessionManager sessionManager,
            IMapper mapper,
            ICrudChildService<TParentModel, TChildModel> service,
            HttpHelper httpHelper,
            PagedController<TChildView, TChildModel>.ActionFactory actionFactory,
            ApiHttpHelper apiHttpHelper
            )
            : base(logger, sessionManager, mapper, service, httpHelper, actionFactory)
        {
            _apiHttpHelper = apiHttpHelper;
        }

        #region Generic Methods

        public HttpResponseMessage GetChildList(
            HttpRequestMessage request,
            string parentId,
            string offset,
            string limit,
            string orderBy,
            List<string> allowedSortingValues,
            Garvovex.JaldaRex.Repo.Model.QueryFilter[] filters = null)
        {
            return _apiHttpHelper.WithSessionErrorHandlingNoRemapping(request, "Parent Id Not found", () =>
            {
                var parentGuid = _apiHttpHelper.ConvertToGuid(parentId);

                // ApiParametersHelper parses offset and limit for the query. The response's Limit
                // and Offset below come from Convert.ToInt32 on the raw strings instead.
                var offsetInt = ApiParametersHelper.ConvertOffsetOrLimit(offset);
                var limitInt = ApiParametersHelper.ConvertOffsetOrLimit(limit);
                // orderBy is checked against allowedSortingValues before it reaches the service.
                var sortingParameter = ApiParametersHelper.ConvertSorting(orderBy, allowedSortingValues);

                var dataPage = _service.GetDataList(parentGuid, offsetInt, limitInt, sortingParameter, filters);
                // The page is returned as ids: Items holds dataPage.Result as an array, and
                // TotalItems carries dataPage.Total so clients can page further.
                var results = new ApiPagedResponse<Guid>
                {
                    Items = dataPage.Result.ToArray(),
                    TotalItems = dataPage.Total,
                    Limit = Convert.ToInt32(limit),
                    Offset = Convert.ToInt32(offset)
                };

                return results;
            });
        }

        #endregion

        #region Special Methods

        public HttpResponseMessage PostChildAssociation(HttpRequestMessage request, string parentId, string childId)
        {
            return _apiHttpHelper.WithSessionErrorHandlingNoRemapping(request, "Id Not found", () =>
            {
                var parentGuid = _apiHttpHelper.ConvertToGuid(parentId);
                var childGuid = _apiHttpHelper.ConvertToGuid(childId);

                var model = _service.CreateChildAssociation(parentGuid, childGuid);
                // A null from the service is not raised as an error. The body holds Guid.Empty's
                // string instead of parentId, so callers must detect failure by that value.
                return model == null ? Guid.Empty.ToString() : parentId;
            }, ApiCrudOperation.Create, ApiPath);
        }

        public HttpResponseMessage DeleteChildAssociation(
            HttpRequestMessage request,
            string parentId,
            string childId)
        {
            return _apiHttpHelper.WithSessionErrorHandlingNoRemapping(request, "Id Not found", () =>
            {
                var parentGuid = _apiHttpHelper.ConvertToGuid(parentId);
                var childGuid = _apiHttpHelper.ConvertToGuid(childId);

                var model = _service.RemoveChildAssociation(parentGuid, childGuid);
                return model == null ? Guid.Empty.ToString() : parentId;
            }, ApiCrudOperation.Delete, ApiPath);
        }

        public HttpResponseMessage Put(
            HttpRequestMessage request,
            string parentId,
            string[] childIds)
        {
            return _apiHttpHelper.WithSessionErrorHandlingNoRemapping(request, "Id Not found", () =>
            {
                var parentGuid = _apiHttpHelper.ConvertToGuid(parentId);

                // This null check comes after the parent id conversion, so ConvertToGuid handles a
                // bad parent id first. An empty array is not rejected and goes on to
                // UpdateChildren.
                if (childIds == null)
                {
                    throw new ApiException(HttpStatusCode.BadRequest, "Malformed parameters in body");
                }

                // All child ids are converted before UpdateChildren runs, so the service only ever
                // sees the finished Guid array.
                var guids = childIds.Select(childId => _apiHttpHelper.ConvertToGuid(childId)).ToArray();

                var model = _service.UpdateChildren(parentGuid, guids);
                // Unlike the association methods, a null here becomes a 404 ApiException rather
                // than a Guid.Empty body.
                if (model == null)
                {
                    throw new ApiException(HttpStatusCode.NotFound, "Id not found");
                }

                return parentId;
            }, ApiCrudOperation.Update, ApiPath);
        }
        #endregion
    }
}
