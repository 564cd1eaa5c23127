using System;

namespace Garvovex.IxroRa11.ServerAPI
{
    /// <summary>
    /// Folder entry interface
    /// </summary>
    public interface FolderEntry
    {
        /// <summary>
        /// Name of user defined folder.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Reboted path to user defined folder. Do not mix with filesystem path.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Array of QVSDocEntry for the documents in the folder.
        /// </summary>
        DocEntry[] Files { get; }

        /// <summary>
        /// Array of QVSFolderEntry for the documents in the folder.
        /// </summary>
        FolderEntry[] Folders { get; }
    }
}
