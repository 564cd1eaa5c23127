using System;
using System.Reflection;
using System.Threading;

namespace Garvovex.Offloading
{
    /// <summary>
    /// Work that runs apart from the caller, in its own application domain and message thread; the
    /// objects made there are reached through remoting.
    /// </summary>
    public interface IWorkOffloader<out TProcess> : IDisposable
        where TProcess : MarshalByRefObject, IWorkOffloaderCustomProcess
    {
        /// <summary>
        /// The process object, made in the offloaded domain.
        /// </summary>
        TProcess Process { get; }

        /// <summary>
        /// False once the message thread has ended.
        /// </summary>
        bool IsAlive { get; }

        /// <summary>
        /// What ended the message thread, when it failed.
        /// </summary>
        Exception Failure { get; }

        /// <summary>
        /// Makes an object of type T (public or not, with a parameterless constructor) in the
        /// offloaded domain.
        /// </summary>
        T CreateInstance<T>() where T : MarshalByRefObject;
    }

    /// <summary>
    /// The object that runs an offloaded domain: PumpMessages runs on its thread until Exit.
    /// </summary>
    public interface IWorkOffloaderCustomProcess
    {
        void PumpMessages(IWorkOffloaderCustomProcessHost host);

        void Exit();
    }

    /// <summary>
    /// What the offloaded process sees of the side that started it.
    /// </summary>
    public interface IWorkOffloaderCustomProcessHost
    {
        string Name { get; }
    }

    public static class WorkOffloader
    {
        /// <summary>
        /// Makes a new application domain, makes TProcess there and starts its PumpMessages on a
        /// new single-threaded apartment thread.
        /// </summary>
        public static IWorkOffloader<TProcess> Start<TProcess>(string name)
            where TProcess : MarshalByRefObject, IWorkOffloaderCustomProcess
        {
            return new Offloader<TProcess>(name);
        }

        private class Host : MarshalByRefObject, IWorkOffloaderCustomProcessHost
        {
            public Host(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public override object InitializeLifetimeService()
            {
                return null;
            }
        }

        private class Offloader<TProcess> : IWorkOffloader<TProcess>
            where TProcess : MarshalByRefObject, IWorkOffloaderCustomProcess
        {
            private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            private readonly AppDomain _domain;
            private readonly Thread _thread;
            private int _disposed;

            public Offloader(string name)
            {
                _domain = AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    Process = CreateInstance<TProcess>();
                    var process = Process;
                    var host = new Host(name);
                    _thread = new Thread(() =>
                    {
                        // A failure ends the message thread only (IsAlive turns false), not the
                        // process that started it.
                        try
                        {
                            process.PumpMessages(host);
                        }
                        catch (Exception ex)
                        {
                            Failure = ex;
                        }
                    }) { IsBackground = true, Name = name };
                    _thread.SetApartmentState(ApartmentState.STA);
                    _thread.Start();
                }
                catch
                {
                    AppDomain.Unload(_domain);
                    throw;
                }
            }

            public TProcess Process { get; }

            public Exception Failure { get; private set; }

            public bool IsAlive => _thread.IsAlive;

            public T CreateInstance<T>() where T : MarshalByRefObject
            {
                return (T)_domain.CreateInstanceFromAndUnwrap(typeof(T).Assembly.Location, typeof(T).FullName, false,
                    InstanceFlags, null, null, null, null);
            }

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _disposed, 1) != 0)
                    return;

                try
                {
                    Process.Exit();
                    _thread.Join(TimeSpan.FromSeconds(5));
                }
                finally
                {
                    AppDomain.Unload(_domain);
                }
            }
        }
    }
}
