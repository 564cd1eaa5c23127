/*
 * Selects a media type whenever the request's query string contains a given parameter, whatever
 * its value. The override parses the request URI's query and returns match quality 1.0 when the
 * key is present, else 0.0.
 */
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;

namespace Garvovex.JaldaRex.WebEngine
{
    internal class JsonpQueryStringMapping : QueryStringMapping
    {
        public JsonpQueryStringMapping(string queryStringParameterName, MediaTypeHeaderValue mediaType) : base(
            queryStringParameterName, "*", mediaType)
        {
        }

        public JsonpQueryStringMapping(string queryStringParameterName, string mediaType) : base(
            queryStringParameterName, "*", mediaType)
        {
        }

        public override double TryMatchMediaType(HttpRequestMessage request)
        {
            var nvc = request.RequestUri.ParseQueryString();
            // The string == comparison is case-sensitive, so "Callback" does not match "callback".
            var matches = nvc.Keys.Cast<string>().Any(p => p == QueryStringParameterName);

            return matches ? 1.0 : 0.0;
        }
    }
}
