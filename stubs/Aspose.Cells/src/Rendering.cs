// Stands in for Aspose.Cells.Rendering (a paid spreadsheet library): printing a workbook and the pdf
// security options. Drawing pages is handed on to LibreOffice (soffice --headless --convert-to) and
// printing to the machine's print system (CUPS lp).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Cells.Rendering
{
    public partial class ImageOrPrintOptions
    {
        public bool PrintWithStatusDialog { get; set; }
        public bool OnePagePerSheet { get; set; }
        public System.Drawing.Imaging.ImageFormat ImageFormat { get; set; }
        public int HorizontalResolution { get; set; } = 96;
        public int VerticalResolution { get; set; } = 96;
    }

    public class WorkbookRender
    {
        readonly Workbook _book;
        readonly ImageOrPrintOptions _options;
        /// <summary>
        /// The options are kept but ToPrinter never reads them, so PrintWithStatusDialog,
        /// OnePagePerSheet and the resolutions do not change the printed pages as they do in
        /// Aspose.Cells.
        /// </summary>
        public WorkbookRender(Workbook workbook, ImageOrPrintOptions options) { _book = workbook; _options = options; }

        /// <summary>Renders the workbook to pdf and sends it to the named printer with lp.</summary>
        public void ToPrinter(string printerName)
        {
            var pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
                _book.Save(pdf, new PdfSaveOptions());
                var args = (string.IsNullOrEmpty(printerName) ? "" : "-d " + Office.Quote(printerName) + " ") + Office.Quote(pdf);
                Office.Run("lp", args, 120000);
            }
            finally { if (File.Exists(pdf)) File.Delete(pdf); }
        }
    }
}

namespace Aspose.Cells.Rendering.PdfSecurity
{
    public class PdfSecurityOptions
    {
        public string UserPassword { get; set; }
        public string OwnerPassword { get; set; }
        public bool AnnotationsPermission { get; set; }
        public bool AssembleDocumentPermission { get; set; }
        public bool ExtractContentPermission { get; set; }
        public bool ExtractContentPermissionObsolete { get; set; }
        public bool FillFormsPermission { get; set; }
        public bool FullQualityPrintPermission { get; set; }
        public bool ModifyDocumentPermission { get; set; }
        public bool PrintPermission { get; set; }
    }
}

namespace Aspose.Cells
{
    /// <summary>Hands pdf, html and tiff output to LibreOffice headless (tiff pages are drawn from the pdf by ghostscript).</summary>
    static class Office
    {
        internal static string Quote(string s) => "'" + s.Replace("'", "'\\''") + "'";

