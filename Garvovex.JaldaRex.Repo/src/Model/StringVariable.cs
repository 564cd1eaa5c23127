/*
 * A variable that holds a literal string and returns it unchanged as both path forms. The value is
 * stored as nullable text on rows tagged "String".
 */
using System;
using FluentNHibernate.Mapping;
using Garvovex.JaldaRex.Common;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using IProjection = NHibernate.Criterion.IProjection;
using NHibernate.SqlTypes;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class StringVariable : Variable
    {
        public virtual String Value { get; set; }

        /// <summary>
        /// Both forms return Value as it is, so an unset Value gives null and no %% token is
        /// wrapped around it.
        /// </summary>
        public override String AsPath() {
            return Value;
        }

        public override String AsReplaceablePath() {
            return Value;
        }
    }

    class StringVariableMap : SubclassMap<StringVariable>
    {
        public StringVariableMap()
        {
            DiscriminatorValue("String");
            // Stored as an unbounded text column that allows null, so a string variable can be
            // saved without a value.
            Map(x => x.Value).CustomSqlType("text").Nullable();
        }
    }

}
