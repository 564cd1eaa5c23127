// Stands in for Topshelf.Log4Net: the host writes its own messages through log4net.
using log4net;

namespace Topshelf
{
    /// <summary>
    /// Messages the host logs before UseLog4Net is called still go to the console.
    /// </summary>
    public static class Log4NetConfigurationExtensions
    {
        public static void UseLog4Net(this HostConfigurator configurator)
        {
            configurator.Log = new Log4Net.Log4NetHostLog(LogManager.GetLogger("Topshelf"));
        }
    }
}

namespace Topshelf.Log4Net
{
    internal class Log4NetHostLog : HostLog
    {
        private readonly ILog _log;

        public Log4NetHostLog(ILog log)
        {
            _log = log;
        }

        public override void Info(string message) => _log.Info(message);
        public override void Warn(string message) => _log.Warn(message);
        public override void Error(string message) => _log.Error(message);
    }
}
