/*
 * Declares the contract for a controller over a view type TV and a second type TD. It covers
 * paged, ordered and filtered listing, lookup by id, create, update and delete. It also has bulk
 * forms that take an array of ids, and change operations that run a caller-supplied action.
 */
using System;
using System.Net.Http;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Controllers.API;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    public interface ICrudPagedController<TV, TD>
    {
        HttpResponseMessage Get(HttpRequestMessage request, int page, int count, string orderBy, QueryFilter[] filters = null);
        HttpResponseMessage Get(HttpRequestMessage request, Guid id);
        HttpResponseMessage Post(HttpRequestMessage request, TV t);
        HttpResponseMessage Put(HttpRequestMessage request, Guid id, TV viewModel);
        HttpResponseMessage Delete(HttpRequestMessage request, Guid id);
        /// <summary>
        /// The action takes two TD values; what each one holds is left to the implementation.
        /// </summary>
        HttpResponseMessage ChangeAction(HttpRequestMessage request, Guid id, TV t, Action<TD, TD> action);

        HttpResponseMessage DeleteMany(HttpRequestMessage request, Guid[] ids);
        HttpResponseMessage ChangeActionMany(HttpRequestMessage request, Guid[] ids, Action<TD> action);
    }
}
