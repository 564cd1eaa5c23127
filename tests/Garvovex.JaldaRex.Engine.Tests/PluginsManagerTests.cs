using System;
using System.IO;
using JaldaRex.Reporting.Interfaces;
using Xunit;

namespace Garvovex.JaldaRex.Engine.Tests
{
    /// <summary>
    /// The reporting apps found beside the engine register themselves and their file formats in the
    /// reporting registry that composition reads.
    /// </summary>
    public class PluginsManagerTests
    {
        private static global::Engine.Reporting.Support.App App() => new global::Engine.Reporting.Support.App(() => new ReportingClass());

        [Fact]
        public void Loads_the_reporting_apps_beside_the_engine_into_the_registry()
        {
            var loaded = new PluginsManager(App()).LoadPlugins();

            Assert.Equal(new[]
            {
                "JaldaRex.Reporting.ReportingApp.Excel.dll", "JaldaRex.Reporting.ReportingApp.Html.dll",
                "JaldaRex.Reporting.ReportingApp.PixelPerfect.dll", "JaldaRex.Reporting.ReportingApp.Powerpoint.dll",
                "JaldaRex.Reporting.ReportingApp.Word.dll"
            }, loaded);
            var registry = new ReportingClass();
            foreach (var extension in new[] { "xlsx", "docx", "pptx" })
                Assert.NotNull(registry.GetFileFormat(extension));
        }

        [Fact]
        public void Skips_a_file_that_is_not_a_reporting_app()
        {
            var folder = Path.Combine(Path.GetTempPath(), "engine-plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllBytes(Path.Combine(folder, "JaldaRex.Reporting.ReportingApp.Broken.dll"), new byte[] { 1, 2, 3 });
                var manager = new PluginsManager(App()) { PluginsFolder = folder };
                Assert.Empty(manager.LoadPlugins());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
