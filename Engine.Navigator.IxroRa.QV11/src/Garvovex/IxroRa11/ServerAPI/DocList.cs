namespace Garvovex.IxroRa11.ServerAPI
{
    /// <summary>
    /// Defines a QVS DocList.
    /// </summary>
    public interface DocList
    {
        /// <summary>
        /// Returns top folder entry.
        /// </summary>
        FolderEntry TopFolder { get; }
    }
}
