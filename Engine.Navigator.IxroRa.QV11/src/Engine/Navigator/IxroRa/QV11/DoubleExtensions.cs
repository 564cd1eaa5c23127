/*
 * Formats a double as text by delegating to the shared default helper, passing the optional
 * dollar-expansion flag through unchanged.
 */
using Engine.Navigator.IxroRa;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    internal static class DoubleExtensions
    {
        public static string ToIxroRaDouble(this double @this, bool dollarExpansion = false)
        {
            return IxroRaCommonHelper.Default.DoubleToIxroRa(@this, dollarExpansion);
        }
    }
}
