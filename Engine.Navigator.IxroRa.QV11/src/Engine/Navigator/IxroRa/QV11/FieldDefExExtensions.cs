/*
 * Reads a field definition's raw Type value as a FieldDefExType by a plain cast.
 */
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    internal static class FieldDefExExtensions
    {
        public static FieldDefExType GetTypeEx(this IFieldDefEx @this)
        {
            return (FieldDefExType) @this.Type;
        }
    }
}
