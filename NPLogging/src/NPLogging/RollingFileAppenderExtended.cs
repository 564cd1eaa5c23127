/*
 * Rolling file appender that writes its header only when the locked file stream is empty.
 */
using log4net.Appender;

namespace NPLogging
{
    public class RollingFileAppenderExtended : RollingFileAppender
    {
        protected override void WriteHeader()
        {
            if (LockingModel.AcquireLock().Length == 0)
            {
                base.WriteHeader();
            }
        }
    }
}
