/*
 * Filter field view model that adds a data connection, a linked public filter and a single Value.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class FilterField : BaseFilterField
    {
        public DataConnection DataConnection { get; set; }
        public BareFilter AssociatedPublicFilter { get; set; }
        public string Value { get; set; }
    }

}
