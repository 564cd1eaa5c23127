/*
 * Typed table properties over a generic object, reading and writing the show-totals flag and
 * custom rows text through the shared value list by constant keys.
 */
using System.Collections.Generic;
using JaldaRex.Reporting;


namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents.Properties
{
    public class SelneTroDataTableProperties : BaseNodeRequestProperties<Garvovex.Engine.GenericObject>
    {
        public SelneTroDataTableProperties(Garvovex.Engine.GenericObject obj, Dictionary<string, object> settings)
            : base(obj, settings)
        {
        }

        public bool ShowTotal { get { return Values.Bools[Constants.CpTablePropertiesShowTotals]; } set { Values.Bools[Constants.CpTablePropertiesShowTotals] = value; } }

        public string CustomRows 
        { 
            // A null stored string reads back as an empty string, so callers never get null here.
            get { return Values.Strings[Constants.CpTablePropertiesCustomRows] ?? ""; }
            set { Values.Strings[Constants.CpTablePropertiesCustomRows] = value; } 
        }
    }
}
