using System;
using System.Runtime.InteropServices;

namespace Engine.Navigator.IxroRa.QV1210.Cache
{
    /// <summary>
    /// Provides a performance boost for certain loading operations.
    /// </summary>
    [ComVisible(true)]
    [Guid("a4c84909-6a2d-44ae-94da-717815d9dffb")]
    [System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICacheApp
    {
        /// <summary>
        /// Returns True if a file with the given name exists.
        /// </summary>
        bool FileExists(string filename);

        /// <summary>
        /// Gets the folder where files are cached.
        /// </summary>
        string CacheFolder { get; }
    }
}
