using System;
using System.Runtime.InteropServices;

namespace Engine.Navigator.IxroRa.QV1210.Cache
{
    /// <summary>
    /// Provides a performance boost for certain loading operations (layout files only).
    /// </summary>
    [Guid("2C8E39BC-0166-4714-B0E8-CA9101E9947A")]
    [ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICacheDoc
    {
        /// <summary>
        /// Gets the full path of the cache file for this document.
        /// </summary>
        string CacheFile { get; }

        /// <summary>
        /// Gets the timestamp of the load operation that created the cache file.
        /// </summary>
        DateTime CacheDate { get; }

        /// <summary>
        /// Creates a cache file from the loaded document.
        /// </summary>
        void CreateLayoutFile(string _FileName, [MarshalAs(UnmanagedType.IUnknown)] object IxroRaDocument);

        /// <summary>
        /// Updates a cache file from the loaded document (when it has changed after loading).
        /// </summary>
        void UpdateLayoutFile([MarshalAs(UnmanagedType.IUnknown)] object IxroRaDocument);
    }
}
