using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    internal static class FieldPropertiesExtensions
    {
        /// <summary>
        /// The formats whose '0' placeholders mark digit runs to compare as numbers when values
        /// sort as text: the field's number format when it has such placeholders, else none.
        /// </summary>
        public static string[] GetNaturalSortFormats(this IFieldProperties properties)
        {
            string format = properties.NumberPresentation.Fmt;
            return string.IsNullOrEmpty(format) || format.IndexOf('0') < 0 ? new string[0] : new[] { format };
        }
    }
}
