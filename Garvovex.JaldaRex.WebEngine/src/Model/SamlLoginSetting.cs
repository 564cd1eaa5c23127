/*
 * Pairs a name with an entity id for one SAML login setting.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class SamlLoginSetting
    {
        public string Name { get; set; }
        public string EntityId { get; set; }
    }
}
