/*
 * Renders an Aspose PDF document to image files through whichever device the caller built, and
 * reports whether that device type was handled. A TIFF device either writes the whole document
 * into one file or, when splitting is requested and there is more than one page, writes one file
 * per page. Any other image device writes one file per page unless the document has exactly one
 * page. Each split file takes the output name with a zero-padded page suffix before the extension.
 */
using Aspose.Pdf.Devices;
using System.IO;

namespace Telmerio.NET.Drawing
{
        /// <summary>
        /// Device helper class.
        /// </summary>
        internal static class DeviceHelper
        {
                /// <summary>
                /// Processes the document with the specified device.
                /// </summary>
                /// <param name="device">The device.</param>
                /// <param name="Document">The document.</param>
                /// <param name="Output">The output file.</param>
                /// <returns>True if device has been recognized, false otherwise</returns>
                internal static bool ProcessEx(this Device device,
                    Aspose.Pdf.Document Document, string Output, bool isMultiPage)
                {
                        if (device is TiffDevice)
                        {
                                // With the flag off, or with a single page, the whole document
                                // goes into the one Output file. With it on and 3 pages,
                                // "scan.tiff" yields scan-P00001.tiff through scan-P00003.tiff.
                                if (isMultiPage && Document.Pages.Count > 1)
                                {
                                        string Extension = Path.GetExtension(Output);
                                        string Name = Output.Replace(Extension, "");

                                        // Aspose numbers pages from 1, so the loop runs from 1 to
                                        // Count inclusive, and each Process call covers the
                                        // one-page range i to i.
                                        for (int i = 1; i <= Document.Pages.Count; i++)
                                        {
                                                (device as TiffDevice).Process(Document, i, i,
                                                        Name + "-P" + i.ToString("D5") + Extension);
                                        }
                                }
                                else
                                {
                                        (device as TiffDevice).Process(Document, Output);
                                }
                                return true;
                        }
                        else if (device is ImageDevice)
                        {
                                var imageDevice = device as ImageDevice;
                                // Only a document of exactly one page is written to Output itself.
                                // A zero-page document takes the loop below, which writes nothing
                                // but still returns true.
                                if (Document.Pages.Count == 1)
                                {
                                        imageDevice.Process(Document.Pages[1], Output);
                                }
                                else
                                {
                                        string Extension = Path.GetExtension(Output);
                                        string Name = Output.Replace(Extension, "");

                                        for (int i = 1; i <= Document.Pages.Count; i++)
                                        {
                                                imageDevice.Process(Document.Pages[i],
                                                    Name + "-P" + i.ToString("D5") + Extension);
                                        }
                                }
                                return true;
                        }
                        // Any other device type writes no output and signals false.
                        return false;
                }
        }
}
