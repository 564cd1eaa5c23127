/*
 * Builds a LINQ query over T from a given NHibernate session.
 */
using NHibernate;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Model
{
    internal interface IModelQuery<T>
    {
        IQueryable<T> GetQuery(ISession session);
    }
}
