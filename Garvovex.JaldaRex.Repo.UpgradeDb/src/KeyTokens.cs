/// <summary>
/// Holds one constant string shaped as a public key token suffix.
/// </summary>
internal class KeyTokens
{
    public const string Global = ", PublicKeyToken=XxxxxYysakf";
}
