// Stands in for NHibernate.Envers (entity auditing; no NHibernate 5 build of it is served): the
// fluent audit configuration that names the audited entities and the properties they leave out.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace NHibernate.Envers.Configuration.Fluent
{
    public class FluentConfiguration
    {
        internal readonly Dictionary<System.Type, HashSet<string>> Audited = new Dictionary<System.Type, HashSet<string>>();

        public FluentAudit<T> Audit<T>()
        {
            if (!Audited.TryGetValue(typeof(T), out var excluded))
            {
                excluded = new HashSet<string>();
                Audited[typeof(T)] = excluded;
            }
            return new FluentAudit<T>(excluded);
        }
    }

    public class FluentAudit<T>
    {
        private readonly HashSet<string> _excluded;

        internal FluentAudit(HashSet<string> excluded)
        {
            _excluded = excluded;
        }

        public FluentAudit<T> Exclude(Expression<Func<T, object>> property)
        {
            var body = property.Body is UnaryExpression u ? u.Operand : property.Body;
            _excluded.Add(((MemberExpression)body).Member.Name);
            return this;
        }
    }
}
