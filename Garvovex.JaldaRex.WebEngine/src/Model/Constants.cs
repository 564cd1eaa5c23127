/*
 * Holds a shared string constant naming a JSON file part.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class Constants
    {
        public const string TtreeFilePartName = "ttree.json";
    }
}
