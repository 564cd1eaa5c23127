using System;

namespace Garvovex.IxroRa11.ServerAPI
{
    /// <summary>
    /// Flags that distinguish how to get a list of documents to appear for user.
    /// </summary>
    [Flags]
    public enum DocumentListType
    {
        /// <summary>
        /// Reguar list of applications that should be visible in category structure.
        /// </summary>
        Category = 1,
        
        /// <summary>
        /// Hierarchical model in which applications are virtually located in file system.
        /// </summary>
        Folder = 2,

        /// <summary>
        /// Retrieves all applications, including those marked as browsable: false.
        /// </summary>
        IncludeUnbrowsable = 8,

        /// <summary>
        /// Gets list of tags that has been assigned from admin console.
        /// Use it in combination with other flags to distinguis between the lists.
        /// </summary>
        Tags = 17
    }
}
