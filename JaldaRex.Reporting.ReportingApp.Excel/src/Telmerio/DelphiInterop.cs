using System.Globalization;

namespace Telmerio_Internal_DelphiInterop_dll
{
    public static class DelphiInterop
    {
        /// <summary>
        /// True when the current locale is Turkish, whose dotted and dotless i change how field
        /// names compare; pivot tables are then left as saved.
        /// </summary>
        public static bool IsTurkish()
        {
            return CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "tr";
        }
    }
}
