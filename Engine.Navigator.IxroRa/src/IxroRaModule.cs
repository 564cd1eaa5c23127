using Autofac;
using Autofac.Core;
using Engine.Navigator.IxroRa.Extensions;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.Remote;
using Engine.Navigator.IxroRa.Services;
using Microsoft.Win32;
using Garvovex.Offloading;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Windows;
using Garvovex.Windows.COM;
using Garvovex.Windows.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Garvovex.JaldaRex.Common.Utils;

namespace Engine.Navigator.IxroRa
{
	public class Module : Autofac.Module
	{
		private readonly NPLog _log = NPLogManager.GetLogger(typeof(Module));

		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterModule<GarvovexPrintingModule>();
			// The content navigator and diagnoser registrations below are keyed by the lowercase
			// provider name, so lookups must lowercase the name too.
			builder.RegisterModule<CommonModule>(); // CommonModule needs to be loaded before IxroRa componets

			//create a lowercase version of provider name
			var providerName = "IxroRa".ToLowerInvariant();

			//register the content navigator, note that this registration uses the lowercase provider name as key
			builder.RegisterType<IxroRaContentNavigator>().Named<IContentNavigator>(providerName);
			builder.RegisterType<IxroRaContentNavigatorFactory>().Named<IContentNavigatorFactory>(providerName).SingleInstance();

			//register the diagnoser, note that this registration uses the lowercase provider name as key
			builder.RegisterType<IxroRaConnectionStringDiagnoser>().Named<IConnectionStringDiagnoser>(providerName);

			//register the pool
			builder.RegisterType<IxroRaPool>().As<IIxroRaPool>().SingleInstance();

			//register the cache
			builder.RegisterType<IxroRaArtifactsCachePool>().As<IIxroRaArtifactsCachePool>().SingleInstance();

			//register the IxroRa monitor
			builder.RegisterType<IxroRaWindowMonitor>().As<IIxroRaWindowMonitor>().SingleInstance();

			_log.DebugFormat("Starting registration of IxroRa specific assemblies");

			RegisterIxroRaSpecificVersionAssemblies(builder);
		}

		private void RegisterIxroRaSpecificVersionAssemblies(ContainerBuilder builder)
		{
		    var localFolder = ThisAssembly.GetLocalFolder();
		    // Only files named after this assembly plus a suffix, such as Name.X.dll, are scanned
		    // as version-specific adapters.
		    var assemblyFiles = Directory.GetFiles(localFolder, ThisAssembly.GetName().Name + ".*.dll", SearchOption.TopDirectoryOnly);
            if (assemblyFiles.Length == 0)
		    {
                _log.DebugFormat("No assemblies found to scan in folder {0} for assembly {1}", localFolder, ThisAssembly.GetName());
                return;
		    }

		    // Candidates are inspected in a throwaway domain so assemblies that fail to load or
		    // hold no navigator are not left loaded here; only the chosen paths are loaded into
		    // the current domain.
		    var domain = AppDomain.CreateDomain("IxroRa Specific Version Load Domain");
            try
		    {
		        // The loader is a MarshalByRefObject, so its method runs inside the temporary
		        // domain and only the list of paths crosses back.
		        var resolver = (IxroRaVersionLoader)domain.CreateInstanceFromAndUnwrap(ThisAssembly.GetLocalPath(), typeof(IxroRaVersionLoader).FullName);
		        var asemblyModuleCandidates = resolver.GetIxroRaAssemblies(assemblyFiles);
                var candidateAssemblies = asemblyModuleCandidates.Select(Assembly.LoadFrom);
                builder.RegisterAssemblyModules(candidateAssemblies.ToArray());
            }
		    finally
		    {
		        // Unloading in finally releases the scanned assemblies even when loading or
		        // registering throws.
		        AppDomain.Unload(domain);
		    }
        }


        /// <summary>
        /// Runs inside the scanning domain; returns the paths of files holding at least one
        /// IIxroRaNavigator implementation.
        /// </summary>
        private class IxroRaVersionLoader : MarshalByRefObject
		{
			private readonly NPLog _log = NPLogManager.GetLogger(typeof(IxroRaVersionLoader));

