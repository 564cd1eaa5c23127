/*
 * Binds the bool, double and int property value types to their default-value settings, each
 * reporting its matching PropertyType.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache {

    public class CustomPropertyBoolValueSettings : CustomPropertyDefaultValueSettings<CustomPropertyBool, bool?> {
    }

    public class CustomPropertyDoubleValueSettings : CustomPropertyDefaultValueSettings<CustomPropertyDouble, double?> {
    }

    public class CustomPropertyIntValueSettings : CustomPropertyDefaultValueSettings<CustomPropertyInt, int?> {
    }
}
