/*
 * A variable that names a property of an entity and is written as a %%…%% token built from
 * EntityName and PropertyName. Both names are stored as nullable text on rows tagged "JaldaRex".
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
    public class JaldarexVariable : Variable
    {

        public virtual string EntityName { get; set; }
        public virtual string PropertyName { get; set; }

        /// <summary>
        /// Neither part is checked, and in C# a null part joins as an empty string. For example,
        /// EntityName "Report" with PropertyName "Title" gives "%%Report_Title%%".
        /// </summary>
        public override String AsPath() {
            return "%%" + EntityName +"_"+ PropertyName +"%%";
        }

        /// <summary>
        /// Uses the same parts behind an "NP_" prefix, so the example above gives
        /// "%%NP_Report_Title%%".
        /// </summary>
        public override String AsReplaceablePath() {
            return "%%NP_" + EntityName + "_" + PropertyName + "%%";
        }
    }

    class JaldarexVariableMap : SubclassMap<JaldarexVariable>
    {
        public JaldarexVariableMap()
        {
            DiscriminatorValue("JaldaRex");
            Map(x => x.EntityName).CustomSqlType("text").Nullable();
            Map(x => x.PropertyName).CustomSqlType("text").Nullable();
        }
    }

}
