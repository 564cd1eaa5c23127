/*
 * Renders objects through one MashupDriver hosted in a browser that the remoting server opens. The
 * driver and its browser are made on the first Render and reused after that. Creation happens
 * under a lock, so concurrent first calls share one browser. Dispose releases the browser and
 * clears both fields, so a later Render opens a fresh browser.
 */
using System;
using System.Drawing;
using Garvovex.Printing;
using Garvovex.Printing.Rendering;
using Garvovex.Printing.Rendering.CefSharp.Communication;

namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    /// <summary>
    /// The in-process (CefSharp) mashup: a MashupDriver in a browser of the renderer host, opened
    /// on first use.
    /// </summary>
    public class MashupServer : AbstractMashup
    {
        private readonly RemotingServer _remotingServer;
        private readonly WebRendererSettings _webRendererSettings;
        private readonly object _lock = new object();
        private MashupDriver _driver;
        private IRenderBrowser _browser;

        public MashupServer(SelneTroConnectionString connectionString, RemotingServer remotingServer, WebRendererSettings webRendererSettings) : base(connectionString)
        {
            _remotingServer = remotingServer;
            _webRendererSettings = webRendererSettings;
        }

        private MashupDriver Driver()
        {
            lock (_lock)
            {
                if (_driver != null)
                    return _driver;

                // The settings are copied into the driver when it is made, so changing them later
                // does not reach a driver that already exists.
                var driver = new MashupDriver
                {
                    SnapshotEqualityThreshold = _webRendererSettings.SnapshotEqualityThreshold,
                    SnapshotMaxCount = _webRendererSettings.SnapshotMaxCount,
                    RenderJsTimeoutMsec = _webRendererSettings.RenderRequestJsTimeout,
                };
                // _driver is assigned only after OpenBrowser returns, so if opening throws, the
                // next call tries again.
                _browser = _remotingServer.OpenBrowser(driver);
                return _driver = driver;
            }
        }

        public override byte[] Render(string appId, string identity, string typeId, string objId, int width, int height,
            int dpi, ImageType imageType, int timeout, out int queueTime, out int renderTime)
        {
            // Width and height become a Size; the queue and render times come straight back from
            // the driver.
            return Driver().Render(appId, identity, typeId, objId, new Size(width, height), dpi, imageType, timeout, out queueTime, out renderTime);
        }

        public override void Dispose()
        {
            // The browser is disposed only if it implements IDisposable; holding the lock keeps a
            // Render from making a new driver halfway through.
            lock (_lock)
            {
                (_browser as IDisposable)?.Dispose();
                _browser = null;
                _driver = null;
            }
        }
    }
}
