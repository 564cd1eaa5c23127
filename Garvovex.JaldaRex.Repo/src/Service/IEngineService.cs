/*
 * Paged CRUD for engines, plus a Guid-to-int map of assignable resolver threads and a check for
 * whether any engine is online.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IEngineService :
        ICrudPagedService<Model.Engine>,
        IPagedService<Model.Engine>,
        ICrudService<Model.Engine>
    {
        Dictionary<Guid, int> AssignableResolversThread();
        bool IsAnyEngineOnline();
    }
}
