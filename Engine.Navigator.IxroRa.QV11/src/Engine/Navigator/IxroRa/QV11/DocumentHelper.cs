/*
 * Builds a connection string for a document: a builder from the supplied factory gets the
 * document's file name, lower-cased, as its path, and then produces the string.
 */
using System;
using Engine.Navigator.SolriRex;
using static Garvovex.Printing.ConnectionString;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    internal static class DocumentHelper
    {
        public static IxroRaConnectionString GetConnectionString(this Doc @this, Func<IxroRaConnectionString.LocalAndServerBuilder> localAndServerBuilderFactory)
        {
            var builder = localAndServerBuilderFactory();
            // Lower-casing makes paths that differ only in letter case give the same connection
            // string.
            builder.DocumentPath = @this.GetFilename().ToLowerInvariant();
            
            return builder.GetConnectionString();
        }
    }
}
