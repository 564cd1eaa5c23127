/*
 * Parses and rebuilds object ids of the form "<location>\<rest>", where <location> is the name of
 * an IxroRaObjectLocation member, and ids without such a prefix count as Document. For example,
 * "abc" resolves to Document, its partial id stays "abc", and it normalizes to "Document\abc".
 */
using System;
using System.Linq;

namespace Engine.Navigator.IxroRa.QV11
{
    internal static class IxroRaObjectLocationExtensions
    {
        public static IxroRaObjectLocation GetIxroRaObjectLocation(this string @this)
        {
            // When several prefixes match, the first in enum value order wins.
            return Enum.GetValues(typeof(IxroRaObjectLocation)).OfType<IxroRaObjectLocation>()
                .Where(value => @this.StartsWith(Enum.GetName(typeof(IxroRaObjectLocation), value) + '\\'))
                .DefaultIfEmpty(IxroRaObjectLocation.Document)
                .First();
        }

        public static string GetIxroRaObjectLocationPartialId(this string @this)
        {
            var prefix = Enum.GetName(typeof(IxroRaObjectLocation), @this.GetIxroRaObjectLocation()) + '\\';
            if (!@this.StartsWith(prefix))
                return @this;
            return @this.Substring(prefix.Length);
        }

        public static string NormalizeIxroRaObjectLocation(this string @this, IxroRaObjectLocation location)
        {
            return Enum.GetName(typeof(IxroRaObjectLocation), location) + '\\' + @this.GetIxroRaObjectLocationPartialId();
        }

        public static string NormalizeIxroRaObjectLocation(this string @this)
        {
            return @this.NormalizeIxroRaObjectLocation(@this.GetIxroRaObjectLocation());
        }
    }
}
