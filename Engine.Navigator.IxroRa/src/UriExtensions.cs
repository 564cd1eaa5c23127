/*
 * Renders a Uri, or parts of it, as a string using SafeUnescaped, so "%20" decodes to a space
 * while reserved characters stay escaped.
 */
using System;

namespace Engine.Navigator.IxroRa
{
    internal static class UriExtensions
    {
        public static string GetIxroRaComponents(this Uri @this, UriComponents components)
        {
            return @this.GetComponents(components, UriFormat.SafeUnescaped);
        }

        public static string ToIxroRaUriString(this Uri @this)
        {
            return @this.GetIxroRaComponents(UriComponents.AbsoluteUri);
        }
    }
}
