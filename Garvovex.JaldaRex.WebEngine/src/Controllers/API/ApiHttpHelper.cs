/*
 * Checks and converts the inputs of API requests. Any failed check throws an ApiException with
 * status BadRequest. It also defines the data and error envelopes the API sends back. Because it
 * extends HttpHelper, the inherited session and error-handling wrappers are available alongside
 * these checks.
 */
using System;
using AutoMapper;
using System.Net;
using System.Net.Http;
using System.Linq;
using FluentNHibernate.Conventions;

using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model.API;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API {
    public class ApiHttpHelper : HttpHelper {
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(ApiHttpHelper));
        private const string LocationHeader = "Location";

        public ApiHttpHelper(ISessionManager sessionManager, IMapper mapper)
            : base(sessionManager, mapper) {
        }

        public void ThrowApiExceptionIfNull(object parameter, string message) {
            if (parameter == null)
                throw new ApiException(HttpStatusCode.BadRequest, message);
        }

        public void CheckMalformedOnDemandRequest(ApiOnDemandRequest request) {
            // The request is rejected if it is null, has no config, or has a ReportId equal to the
            // empty Guid.
            if (request == null || request.Config == null || request.Config.ReportId == Guid.Empty) {
                throw new ApiException(HttpStatusCode.BadRequest, "Wrong parameters");
            }

            if (request.Filters != null && request.Filters.AdditionalFilters != null) {
                Guid temp;
                // Every additional filter must parse as a Guid, so a single malformed or null
                // entry rejects the whole request.
                if (request.Filters.AdditionalFilters.Any(id => !Guid.TryParse(id, out temp))) {
                    throw new ApiException(HttpStatusCode.BadRequest, "Wrong parameters");
                }
            }

            if (request.Selections != null && request.Selections.IsNotEmpty()) {
                // The connectionId check runs only when every selection has a non-empty field
                // name, and then connectionId must be present and a valid Guid.
                if (request.Selections.All(s => s.FieldName != null && s.FieldName.IsNotEmpty())) {
                    if (request.ConnectionId == null || request.ConnectionId.IsEmpty()) {
                        throw new ApiException(HttpStatusCode.BadRequest, "Wrong parameters: connectionId not provided with selections");
                    }

                    Guid connectionId;
                    if (!Guid.TryParse(request.ConnectionId, out connectionId)) throw new ApiException(System.Net.HttpStatusCode.BadRequest, "Wrong parameters: connectionId is not a valid guid");
                }
            }
        }

        public Guid ConvertToGuid(string id, string errorMsg = null) {
            Guid uuid;
            if (!Guid.TryParse(id, out uuid)) {
                // Null and malformed ids both fail here, and the generic text is used when no
                // errorMsg is given.
                throw new ApiException(HttpStatusCode.BadRequest, errorMsg ?? "Given Id is not a valid GUID");
            }
            return uuid;
        }

        public bool ConvertToBoolean(string enabled, string errorMsg = null) {
            bool isEnabled;
            // bool.TryParse accepts only true or false, in any letter case, so values such as 1 or
            // yes are rejected.
            if (!bool.TryParse(enabled, out isEnabled)) {
                throw new ApiException(HttpStatusCode.BadRequest, errorMsg ?? "Wrong parameters");
            }
            return isEnabled;
        }

        public ApiErrorResponse GetApiErrorResponse(System.Net.HttpStatusCode code, string msg) {
            // The numeric HTTP status becomes the error code, so NotFound gives 404.
            return new ApiErrorResponse() { Error = new ApiError(msg, (int)code) };
        }

        public class ApiResponse<T> {
            public T Data;
        }

        public class ApiErrorResponse {
            public ApiError Error;
        }

        public struct ApiError {
            public ApiError(string message, int code) {
                // The struct is zero-initialised first so the property setters below may run,
                // because a struct constructor must assign every field before using this.
                this = new ApiError();
                Message = message;
                Code = code;
            }

            public int Code { get; set; }

            public string Message { get; set; }
        }
    }
}
