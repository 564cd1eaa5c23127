/*
 * Finds reporting app assemblies in PluginsFolder, runs each one's initializer through LoadPlugin,
 * and returns and logs the file names of those that succeeded. A failure in one file is logged
 * inside LoadPlugin and never stops the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Garvovex.JaldaRex.Common.Utils;
using App = JaldaRex.Reporting.Interfaces.App;

namespace Garvovex.JaldaRex.Engine
{
    /// <summary>
    /// Loads the reporting apps found beside the engine (JaldaRex.Reporting.ReportingApp.*.dll) and
    /// runs each one's ModuleInitializer.Run(App), which registers the app and its file formats in the
    /// reporting registry. An app that fails to load is logged and skipped.
    /// </summary>
    public class PluginsManager
    {
        public const string ReportingAppFilePattern = "JaldaRex.Reporting.ReportingApp.*.dll";

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(PluginsManager));

        private readonly App _app;

        public PluginsManager(App app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        /// <summary>
        /// Defaults to the engine's base directory. Set it before calling LoadPlugins to load from
        /// elsewhere.
        /// </summary>
        public string PluginsFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <returns>The file names of the apps that were initialized.</returns>
        public string[] LoadPlugins()
        {
            // Files are sorted case-insensitively, so the load order is the same on every run. The
            // Where is lazy: ToArray triggers LoadPlugin for each file in that sorted order.
            var loaded = Directory.GetFiles(PluginsFolder, ReportingAppFilePattern, SearchOption.TopDirectoryOnly)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Where(LoadPlugin)
                .Select(Path.GetFileName)
                .ToArray();
            _log.InfoFormat("Reporting apps loaded: {0}", loaded.Length == 0 ? "none" : string.Join(", ", loaded));
            return loaded;
        }

        private bool LoadPlugin(string file)
        {
            try
            {
                var assembly = Assembly.LoadFrom(file);
                // Matches types by simple name, trying a ModuleInitializer with no namespace
                // first. Run must be public, static and take exactly an App; FlattenHierarchy also
                // accepts one inherited from a base class.
                var run = assembly.GetTypes()
                    .Where(t => t.Name == "ModuleInitializer")
                    .OrderBy(t => t.Namespace == null ? 0 : 1)
                    .Select(t => t.GetMethod("Run", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy, null, new[] { typeof(App) }, null))
                    .FirstOrDefault(m => m != null);
                if (run == null)
                {
                    _log.WarnFormat("No ModuleInitializer.Run(App) in {0}", file);
                    return false;
                }
                run.Invoke(null, new object[] { _app });
                return true;
            }
            catch (Exception e)
            {
                // Errors thrown inside Run arrive wrapped in TargetInvocationException. The inner
                // exception is logged instead, so the log shows the app's own error.
                _log.Error(string.Format("Cannot load reporting app {0}", file), e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return false;
            }
        }
    }
}
