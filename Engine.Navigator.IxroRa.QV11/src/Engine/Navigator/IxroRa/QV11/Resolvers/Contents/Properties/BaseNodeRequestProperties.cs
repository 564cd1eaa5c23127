using System.Collections.Generic;
using JaldaRex.Reporting.Support;
using JaldaRex.Reporting.CustomProperties;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents.Properties
{
    /// <summary>
    /// Wraps request property values around a IxroRa object so that typed properties can read and
    /// write them.
    /// </summary>
    class BaseNodeRequestProperties<TIxroraObject> : BaseCustomPropertiesAndValues
        where TIxroraObject : IxroRaObject
    {
        protected BaseNodeRequestProperties(TIxroraObject ixroRaObject, Dictionary<string, object> PropertyValues)
            : base(new PropertyValueList(PropertyValues, false))
        {
            Object = ixroRaObject;
        }

        public TIxroraObject Object { get; private set; }

        /// <summary>
        /// Null when the underlying values are not a PropertyValueList.
        /// </summary>
        public PropertyValueList PropertiesValueList
        {
            get { return Values.UnknownCast<IPropertyValueList>() as PropertyValueList; }
        }
    }
}
