/*
 * Provides API-style CRUD endpoints for one entity type on top of CrudPagedController, using
 * string ids and mapping between view and model through AutoMapper. Listing is handed to a private
 * ApiPagedController built from the service's GetDataList. Single-item reads and writes run as
 * lambdas inside ApiHttpHelper.WithSessionErrorHandlingNoRemapping, which turns their results or
 * ApiExceptions into the response. Create and update take the API path from the caller as an
 * argument rather than from a property.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

using AutoMapper;

using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    public class ApiCrudPagedController<TV, TD> : CrudPagedController<TV, TD>
    {
        private readonly ApiPagedController<TV, TD> _listController;
        private readonly ApiHttpHelper _apiHttpHelper;

        public ApiCrudPagedController(NPLog logger, ISessionManager sessionManager, IMapper mapper, ICrudPagedService<TD> service, ApiHttpHelper httpHelper) : base(logger, sessionManager, mapper, service, httpHelper)
        {
            // The same service, logger and helper feed both the base class and this list
            // controller; only GetDataList is passed here, as a method group.
            _listController = new ApiPagedController<TV, TD>(logger, sessionManager, mapper, service.GetDataList, httpHelper);
            _apiHttpHelper = httpHelper;
        }

        #region GeneralMethods
        public HttpResponseMessage GetList(
            HttpRequestMessage request,
            string offset,
            string limit,
            string orderBy,
            List<string> allowedSortingValues,
            string appId = null,
            Garvovex.JaldaRex.WebEngine.Model.QueryFilter[] filters = null)
        {
            return _listController.GetDataList(request, offset, limit, orderBy, allowedSortingValues,appId, filters);
        }

        public HttpResponseMessage Get(HttpRequestMessage request, string id)
        {
            return _apiHttpHelper.WithSessionErrorHandlingNoRemapping(request, "Id not found", () =>
            {
                var guid = _apiHttpHelper.ConvertToGuid(id);
                var model = _service.Get(guid);

                // The model is mapped to TV here, because the NoRemapping wrapper is handed the
                // finished view.
                return Mapper.Map<TV>(model);
            }, ApiCrudOperation.Read);
        }

        public HttpResponseMessage Post(HttpRequestMessage request, string apiPath, TV entity)
        {
            return _apiHttpHelper.WithSessionErrorHandlingNoRemapping(request, "Item could not be created", () =>
            {
                if (entity == null)
                {
                    throw new ApiException(HttpStatusCode.BadRequest, "Request is malformed.");
                }

                // A null entity returns 400 before any mapping happens. A null result from Create
                // gives 500, and on success the body is the new item's identifier as read through
                // the current session.
                var d = _service.Create(Mapper.Map<TD>(entity));
                if (d == null)
                {
                    throw new ApiException(HttpStatusCode.InternalServerError, "Cannot create entity.");
                }

                return SessionManager.GetCurrentSession().GetIdentifier(d).ToString();
            }, ApiCrudOperation.Create, apiPath);
        }

        public HttpResponseMessage Put(
            HttpRequestMessage request,
            string apiPath,
            string id,
            TV entity)
        {
            return _apiHttpHelper.WithSessionErrorHandlingNoRemapping(request, "Item could not be removed", () =>
            {
                var guid = _apiHttpHelper.ConvertToGuid(id);

                // The || short-circuits, so Update is never called for a null entity. A false
                // result from Update is also reported as 400, and on success the body echoes the
                // id string.
                if (entity == null || !_service.Update(Mapper.Map<TD>(entity)))
                {
                    throw new ApiException(HttpStatusCode.BadRequest, "Request is malformed.");
                }

                return id;
            }, ApiCrudOperation.Update, apiPath);
        }

        public HttpResponseMessage Delete(HttpRequestMessage request, string id)
        {
            return _apiHttpHelper.WithSessionErrorHandlingNoRemapping(request, "Item could not be removed", () =>
            {
                var guid = _apiHttpHelper.ConvertToGuid(id);

                var result = _service.Delete(guid);
                // Only a null result gives 404; any other result puts true in the body.
                if (result == null)
                {
                    throw new ApiException(HttpStatusCode.NotFound, "Id not found.");
                }

                return true;
            }, ApiCrudOperation.Delete);
        }

        #endregion

        /// <summary>
        /// new hides the base Factory delegate, so a factory resolved for this type builds the API
        /// controller from a service.
        /// </summary>
        public new delegate ApiCrudPagedController<TV, TD> Factory(ICrudPagedService<TD> service);
    }
}
