/*
 * Adds the Document\ prefix to IDs that start with none of CacheConstants.Prefixes, so "CH01"
 * becomes "Document\CH01". DeNormalizeID strips that prefix again and leaves other IDs unchanged.
 */
using QE = Garvovex.IxroRa11;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    internal static class CacheExtensions
    {
        public static string NormalizeID(this string id)
        {
            if (CacheConstants.Prefixes.Any(p => id.StartsWith(p))) return id;
            return "Document\\" + id;
        }

        public static string DeNormalizeID(this string id)
        {
            if (id.StartsWith("Document\\")) return id.Substring("Document\\".Length);
            return id;
        }

    }
}
