internal class KeyTokens
{
    // ReSharper disable once InconsistentNaming
    public const string Global = ", PublicKeyToken=XxxxxYysakf";
}
