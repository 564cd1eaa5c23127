using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Garvovex.Utils {
    /// <summary>
	/// Helper class to load dependent assemblies from registered reference folders and files.
	/// </summary>
	public class AssemblyResolverExtender {
		private static readonly ProcessorArchitecture ProcessorArchitecure;
		private static readonly HashSet<string> MissingReferences = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Both arrays are replaced as a whole rather than grown in place, so readers work on the
		/// array they picked up.
		/// </summary>
		private static string[] _referenceFolders = new string[0];
		private static AssemblyNameRef[] _references = new AssemblyNameRef[0];

		struct AssemblyNameRef {
			public AssemblyName AssemblyName;
			public bool IgnoreMajorVersionCheck;
			public bool Removed;
		}
		
		static AssemblyResolverExtender() {
			// Register the `AssemblyResolve` first so dependent loaded later on may be located from the
			// reference folders. 
			ProcessorArchitecure = GetProcessorArchitecture();
			string entry = Process.GetCurrentProcess().MainModule.FileName;
			// The folder is used only when the main module file exists. Otherwise it is null and
			// is skipped.
			entry = File.Exists(entry) ? Path.GetDirectoryName(entry) : null;

			string basedir = AppDomain.CurrentDomain.BaseDirectory;
			basedir = Directory.Exists(basedir) ? basedir : null;

			string executing = Assembly.GetExecutingAssembly().Location;
			executing = !string.IsNullOrEmpty(executing) && File.Exists(executing)
				? Path.GetDirectoryName(executing)
				: null;

		    var possibleReferenceFolder = new[] {entry, basedir, executing}; 
     
		    var folders = from folder in possibleReferenceFolder
		        select folder?.TrimEnd('\\');
		    
			var paths =
				from f in folders.Distinct(StringComparer.InvariantCultureIgnoreCase).Where(f => f != null)
				select Path.Combine(f, "lib") into f2
				select f2;

			// The executing folder itself is added as well as the lib subfolders. A null entry is
			// dropped later by the Directory.Exists filter.
			paths = paths.Concat(new[] { executing });
			AddReferences(paths);

			AppDomain.CurrentDomain.AssemblyResolve += (s, args) => {

				// Prevent indefinitely missing assemblies.
				if (Locked(MissingReferences, () => MissingReferences.Contains(args.Name))) {
					return null;
				}

				var argsName = new AssemblyName(args.Name);

				try {
					var all = Locked(_references, () => _references.Where(ran => !ran.Removed && ran.AssemblyName.Name.Equals(argsName.Name, StringComparison.OrdinalIgnoreCase)).ToArray());
					var references = all.Select(ran => ran.AssemblyName).ToArray();
					var referencesWithIgnoredMajorVersions = all.Where(ran => ran.IgnoreMajorVersionCheck).Select(ran => ran.AssemblyName);
					var found =
						// Full name
						references.FirstOrDefault(ran => ran.FullName.Equals(args.Name, StringComparison.OrdinalIgnoreCase))

						// Any version when none is requested
						??
						(argsName.Version == null ? references.FirstOrDefault() : null)

						// Same assembly version and greater or equal
						??
						references.FirstOrDefault(ran =>
							ran.Version.Major == argsName.Version.Major &&
							ran.Version.Minor == argsName.Version.Minor &&
							ran.Version >= argsName.Version)

						// Ok with same major version and this
						??
						references.FirstOrDefault(ran => ran.Version.Major == argsName.Version.Major && ran.Version >= argsName.Version)

						// Or with greater or equal version
						??
						referencesWithIgnoredMajorVersions.FirstOrDefault(ran => ran.Version >= argsName.Version);

					var loaded = found == null ? null : Assembly.Load(found);
					if (loaded == null) {
						// Prevent indefinitely looking for it.
						Locked(MissingReferences, () => MissingReferences.Add(args.Name));
					}
					return loaded;
				} catch (Exception) {
					return null;
				}
			};

		}


		/// <summary>
		/// Reads the machine type from the core library's module, which reflects the running
		/// process. Any type not listed is treated as X86.
		/// </summary>
		static ProcessorArchitecture GetProcessorArchitecture() {
			PortableExecutableKinds _;
			ImageFileMachine ifm;
			typeof(object).Module.GetPEKind(out _, out ifm);

			switch(ifm) {
				case ImageFileMachine.AMD64: return ProcessorArchitecture.Amd64;
				case ImageFileMachine.IA64: return ProcessorArchitecture.IA64;
				case ImageFileMachine.ARM: return ProcessorArchitecture.Arm;
				default: return ProcessorArchitecture.X86;
			}
		}


		private static T Locked<T>(object @lock, Func<T> code) {
			bool lt = false;
			// lt becomes true only once the lock is taken, so Exit runs only for a lock that is
			// actually held.
			try { Monitor.Enter(@lock, ref lt); return code(); } finally { if (lt) { Monitor.Exit(@lock); } }
		}


		private static void Locked(object @lock, Action code) {
			Locked(@lock, () => { code(); return (object)null; });
		}


		/// <summary>
		/// Registers folders and/or lib-files with assemblies as references for this resolver. All
		/// files and folder based references found in UserData, ProgramData or Binaries shall be
		/// added before resolving any related assemblies.
		/// </summary>
		/// <param name="paths">Paths to reference folders or DLL files.</param>
		public static void AddReferences(IEnumerable<string> paths) {
			paths = paths ?? new string[0];

			// Locate files and folders
			var validFolders = paths.Where(Directory.Exists).Distinct().ToArray();
			validFolders = Locked(_referenceFolders, () => {
				var folders = validFolders.Except(_referenceFolders, StringComparer.OrdinalIgnoreCase).ToArray();
				if (folders.Length == 0) {
					return folders;
				}
				_referenceFolders = _referenceFolders.Concat(folders).ToArray();
				return folders;
			});

			// Locate unhandled valid files
			var validFiles = paths.Distinct().Where(File.Exists).Union(validFolders.SelectMany(f => Directory.GetFiles(f, "*.dll", SearchOption.AllDirectories))).ToArray();
			if (validFiles.Length == 0) {
				return;
			}

			// Locate previously loaded references
			var oldReferences = Locked(_references, () => _references.Select(r => new {Filename = r.AssemblyName.GetLocalPath(), AssemblyNameRef = r}).ToArray());
 
			// Remove files already handled and by empty list.
			var files = validFiles.Except(oldReferences.Select(rf => rf.Filename), StringComparer.OrdinalIgnoreCase).Distinct().ToArray();
			if (files.Length == 0) {
				return;
			}

			// Map assembly names of all the valid files, keep only valid references and order by version, descending.
			var dependencies = (
					from an in files.Select(f => {
						try {
							return new {Filename = f, AssemblyNameRef = new AssemblyNameRef { AssemblyName = AssemblyName.GetAssemblyName(f), IgnoreMajorVersionCheck = false, Removed = false }};
						} catch (BadImageFormatException) {
							return null;
						}
					})
					where an != null && an.AssemblyNameRef.AssemblyName != null && (an.AssemblyNameRef.AssemblyName.ProcessorArchitecture == ProcessorArchitecure || an.AssemblyNameRef.AssemblyName.ProcessorArchitecture == ProcessorArchitecture.None || an.AssemblyNameRef.AssemblyName.ProcessorArchitecture == ProcessorArchitecture.MSIL)
					select an)
				.Union(oldReferences)
				.OrderByDescending(an => an.AssemblyNameRef.AssemblyName.Version).ThenByDescending(an => {
					try {
						var fvi = FileVersionInfo.GetVersionInfo(an.Filename);
						return new Version(fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
					} catch {
						return an.AssemblyNameRef.AssemblyName.Version;
					}
				})
				.Select(an => an.AssemblyNameRef)
				.Distinct()
				.ToArray();
			// The union with oldReferences holds all existing entries, so an equal length means no
			// new assembly was added. In that case the shared state is left untouched.
			if(dependencies.Length == oldReferences.Length) {
				return;
			}

			// Update with valid references, clear missing references
			Locked(_references, () => _references = dependencies);
			// New references may now satisfy names that failed before, so those names must be
			// tried again.
			Locked(MissingReferences, MissingReferences.Clear);
		}


		/// <summary>
		/// Remove references based on <paramref name="removeIfTrue"/> callback for each
		/// assembly previously added with <see cref="AddReferences"/>.
		/// </summary>
		/// <param name="removeIfTrue">Function determining if reference shall be removed.</param>
		public static void RemoveReferences(Func<AssemblyName, bool?> removeIfTrue) {
			Locked(_references, () => {
				for(int i = 0; i < _references.Length; i++) {
					// If removeIfTrue returned null, leave refernce
					// Phrased like this: Removed <- removeIfTrue(an) ?? Removed;
					ref var r = ref _references[i];
					bool? b = removeIfTrue(_references[i].AssemblyName);
					// A null answer keeps the current flag. Entries are marked rather than
					// deleted, so returning false later brings one back.
					r.Removed = b.HasValue ? b.GetValueOrDefault() : _references[i].Removed;
				}
			});
			// The set of matchable entries may have changed, so cached failures are cleared.
			Locked(MissingReferences, () => { MissingReferences.Clear(); });
		}

		/// <summary>
		/// If <paramref name="ignoreVersionCheck"/> returns true for any assembly, this resolver also allows all greater versions
		/// </summary>
		/// <param name="ignoreVersionCheck">Function determining if reference version check shall be ignored.</param>
		public static void IgnoreMajorVersionCheck(Func<AssemblyName, bool?> ignoreVersionCheck) {
			Locked(_references, () => {
				for(int i = 0; i < _references.Length; i++) {
					// If ignoreVersionCheck returned null, leave the setting
					// Phrased like this: IgnoreMajorVersionCheck <- ignoreVersionCheck(an) ?? IgnoreMajorVersionCheck;
					ref var r = ref _references[i];
					bool? b = ignoreVersionCheck(_references[i].AssemblyName);
					// A null answer keeps the current setting.
					r.IgnoreMajorVersionCheck = b.HasValue ? b.GetValueOrDefault() : _references[i].IgnoreMajorVersionCheck;
				}
			});
			// The version rules may have changed, so cached failures are cleared.
			Locked(MissingReferences, () => { MissingReferences.Clear(); });
		}



		/// <summary>
		/// Register the caller's assembly location, assuming same environment as
		/// C:\Windows\Microsoft.NET, for reference folders.
		/// </summary>
		public static void Initialize() {
			var ca = Assembly.GetCallingAssembly();
			var path = Path.GetDirectoryName(ca.Location);
			// A caller located in the framework folder adds nothing, so runtime assemblies are
			// never registered.
			if (path == null || path.Equals(Path.GetDirectoryName(typeof(object).Assembly.Location), StringComparison.OrdinalIgnoreCase)) {
				return;
			}
 
			AddReferences(new[] { path, Path.Combine(path, "lib") });
		}


		/// <summary>
		/// Returns a list of all assemblies added via <see cref="AddReferences"/> all currently
		/// loaded as a copy.
		/// </summary>
		/// <returns>A list of assemblies loadable by this resolver.</returns>
		public static AssemblyName[] GetReferences() {
			// Returns a new array, so changing it has no effect on the resolver.
			return _references.Select(r => r.AssemblyName).ToArray();
		}
	}
}
