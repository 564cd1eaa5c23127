/*
 * Exception that carries both an HTTP status and a numeric error code for API errors.
 */
using System;
using System.Net;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API {
    class ApiException : Exception {
        public ApiException(HttpStatusCode httpCode, int code, string message)
            : base(message) {
            this.HttpCode = httpCode;
            this.Code = code;
        }

        public ApiException(HttpStatusCode httpCode, string message)
            : this(httpCode, 0, message) {
            // The chained constructor first sets Code to 0, and this line overrides it with the
            // status number, so BadRequest gives 400.
            this.Code = (int)httpCode;
        }

        public int Code { get; private set; }

        public HttpStatusCode HttpCode { get; private set; }
    }
}
