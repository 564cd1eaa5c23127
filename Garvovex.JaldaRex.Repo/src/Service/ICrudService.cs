/*
 * Basic CRUD on T by Guid, plus ChangeAction, which applies a delegate to one item or to many.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ICrudService<T>
    {
        T Get(Guid id);

        T Create(T task);

        bool Update(T task);

        T Delete(Guid id);

        T ChangeAction(Guid id, T domainModel, Action<T, T> changeAction);

        bool DeleteMany(Guid[] ids);

        bool ChangeActionMany(Guid[] ids, Action<T> changeAction);
    }
}
