using System.Collections.Generic;

namespace Garvovex.Printing
{
    /// <summary>
    /// Sends content requests on to the engines that resolve them.
    /// </summary>
    public interface IContentResolver
    {
        void Process(IContentRequest request);

        void Process(IEnumerable<IContentRequest> requests);
    }
}
