using System.Linq;

namespace Engine.Navigator.IxroRa.QV11
{
    /// <summary>
    /// Turns the sort mask the host reports for a field into the list of sort criteria.
    /// </summary>
    public static class IxroRaFieldSortByExtensions
    {
        private static readonly IxroRaFieldSortBy[] Kinds =
        {
            IxroRaFieldSortBy.Numeric,
            IxroRaFieldSortBy.Text,
            IxroRaFieldSortBy.NaturalText,
            IxroRaFieldSortBy.LoadOrder
        };

        /// <summary>
        /// One criterion per sort kind set in the mask, in the order numeric, text, natural text,
        /// load order; a set Descending bit applies to each of them.
        /// </summary>
        public static IxroRaFieldSortBy[] FromMask(int mask)
        {
            var sortBy = (IxroRaFieldSortBy)mask;
            var descending = sortBy & IxroRaFieldSortBy.Descending;
            return Kinds.Where(kind => (sortBy & kind) != 0).Select(kind => kind | descending).ToArray();
        }
    }
}
