/*
 * Checks whether a stream's content matches a file extension by passing it to a detector for that
 * format family. Word, Excel and PowerPoint use Aspose format detection, .htm/.html use an HTML
 * parse, and .npx uses a DevExpress report load. Unknown extensions, and any exception from a
 * detector, give false. For .npx, a load that returns null is retried once on a byte-wise XOR of
 * the whole stream with Bkey. Only that retry rewinds the stream to position 0; the other checks
 * read from wherever the stream currently is.
 */
using System;
using System.IO;
using System.Linq;
using Aspose.Cells;
using Aspose.Words;
using Aspose.Slides;
using HtmlAgilityPack;
using DevExpress.XtraReports.UI;

namespace Garvovex.JaldaRex.Repo.Utils
{
    /// <summary>
    /// Implements a utility class for checking the content of a file.
    /// </summary>
    public class FileChecker : IFileChecker
    {
        /// <summary>
        /// Single-byte XOR key applied to every byte; applying it twice restores the original
        /// bytes.
        /// </summary>
        const byte Bkey = 0xA9;
        /// <summary>
        /// Checks if file content matches with <paramref name="fileExtension"/>.
        /// </summary>
        /// <param name="stream">A stream containing file content.</param>
        /// <param name="fileExtension">Extension of the delivered or generated file</param>
        /// <returns>
        /// True if stream content matches fileExtension
        /// </returns>
        public bool CheckContentMatching(Stream stream, string fileExtension)
        {
            try
            {
                // Matching is exact and case-sensitive, so ".DOCX", or an extension without the
                // dot, reaches the final return false.
                switch (fileExtension)
                {
                    case ".doc":
                    case ".docm":
                    case ".docx":
                        return CheckWord(stream);
                    case ".xls":
                    case ".xlsm":
                    case ".xlsx":
                        return CheckExcel(stream);
                    case ".ppt":
                    case ".pptm":
                    case ".pptx":
                        return CheckPowerpoint(stream);
                    case ".htm":
                    case ".html":
                        // Content that fails the HTML test breaks out to the shared return false.
                        if (ContainsHtmlElements(stream))
                            return true;
                        break;
                    case ".npx":
                        // A null report triggers the XOR retry. An exception thrown here skips the
                        // retry and lands in the outer catch, which returns false.
                        XtraReport report = XtraReport.FromStream(stream, false);
                        //if unable to parse the file (probably it is being embedded) try to encrypt
                        if (report == null)
                        {
                            byte[] bytes;
                            using (var input = new MemoryStream())
                            {
                                // Rewinding is needed because the first load has already read from
                                // the stream; the stream must therefore be seekable.
                                stream.Position = 0;
                                stream.CopyTo(input);
                                bytes = input.ToArray();
                            }

                            // XOR is its own inverse, so this one routine both applies and removes
                            // the transform.
                            bytes = XOR_EncryptDecrypt(bytes);

                            using (MemoryStream memStream = new MemoryStream(bytes))
                            {
                                // Errors from the retry are swallowed, leaving report null so the
                                // method returns false.
                                try
                                {
                                    report = XtraReport.FromStream(memStream, false);
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Reached only for .npx; the result is true when either load produced a
                        // report.
                        if (report == null)
                            return false;
                        return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private static bool CheckWord(Stream stream)
        {
            // The detected format is not compared with the extension inside the Word family, e.g.
            // a stream detected as Doc passed with ".docx" still returns true.
            var fileFormatInfo = Aspose.Words.FileFormatUtil.DetectFileFormat(stream);
            switch (fileFormatInfo.LoadFormat)
            {
                case Aspose.Words.LoadFormat.Doc:
                    return true;
                case Aspose.Words.LoadFormat.Docx:
                    return true;
                case Aspose.Words.LoadFormat.Docm:
                    return true;
                default:
                    return false;
            }
        }

        private static bool CheckExcel(Stream stream)
        {
            // Only the Excel97To2003 and Xlsx load formats are accepted; every other detected
            // format returns false, whichever spreadsheet extension was passed.
            var fileFormatInfo = Aspose.Cells.FileFormatUtil.DetectFileFormat(stream);
            switch (fileFormatInfo.LoadFormat)
            {
                case Aspose.Cells.LoadFormat.Excel97To2003:
                    return true;
                case Aspose.Cells.LoadFormat.Xlsx:
                    return true;
                default:
                    return false;
            }
        }

        private static bool CheckPowerpoint(Stream stream)
        {
            // Ppt, Pptx and Pptm detections pass, again regardless of which of the three
            // extensions was given.
            var presentationInfo = PresentationFactory.Instance.GetPresentationInfo(stream);
            switch (presentationInfo.LoadFormat)
            {   
                case Aspose.Slides.LoadFormat.Ppt:
                    return true;
                case Aspose.Slides.LoadFormat.Pptx:
                    return true;
                case Aspose.Slides.LoadFormat.Pptm:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets one crypted array of bytes from an original array of bytes.
        /// </summary>
        /// <param name="bytes">Original array of bytes.</param>
        /// <returns>Crypted array of bytes.</returns>
        private static byte[] XOR_EncryptDecrypt(byte[] bytes)
        {
            // The output has the same length as the input; an empty array gives an empty array.
            var result = new byte[bytes.Length];

            for (var i = 0L; i < result.LongLength; i++)
            {
                // Index i is a long bounded by LongLength, and every byte is transformed
                // independently of its position.
                result[i] = (byte)(bytes[i] ^ Bkey);
            }
            return result;
        }

        private static bool ContainsHtmlElements(Stream stream)
        {
            var doc = new HtmlDocument();
            // Reads the stream as text from its current position to the end.
            doc.LoadHtml(new StreamReader(stream).ReadToEnd());
            var htmlNode = doc.DocumentNode;
            // Both conditions must hold: at least one non-text node, and markup that begins with
            // '<'. For example, leading whitespace or text before the first tag makes the result
            // false.
            return htmlNode.Descendants().Any(n => n.NodeType != HtmlNodeType.Text) && htmlNode.InnerHtml.StartsWith("<");     
        }
    }
}
