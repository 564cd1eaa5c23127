using System;

namespace Garvovex.IxroRa11.ServerAPI
{
    /// <summary>
    /// Interface for a QVS DocEntry
    /// </summary>
    public interface DocEntry
    {
        /// <summary>
        /// Name of the IxroRa document (without file extension).
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Path to the IxroRa document relative to the IxroRa Server's DocumentRoot.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Last modified timestamp of the QVW file.
        /// </summary>
        DateTime LastUpdate { get; }

        /// <summary>
        /// Next expected modified timestamp of the QVW file.
        /// </summary>
        string NextUpdate { get; }

        /// <summary>
        /// Size of the QVW file.
        /// </summary>
        double FileSize { get; }
                
        /// <summary>
        /// Preferred client.
        /// </summary>
        string PreferredClient { get; }

        /// <summary>
        /// A string link kept alongside the MayBeOpenedInZfp flag.
        /// </summary>
        string ZfpLink { get; }

        /// <summary>
        /// Document may be opened using an ActiveX client.
        /// </summary>
        bool MayBeOpenedInIE { get; }

        /// <summary>
        /// Is always false in Version 11.
        /// </summary>
        bool MayBeOpenedInJava_OBSOLETE { get; }

        /// <summary>
        /// Document may be downloaded.
        /// </summary>
        bool MayBeDownloaded { get; }

        /// <summary>
        /// Is set when the QVW-file is of generation one.
        /// </summary>
        bool MayBeOpenedInZfp { get; }

        /// <summary>
        /// Shows if document is disabled (documents that were once enabled are stored by the IxroRa Server even if the .qvw file is deleted).
        /// </summary>
        bool Disabled { get; }

        /// <summary>
        /// Name og the IxroRa document source (without file extension).
        /// </summary>
        string SourceName { get; }

        /// <summary>
        /// Marked as favorite by current user.
        /// </summary>
        bool IsFavorite { get; }

        /// <summary>
        /// QVS thumbnail image hash.
        /// </summary>
        string ThumbNailHash { get; }

        /// <summary>
        /// File extension of the QVS thumbnail image file.
        /// </summary>
        string ThumbNailExtension { get; }

        /// <summary>
        /// User defined attributes.
        /// </summary>
        string Attributes { get; }

        /// <summary>
        /// Returns the datetime when the file was last modified.
        /// </summary>
        DateTime LastModified { get; }

        /// <summary>
        /// Document may be opened using a mobile client.
        /// </summary>
        bool MayBeOpenedInMobile { get; }

        /// <summary>
        /// This property is not in use. It is kept for compability reasons only. 0 = Full, 1 = Load from onle a single pass, 2 = Load from one pass but no links to other passes.
        /// </summary>
        int LoadGranularityMode { get; }

        /// <summary>
        /// This property is not in use. It is kept for compability reasons only. Blank = Full, m = Load from onle a single pass, s = Load from one pass but not key links to other passes.
        /// </summary>
        string DocumentLoadInfo { get; }

        /// <summary>
        /// Document description.
        /// </summary>
        string Description { get; }
    }
}