			/// <summary>
			/// Select possible IxroRa assemblies that implement IIxroRaNavigator
			/// </summary>
			/// <param name="possibleFiles"></param>
			/// <returns></returns>
			public IEnumerable<string> GetIxroRaAssemblies(IEnumerable<string> possibleFiles)
			{
				var assemblyFilesToLoad = new List<string>();

				_log.DebugFormat("Looking for ixrora assemblies in files: {0}", possibleFiles);

				foreach (var possibleFile in possibleFiles)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFrom(possibleFile);
					}
					catch
					{
						// LoadFrom can fail when the file is already loaded under another context;
						// the already loaded copy with the same local path is then used instead.
						_log.DebugFormat("Skipping assembly {0} in module scanner", possibleFile);
						var domain = AppDomain.CurrentDomain;
						var assemblies = domain.GetAssemblies();
						assembly = assemblies.FirstOrDefault(ass => ass.GetLocalPath() == possibleFile);

						if (assembly == null)
						{
							continue;
						}
					}

					// GetTypes can throw for assemblies with unresolved dependencies; such
					// files are skipped.
					bool hasNavigator;
					try
					{
						hasNavigator = assembly.GetTypes().Any(type => typeof(IIxroRaNavigator).IsAssignableFrom(type));
					}
					catch (ReflectionTypeLoadException)
					{
						_log.DebugFormat("Skipping assembly {0} in module scanner", possibleFile);
						continue;
					}

					if (hasNavigator)
						assemblyFilesToLoad.Add(possibleFile);
				}

