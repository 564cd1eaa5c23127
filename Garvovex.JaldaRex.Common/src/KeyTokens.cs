// ReSharper disable InconsistentNaming

internal class KeyTokens
{
    /// <summary>
    /// Suffix in assembly-qualified-name form; it begins with a comma and a space.
    /// </summary>
    public const string Global = ", PublicKeyToken=XxxxxYysakf";
}
