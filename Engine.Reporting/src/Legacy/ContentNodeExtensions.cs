/*
 * Formats a connection id as a string from a content node, a template node or template settings;
 * the content-node overload passes its TemplateNode to the template-node overload.
 */
using System.Globalization;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Engine.Reporting.Legacy
{
    internal static class ContentNodeExtensions
    {
        public static string GetConnectionId ( this IContentNode @this )
        {
            return GetConnectionId(@this.TemplateNode);
        }

        public static string GetConnectionId(this ITemplateNode @this)
        {
            // The settings overload uses the same "B" format and invariant culture, so equal
            // ConnectionId values give equal strings from either source.
            return @this.ConnectionId.ToString("B", CultureInfo.InvariantCulture);
        }

        public static string GetConnectionId(this TemplateNodeSettings @this)
        {
            return @this.ConnectionId.ToString("B", CultureInfo.InvariantCulture);
        }
    }
}
