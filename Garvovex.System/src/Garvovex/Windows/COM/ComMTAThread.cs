using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Garvovex.Windows.COM
{
    /// <summary>
    /// Runs code on a multi-threaded apartment thread: the calling thread when it is one, else a
    /// new MTA thread that the caller waits for. An exception of the code is rethrown to the caller.
    /// </summary>
    public static class ComMTAThread
    {
        public static T Exec<T>(Func<T> code)
        {
            if (code == null) throw new ArgumentNullException(nameof(code));

            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
                return code();

            T result = default(T);
            ExceptionDispatchInfo error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    result = code();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
            thread.Join();

            error?.Throw();
            return result;
        }
    }
}
