// Stands in for the parts of Aspose.Words that render or convert: doc, html, pdf, rtf, odt and
// image output are made from the docx by LibreOffice headless (soffice --convert-to), printing goes
// to the machine's print system (CUPS lp); a .doc with an open password is stored by LibreOffice
// through its Python UNO bridge.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Words.Saving;

namespace Aspose.Words
{
    internal static class Office
    {
        private static readonly object ConvertLock = new object();

        private static string Soffice => "soffice";

        internal static string Quote(string s) => "'" + s.Replace("'", "'\\''") + "'";

        private static string Run(string file, string args, int timeoutMs)
        {
            var psi = new ProcessStartInfo("/bin/sh", "-c " + Quote(file + " " + args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var p = Process.Start(psi))
            {
                var outTask = p.StandardOutput.ReadToEndAsync();
                var errTask = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(timeoutMs))
                {
                    try { p.Kill(); } catch { }
                    throw new InvalidOperationException(file + " did not finish in time.");
                }
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(file + " failed (" + p.ExitCode + "): " + errTask.Result + outTask.Result);
                return outTask.Result;
            }
        }

        internal static string Extension(SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.Doc: return ".doc";
                case SaveFormat.Dot: return ".dot";
                case SaveFormat.Pdf: return ".pdf";
                case SaveFormat.Html: return ".html";
                case SaveFormat.Rtf: return ".rtf";
                case SaveFormat.Odt: return ".odt";
                case SaveFormat.Xps: return ".xps";
                case SaveFormat.Png: return ".png";
                case SaveFormat.Jpeg: return ".jpg";
                case SaveFormat.Tiff: return ".tiff";
                case SaveFormat.Text: return ".txt";
                case SaveFormat.Docm: return ".docm";
                default: return ".docx";
            }
        }

        private static string J(string name, string type, string value) => "\"" + name + "\":{\"type\":\"" + type + "\",\"value\":\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}";

        /// <summary>LibreOffice's export filter (with its JSON settings) for the format and options.</summary>
        private static string Filter(SaveFormat format, SaveOptions options)
        {
            switch (format)
            {
                case SaveFormat.Pdf:
                    var pdf = options as PdfSaveOptions ?? new PdfSaveOptions();
                    var parts = new List<string>();
                    if (pdf.ImageCompression == PdfImageCompression.Jpeg)
                    {
                        parts.Add(J("UseLosslessCompression", "boolean", "false"));
                        parts.Add(J("Quality", "long", pdf.JpegQuality.ToString()));
                    }
                    else
                        parts.Add(J("UseLosslessCompression", "boolean", "true"));
                    // Only whether to downsample is passed on; Aspose's Resolution and
                    // ResolutionThreshold settings have no effect here.
                    parts.Add(J("ReduceImageResolution", "boolean", pdf.DownsampleOptions.DownsampleImages ? "true" : "false"));
                    // Any outline level above zero exports all bookmarks, because the level itself
                    // is not passed on, unlike Aspose, which outlines only bookmarks down to that
                    // level.
                    parts.Add(J("ExportBookmarks", "boolean", pdf.BookmarksOutlineLevel > 0 ? "true" : "false"));
                    return "pdf:writer_pdf_Export:{" + string.Join(",", parts) + "}";
                case SaveFormat.Doc: return "doc:MS Word 97";
                case SaveFormat.Html: return "html:HTML (StarWriter)";
                case SaveFormat.Rtf: return "rtf:Rich Text Format";
                case SaveFormat.Odt: return "odt:writer8";
                case SaveFormat.Png: return "png:writer_png_Export";
                case SaveFormat.Jpeg: return "jpg:writer_jpg_Export";
                // Xps, Tiff, Text and Dot reach this line and throw, though Aspose saves all of
                // them.
                default: throw new NotSupportedException("Saving as " + format + " is not supported.");
            }
        }

        /// <summary>Converts a file's bytes with LibreOffice in a private folder and returns the result's bytes.</summary>
        internal static byte[] ConvertBytes(byte[] input, string inputExtension, string filter, string outputExtension)
        {
            var dir = Path.Combine(Path.GetTempPath(), "words-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var produced = ConvertIn(dir, input, inputExtension, filter, outputExtension);
                return File.ReadAllBytes(produced);
            }
            finally { try { Directory.Delete(dir, true); } catch { } }
        }

        private static string ConvertIn(string dir, byte[] input, string inputExtension, string filter, string outputExtension)
        {
            var src = Path.Combine(dir, "document" + inputExtension);
            File.WriteAllBytes(src, input);
            var outDir = Path.Combine(dir, "out");
            Directory.CreateDirectory(outDir);
            var profile = "file://" + Path.Combine(dir, "profile");
            lock (ConvertLock)
                Run(Soffice, "-env:UserInstallation=" + Quote(profile) + " --headless --norestore --convert-to " + Quote(filter) + " --outdir " + Quote(outDir) + " " + Quote(src), 300000);
            var produced = Path.Combine(outDir, "document" + outputExtension);
            if (!File.Exists(produced))
                throw new InvalidOperationException("LibreOffice wrote no " + outputExtension + " file.");
            return produced;
        }

