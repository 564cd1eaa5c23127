/*
 * A JsonpQueryStringMapping is registered for the callback parameter, with text/javascript as its
 * media type. The shared instance only holds configuration. GetPerRequestFormatterInstance makes a
 * copy that carries that request's callback name. WriteToStreamAsync on the copy writes the name
 * and "(", lets the wrapped JSON formatter write the body, and then writes ");".
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Garvovex.JaldaRex.WebEngine.Serialization
{
    /// <summary>
    /// Writes the JSON of the wrapped formatter as a JSONP call, "callback(json);", for requests
    /// that carry a "callback" query parameter.
    /// </summary>
    public class JsonpMediaTypeFormatter : MediaTypeFormatter
    {
        private const string CallbackParameter = "callback";
        private readonly JsonMediaTypeFormatter _jsonFormatter;
        private readonly string _callback;

        public JsonpMediaTypeFormatter(JsonMediaTypeFormatter jsonFormatter) : this(jsonFormatter, null)
        {
        }

        private JsonpMediaTypeFormatter(JsonMediaTypeFormatter jsonFormatter, string callback)
        {
            _jsonFormatter = jsonFormatter;
            _callback = callback;
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/javascript"));
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/javascript"));
            // The JSON formatter's encodings are copied so that SelectCharacterEncoding chooses
            // among the same ones at write time.
            foreach (var encoding in jsonFormatter.SupportedEncodings)
                SupportedEncodings.Add(encoding);
            MediaTypeMappings.Add(new JsonpQueryStringMapping(CallbackParameter, "text/javascript"));
        }

        /// <summary>
        /// The formatter only writes, so request bodies are never read through it.
        /// </summary>
        public override bool CanReadType(Type type) => false;

        public override bool CanWriteType(Type type) => _jsonFormatter.CanWriteType(type);

        public override MediaTypeFormatter GetPerRequestFormatterInstance(Type type, HttpRequestMessage request, MediaTypeHeaderValue mediaType)
        {
            // Without a callback parameter this value is null. Then null + "(" writes just "(",
            // and the output becomes "(json);".
            var callback = request.RequestUri.ParseQueryString()[CallbackParameter];
            return new JsonpMediaTypeFormatter(_jsonFormatter, callback);
        }

        public override async Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
        {
            var encoding = SelectCharacterEncoding(content?.Headers);
            // Example: callback "cb" and the body {"a":1} produce cb({"a":1}); as bytes in the
            // selected encoding.
            var prefix = encoding.GetBytes(_callback + "(");
            await writeStream.WriteAsync(prefix, 0, prefix.Length);
            await _jsonFormatter.WriteToStreamAsync(type, value, writeStream, content, transportContext);
            var suffix = encoding.GetBytes(");");
            await writeStream.WriteAsync(suffix, 0, suffix.Length);
        }
    }
}
