/*
 * Data shapes for a connection's fields and the values read from them.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class DataConnectionField
    {
        public System.Guid Id { get; set; }
        public string QvName { get; set; }
        public string QvId { get; set; }
        public bool IsFullyCached { get; set; }

        /// <summary>
        /// Null when no count is known; zero means a count of none.
        /// </summary>
        public System.Nullable<int> ValuesCount { get; set; }
    }

    public class DataConnectionFieldValue
    {
        public string DisplayValue { get; set; }

        /// <summary>
        /// Null for values that have only display text.
        /// </summary>
        public System.Nullable<double> NumericValue { get; set; }
    }
}