        /// <summary>
        /// Writes the docx as the asked format. Html pictures go into HtmlSaveOptions.ImagesFolder
        /// (relative to the current directory) and the page refers to them there.
        /// </summary>
        internal static void Convert(byte[] docx, string target, SaveFormat format, SaveOptions options)
        {
            // Of DocSaveOptions only Password is read; Aspose's other settings for the .doc output
            // have no effect here.
            var docPassword = (options as DocSaveOptions)?.Password;
            if (format == SaveFormat.Doc && !string.IsNullOrEmpty(docPassword))
            {
                File.WriteAllBytes(target, StoreWithPassword(docx, "MS Word 97", ".doc", docPassword));
                return;
            }
            var dir = Path.Combine(Path.GetTempPath(), "words-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var outExt = Extension(format);
                var produced = ConvertIn(dir, docx, ".docx", Filter(format, options), outExt);
                if (format == SaveFormat.Html)
                {
                    var html = File.ReadAllText(produced);
                    // Only ImagesFolder of HtmlSaveOptions is read here; Aspose settings such as
                    // ExportImagesAsBase64 or ImagesFolderAlias have no effect.
                    var imagesFolder = (options as HtmlSaveOptions)?.ImagesFolder;
                    var targetDir = Path.GetDirectoryName(Path.GetFullPath(target));
                    var imagesDir = string.IsNullOrEmpty(imagesFolder) ? targetDir : Path.GetFullPath(imagesFolder);
                    foreach (var f in Directory.GetFiles(Path.GetDirectoryName(produced)).Where(f => f != produced))
                    {
                        Directory.CreateDirectory(imagesDir);
                        var name = Path.GetFileName(f);
                        File.Copy(f, Path.Combine(imagesDir, name), true);
                        if (!string.IsNullOrEmpty(imagesFolder))
                            html = Regex.Replace(html, "(src|href)=\"" + Regex.Escape(name) + "\"", m => m.Groups[1].Value + "=\"" + imagesFolder.Replace('\\', '/') + "/" + name + "\"");
                    }
                    File.WriteAllText(target, html);
                }
                else
                    File.Copy(produced, target, true);
            }
            finally { try { Directory.Delete(dir, true); } catch { } }
        }

        // Saving with an open password needs LibreOffice's store call with a Password, which the
        // command line does not offer: this script (Python UNO bridge, Debian python3-uno) starts a
        // private soffice, loads the file and stores it with the filter and password.
        private const string StoreWithPasswordScript = @"
import os, subprocess, sys, time
import uno
from com.sun.star.beans import PropertyValue
soffice, profile, src, dst, filt, password = sys.argv[1:7]
pipe = 'words%d' % os.getpid()
proc = subprocess.Popen([soffice, '-env:UserInstallation=' + profile, '--headless', '--norestore', '--invisible',
                         '--accept=pipe,name=%s;urp;' % pipe], stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
def prop(name, value):
    p = PropertyValue()
    p.Name = name
    p.Value = value
    return p
try:
    local = uno.getComponentContext()
    resolver = local.ServiceManager.createInstanceWithContext('com.sun.star.bridge.UnoUrlResolver', local)
    ctx = None
    for i in range(240):
        try:
            ctx = resolver.resolve('uno:pipe,name=%s;urp;StarOffice.ComponentContext' % pipe)
            break
        except Exception:
            time.sleep(0.25)
    if ctx is None:
        sys.exit('soffice did not start')
    desktop = ctx.ServiceManager.createInstanceWithContext('com.sun.star.frame.Desktop', ctx)
    doc = desktop.loadComponentFromURL(uno.systemPathToFileUrl(src), '_blank', 0, (prop('Hidden', True),))
    doc.storeToURL(uno.systemPathToFileUrl(dst), (prop('FilterName', filt), prop('Password', password)))
    doc.close(True)
finally:
    try:
        desktop.terminate()
    except Exception:
        pass
    try:
        proc.wait(timeout=30)
    except Exception:
        proc.kill()
";

        /// <summary>The file stored by LibreOffice with an open password (filter "MS Word 97").</summary>
        internal static byte[] StoreWithPassword(byte[] docx, string filter, string outputExtension, string password)
        {
            var dir = Path.Combine(Path.GetTempPath(), "words-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var src = Path.Combine(dir, "document.docx");
                var dst = Path.Combine(dir, "protected" + outputExtension);
                var script = Path.Combine(dir, "store.py");
                File.WriteAllBytes(src, docx);
                File.WriteAllText(script, StoreWithPasswordScript);
                var profile = "file://" + Path.Combine(dir, "profile");
                lock (ConvertLock)
                    Run("/usr/bin/python3",
                        string.Join(" ", new[] { script, Soffice, profile, src, dst, filter, password }.Select(Quote)), 300000);
                if (!File.Exists(dst))
                    throw new InvalidOperationException("LibreOffice wrote no " + outputExtension + " file.");
                return File.ReadAllBytes(dst);
            }
            finally { try { Directory.Delete(dir, true); } catch { } }
        }

        /// <summary>Sends a pdf to the printer (the default one when no name is given) with CUPS lp.</summary>
        internal static void Print(string pdf, string printerName)
        {
            var args = (string.IsNullOrEmpty(printerName) ? "" : "-d " + Quote(printerName) + " ") + Quote(pdf);
            // Printing needs CUPS and the lp command; lp returns once the job is queued, so errors
            // of the printer itself never reach the caller.
            Run("lp", args, 120000);
        }
    }
}
