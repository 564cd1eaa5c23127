/// <summary>
/// Holds one shared string constant, Global, for use elsewhere.
/// </summary>
internal class KeyTokens
{
public const string Global = ", PublicKeyToken=XxxxxYysakf";
}
