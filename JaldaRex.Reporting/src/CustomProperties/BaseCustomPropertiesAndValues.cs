/*
 * Base for custom property sets that also carry values. It wraps the given list so subclasses can
 * read typed values through Values even when that list is null.
 */
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.CustomProperties {
	public class BaseCustomPropertiesAndValues : BaseCustomProperties {
		private readonly PropertyValueListWrapper _propertyValueList;

		public BaseCustomPropertiesAndValues(IPropertyValueList propertyValueList) {
			_propertyValueList = new PropertyValueListWrapper(propertyValueList);
		}

		protected PropertyValueListWrapper Values { get { return _propertyValueList; } }
	}
}
