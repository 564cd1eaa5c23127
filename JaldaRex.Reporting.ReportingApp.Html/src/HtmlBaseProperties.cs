using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Html
{
    /// <summary>
    /// Defines all property keys and default values.  Make sure they match all property attributes.
    /// </summary>
    internal static class PropertyConstants
    {
        /// <summary>
        /// Html Root
        /// </summary>
        public static readonly string Html = "Html";

        /// <summary>
        /// ColumnTag Configuration
        /// </summary>
        public static readonly string ColumnTag = Html + "ColumnTag";

        /// <summary>
        /// Show Header flag
        /// </summary>
        public static readonly string ColumnTagShowHeader = ColumnTag + ".ShowHeader";

        /// <summary>
        /// HTML Encode flag
        /// </summary>
        public static readonly string ColumnTagHTMLEncode = ColumnTag + ".HTMLEncode";

        /// <summary>
        /// TableTag Configuration
        /// </summary>
        public static readonly string TableTag = Html + "TableTag";

        /// <summary>
        /// Show Header flag
        /// </summary>
        public static readonly string TableTagShowHeaders = TableTag + ".ShowHeaders";
        
        /// <summary>
        /// KeepSourceFormat flag
        /// </summary>
        public static readonly string DefaultProperty_KeepSourceFormats = "KeepSourceFormats";
    }

    /// <summary>
    /// This is an abstract class for all common properties
    /// </summary>
    public abstract class HtmlBaseProperties : CustomProperties.BaseCustomProperties
    {
        /// <summary>
        /// Every property reads and writes through this shared list. It is set once in the
        /// constructor and never replaced.
        /// </summary>
        protected readonly IPropertyValueList _propertyValues;
        protected HtmlBaseProperties(IPropertyValueList _PropertyValues)
        {
            _propertyValues = _PropertyValues;
        }

        /// <summary>
        /// Property Values
        /// </summary>
        public IPropertyValueList PropertyValues
        {
            get { return _propertyValues; }
        }  
    }

    /// <summary>
    /// This Class represents the parameters of the table tag configuration
    /// </summary>
    public class HtmlTableTagProperties : HtmlBaseProperties
    {
        /// <summary>
        /// Constructor of class
        /// </summary>
        /// <param name="PropertyValues"></param>
        public HtmlTableTagProperties(IPropertyValueList PropertyValues)
            : base(PropertyValues)
        { }

        /// <summary>
        /// Get List Values
        /// </summary>
        /// <returns>ShowHeaders</returns>
        private CustomProperties.ReportingPropertyValue<int>[] GetShowHeaderValueList()
        {
            // Found by name through the ReportingValueListMethod attribute, so renaming this
            // method breaks the value list even though nothing else calls it.
            return ShowHeaders;
        }

        #region "GUI Properties

        /// <summary>
        /// This methos is used to assign or to get the value associated with the Show Header parameter
        /// </summary>
        [CustomProperties.ReportingPropertyLabel(typeof(Properties.Resources), "ColumnTagShowHeaderLabel")]
        [CustomProperties.ReportingValueListMethod(ValueListType.List, "GetShowHeaderValueList")]
        public int ShowHeader
        {
            get
            {
                // Falls back to 1, which matches the "show" entry in ShowHeaders. The stored key
                // is "HtmlTableTag.ShowHeaders".
                return (int)_propertyValues.GetValue(PropertyConstants.TableTagShowHeaders, PropertyType.Integer, 1);
            }
            set
            {
                _propertyValues.SetValue(PropertyConstants.TableTagShowHeaders, value);
            }
        }
        #endregion

        #region "GUI Resources Properties

        /// <summary>
        /// This member represents the list of the values that can be assigned or retrieved by the Show Header parameter
        /// </summary>
        private static readonly CustomProperties.ReportingPropertyValue<int>[] ShowHeaders = new CustomProperties.ReportingPropertyValue<int>[]
        {
            new CustomProperties.ReportingPropertyValue<int>
            {
                // The descriptions come from resources; only the integer values 1 and 0 are
                // stored.
                Description = Properties.Resources.ColumnTagShowHeaderTrue,
                Value = 1
            },
            new CustomProperties.ReportingPropertyValue<int>
            {
                Description = Properties.Resources.ColumnTagShowHeaderFalse,
                Value = 0
            }
        };
        #endregion
    }

    /// <summary>
    /// This Class represents the parameters of the Column Tag Configuration
    /// </summary>
    public class HtmlColumnTagProperties : HtmlBaseProperties
    {
        /// <summary>
        /// Constructor of class
        /// </summary>
        /// <param name="PropertyValues"></param>
        public HtmlColumnTagProperties(IPropertyValueList PropertyValues)
            : base(PropertyValues)
        { }

        /// <summary>
        /// Get List Values
        /// </summary>
        /// <returns>ShowHeaderValues</returns>
        private CustomProperties.ReportingPropertyValue<int>[] GetShowHeaderValueList()
        {
            // Referenced by name from the attribute on ShowHeader, so its name must stay as it is.
            return ShowHeaderValues;
        }

        #region "GUI Properties

        /// <summary>
        /// This methos is used to assign or to get the value associated with the Show Header parameter
        /// </summary>
        [CustomProperties.ReportingPropertyLabel(typeof(Properties.Resources), "ColumnTagShowHeaderLabel")]
        [CustomProperties.ReportingValueListMethod(ValueListType.List, "GetShowHeaderValueList")]
        public int ShowHeader
        {
            get
            {
                // Falls back to 1 (show) when no value is stored. The key is
                // "HtmlColumnTag.ShowHeader", which differs in plural from the table key.
                return (int)_propertyValues.GetValue(PropertyConstants.ColumnTagShowHeader, PropertyType.Integer, 1);
            }
            set
            {
                _propertyValues.SetValue(PropertyConstants.ColumnTagShowHeader, value);
            }
        }

        /// <summary>
        /// This method is used to assign or to get the value assicued with the HTML Encode flag
        /// </summary>
        [CustomProperties.ReportingPropertyLabel(typeof(Properties.Resources), "ColumnTagHtmlEncodeLabel")]
        public bool HtmlEncode
        {
            get
            {
                // Defaults to true, so values are HTML-encoded unless this is turned off
                // explicitly.
                return (bool)_propertyValues.GetValue(PropertyConstants.ColumnTagHTMLEncode, PropertyType.Bool, true);
            }
            set
            {
                _propertyValues.SetValue(PropertyConstants.ColumnTagHTMLEncode, value);
            }
        }
        #endregion

        #region "GUI Resources Properties

        /// <summary>
        /// This member represents the list of the values that can be assigned or retrieved by the Show Header parameter
        /// </summary>
        private static readonly CustomProperties.ReportingPropertyValue<int>[] ShowHeaderValues = new CustomProperties.ReportingPropertyValue<int>[]
        {
            new CustomProperties.ReportingPropertyValue<int>
            {
                // The values must match the default of 1 used by the ShowHeader getter.
                Description = Properties.Resources.ColumnTagShowHeaderTrue,
                Value = 1
            },
            new CustomProperties.ReportingPropertyValue<int>
            {
                Description = Properties.Resources.ColumnTagShowHeaderFalse,
                Value = 0
            }
        };

        #endregion
    }
}