				return assemblyFilesToLoad;
			}
		}

		/// <summary>
		/// Pools open navigators in one queue per connection string text and resolves the
		/// version-specific factory once, on first use.
		/// </summary>
		protected class IxroRaPool : IxroRaBaseFactory, IIxroRaPool
		{
			private readonly NPLog _log = NPLogManager.GetLogger(typeof(IxroRaPool));

			private readonly ConcurrentDictionary<string, ConcurrentQueue<IIxroRaNavigator>> _ixroRaNavigators =
				new ConcurrentDictionary<string, ConcurrentQueue<IIxroRaNavigator>>();

			private readonly Lazy<IIxroRaNavigatorFactory> _factory;

			private readonly Lazy<Version> _version;

			public IxroRaPool(IEnumerable<Lazy<Func<IIxroRaNavigatorFactory>, IxroRaNavigatorMetadata>> ixroRaNavigatorFactories)
				: base(ixroRaNavigatorFactories)
			{
				// ExecutionAndPublication makes concurrent first callers share one search, and an
				// exception from it is cached for later calls.
				_factory = new Lazy<IIxroRaNavigatorFactory>(FindIxroRaNavigatorFactory, LazyThreadSafetyMode.ExecutionAndPublication);

				// Yields null when neither a running instance nor an installed executable is
				// found, or when only a running instance is found and no path is known.
				_version = new Lazy<Version>(() =>
				{
					string ixroRaPath;
					Func<IIxroRaNavigatorFactory> ixroRaFactoryFactory;
					object[] ixroRaGlobals;

					if (!FindIxroRasStartupInfo(out ixroRaPath, out ixroRaGlobals, out ixroRaFactoryFactory)) return null;
					if (ixroRaPath == null) return null;

					var fileInfo = FileVersionInfo.GetVersionInfo(ixroRaPath);

					// Falls back to the file build number when the product build part is 0, e.g.
					// product 12.10.0 with file build 20100 gives 12.10.20100.
					return new Version(fileInfo.ProductMajorPart, fileInfo.ProductMinorPart, fileInfo.ProductBuildPart == 0 ? fileInfo.FileBuildPart : fileInfo.ProductBuildPart);
				}, LazyThreadSafetyMode.ExecutionAndPublication);
			}

			private ConcurrentQueue<IIxroRaNavigator> GetNavigators(IxroRaConnectionString connectionString)
			{
				// Keyed by the connection string text, so two instances rendering the same text
				// share a queue.
				return _ixroRaNavigators.GetOrAdd(connectionString.ToString(), i => new ConcurrentQueue<IIxroRaNavigator>());
			}

			private Version Version => _version.Value;

			Version IIxroRaPool.Version => Version;

			private IIxroRaNavigator GetIxroRa(IxroRaConnectionString connectionString, CancellationToken cancellationToken)
			{
				var navigators = GetNavigators(connectionString);

				IIxroRaNavigator navigator = null;
				navigators.TryDequeue(out navigator);

				// A queued navigator is reused; otherwise the factory creates a new one, which can
				// block until the cancellation token fires.
				return navigator ?? _factory.Value.GetIxroRa(connectionString, cancellationToken);
			}

			IIxroRaNavigator IIxroRaPool.GetIxroRa(IxroRaConnectionString connectionString, CancellationToken cancellationToken)
			{
				return GetIxroRa(connectionString, cancellationToken);
			}

			IIxroRaNavigator IIxroRaPool.GetIxroRa(IxroRaConnectionString connectionString)
			{
				return GetIxroRa(connectionString, CancellationToken.None);
			}

			public IIxroRaConnectionStringDiagnoser GetDiagnoser()
			{
				return _factory.Value.GetDiagnoser();
			}

			/// <summary>
			/// Close a IxroRa adapter
			/// </summary>
			/// <param name="qvNavigator">The qv navigator.</param>
			void IIxroRaPool.Release(ref IIxroRaNavigator qvNavigator)
			{
				// Exchange clears the caller's reference first, so a second Release through the
				// same field finds null and returns without closing twice.
				var oldQvNavigator = Interlocked.Exchange(ref qvNavigator, null);
				if (oldQvNavigator == null)
				{
					return;
				}

				IIxroRaNavigator navigator = oldQvNavigator;
				var navigators = GetNavigators(oldQvNavigator.ConnectionString);
				// This dequeues whichever navigator is at the head of the queue for that
				// connection, not necessarily the one being released, and overwrites the local
				// copy; navigator keeps the released instance.
				navigators.TryDequeue(out oldQvNavigator);

				navigator.Close();
			}

			/// <summary>
			/// Reloads the document to the given target, then closes the navigator even if the
			/// reload throws.
			/// </summary>
			public void ReloadToAndRelease(ref IIxroRaNavigator qvNavigator, string saveReloadTo, bool forceSectionAccess)
			{
				var oldQvNavigator = Interlocked.Exchange(ref qvNavigator, null);
				if (oldQvNavigator == null)
				{
					return;
				}

				IIxroRaNavigator navigator = oldQvNavigator;
				var navigators = GetNavigators(oldQvNavigator.ConnectionString);
				navigators.TryDequeue(out oldQvNavigator);

				try
				{
					navigator.Document.ReloadTo(saveReloadTo, forceSectionAccess);
				}
				finally
				{
					navigator.Close();
				}
			}
		}
	}

	public class IxroRaNavigatorMetadata
	{
		public Type CoClassType { get; set; }
		public Type GlobalType { get; set; }
	}

	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public abstract class IxroRaBaseFactory
	{
		protected readonly IEnumerable<Lazy<Func<IIxroRaNavigatorFactory>, IxroRaNavigatorMetadata>> IxroRaNavigatorFactories;
		private readonly NPLog _log = NPLogManager.GetLogger(typeof(IxroRaBaseFactory));

		private static bool ComIsThere => Environment.OSVersion.Platform == PlatformID.Win32NT;

		protected IxroRaBaseFactory(IEnumerable<Lazy<Func<IIxroRaNavigatorFactory>, IxroRaNavigatorMetadata>> ixroRaNavigatorFactories)
		{
			IxroRaNavigatorFactories = ixroRaNavigatorFactories;
		}

		public static object LoadIxroRa(string exePath, string parameters, Guid clsid, int timeOutMilliseconds = Timeout.Infinite)
		{
			// Where COM isn't there, exePath is the interop assembly and its coclass is the host, made in process.
			if (!ComIsThere)
				return Activator.CreateInstance(Assembly.LoadFrom(exePath).GetTypes().First(type => type.IsClass && type.GUID == clsid));

			// Starts the executable through the offload client on an MTA thread; blank parameters
			// are sent as an empty string.
			return ComMTAThread.Exec(() => OffloadClient.WithStartupCode<IxroRaRemoteStartupCode>.Load(exePath, string.IsNullOrWhiteSpace(parameters) ? "" : parameters, clsid, timeOutMilliseconds));
		}

		/// <summary>
		/// Retrieves all the running COM objects registered for the given CLSID and the first existing COM instance at that CLSID
		/// </summary>
		/// <returns></returns>
		public object[] GetIxroRas(Guid clsid)
		{
			Exception enumeratingExceptions = null;

			// Both lookups run on an MTA thread; their errors are collected rather than thrown so
			// a partial result is still returned.
			var comInstances = ComMTAThread.Exec(() =>
			{
				object clsidObject = null;
				//Retrieve the first COM instance at the given CLSID
				Exception clsidException = null;

				try
				{
					clsidObject = COM.GetActiveObject(clsid);
				}
				catch (Exception ex)
				{
					clsidException = ex;
				}

				//Retrieve all the running COM objects with an associated FullClassName in the running object table
				object[] candidateComInstances = new object[0];
				//out param to check strategy source
				Exception strategyException = null;
				Exception rotException = null;

				try
				{
					// The active object is appended to the table entries, then nulls and
					// duplicates removed, so one running instance still yields a result when only
					// one lookup sees it.
					candidateComInstances = OffloadClient.GetActiveComObjects(clsid, out strategyException).OfType<object>().Concat(new[] { clsidObject }).NotNull().Distinct().ToArray(); //GetMonikers returning what GetActive returns as well just in case we have a single instance
				}
				catch (Exception ex)
				{
					rotException = ex;
				}

				// Failures are only logged; an empty array means no instance was found, not that
				// lookup failed.
				var exceptions = new[] { clsidException, strategyException, rotException }.NotNull().ToArray();

				if (exceptions.Length > 0)
					enumeratingExceptions = new AggregateException(exceptions).SimplifyException();

				return candidateComInstances;
			});

			if (enumeratingExceptions != null)
			{
				_log?.Debug("WARNING: there are active COM objects enumeration exceptions", enumeratingExceptions);
			}

			return comInstances;
		}

		/// <summary>
		/// Retrieves the running IxroRa objects or, when none is running, the path of the first available IxroRa.exe that has a IxroRa object registered
		/// </summary>
		/// <returns></returns>
		protected bool FindIxroRasStartupInfo(out string ixroRaPath, out object[] ixroRaGlobals, out Func<IIxroRaNavigatorFactory> ixroRaFactoryFactory)
		{
			// Returns the first registered executable whose type library GUID matches typeLibId,
			// or null if none in this registry view.
			Func<Guid[], Guid, RegistryView, string> readClassExeFromRegistryView = (allClassIds, typeLibId, registryView) =>
			{
				foreach (var entry in Constants.IxroRaRegistryPathValues)
				{
					string lastPath = null;
					using (var mainKey = RegistryKey.OpenBaseKey(entry.Root, registryView))
					{
						// Iterate on all candidate subclasses, searching the type library on it
						foreach (var classId in allClassIds)
						{
							var version = string.Format(entry.Path, classId.ToString("B"));
							// When the path format ignores the class id, consecutive ids give the
							// same key path, so the loop stops instead of rereading it.
							if (lastPath == version)
							{
								break;
							}

							lastPath = version;

							using (var clsidKey = mainKey.OpenSubKey(version))
							{
								if (clsidKey == null)
								{
									continue;
								}

								var qvPath = clsidKey.GetValue(entry.Value, null) as string;
								if (qvPath == null)
								{
									continue;
								}

								//checking the file existance we could do this cycle with other ClassIds types (9.0, 9.1, 9.0Doc) that points to QV.DOC that isn't the file we want to get
								if (!File.Exists(qvPath))
								{
									//if qvPath is pointing to a folder we should check the file existance into (.EXE registration, not a QV.EXE file into a web server path)
									qvPath = Path.Combine(qvPath, "qv.exe");
									// A registered folder is accepted when it contains qv.exe.
									if (!File.Exists(qvPath))
									{
										continue;
									}
								}

								//check if ixrora.dll is really ixrora (multiQV on the same box that is not registered at this time)
								ITypeLib assemblyTypeLib;
								// Loading the type library without registering it checks the file
								// is the expected version without altering the registry.
								if (!NativeMethods.Succeeded(NativeMethods.LoadTypeLibEx(qvPath, REGKIND.REGKIND_NONE, out assemblyTypeLib)))
								{
									continue;
								}

								var typeLibAttr = assemblyTypeLib.GetLibAttr();
								if (typeLibAttr.guid.Equals(typeLibId))
								{
									return qvPath;
								}
							}
						}
					}
				}

				return (string)null;
			};

			// Newest adapter assembly version first, so the newest matching version wins in both
			// passes.
			var qvNavigatorSortedFactories = IxroRaNavigatorFactories
				.OrderByDescending(f => f.Metadata.CoClassType.Assembly.GetName().Version)
				.ToArray();

			_log.DebugFormat("qvNavigatorSortedFactories is {0} with length {1}", qvNavigatorSortedFactories, qvNavigatorSortedFactories.Length);

			//first check GUID first because QVS instances could be launched from a non-interactive windows session (guaranteeing NO USER32 dependencies) or if QV is not responsive, the only check that could always work is at CLSID_QV9Application via OLE32.DLL without requiring a ixrora call
			foreach (var qvNavigatorSortedFactory in qvNavigatorSortedFactories)
			{
				//validate with every possible GUID, single instanced 
				ixroRaGlobals = GetIxroRas(qvNavigatorSortedFactory.Metadata.CoClassType.GUID);

				// A running instance of any version is preferred over starting an executable; the
				// path is null in this case.
				if (ixroRaGlobals.Length != 0)
				{
					ixroRaFactoryFactory = qvNavigatorSortedFactory.Value;
					ixroRaPath = null;
					return true;
				}
			}

			// Without COM, the running object table and the registry, the newest adapter's interop assembly stands for the executable.
			if (!ComIsThere && qvNavigatorSortedFactories.Length > 0)
			{
				ixroRaFactoryFactory = qvNavigatorSortedFactories[0].Value;
				ixroRaPath = qvNavigatorSortedFactories[0].Metadata.CoClassType.Assembly.Location;
				ixroRaGlobals = null;
				return true;
			}

			// MultiQvInstance scenario where no instance is running. We need to find the exe and start one
			foreach (var qvNavigatorSortedFactory in qvNavigatorSortedFactories)
			{
				// Throws IndexOutOfRangeException if the adapter assembly has no GuidAttribute;
				// its value is taken as the type library id to match.
				var typelibattr = (GuidAttribute)qvNavigatorSortedFactory.Metadata.CoClassType.Assembly.GetCustomAttributes(typeof(GuidAttribute), true)[0];
				var guid = new Guid(typelibattr.Value);

				// The factory's own class id is tried first, then all others, so registrations
				// under other versions' class ids can still point to a matching executable.
				var classIds = qvNavigatorSortedFactory.Metadata.CoClassType.GUID.ToEnumerable().Union(qvNavigatorSortedFactories.Select(md => md.Metadata.CoClassType.GUID)).ToArray();

				//search first in 64 bits, then in 32 bits
				ixroRaPath = readClassExeFromRegistryView(classIds, guid, RegistryView.Registry64) ?? readClassExeFromRegistryView(classIds, guid, RegistryView.Registry32);
				if (!string.IsNullOrEmpty(ixroRaPath))
				{
					ixroRaFactoryFactory = qvNavigatorSortedFactory.Value;
					ixroRaGlobals = null;
					return true;
				}
			}


			_log.Error("*** UNABLE TO INSTANCE IXRORA : IxroRaPool returning false");

			ixroRaFactoryFactory = null;
			ixroRaGlobals = null;
			ixroRaPath = null;

			return false;
		}

		/// <summary>
		/// Throws FileNotFoundException when no instance or executable is found; as the lazy
		/// factory value this failure is then repeated for every pool call.
		/// </summary>
		protected IIxroRaNavigatorFactory FindIxroRaNavigatorFactory()
		{
			string ixroRaPath;
			object[] ixroRaGlobals;
			Func<IIxroRaNavigatorFactory> ixroRaFactoryFactory;

			var founded = FindIxroRasStartupInfo(out ixroRaPath, out ixroRaGlobals, out ixroRaFactoryFactory);
			if (!founded)
			{
				throw new FileNotFoundException("IxroRa executable not found");
			}

			return ixroRaFactoryFactory();
		}
	}
}
