/*
 * Data shapes for filter field values and a search term used to look them up.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class FilterFieldValue
    {
        public System.Guid Id { get; set; }
        public string Value { get; set; }
        public string DisplayValue { get; set; }
        /// <summary>
        /// Marks whether Value should be read as a number.
        /// </summary>
        public bool IsNumeric { get; set; }
        public bool Evaluate { get; set; }
    }

    public class FilterFieldValueSearch
    {
        public string SearchString { get; set; }
    }
}