        internal static string Run(string file, string args, int timeoutMs)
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
                    throw new CellsException(file + " did not finish in time.");
                }
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new CellsException(file + " failed (" + p.ExitCode + "): " + errTask.Result + outTask.Result);
                return outTask.Result;
            }
        }

        const string Soffice = "soffice";

        static string J(string name, string type, string value) => "\"" + name + "\":{\"type\":\"" + type + "\",\"value\":\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}";

        /// <summary>LibreOffice's pdf export settings (JSON filter options) for the password, permission and page options given.</summary>
        static string PdfFilter(PdfSaveOptions o)
        {
            var parts = new System.Collections.Generic.List<string>();
            if (o != null)
            {
                if (o.ImageType == System.Drawing.Imaging.ImageFormat.Jpeg) { parts.Add(J("UseLosslessCompression", "boolean", "false")); parts.Add(J("Quality", "long", "75")); }
                else parts.Add(J("UseLosslessCompression", "boolean", "true"));
                var s = o.SecurityOptions;
                if (s != null && !string.IsNullOrEmpty(s.UserPassword))
                {
                    parts.Add(J("EncryptFile", "boolean", "true"));
                    parts.Add(J("DocumentOpenPassword", "string", s.UserPassword));
                }
                if (s != null && !string.IsNullOrEmpty(s.OwnerPassword))
                {
                    parts.Add(J("RestrictPermissions", "boolean", "true"));
                    parts.Add(J("PermissionPassword", "string", s.OwnerPassword));
                    parts.Add(J("Printing", "long", s.PrintPermission ? (s.FullQualityPrintPermission ? "2" : "1") : "0"));
                    // LibreOffice takes one changes level, so only the strongest permission that
                    // is set counts: modify over annotations over fill forms over assemble.
                    // Aspose.Cells keeps each of these as a separate flag. For example,
                    // FillFormsPermission and AssembleDocumentPermission together give "2", the
                    // same as FillFormsPermission alone.
                    parts.Add(J("Changes", "long", s.ModifyDocumentPermission ? "4" : s.AnnotationsPermission ? "3" : s.FillFormsPermission ? "2" : s.AssembleDocumentPermission ? "1" : "0"));
                    parts.Add(J("EnableCopyingOfContent", "boolean", s.ExtractContentPermission ? "true" : "false"));
                    parts.Add(J("EnableTextAccessForAccessibilityTools", "boolean", s.ExtractContentPermissionObsolete ? "true" : "false"));
                }
                if (o.PageCount > 0)
                    parts.Add(J("PageRange", "string", (o.PageIndex + 1) + "-" + (o.PageIndex + o.PageCount)));
                else if (o.PageIndex > 0)
                    parts.Add(J("PageRange", "string", (o.PageIndex + 1) + "-99999"));
            }
            return "pdf:calc_pdf_Export:{" + string.Join(",", parts) + "}";
        }

        /// <summary>Saves the workbook as xlsx in a private folder and lets LibreOffice convert it.</summary>
        internal static void Convert(Workbook book, string target, SaveFormat format, PdfSaveOptions pdf)
        {
            var dir = Path.Combine(Path.GetTempPath(), "cells-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var src = Path.Combine(dir, "book.xlsx");
                var password = book.Settings.Password;
                try
                {
                    book.Settings.Password = "";
                    File.WriteAllBytes(src, book.SaveOoxml());
                }
                finally { book.Settings.Password = password; }
                string filter = format == SaveFormat.Html ? "html:HTML (StarCalc)" : PdfFilter(pdf ?? new PdfSaveOptions());
                var profile = "file://" + Path.Combine(dir, "profile");
                Run(Soffice, "-env:UserInstallation=" + Quote(profile) + " --headless --norestore --convert-to " + Quote(filter) + " --outdir " + Quote(dir) + " " + Quote(src), 300000);
                var outExt = format == SaveFormat.Html ? ".html" : ".pdf";
                var produced = Path.Combine(dir, "book" + outExt);
                if (!File.Exists(produced))
                    throw new CellsException("LibreOffice wrote no " + outExt + " file.");
                var targetDir = Path.GetDirectoryName(Path.GetFullPath(target));
                if (format == SaveFormat.Tiff)
                {
                    var tif = Path.Combine(dir, "pages.tif");
                    Run("gs", "-q -dNOPAUSE -dBATCH -sDEVICE=tiff24nc -r96 -sOutputFile=" + Quote(tif) + " " + Quote(produced), 300000);
                    File.Copy(tif, target, true);
                    return;
                }
                if (format == SaveFormat.Html)
                {
                    // Pictures LibreOffice wrote beside the page go into "<name>_files" and the page refers to them there.
                    var html = File.ReadAllText(produced);
                    var folder = Path.GetFileNameWithoutExtension(target) + "_files";
                    foreach (var f in Directory.GetFiles(dir).Where(f => f != produced && f != src))
                    {
                        var name = Path.GetFileName(f);
                        Directory.CreateDirectory(Path.Combine(targetDir, folder));
                        File.Copy(f, Path.Combine(targetDir, folder, name), true);
                        html = Regex.Replace(html, "(src|href)=\"" + Regex.Escape(name) + "\"", m => m.Groups[1].Value + "=\"" + folder + "/" + name + "\"", RegexOptions.IgnoreCase);
                    }
                    File.WriteAllText(target, html);
                }
                else
                    File.Copy(produced, target, true);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }
    }
}
