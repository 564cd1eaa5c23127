/*
 * Contract for objects that can export themselves as an image stream.
 */
using System.Drawing.Imaging;
using System.IO;

namespace Engine.Navigator.IxroRa.QV
{
    public interface IIxroRaExportableAsImage
    {
        Stream ExportToImage();
        Stream ExportToImage(ImageFormat format);
    }
}
