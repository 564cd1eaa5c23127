/*
 * A variable tied to a data connection and written as a token. AsPath uses the "%%Variable_"
 * prefix and the connection name, and AsReplaceablePath uses the "%%QV_" prefix and the connection
 * Id. The map saves rows tagged "IxroRa" with a nullable connection reference and a not-null
 * DeletedFromDocument flag.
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
    public class IxroRaVariable : Variable
    {
        public virtual bool DeletedFromDocument { get; set; }

        /// <summary>
        /// Compares Name only, so the connection and DeletedFromDocument play no part; other must
        /// not be null, because other.Name is read directly.
        /// </summary>
        public virtual bool ContentEquals(IxroRaVariable other)
        {
            return Name == other.Name;
        }

        public virtual DataConnection DataConnection {get;set;}

        /// <summary>
        /// Gives "%%Variable_&lt;connection name with spaces as underscores&gt;_&lt;Name&gt;%%", or
        /// null when no connection is set.
        /// </summary>
        public override String AsPath() {
            if (DataConnection == null) {
                return null;
            }

            return "%%Variable_" + DataConnection.Name.Replace(" ","_")+"_"+ Name + "%%";
        }

        /// <summary>
        /// Uses a different prefix from AsPath and the connection Id in "N" format, so the two
        /// forms share no prefix or key.
        /// </summary>
        public override String AsReplaceablePath() {
            if (DataConnection == null) {
                return null;
            }

            return "%%QV_" + DataConnection.Id.ToString("N") + "_"+ Name + "%%";
        }


        
    }

    class IxroRaVariableMap : SubclassMap<IxroRaVariable>
    {
        public IxroRaVariableMap()
        {
            DiscriminatorValue("IxroRa");
            References(x => x.DataConnection).Nullable();
            // A not-null column whose database default is false.
            Map(x => x.DeletedFromDocument).Not.Nullable().Default("false");
        }
    }

}
