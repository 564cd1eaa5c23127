// Part of the Aspose.Cells stand-in: BIFF (.xls) files are read and written with NPOI's HSSF and
// turned into / taken from the ClosedXML workbook the replacement works on. Open passwords are
// written as BIFF8 RC4 encryption (Rc4 below).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells
{
    static class Biff
    {
        
        static XLColor Color(HSSFWorkbook wb, short index)
        {
            var c = wb.GetCustomPalette().GetColor(index);
            if (c == null || index == NPOI.HSSF.Util.HSSFColor.Automatic.Index) return null;
            var rgb = c.RGB;
            return XLColor.FromArgb(rgb[0], rgb[1], rgb[2]);
        }

        /// <summary>Reads a BIFF workbook: values (formulas as their stored results), formats, sizes, merged areas and pictures.</summary>
        internal static XLWorkbook Read(byte[] bytes, string password, out Dictionary<int, List<Drawing.Picture>> pictures)
        {
            // Comments, hyperlinks, conditional formats, named ranges and print settings in the
            // file are not carried over in this stub, whereas Aspose.Cells loads them from an .xls
            // file.
            var wb = new HSSFWorkbook(new MemoryStream(Decrypt(bytes, password)));
            var xl = new XLWorkbook();
            pictures = new Dictionary<int, List<Drawing.Picture>>();
            var styleCache = new Dictionary<short, Action<IXLStyle>>();
            for (int si = 0; si < wb.NumberOfSheets; si++)
            {
                var sh = (HSSFSheet)wb.GetSheetAt(si);
                var ws = xl.AddWorksheet(sh.SheetName);
                if (wb.ActiveSheetIndex == si) ws.SetTabActive();
                for (int r = sh.FirstRowNum; r <= sh.LastRowNum; r++)
                {
                    var row = sh.GetRow(r);
                    if (row == null) continue;
                    if (row.IsFormatted || row.Height != sh.DefaultRowHeight) ws.Row(r + 1).Height = row.HeightInPoints;
                    if (row.ZeroHeight) ws.Row(r + 1).Hide();
                    foreach (var c in row.Cells)
                    {
                        var xc = ws.Cell(r + 1, c.ColumnIndex + 1);
                        // A formula cell keeps only its cached result here, so the formula itself
                        // is lost on reading; Aspose.Cells loads the formula along with its value.
                        var type = c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType;
                        switch (type)
                        {
                            case CellType.Numeric:
                                if (DateUtil.IsCellDateFormatted(c)) xc.Value = c.DateCellValue ?? DateTime.FromOADate(c.NumericCellValue);
                                else xc.Value = c.NumericCellValue;
                                break;
                            case CellType.String: xc.Value = c.StringCellValue; break;
                            case CellType.Boolean: xc.Value = c.BooleanCellValue; break;
                            // Every error code becomes #VALUE! in this stub, whereas Aspose.Cells
                            // keeps the cell's own error, such as #DIV/0! or #N/A.
                            case CellType.Error: xc.Value = XLError.IncompatibleValue; break;
                        }
                        if (!styleCache.TryGetValue(c.CellStyle.Index, out var apply))
                            styleCache[c.CellStyle.Index] = apply = StyleReader(wb, (HSSFCellStyle)c.CellStyle);
                        apply(xc.Style);
                    }
                }
                int lastCol = Enumerable.Range(sh.FirstRowNum, Math.Max(0, sh.LastRowNum - sh.FirstRowNum + 1)).Select(r => (int)(sh.GetRow(r)?.LastCellNum ?? 0)).DefaultIfEmpty(0).Max();
                for (int c = 0; c < Math.Max(lastCol, 1); c++)
                {
                    ws.Column(c + 1).Width = sh.GetColumnWidth(c) / 256.0;
                    if (sh.IsColumnHidden(c)) ws.Column(c + 1).Hide();
                }
                foreach (var m in sh.MergedRegions)
                    ws.Range(m.FirstRow + 1, m.FirstColumn + 1, m.LastRow + 1, m.LastColumn + 1).Merge();
                var list = new List<Drawing.Picture>();
                if (sh.DrawingPatriarch is HSSFPatriarch pat)
                    foreach (var p in pat.Children.OfType<HSSFPicture>())
                    {
                        var data = p.PictureData?.Data;
                        if (data == null) continue;
                        var a = (HSSFClientAnchor)p.Anchor;
                        var pic = Drawing.Picture.FromData(data);
                        pic.UpperLeftRow = a.Row1;
                        pic.UpperLeftColumn = a.Col1;
                        list.Add(pic);
                    }
                pictures[si] = list;
            }
            if (xl.Worksheets.Count == 0) xl.AddWorksheet("Sheet1");
            return xl;
        }

        /// <summary>
        /// A workbook stream with an RC4 FILEPASS record is decrypted with the password; the
        /// FILEPASS record then becomes an unknown record of the same size, so stream offsets hold.
        /// </summary>
        static byte[] Decrypt(byte[] bytes, string password)
        {
            var fs = new NPOI.POIFS.FileSystem.POIFSFileSystem(new MemoryStream(bytes));
            var name = fs.Root.HasEntry("Workbook") ? "Workbook" : "Book";
            var data = Rc4.ReadStream(fs, name);
            int second = 4 + (data[2] | data[3] << 8);
            if (data.Length < second + 4 || (data[second] | data[second + 1] << 8) != 0x002F)
                return bytes;
            int type = data[second + 4] | data[second + 5] << 8, major = data[second + 6] | data[second + 7] << 8, minor = data[second + 8] | data[second + 9] << 8;
            if (type != 1 || major != 1 || minor != 1)
                throw new CellsException("The workbook's encryption is not supported.");
            Func<int, byte[]> part = at => data.Skip(second + 10 + at).Take(16).ToArray();
            var rc4 = new Rc4(password, part(0));
            if (string.IsNullOrEmpty(password) || !rc4.Verifies(part(16), part(32)))
                throw new CellsException("Invalid password.");
            rc4.Apply(data);
            data[second] = 0xFF; data[second + 1] = 0x1F;
            fs.Root.GetEntry(name).Delete();
            fs.CreateDocument(new MemoryStream(data), name);
            var outStream = new MemoryStream();
            fs.WriteFileSystem(outStream);
            return outStream.ToArray();
        }

        static Action<IXLStyle> StyleReader(HSSFWorkbook wb, HSSFCellStyle s)
        {
            var f = s.GetFont(wb);
            var format = s.GetDataFormatString();
            var fill = s.FillPattern == FillPattern.NoFill ? null : Color(wb, s.FillForegroundColor);
            var fontColor = Color(wb, f.Color);
            return x =>
            {
                x.Font.FontName = f.FontName;
                x.Font.FontSize = f.FontHeightInPoints;
                x.Font.Bold = f.IsBold;
                x.Font.Italic = f.IsItalic;
                x.Font.Strikethrough = f.IsStrikeout;
                if (f.Underline != NPOI.SS.UserModel.FontUnderlineType.None) x.Font.Underline = XLFontUnderlineValues.Single;
                if (fontColor != null) x.Font.FontColor = fontColor;
                // Any fill pattern other than none turns into a solid fill, and any underline
                // becomes single; Aspose.Cells keeps the pattern, its second colour and the
                // underline kind.
                if (fill != null) { x.Fill.PatternType = XLFillPatternValues.Solid; x.Fill.BackgroundColor = fill; }
                if (!string.IsNullOrEmpty(format) && format != "General") x.NumberFormat.Format = format;
                x.Alignment.WrapText = s.WrapText;
                switch (s.Alignment)
                {
                    case HorizontalAlignment.Left: x.Alignment.Horizontal = XLAlignmentHorizontalValues.Left; break;
                    case HorizontalAlignment.Center: x.Alignment.Horizontal = XLAlignmentHorizontalValues.Center; break;
                    case HorizontalAlignment.Right: x.Alignment.Horizontal = XLAlignmentHorizontalValues.Right; break;
                    case HorizontalAlignment.Justify: x.Alignment.Horizontal = XLAlignmentHorizontalValues.Justify; break;
                }
                switch (s.VerticalAlignment)
                {
                    case VerticalAlignment.Top: x.Alignment.Vertical = XLAlignmentVerticalValues.Top; break;
                    case VerticalAlignment.Center: x.Alignment.Vertical = XLAlignmentVerticalValues.Center; break;
                }
                x.Border.LeftBorder = BorderFrom(s.BorderLeft);
                x.Border.RightBorder = BorderFrom(s.BorderRight);
                x.Border.TopBorder = BorderFrom(s.BorderTop);
                x.Border.BottomBorder = BorderFrom(s.BorderBottom);
            };
        }

        static XLBorderStyleValues BorderFrom(BorderStyle b)
        {
            switch (b)
            {
                case BorderStyle.Thin: return XLBorderStyleValues.Thin;
                case BorderStyle.Medium: return XLBorderStyleValues.Medium;
                case BorderStyle.Thick: return XLBorderStyleValues.Thick;
                case BorderStyle.Dashed: return XLBorderStyleValues.Dashed;
                case BorderStyle.Dotted: return XLBorderStyleValues.Dotted;
                case BorderStyle.Double: return XLBorderStyleValues.Double;
                case BorderStyle.Hair: return XLBorderStyleValues.Hair;
                case BorderStyle.None: return XLBorderStyleValues.None;
            }
            // Border styles without a case above, such as dash-dot or slanted dash-dot, are read
            // as thin here; Aspose.Cells keeps each border style as stored.
            return XLBorderStyleValues.Thin;
        }

        static BorderStyle BorderTo(XLBorderStyleValues b)
        {
            switch (b)
            {
                case XLBorderStyleValues.None: return BorderStyle.None;
                case XLBorderStyleValues.Medium: return BorderStyle.Medium;
                case XLBorderStyleValues.Thick: return BorderStyle.Thick;
                case XLBorderStyleValues.Dashed: return BorderStyle.Dashed;
                case XLBorderStyleValues.Dotted: return BorderStyle.Dotted;
                case XLBorderStyleValues.Double: return BorderStyle.Double;
                case XLBorderStyleValues.Hair: return BorderStyle.Hair;
            }
            // On writing, border styles without a case above, including Thin itself and the
            // dash-dot kinds, all become thin.
            return BorderStyle.Thin;
        }

        /// <summary>Writes the workbook as BIFF8: values, formulas, formats, sizes, merged areas and pictures; RC4-encrypted when a password is given.</summary>
        internal static void Write(Workbook book, Stream stream, string password)
        {
            var wb = new HSSFWorkbook();
            var styles = new Dictionary<string, ICellStyle>();
            var fonts = new Dictionary<string, IFont>();
            var palette = wb.GetCustomPalette();
            short ColorIndex(XLColor c)
            {
                var col = Style.ToColor(c);
                if (col.IsEmpty) return NPOI.HSSF.Util.HSSFColor.Automatic.Index;
                return (palette.FindColor(col.R, col.G, col.B) ?? palette.FindSimilarColor(col.R, col.G, col.B)).Indexed;
            }
            foreach (var sheet in book.Worksheets.List)
            {
                var xs = sheet.X;
                var sh = wb.CreateSheet(xs.Name);
                foreach (var xc in xs.CellsUsed(XLCellsUsedOptions.All))
                {
                    int r = xc.Address.RowNumber - 1, c = xc.Address.ColumnNumber - 1;
                    if (r > 65535 || c > 255) continue;
                    var row = sh.GetRow(r) ?? sh.CreateRow(r);
                    var cell = row.CreateCell(c);
                    var v = xc.Value;
                    bool formulaSet = false;
                    if (xc.HasFormula)
                        try { cell.SetCellFormula(xc.FormulaA1); formulaSet = true; } catch (Exception) { }
                    if (!formulaSet)
                        switch (v.Type)
                        {
                            case XLDataType.Number: cell.SetCellValue(v.GetNumber()); break;
                            case XLDataType.DateTime: cell.SetCellValue(v.GetDateTime().ToOADate()); break;
                            case XLDataType.TimeSpan: cell.SetCellValue(v.GetTimeSpan().TotalDays); break;
                            case XLDataType.Boolean: cell.SetCellValue(v.GetBoolean()); break;
                            case XLDataType.Text: cell.SetCellValue(v.GetText()); break;
                            // Every error value is written as #VALUE!, whatever error the cell
                            // held; Aspose.Cells writes the cell's own error code.
                            case XLDataType.Error: cell.SetCellErrorValue(FormulaError.VALUE.Code); break;
                        }
                    var st = xc.Style;
                    var fmt = st.NumberFormat.Format;
                    if (string.IsNullOrEmpty(fmt)) fmt = BuiltinFormats.GetBuiltinFormat(st.NumberFormat.NumberFormatId) ?? "General";
                    if (v.Type == XLDataType.DateTime && fmt == "General") fmt = "m/d/yy h:mm";
                    var key = string.Join("|", st.Font.FontName, st.Font.FontSize, st.Font.Bold, st.Font.Italic, st.Font.Underline, st.Font.Strikethrough, Style.ToColor(st.Font.FontColor).ToArgb(),
                        st.Fill.PatternType, Style.ToColor(st.Fill.BackgroundColor).ToArgb(), fmt, st.Alignment.Horizontal, st.Alignment.Vertical, st.Alignment.WrapText,
                        st.Border.LeftBorder, st.Border.RightBorder, st.Border.TopBorder, st.Border.BottomBorder);
                    if (!styles.TryGetValue(key, out var cs))
                    {
                        cs = wb.CreateCellStyle();
                        var fkey = string.Join("|", st.Font.FontName, st.Font.FontSize, st.Font.Bold, st.Font.Italic, st.Font.Underline, st.Font.Strikethrough, Style.ToColor(st.Font.FontColor).ToArgb());
                        if (!fonts.TryGetValue(fkey, out var font))
                        {
                            font = wb.CreateFont();
                            font.FontName = st.Font.FontName;
                            font.FontHeightInPoints = st.Font.FontSize;
                            font.IsBold = st.Font.Bold;
                            font.IsItalic = st.Font.Italic;
                            font.IsStrikeout = st.Font.Strikethrough;
                            if (st.Font.Underline != XLFontUnderlineValues.None) font.Underline = NPOI.SS.UserModel.FontUnderlineType.Single;
                            font.Color = ColorIndex(st.Font.FontColor);
                            fonts[fkey] = font;
                        }
                        cs.SetFont(font);
                        if (st.Fill.PatternType != XLFillPatternValues.None)
                        {
                            // Patterned fills are written as solid ones in the background colour;
                            // Aspose.Cells writes the pattern itself.
                            cs.FillPattern = FillPattern.SolidForeground;
                            cs.FillForegroundColor = ColorIndex(st.Fill.BackgroundColor);
                        }
                        cs.DataFormat = wb.CreateDataFormat().GetFormat(fmt);
                        cs.WrapText = st.Alignment.WrapText;
                        cs.Alignment = st.Alignment.Horizontal == XLAlignmentHorizontalValues.Left ? HorizontalAlignment.Left
                            : st.Alignment.Horizontal == XLAlignmentHorizontalValues.Center ? HorizontalAlignment.Center
                            : st.Alignment.Horizontal == XLAlignmentHorizontalValues.Right ? HorizontalAlignment.Right : HorizontalAlignment.General;
                        cs.VerticalAlignment = st.Alignment.Vertical == XLAlignmentVerticalValues.Top ? VerticalAlignment.Top
                            : st.Alignment.Vertical == XLAlignmentVerticalValues.Center ? VerticalAlignment.Center : VerticalAlignment.Bottom;
                        cs.BorderLeft = BorderTo(st.Border.LeftBorder);
                        cs.BorderRight = BorderTo(st.Border.RightBorder);
                        cs.BorderTop = BorderTo(st.Border.TopBorder);
                        cs.BorderBottom = BorderTo(st.Border.BottomBorder);
                        styles[key] = cs;
                    }
                    cell.CellStyle = cs;
                }
                foreach (var col in xs.ColumnsUsed(XLCellsUsedOptions.All))
                {
                    int c = col.ColumnNumber() - 1;
                    if (c > 255) continue;
                    sh.SetColumnWidth(c, (int)Math.Min(255 * 256, col.Width * 256));
                    if (col.IsHidden) sh.SetColumnHidden(c, true);
                }
                foreach (var xr in xs.RowsUsed(XLCellsUsedOptions.All))
                {
                    int r = xr.RowNumber() - 1;
                    if (r > 65535) continue;
                    var row = sh.GetRow(r) ?? sh.CreateRow(r);
                    row.HeightInPoints = (float)xr.Height;
                    if (xr.IsHidden) row.ZeroHeight = true;
                }
                foreach (var m in xs.MergedRanges)
                {
                    var a = m.RangeAddress;
                    if (a.LastAddress.RowNumber <= 65536 && a.LastAddress.ColumnNumber <= 256)
                        sh.AddMergedRegion(new CellRangeAddress(a.FirstAddress.RowNumber - 1, a.LastAddress.RowNumber - 1, a.FirstAddress.ColumnNumber - 1, a.LastAddress.ColumnNumber - 1));
                }
                var pics = sheet.Shapes.List.OfType<Drawing.Picture>().ToList();
                if (pics.Count > 0)
                {
                    var pat = sh.CreateDrawingPatriarch();
                    foreach (var p in pics)
                    {
                        var info = SixLabors.ImageSharp.Image.DetectFormat(p.Data);
                        var type = info?.Name == "PNG" ? PictureType.PNG : info?.Name == "JPEG" ? PictureType.JPEG : info?.Name == "BMP" ? PictureType.DIB : PictureType.PNG;
                        int idx = wb.AddPicture(p.Data, type);
                        var anchor = new HSSFClientAnchor(0, 0, 0, 0, p.UpperLeftColumn, p.UpperLeftRow, p.LowerRightColumn + 1, p.LowerRightRow + 1);
                        pat.CreatePicture(anchor, idx);
                    }
                }
            }
            if (wb.NumberOfSheets == 0) wb.CreateSheet("Sheet1");
            wb.SetActiveSheet(Math.Max(0, Math.Min(book.Worksheets.ActiveSheetIndex, wb.NumberOfSheets - 1)));
            Rc4 rc4 = null;
            if (!string.IsNullOrEmpty(password))
            {
                rc4 = new Rc4(password);
                // Added through the record list itself, which keeps its positions of later records right.
                var records = (NPOI.HSSF.Model.WorkbookRecordList)typeof(NPOI.HSSF.Model.InternalWorkbook)
                    .GetField("records", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(wb.Workbook);
                records.Add(1, new FilePass(rc4));
            }
            var ms = new MemoryStream();
            wb.Write(ms);
            var bytes = ms.ToArray();
            if (rc4 != null)
                bytes = rc4.EncryptWorkbookStream(bytes);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The FILEPASS record that marks a BIFF8 workbook stream as RC4-encrypted.</summary>
        sealed class FilePass : NPOI.HSSF.Record.StandardRecord
        {
            readonly Rc4 _rc4;
            public FilePass(Rc4 rc4) { _rc4 = rc4; }
            public override short Sid => 0x002F;
            protected override int DataSize => 54;
            public override void Serialize(NPOI.Util.ILittleEndianOutput out1)
            {
                out1.WriteShort(1);
                out1.WriteShort(1);
                out1.WriteShort(1);
                out1.Write(_rc4.Salt);
                out1.Write(_rc4.EncryptedVerifier);
                out1.Write(_rc4.EncryptedVerifierHash);
            }
        }

        /// <summary>
        /// BIFF8 open-password encryption (RC4 with an MD5-derived 40-bit key, as Excel 97-2003
        /// writes it): record bodies after FILEPASS are encrypted with a keystream that follows
        /// the stream position and is rekeyed every 1024 bytes.
        /// </summary>
        sealed class Rc4
        {
            public byte[] Salt = new byte[16];
            public readonly byte[] EncryptedVerifier;
            public readonly byte[] EncryptedVerifierHash;
            readonly byte[] _key5;

            public Rc4(string password) : this(password, null) { }

            /// <summary>With a salt read from a file's FILEPASS record the keys for decrypting it; without, new random ones.</summary>
            public Rc4(string password, byte[] salt)
            {
                var rng = System.Security.Cryptography.RandomNumberGenerator.Create();
                if (salt != null) Salt = salt; else rng.GetBytes(Salt);
                var verifier = new byte[16];
                rng.GetBytes(verifier);
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    var h0 = md5.ComputeHash(System.Text.Encoding.Unicode.GetBytes(password ?? ""));
                    var buffer = new List<byte>();
                    for (int i = 0; i < 16; i++) { buffer.AddRange(h0.Take(5)); buffer.AddRange(Salt); }
                    _key5 = md5.ComputeHash(buffer.ToArray()).Take(5).ToArray();
                    var ks = Keystream(0);
                    EncryptedVerifier = verifier.Select(b => (byte)(b ^ ks.Next())).ToArray();
                    EncryptedVerifierHash = md5.ComputeHash(verifier).Select(b => (byte)(b ^ ks.Next())).ToArray();
                }
            }

            /// <summary>Whether the password gives the verifier and hash a file's FILEPASS holds.</summary>
            public bool Verifies(byte[] encryptedVerifier, byte[] encryptedVerifierHash)
            {
                var ks = Keystream(0);
                var verifier = encryptedVerifier.Select(b => (byte)(b ^ ks.Next())).ToArray();
                var hash = encryptedVerifierHash.Select(b => (byte)(b ^ ks.Next())).ToArray();
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return md5.ComputeHash(verifier).SequenceEqual(hash);
            }

            Cipher Keystream(int block)
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return new Cipher(md5.ComputeHash(_key5.Concat(BitConverter.GetBytes(block)).ToArray()));
            }

            static readonly HashSet<int> Plain = new HashSet<int> { 0x0809, 0x002F, 0x0194, 0x0195, 0x00E1, 0x0196, 0x0138 };

            /// <summary>Encrypts the Workbook stream inside the compound file NPOI wrote.</summary>
            public byte[] EncryptWorkbookStream(byte[] file)
            {
                var fs = new NPOI.POIFS.FileSystem.POIFSFileSystem(new MemoryStream(file));
                var data = ReadStream(fs, "Workbook");
                Apply(data);
                fs.Root.GetEntry("Workbook").Delete();
                fs.CreateDocument(new MemoryStream(data), "Workbook");
                var outStream = new MemoryStream();
                fs.WriteFileSystem(outStream);
                return outStream.ToArray();
            }

            internal static byte[] ReadStream(NPOI.POIFS.FileSystem.POIFSFileSystem fs, string name)
            {
                using (var s = fs.CreateDocumentInputStream(name))
                {
                    var buf = new MemoryStream();
                    var chunk = new byte[8192];
                    int n;
                    while ((n = s.Read(chunk, 0, chunk.Length)) > 0) buf.Write(chunk, 0, n);
                    return buf.ToArray();
                }
            }

            /// <summary>XORs the keystream over every record body that is encrypted (the same step encrypts and decrypts).</summary>
            public void Apply(byte[] data)
            {
                int block = -1, posInBlock = 0;
                Cipher cipher = null;
                for (int pos = 0; pos + 4 <= data.Length;)
                {
                    int sid = data[pos] | data[pos + 1] << 8, len = data[pos + 2] | data[pos + 3] << 8;
                    int start = pos + 4 + (sid == 0x0085 ? 4 : 0), end = pos + 4 + len;
                    if (!Plain.Contains(sid))
                        for (int i = start; i < end && i < data.Length; i++)
                        {
                            if (i / 1024 != block) { block = i / 1024; cipher = Keystream(block); posInBlock = 0; }
                            while (posInBlock < i % 1024) { cipher.Next(); posInBlock++; }
                            data[i] ^= cipher.Next();
                            posInBlock++;
                        }
                    pos = end;
                }
            }

            sealed class Cipher
            {
                readonly byte[] _s = new byte[256];
                int _i, _j;
                public Cipher(byte[] key)
                {
                    for (int k = 0; k < 256; k++) _s[k] = (byte)k;
                    for (int k = 0, j = 0; k < 256; k++)
                    {
                        j = (j + _s[k] + key[k % key.Length]) & 0xFF;
                        var t = _s[k]; _s[k] = _s[j]; _s[j] = t;
                    }
                }
                public byte Next()
                {
                    _i = (_i + 1) & 0xFF;
                    _j = (_j + _s[_i]) & 0xFF;
                    var t = _s[_i]; _s[_i] = _s[_j]; _s[_j] = t;
                    return _s[(_s[_i] + _s[_j]) & 0xFF];
                }
            }
        }
    }
}
