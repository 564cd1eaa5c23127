using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    /// <summary>
    /// Engines. AssignableResolversThread maps each engine id to a count.
    /// </summary>
    public interface IEngineService :
        ICrudPagedService<Engine>,
        IPagedService<Engine>,
        ICrudService<Engine>
    {
        Dictionary<Guid, int> AssignableResolversThread();
        bool IsAnyEngineOnline();
    }
}
