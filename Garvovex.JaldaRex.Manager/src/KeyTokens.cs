/// <summary>
/// Holds a public key token suffix for assembly-qualified names.
/// </summary>
internal class KeyTokens
{
    public const string Global = ", PublicKeyToken=XxxxxYysakf";
}
