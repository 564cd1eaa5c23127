namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    /// <summary>
    /// Web renderer settings read from the webrenderer-* application settings. Fields, because the
    /// module parses the settings straight into them.
    /// </summary>
    public class WebRendererSettings
    {
        public WebRendererType Type;
        public int RenderRequestOverallTimeoutMSec;
        public int RenderRequestJsTimeout;
        public int SnapshotEqualityThreshold;
        public int SnapshotMaxCount;
        public string ExePath;
        public string ExeArgs;
        /// <summary>
        /// In CefGrpc mode: the address of the renderer's gRPC service, as host:port.
        /// </summary>
        public string Options;
        public string WsHost;
        public bool SkipProcessStart;
        public int SenseKeepAlivePingIntervalMsec;
    }
}
