/*
 * A time variable that stores a format string and returns it unchanged as both path forms. The map
 * saves it as a row tagged "Time", the same way as the date variable.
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
    public class TimeVariable : Variable
    {
        public virtual string Format { get; set; }

        /// <summary>
        /// Both forms return Format as it is, so an unset Format gives null.
        /// </summary>
        public override String AsPath() {
            return Format;
        }

        public override String AsReplaceablePath() {
            return Format;
        }
    }

    class TimeVariableMap : SubclassMap<TimeVariable>
    {
        public TimeVariableMap()
        {
            DiscriminatorValue("Time");
            // Stored as an unbounded text column that allows null, so a time variable can be saved
            // without a format.
            Map(x => x.Format).CustomSqlType("text").Nullable();
        }
    }

}
