using System;
using System.Linq;
using Autofac;
using Autofac.Core;

namespace Garvovex.Printing
{
    /// <summary>
    /// Makes ConnectionString resolvable (and so Func&lt;string, ConnectionString&gt;): a string
    /// parameter is parsed by the connection string class registered under its Navigator name; a
    /// ConnectionString parameter is handed back as it is.
    /// </summary>
    public class GarvovexPrintingModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register((ctx, parameters) =>
            {
                var values = parameters.OfType<ConstantParameter>().Select(p => p.Value).ToArray();

                var instance = values.OfType<ConnectionString>().FirstOrDefault();
                if (instance != null)
                    return instance;

                var text = values.OfType<string>().FirstOrDefault();
                if (text == null)
                    throw new ArgumentException("A connection string or its text is needed to resolve a ConnectionString");

                var navigator = ConnectionString.Parse(text)
                    .Where(p => string.Equals(p.Key, "Navigator", StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.Value)
                    .LastOrDefault();
                if (string.IsNullOrEmpty(navigator))
                    throw new ArgumentException("Missing parameter", "Navigator");

                return ctx.ResolveNamed<ConnectionString>(navigator.ToLowerInvariant(),
                    new NamedParameter("connectionString", text));
            }).As<ConnectionString>();

            // An unnamed IContentNavigator (and so Func<string, IContentNavigator> and
            // Func<string, CancellationToken, IContentNavigator>): the navigator registered under the
            // connection string's Navigator name, given the parsed connection string as a typed
            // parameter ahead of the caller's parameters.
            builder.Register((ctx, parameters) =>
            {
                var p = parameters.ToArray();
                var connectionString = ctx.Resolve<ConnectionString>(p);
                return ctx.ResolveNamed<IContentNavigator>(connectionString.Navigator,
                    new Parameter[] { new TypedParameter(connectionString.GetType(), connectionString) }.Concat(p));
            }).As<IContentNavigator>();
        }
    }
}
