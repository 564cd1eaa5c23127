// Stands in for the CefSharp (Chromium) page renderer host that the navigator plug-in drives
// through these contracts. Chromium can't be hosted here, so the stand-in offers the contracts
// and a remoting server that has no browser to hand out: opening one fails with
// NotSupportedException.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Builder;
using Garvovex.Printing;
using log4net;

namespace Garvovex.Printing.Rendering
{
    public interface IRpcServer { }

    public interface IRenderBrowserPageFrame
    {
        int Width { get; }
        int Height { get; }
        Color this[int x, int y] { get; }
        Bitmap GetBitmap();
    }

    public interface IRenderBrowserResourceContext
    {
        void RegisterJavaScriptObject<T>(string name) where T : new();
        void RegisterUrlResponseContent(Uri url, Stream content);
    }

    public interface IRenderBrowserRenderContext
    {
        T EvaluateJavaScript<T>(string code, T defaultValue);
        void ExecuteJavaScript(string code, CancellationToken cancellationToken);
        T GetJavaScriptObject<T>(string name);
        Task<bool> SetCookieAsync(string url, Cookie cookie);
        void Load(Uri url);
        void BeginFrameElaboration(Func<IRenderBrowserPageFrame, bool> frameFilter);
        void EndFrameElaboration();
        Size RenderingSize { get; }
        void SetDesideredOutputSettings(int dpi, Size size);
        int LoadingResourceCount();
        void ClearFrames();
        void WaitForAvailableFrame(CancellationToken cancellationToken);
        byte[] TakeFrame(ImageType imageType, ref int frameId, CancellationToken cancellationToken);
        void ThrashAndRecycle();
        double Zoom { get; }
        int Dpi { get; }
    }

    public interface IRenderBrowser
    {
        int MaximumRenderers { get; set; }
        bool ResetDpiAndZoomOnEachRequest { get; set; }
        long MaxRenderedPixelsPerTab { get; set; }
        byte[] Render(Func<IRenderBrowserRenderContext, CancellationToken, byte[]> render, int timeoutMsec);
    }

    public interface IRenderBrowserDriver
    {
        void ConfigureBrowser(IRenderBrowser browser);
        void InitializePageResources(IRenderBrowserResourceContext page);
        void InitializePageRendering(IRenderBrowserRenderContext page);
    }
}

namespace Garvovex.Printing.Rendering.CefSharp
{
    public interface ICefSharpLoggerFactory
    {
        ILog GetLog(Type type);
    }

    public interface ICefSharpLoggerModule
    {
        IRegistrationBuilder<ICefSharpLoggerFactory, ConcreteReflectionActivatorData, SingleRegistrationStyle> CreateILoggerFactory(ContainerBuilder builder);
    }
}

namespace Garvovex.Printing.Rendering.CefSharp.Communication
{
    // The server the out-of-process renderer host talks to. With no Chromium host here, a browser
    // can't be opened for a driver.
    public class RemotingServer : IRpcServer, IDisposable
    {
        readonly ILog _log;

        public RemotingServer(Type loggerModuleType, ILog log)
        {
            LoggerModuleType = loggerModuleType;
            _log = log;
        }

        public Type LoggerModuleType { get; }

        public IRenderBrowser OpenBrowser(IRenderBrowserDriver driver)
        {
            _log.Error("The CefSharp renderer host is not available on this machine.");
            throw new NotSupportedException("The CefSharp renderer host is not available on this machine.");
        }

        public void Dispose() { }
    }
}
