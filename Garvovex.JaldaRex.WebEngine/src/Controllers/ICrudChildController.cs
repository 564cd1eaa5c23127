/*
 * Declares the contract for controllers that list one parent's children by page, with ordering and
 * optional filters, and that take a set of child ids for that parent through Put.
 */
using System;
using System.Net.Http;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Controllers.API;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    public interface ICrudChildController<TParentView, TChildView, TParentModel, TChildModel>
    {
        HttpResponseMessage Get(HttpRequestMessage request, Guid parentId, int page, int count, string orderBy, QueryFilter[] filters = null);

        HttpResponseMessage Put(HttpRequestMessage request, Guid parentId, Guid[] childIds);
    }
}
