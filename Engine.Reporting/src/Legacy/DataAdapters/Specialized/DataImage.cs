/*
 * Exposes an entity's image nodes as an image cursor. Exporting writes the current node's raw
 * bytes as a PNG file in the document's temporary folder and returns that path. File export takes
 * the same route.
 */
using Garvovex.Reporting.Reports.Tree.Content;
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using JaldaRex.Reporting.Interfaces;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
    internal class DataImage<TDataEntity> : SpecializedDataCursor<TDataEntity, IDataImage, ImageNode>, IDataImage, IExportToFile, IExportToImage
            where TDataEntity : DataEntity
    {
        public DataImage(IDataChild interfaceAggregator, IEnumerable<ImageNode> contentImageNodes)
            : base(interfaceAggregator, contentImageNodes)
        {
        }

        public string ExportToFile()
        {
            return ExportToImage();
        }

        public string ExportToImage()
        {
            var imageBytes = CurrentNode?.RawBytes;
            // An empty string, not null, signals that there is no image to write.
            if (CurrentNode == null || imageBytes == null || imageBytes.Length == 0) return "";

            // A fresh GUID gives every export its own file name, so repeated exports do not
            // overwrite each other.
            var guidName = Guid.NewGuid().ToString("N");
            var imagePath = Path.ChangeExtension(Path.Combine(InterfaceAggregator.Doc.GetTemporaryPath(), guidName), "png");
            // The stream must stay open while the image is in use, so the nesting disposes the
            // image before the stream.
            using (var ms = new MemoryStream(imageBytes))
            using (var reportImage = Image.FromStream(ms))
            {
                reportImage.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
            }

            return imagePath;
        }
    }
}
