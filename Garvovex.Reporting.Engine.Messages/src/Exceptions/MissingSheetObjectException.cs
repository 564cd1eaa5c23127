/*
 * Reports an unavailable object and keeps only the text after the last backslash of its id. For
 * Doc\CH01 the message names CH01, and an id with no backslash is shown whole.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class MissingSheetObjectException : BaseException {
        protected MissingSheetObjectException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        [JsonConstructor]
        public MissingSheetObjectException(string objectId)
            : base(null, "The object {0} is not available", objectId.Substring(objectId.LastIndexOf('\\') + 1)) {
        }
    }
}
