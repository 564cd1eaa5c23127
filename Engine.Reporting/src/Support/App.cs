/*
 * Supplies the application services the reporting interfaces ask for. Reporting instances come
 * from the injected factory, temporary files go under a Reporting\Temp folder in the system temp
 * path, and thread naming acts on the calling thread.
 */
using System;
using System.IO;
using System.Threading;
using JaldaRex.Reporting.Interfaces;

namespace Engine.Reporting.Support
{
    public class App : JaldaRex.Reporting.Interfaces.App, IApplication
    {
        /// <summary>
        /// Invoked on every GetReporting call, so whether instances are shared depends entirely on
        /// the factory.
        /// </summary>
        readonly Func<JaldaRex.Reporting.Interfaces.Reporting> _reportingFactory;
        public App(Func<JaldaRex.Reporting.Interfaces.Reporting> reportingFactory)
        {
            _reportingFactory = reportingFactory;
        }

        public JaldaRex.Reporting.Interfaces.Reporting GetReporting()
        {
            return _reportingFactory();
        }

        public DataApps GetDataApps()
        {
            throw new NotImplementedException();
        }

        public ILoggerEx GetLogger()
        {
            throw new NotImplementedException();
        }

        public void RegisterApplicationInterface(object ApplicationInterface)
        {
            throw new NotImplementedException();
        }

        public string GetTemporaryPath()
        {
            // Nested Combine calls add two levels; for a temp path <temp>, the result is
            // <temp>\Reporting\Temp.
            var tempFolder = Path.Combine(Path.Combine(Path.GetTempPath(), "Reporting"), "Temp");
            // CreateDirectory also creates a missing Reporting parent, so a single call builds
            // both levels.
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);
            return tempFolder;
        }

        public IPdfPrinter GetPdfPrinter(PdfPrinterSettings Settings)
        {
            throw new NotImplementedException();
        }

        public bool IsService
        {
            get { throw new NotImplementedException(); }
        }

        public string CommonAppData
        {
            get { throw new NotImplementedException(); }
        }

        public string Version
        {
            get { throw new NotImplementedException(); }
        }

        public string SkinName
        {
            get { throw new NotImplementedException(); }
        }

        public bool DisableObjectsCache
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsCached
        {
            // Fixed at false, so this app always reports itself as not cached.
            get { return false; }
        }

        public void SetThreadName(string ThreadName)
        {
            // Names whichever thread runs this call, not a thread owned by this object.
            Thread.CurrentThread.Name = ThreadName;
        }

        public string ThreadName
        {
            // Reads the calling thread's name, which is null if it was never set.
            get { return Thread.CurrentThread.Name; }
        }
    }
}
