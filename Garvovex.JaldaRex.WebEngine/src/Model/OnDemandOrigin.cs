/*
 * Describes a named origin for on-demand requests, with an address and a description.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class OnDemandOrigin
    {
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
    }
}
