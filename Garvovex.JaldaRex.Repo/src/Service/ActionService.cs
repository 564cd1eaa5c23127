/*
 * Provides create, read, update, delete and paged access to Model.Action entirely through
 * BaseCrudService, adding no members of its own.
 */
using System;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class ActionService : BaseCrudService<Model.Action>, IActionService, IPagedService<Model.Action>
    {
        public ActionService(ISessionManager sessionManager, QueryUtils queryUtils) : base(sessionManager, queryUtils) { }
    }
}
