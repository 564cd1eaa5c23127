/*
 * Lists the two web renderer backends that can be chosen.
 */
namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    public enum WebRendererType
    {
        CefSharp,
        CefGrpc
    }
}
