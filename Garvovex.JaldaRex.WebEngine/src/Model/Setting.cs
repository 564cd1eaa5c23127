/*
 * A named setting whose value is kept as a plain string.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
