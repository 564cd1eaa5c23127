namespace Garvovex.Reporting.Engine.Messages.Requests
{
    /// <summary>
    /// Tells whether an image keeps its size or is resized when it does not fit.
    /// </summary>
    public enum FallbackStrategy
    {
        KeepOriginalSize,
        Resize,
        FallbackToZoom,
        ReturnDefaultRenderError,

        // Other names callers use for the same strategies.
        ReturnActualSizeRender = KeepOriginalSize,
        FallbackToBestFit = Resize
    }
}
