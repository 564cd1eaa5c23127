/*
 * Lists the eight language codes that a user locale can take.
 */
namespace Garvovex.JaldaRex.WebEngine.Model.API
{
  public enum UserLocale
    {
        De,
        En,
        Es,
        Fr,
        It,
        Pt,
        Zh,
        Ja
    }
}
