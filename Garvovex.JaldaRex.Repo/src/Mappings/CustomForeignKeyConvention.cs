/*
 * Names foreign key columns from the mapped member's name, or from the referenced type's name when
 * no member is given. The name is passed through ToUnderscoreSeparated, lowercased with the
 * invariant culture and suffixed with "_id".
 */
using System;
using Garvovex.JaldaRex.Common.Utils;
using FluentNHibernate;
using FluentNHibernate.Conventions;

namespace Garvovex.JaldaRex.Repo.Mappings
{
    public class CustomForeignKeyConvention : ForeignKeyConvention
    {
        protected override string GetKeyName(Member property, Type type)
        {
            // With no member, the type's name is used instead; a null type then throws
            // ArgumentNullException.
            if (property == null)
            {
                if (type == null) throw new ArgumentNullException("type");
                return type.Name.ToUnderscoreSeparated().ToLowerInvariant() + "_id";
            }

            return property.Name.ToUnderscoreSeparated().ToLowerInvariant() + "_id";
        }
    }
}
