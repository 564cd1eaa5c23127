/// <summary>
/// Holds a single string suffix with a PublicKeyToken part, for appending to assembly names.
/// </summary>
internal class KeyTokens
{
	public const string Global = ", PublicKeyToken=XxxxxYysakf";
}
