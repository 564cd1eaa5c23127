/*
 * Pairs an engine generic object with a custom property value list built from a dictionary, as the
 * base for typed node property classes.
 */
using System.Collections.Generic;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Support;
using SelneTro.Client;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents.Properties
{
    public class BaseNodeRequestProperties<TSenseObject> : JaldaRex.Reporting.CustomProperties.BaseCustomPropertiesAndValues where TSenseObject : Garvovex.Engine.IGenericObject
    {
        protected  BaseNodeRequestProperties(TSenseObject senseObject, Dictionary<string, object> PropertyValues)
            : base(new PropertyValueList(PropertyValues, false))
        {
            Object = senseObject;
        }

        public TSenseObject Object { get; private set; }

        public PropertyValueList PropertiesValueList
        {
            get
            {
                // The `as` cast yields null whenever Values is not a PropertyValueList.
                return Values.UnknownCast<IPropertyValueList>() as PropertyValueList;
            }
        }
    }
}
