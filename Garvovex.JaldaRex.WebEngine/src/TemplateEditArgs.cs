/*
 * Builds and parses the template-edit query argument. Encode writes a Guid as "id=<32 hex
 * digits>", Base64-encodes that text and prefixes "templateEditArgs=". Decode splits an
 * &-separated string into key/value pairs, keeping whitelisted values as given and Base64-decoding
 * all others. Both rely on the UTF-8 Base64 helpers and share no other state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Garvovex.JaldaRex.WebEngine
{
    public class TemplateEditArgs
    {
        public const string TemplateEditArgsFormat = "templateEditArgs={0}";

        public readonly string[] WhiteList = new string[] { "host", "port" };

        public TemplateEditArgs() { }

        public string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = UTF8Encoding.UTF8.GetBytes(toEncode);
            return Convert.ToBase64String(toEncodeAsBytes);
        }

        private string DecodeFrom64(string toDecode)
        {
            byte[] toDecodeAsBytes = Convert.FromBase64String(toDecode);
            return UTF8Encoding.UTF8.GetString(toDecodeAsBytes);
        }

        public Dictionary<string, string> Decode(string encodedArgs)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            if (string.IsNullOrEmpty(encodedArgs))
            {
                return dictionary;
            }

            var args = encodedArgs.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

            if (args.Length == 0)
            {
                return dictionary;
            }

            foreach (string item in args)
            {
                int idxOfEquals = item.IndexOf('=');

                // Skips items with no '=' (index -1) or an empty key (index 0).
                if (idxOfEquals <= 0)
                {
                    continue;
                }

                // Splitting at the first '=' keeps any later '=' characters, such as Base64
                // padding, in the value; a trailing '=' gives an empty value.
                string[] keyAndValueArray = new string[] { item.Substring(0, idxOfEquals), idxOfEquals == item.Length - 1 ? "" : item.Substring(idxOfEquals + 1) };

                // The whitelist match ignores case; any other value must be valid Base64, or
                // FromBase64String throws.
                string decodedValue = WhiteList.Contains(keyAndValueArray[0], StringComparer.InvariantCultureIgnoreCase) ? keyAndValueArray[1] : DecodeFrom64(keyAndValueArray[1]);
                // Add throws on a repeated key, and keys are compared case-sensitively.
                dictionary.Add(keyAndValueArray[0], decodedValue);
            }

            return dictionary;
        }

        public string Encode(Guid reportId)
        {
            // Format "N" gives 32 hex digits without hyphens.
            var reportIdAsB64 = EncodeTo64(string.Format("id={0}", reportId.ToString("N")));
            var reportIdAsQueryString = string.Format(TemplateEditArgsFormat, reportIdAsB64);

            return reportIdAsQueryString;
        }
    }
}
