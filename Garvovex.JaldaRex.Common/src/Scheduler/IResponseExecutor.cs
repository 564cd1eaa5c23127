/*
 * Response handler whose Accepts result tells whether it handles a given content node response.
 */
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public interface IResponseExecutor
    {
        bool Accepts(IContentNodeResponse response);

        void Process(IContentNodeResponse response);
    }
}
