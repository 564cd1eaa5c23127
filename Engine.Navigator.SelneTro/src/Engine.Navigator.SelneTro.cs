/*
 * Wires the SelneTro content navigator into an Autofac container and finds plugin assemblies
 * beside this one that implement ISenseNavigatorFactory. Load registers the printing and common
 * modules, then registers the navigator and its single-instance factory under a key taken from a
 * default connection string builder. It then scans sibling DLLs in a temporary AppDomain and
 * registers the modules of the assemblies that match. At runtime the factory calls a delegate
 * supplied by the container to build a navigator, retrying when that fails. The navigator picks a
 * sense navigator from the discovered factories and forwards most calls to it.
 */
using Autofac;
using Autofac.Util;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Engine.Navigator.SelneTro
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<Garvovex.Printing.GarvovexPrintingModule>();
            builder.RegisterModule<CommonModule>();

            // Both registrations below are named with this key, so consumers resolve them by the
            // navigator name that a freshly built connection string reports.
            string navigatorKey = new SelneTroConnectionString.Builder().Navigator;

            builder.RegisterType<SelneTroContentNavigator>().Named<IContentNavigator>(navigatorKey);
            // SingleInstance makes the container share one factory, while the navigator keeps
            // Autofac's default of a new instance per resolve.
            builder.RegisterType<SelneTroContentNavigatorFactory>().Named<IContentNavigatorFactory>(navigatorKey).SingleInstance();

            // Assembly module registration runs last; when there are no candidate files the array
            // is empty and nothing is added.
            var selneTroAssemblies = GetSelneTroAssemblies(builder);
            builder.RegisterAssemblyModules(selneTroAssemblies);
        }

        /// <summary>
        /// Created inside the temporary AppDomain; deriving from MarshalByRefObject lets the caller
        /// use it through a proxy, and only the string array of paths comes back.
        /// </summary>
        private class SelneTroAssemblyFinder : MarshalByRefObject
        {
            public string[] GetSelneTroAssemblies(IEnumerable<string> possibleFiles)
            {
                return InnerGetSelneTroAssemblies(possibleFiles).ToArray();
            }

            /// <summary>
            /// Lazily yields each candidate path whose assembly has a class assignable to
            /// ISenseNavigatorFactory; the ToArray above forces the whole scan before the result
            /// crosses the domain boundary.
            /// </summary>
            private IEnumerable<string> InnerGetSelneTroAssemblies(IEnumerable<string> possibleFiles)
            {
                foreach (var possibleFile in possibleFiles)
                {
                    Assembly assembly;
                    try
                    {
                        assembly = Assembly.LoadFrom(possibleFile);
                    }
                    catch
                    {
                        // If loading by path throws, this falls back to an assembly already loaded
                        // in this domain with the same local path; with no such assembly the file
                        // is skipped and the scan goes on.
                        assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(ass => ass.GetLocalPath() == possibleFile);
                        if (assembly == null)
                        {
                            continue;
                        }
                    }

                    // IsClass rules out interfaces, so a file that only declares or redeclares the
                    // interface is not selected.
                    if (assembly.GetLoadableTypes().Any(type => typeof(ISenseNavigatorFactory).IsAssignableFrom(type) && type.IsClass))
                    {
                        yield return possibleFile;
                    }
                }
            }
        }

        private Assembly[] GetSelneTroAssemblies(ContainerBuilder builder)
        {
            var localFolder = ThisAssembly.GetLocalFolder();
            // Only files named after this assembly followed by a dot and a suffix, in the same
            // folder, are candidates, for example "Engine.Navigator.SelneTro.Extra.dll".
            var possibleFiles = Directory.GetFiles(localFolder, ThisAssembly.GetName().Name + ".*.dll", SearchOption.TopDirectoryOnly);

            if (possibleFiles.Length == 0)
            {
                return new Assembly[] { };
            }

            // Candidates are loaded for inspection in this separate domain. Only the paths that
            // pass are loaded again into the current domain, so files that do not match are loaded
            // only in the domain unloaded below.
            var bootstrapperDomain = AppDomain.CreateDomain("SelneTro Load Domain");

            try
            {
                var assemblyFinder = (SelneTroAssemblyFinder)bootstrapperDomain.CreateInstanceFromAndUnwrap(ThisAssembly.GetLocalPath(), typeof(SelneTroAssemblyFinder).FullName);

                var assemblies = assemblyFinder.GetSelneTroAssemblies(possibleFiles);

                // Loads just the matching files into the current domain; this happens before the
                // finally block unloads the temporary domain.
                return assemblies.Select(Assembly.LoadFrom).ToArray();
            }
            finally
            {
                // Runs even when creating the finder or scanning throws.
                AppDomain.Unload(bootstrapperDomain);
            }
        }

    }

    public class SelneTroContentNavigator : IContentNavigator, IDisposable
    {
        private readonly SelneTroConnectionString _connectionString;

        private readonly ISenseNavigator _senseNavigator;

        public SelneTroContentNavigator(SelneTroConnectionString connectionString, IEnumerable<ISenseNavigatorFactory> navigatorFactories)
        {
            if (connectionString == null)
                throw new ArgumentNullException("connectionString");

            _connectionString = connectionString;
            // Recorded in UTC at construction, before the sense navigator is obtained.
            StartupTimestamp = DateTime.UtcNow;
            // Asks each factory for a navigator for this connection string and keeps whatever
            // FirstNotNullOrDefault returns from that sequence.
            _senseNavigator = navigatorFactories.Select(nf => nf.GetSenseNavigator(connectionString)).FirstNotNullOrDefault();
        }

        #region IContentNavigator

        public IFilterResponse Filter(IFilterRequest request)
        {
            return _senseNavigator.Filter(request);
        }

        public IEnumerable<IContentResponse> Process(IEnumerable<IContentRequest> requests)
        {
            return _senseNavigator.Process(requests);
        }

        public DateTime OpenDocumentReloadTimestamp()
        {
            return _senseNavigator.OpenDocumentReloadTimestamp();
        }

        public DateTime LastDocumentReloadTimestamp()
        {
            return _senseNavigator.LastDocumentReloadTimestamp();
        }

        /// <summary>
        /// The document timestamps come from the sense navigator, but both metadata timestamps are
        /// fixed at DateTime.MinValue.
        /// </summary>
        public DateTime OpenMetadataReloadTimestamp()
        {
            return DateTime.MinValue;
        }

        public DateTime LastMetadataReloadTimestamp()
        {
            return DateTime.MinValue;
        }

        public void Close()
        {
            _senseNavigator.Close();
        }

        public DateTime StartupTimestamp { get; private set; }

        #endregion

        #region IDisposable

        /// <summary>
        /// Releases nothing; the sense navigator is shut down only through Close.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
        public ISenseNavigator SenseNavigator
        {
            get
            {
                return _senseNavigator;
            }
        }
    }

    class SelneTroContentNavigatorFactory : IContentNavigatorFactory
    {
        private readonly Func<string, IContentNavigator> _ixroRaContentNavigatorFactory;
        readonly NPLog _log = NPLogManager.GetLogger(typeof(SelneTroContentNavigatorFactory));

        public SelneTroContentNavigatorFactory(
            Func<string, IContentNavigator> ixroRaContentNavigatorFactory)
        {
            _ixroRaContentNavigatorFactory = ixroRaContentNavigatorFactory;
        }

        /// <summary>
        /// Worked example with times = 4: failures on attempts 0, 1 and 2 are logged and followed
        /// by sleeps of 0, 1 and 2 seconds. A failure on attempt 3 is wrapped in
        /// InvalidConnectionException with the original as its inner exception. The first
        /// successful call returns at once.
        /// </summary>
        public IContentNavigator Get(string connectionString)
        {
            // Timeouts can occur while setting the initial connection or the initial API call.
            // We re try several times before reporting an error.
            int times = 4;
            for (int i = 0; i < times; i++)
            {
                try
                {
                    return _ixroRaContentNavigatorFactory.Invoke(connectionString);
                }
                catch (Exception originalException)
                {
                    if (i >= times - 1)
                        throw new InvalidConnectionException(connectionString, originalException);
                    // The log entry holds the connection string and the stack trace, not the
                    // exception message.
                    _log.Error(string.Format("HANDLED ERROR (WILL RETRY) : ConnectionString: {0} - Stack : {1}", connectionString, originalException.StackTrace), null);
                    Thread.Sleep(i * 1000);   // give SelneTro some time to recover.
                }
            }
            return null;
        }

    }
}
