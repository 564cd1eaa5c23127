/*
 * Renders an app object to image bytes and reports queue and render times through out parameters.
 */
using Garvovex.Printing;

namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    internal interface IRender
    {
        byte[] Render(string appId, string identity, string typeId, string objId, int width, int height, int dpi, ImageType imageType, int timeout, out int queueTime, out int renderTime);
    }
}
