/*
 * Returns true only when the string parses as an absolute URI whose scheme is http or https; null,
 * relative and other-scheme input gives false.
 */
using System;

namespace Garvovex.JaldaRex.Common.Utils
{
    public static class UriUtils
    {
        public static bool IsValidHttpUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri result)
                && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps);
        }
    }
}
