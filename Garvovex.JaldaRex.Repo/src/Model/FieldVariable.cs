/*
 * A variable tied to a data connection and written as a %%Field_…%% token. AsPath builds the token
 * from the connection's name and AsReplaceablePath from its Id. The map saves the connection as a
 * nullable reference on rows tagged "Field".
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
    public class FieldVariable : Variable
    {
        public virtual DataConnection DataConnection { get; set; }

        /// <summary>
        /// Spaces in the connection name become underscores, and Name is appended unchanged. For
        /// example, connection "Sales Data" with Name "Region" gives "%%Field_Sales_Data_Region%%".
        /// </summary>
        public override String AsPath() {
            if (DataConnection == null) {
                return null;
            }

            return "%%Field_" + DataConnection.Name.Replace(" ", "_") + "_" + Name +"%%";
        }

        /// <summary>
        /// The Id is formatted with "N", which gives 32 hex digits and no hyphens, so this token
        /// stays the same when the connection is renamed.
        /// </summary>
        public override String AsReplaceablePath() {
            if (DataConnection == null) {
                return null;
            }

            return "%%Field_" + DataConnection.Id.ToString("N") + "_"+ Name + "%%";
        }
    }

    class FieldVariableMap : SubclassMap<FieldVariable>
    {
        public FieldVariableMap()
        {
            DiscriminatorValue("Field");
            References(x => x.DataConnection).Nullable();
        }
    }

}
