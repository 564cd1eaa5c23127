/*
 * Base for typed filter resolvers. The interface method casts the request to TRequest and calls
 * the typed Resolve. Any exception, including a failed cast, becomes an unapplied filter response.
 */
namespace Engine.Navigator.SelneTro.SDK.Resolvers.Filters
{
    using System;
    using global::Garvovex.Printing;

    internal abstract class BaseFilterRequestResolver<TRequest> :
        IFilterRequestResolver
        where TRequest : IFilterRequest
    {
        protected abstract IFilterResponse Resolve(SenseApp doc, TRequest request);

        IFilterResponse IFilterRequestResolver.Resolve(SenseApp doc, IFilterRequest request)
        {
            try { return Resolve(doc, (TRequest)request); }
            catch (Exception) { return new UnappliedFilterResponse(); }
        }
    }
}
