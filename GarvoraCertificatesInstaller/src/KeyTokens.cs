/// <summary>
/// Holds one shared constant string that begins with a PublicKeyToken field.
/// </summary>
internal class KeyTokens
{
    public const string Global = ", PublicKeyToken=XxxxxYysakf";
}
