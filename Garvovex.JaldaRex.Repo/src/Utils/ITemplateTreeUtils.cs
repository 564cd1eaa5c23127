/*
 * Helpers over a TemplateTree: parse one from a serialized string and load its node filters
 * through an NHibernate session. Others collect used or all connection ids, node filter ids, and
 * object ids, the last optionally limited to one connection.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using Garvovex.Printing.Trees;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public interface ITemplateTreeUtils
    {
        TemplateTree LoadNodeFiltersFromSession(TemplateTree templateTree, ISession session);
        IEnumerable<Guid> GetUsedConnectionIds(TemplateTree templateTree);
        IEnumerable<Guid> GetAllNodeFilterIds(TemplateTree templateTree);
        IEnumerable<string> GetObjectIds(TemplateTree templateTree, Guid? connectionId = null);
        TemplateTree ToTemplateTree(string serializedTemplate);
        IEnumerable<Guid> GetAllConnectionIds(TemplateTree templateTree);
    }
}
