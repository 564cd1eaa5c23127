using System;
using System.Collections.Generic;

namespace Garvovex.Printing
{
    /// <summary>
    /// An opened document of one BI host: applies filter requests and answers content requests
    /// against it. Navigators are registered under their lowercased Navigator name.
    /// </summary>
    public partial interface IContentNavigator
    {
        IFilterResponse Filter(IFilterRequest request);

        IEnumerable<IContentResponse> Process(IEnumerable<IContentRequest> requests);

        DateTime OpenDocumentReloadTimestamp();

        DateTime LastDocumentReloadTimestamp();

        DateTime OpenMetadataReloadTimestamp();

        DateTime LastMetadataReloadTimestamp();

        void Close();

        DateTime StartupTimestamp { get; }
    }
}
