/*
 * Web API controller that answers GET engine/status by logging the request at debug level and
 * returning the engine's status object.
 */
using System.Web.Http;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Engine.Controllers
{
    /// <summary>
    /// Every route in this controller sits under the engine prefix.
    /// </summary>
    [RoutePrefix("engine")]
    public class EngineController : ApiController
    {
        private readonly IEngine _engine;

        public EngineController(IEngine engine)
        {
            _engine = engine;
        }

        [Route("status")]
        public EngineStatus GetEngineStatus()
        {
            _log.Debug("Request engine status");

            return _engine.GetStatus();
        }

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(EngineController));
    }
}
