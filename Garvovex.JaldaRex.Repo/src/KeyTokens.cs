internal class KeyTokens
{
    /// <summary>
    /// Suffix appended to assembly-qualified type names; begins with the comma separator, so append
    /// it directly after the assembly name.
    /// </summary>
    public const string Global = ", PublicKeyToken=XxxxxYysakf";
}
