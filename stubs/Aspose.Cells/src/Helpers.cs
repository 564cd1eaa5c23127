// Stands in for Aspose.Cells.CellsHelper and FileFormatUtil (a paid spreadsheet library), and holds the
// replacement's text import/export and its xlsx open-password handling (NPOI's agile encryption).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using NPOI.POIFS.Crypt;
using NPOI.POIFS.FileSystem;

namespace Aspose.Cells
{
    public class CellsHelper
    {
        public static string ColumnIndexToName(int column)
        {
            var s = "";
            column++;
            while (column > 0) { int m = (column - 1) % 26; s = (char)('A' + m) + s; column = (column - m) / 26; }
            return s;
        }

        public static int ColumnNameToIndex(string columnName)
        {
            int n = 0;
            foreach (var ch in columnName.ToUpperInvariant()) n = n * 26 + (ch - 'A' + 1);
            return n - 1;
        }

        public static string CellIndexToName(int row, int column) => ColumnIndexToName(column) + (row + 1).ToString(CultureInfo.InvariantCulture);

        public static void CellNameToIndex(string cellName, out int row, out int column)
        {
            var name = cellName.Replace("$", "").Trim();
            int i = 0;
            while (i < name.Length && char.IsLetter(name[i])) i++;
            if (i == 0 || i == name.Length || !int.TryParse(name.Substring(i), NumberStyles.None, CultureInfo.InvariantCulture, out int r))
                throw new CellsException("Invalid cell name: " + cellName);
            column = ColumnNameToIndex(name.Substring(0, i));
            row = r - 1;
        }
    }

    /// <summary>What DetectFileFormat found.</summary>
    public class DetectedFileFormat
    {
        internal DetectedFileFormat(FileFormatType t, bool encrypted)
        {
            FileFormatType = t;
            IsEncrypted = encrypted;
        }
        public FileFormatType FileFormatType { get; }
        public bool IsEncrypted { get; }
        public LoadFormat LoadFormat
        {
            get
            {
                switch (FileFormatType)
                {
                    case FileFormatType.Xlsx: case FileFormatType.Xlsm: case FileFormatType.Xltx: case FileFormatType.Xltm: return LoadFormat.Xlsx;
                    case FileFormatType.Excel97To2003: return LoadFormat.Excel97To2003;
                    case FileFormatType.Csv: return LoadFormat.Csv;
                    case FileFormatType.TabDelimited: return LoadFormat.TabDelimited;
                }
                return LoadFormat.Unknown;
            }
        }
    }

    public class FileFormatUtil
    {
        public static DetectedFileFormat DetectFileFormat(Stream stream)
        {
            var pos = stream.CanSeek ? stream.Position : 0;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            if (stream.CanSeek) stream.Position = pos;
            var bytes = ms.ToArray();
            var t = Detect(bytes, null);
            return new DetectedFileFormat(t == FileFormatType.Unknown && Crypto.IsEncryptedOoxml(bytes) ? FileFormatType.Xlsx : t, Crypto.IsEncryptedOoxml(bytes));
        }

        public static DetectedFileFormat DetectFileFormat(string fileName)
        {
            using (var fs = File.OpenRead(fileName)) return DetectFileFormat(fs);
        }

        /// <summary>Tells the format from the first bytes: a zip with a workbook part, a BIFF compound file, or text.</summary>
        internal static FileFormatType Detect(byte[] b, string extension)
        {
            if (b.Length >= 4 && b[0] == 0x50 && b[1] == 0x4B)
            {
                try
                {
                    using (var zip = new System.IO.Compression.ZipArchive(new MemoryStream(b)))
                    {
                        var ct = zip.GetEntry("[Content_Types].xml");
                        if (zip.GetEntry("xl/workbook.xml") == null && ct == null) return FileFormatType.Unknown;
                        if (ct != null)
                            using (var r = new StreamReader(ct.Open()))
                                if (r.ReadToEnd().Contains("macroEnabled")) return FileFormatType.Xlsm;
                        // An ods package has no xl/ parts, so it comes out Unknown here, while
                        // Aspose.Cells reports such a file as Ods.
                        return zip.Entries.Any(e => e.FullName.StartsWith("xl/")) ? FileFormatType.Xlsx : FileFormatType.Unknown;
                    }
                }
                catch (InvalidDataException) { return FileFormatType.Unknown; }
            }
            if (b.Length >= 8 && b[0] == 0xD0 && b[1] == 0xCF && b[2] == 0x11 && b[3] == 0xE0)
                return Crypto.IsEncryptedOoxml(b) ? FileFormatType.Unknown : FileFormatType.Excel97To2003;
            var ext = (extension ?? "").ToLowerInvariant();
            if (ext == ".txt" || ext == ".tab") return FileFormatType.TabDelimited;
            if (b.Take(4096).All(x => x >= 9)) return FileFormatType.Csv;
            return FileFormatType.Unknown;
        }

        public static SaveFormat FileFormatTypeToSaveFormat(FileFormatType type)
        {
            switch (type)
            {
                case FileFormatType.Excel97To2003: return SaveFormat.Excel97To2003;
                case FileFormatType.Xlsm: return SaveFormat.Xlsm;
                case FileFormatType.Xltx: return SaveFormat.Xltx;
                case FileFormatType.Xltm: return SaveFormat.Xltm;
                case FileFormatType.Csv: return SaveFormat.Csv;
                case FileFormatType.TabDelimited: return SaveFormat.TabDelimited;
                case FileFormatType.Pdf: return SaveFormat.Pdf;
                case FileFormatType.Html: return SaveFormat.Html;
                case FileFormatType.Tiff: return SaveFormat.Tiff;
            }
            return SaveFormat.Xlsx;
        }

        internal static SaveFormat SaveFormatFromExtension(string extension, FileFormatType current)
        {
            switch ((extension ?? "").ToLowerInvariant())
            {
                case ".xls": return SaveFormat.Excel97To2003;
                case ".xlsm": return SaveFormat.Xlsm;
                case ".xltx": return SaveFormat.Xltx;
                case ".xltm": return SaveFormat.Xltm;
                case ".pdf": return SaveFormat.Pdf;
                case ".htm": case ".html": return SaveFormat.Html;
                case ".tif": case ".tiff": return SaveFormat.Tiff;
                case ".csv": return SaveFormat.Csv;
                case ".txt": return SaveFormat.TabDelimited;
                case ".xlsx": return SaveFormat.Xlsx;
            }
            return current == FileFormatType.Excel97To2003 ? SaveFormat.Excel97To2003 : current == FileFormatType.Xlsm ? SaveFormat.Xlsm : SaveFormat.Xlsx;
        }

        internal static string Extension(SaveFormat f)
        {
            switch (f)
            {
                case SaveFormat.Excel97To2003: return ".xls";
                case SaveFormat.Xlsm: return ".xlsm";
                case SaveFormat.Pdf: return ".pdf";
                case SaveFormat.Html: return ".html";
                case SaveFormat.Tiff: return ".tiff";
                case SaveFormat.Csv: return ".csv";
                case SaveFormat.TabDelimited: return ".txt";
            }
            return ".xlsx";
        }
    }

    static class Csv
    {
        internal static char GuessSeparator(byte[] b)
        {
            var head = Encoding.UTF8.GetString(b, 0, Math.Min(b.Length, 4096));
            var line = head.Split('\n')[0];
            return new[] { ';', '\t', ',' }.OrderByDescending(c => line.Count(x => x == c)).First();
        }

        /// <summary>Reads separated text into the sheet from (firstRow, firstColumn); quoted fields may hold separators, quotes and line breaks.</summary>
        internal static void Import(IXLWorksheet ws, Stream stream, char sep, bool convertNumeric, int firstRow, int firstColumn, Encoding encoding)
        {
            string text;
            using (var r = new StreamReader(stream, encoding ?? Encoding.UTF8, true)) text = r.ReadToEnd();
            int row = firstRow, col = firstColumn, i = 0;
            var field = new StringBuilder();
            bool quoted = false, wasQuoted = false;
            void Put()
            {
                var s = field.ToString();
                var cell = ws.Cell(row + 1, col + 1);
                if (convertNumeric && !wasQuoted && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) cell.Value = d;
                else if (convertNumeric && !wasQuoted && double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out d)) cell.Value = d;
                else if (s.Length > 0) cell.Value = s;
                field.Clear();
                wasQuoted = false;
            }
            while (i < text.Length)
            {
                char ch = text[i++];
                if (quoted)
                {
                    if (ch == '"') { if (i < text.Length && text[i] == '"') { field.Append('"'); i++; } else quoted = false; }
                    else field.Append(ch);
                }
                else if (ch == '"' && field.Length == 0) { quoted = true; wasQuoted = true; }
                else if (ch == sep) { Put(); col++; }
                else if (ch == '\r') { }
                else if (ch == '\n') { Put(); row++; col = firstColumn; }
                else field.Append(ch);
            }
            if (field.Length > 0 || col > firstColumn) Put();
        }

        internal static void Export(Worksheet sheet, Stream stream, char sep)
        {
            var w = new StreamWriter(stream, new UTF8Encoding(false));
            var cells = sheet.Cells;
            for (int r = 0; r <= cells.MaxDataRow; r++)
            {
                var parts = Enumerable.Range(0, cells.MaxDataColumn + 1).Select(c =>
                {
                    var s = sheet.X.Cell(r + 1, c + 1).GetFormattedString();
                    return s.IndexOfAny(new[] { sep, '"', '\n', '\r' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
                });
                w.Write(string.Join(sep.ToString(), parts));
                w.Write("\r\n");
            }
            w.Flush();
        }
    }

    /// <summary>Open-password encryption of xlsx files (ECMA-376 agile encryption; NPOI reads it and writes the compound file).</summary>
    static class Crypto
    {
        internal static bool IsEncryptedOoxml(byte[] b)
        {
            if (b.Length < 8 || b[0] != 0xD0 || b[1] != 0xCF) return false;
            try
            {
                var fs = new POIFSFileSystem(new MemoryStream(b));
                return fs.Root.HasEntry("EncryptionInfo");
            }
            catch { return false; }
        }

        internal static byte[] Decrypt(byte[] b, string password)
        {
            GC.KeepAlive(AgileBuilder);
            var fs = new POIFSFileSystem(new MemoryStream(b));
            {
                var info = new EncryptionInfo(fs);
                var d = Decryptor.GetInstance(info);
                if (string.IsNullOrEmpty(password) || !d.VerifyPassword(password))
                    throw new CellsException("Invalid password.");
                using (var s = d.GetDataStream(fs))
                {
                    var ms = new MemoryStream();
                    var buf = new byte[65536];
                    int n;
                    while ((n = s.Read(buf, 0, buf.Length)) > 0) ms.Write(buf, 0, n);
                    return ms.ToArray();
                }
            }
        }

        // NPOI looks the agile-decryption builder up by name; it lives in NPOI.OOXML, which must be loaded first.
        static readonly Type AgileBuilder = typeof(NPOI.POIFS.Crypt.Agile.AgileEncryptionInfoBuilder);

        static readonly byte[] BlockVerifierInput = { 0xfe, 0xa7, 0xd2, 0x76, 0x3b, 0x4b, 0x9e, 0x79 };
        static readonly byte[] BlockVerifierValue = { 0xd7, 0xaa, 0x0f, 0x6d, 0x30, 0x61, 0x34, 0x4e };
        static readonly byte[] BlockKeyValue = { 0x14, 0x6e, 0x0b, 0xe7, 0xab, 0xac, 0xd0, 0xd6 };
        static readonly byte[] BlockHmacKey = { 0x72, 0xbc, 0x8e, 0x20, 0x17, 0x9e, 0xab, 0x93 };
        static readonly byte[] BlockHmacValue = { 0xa0, 0x67, 0x7f, 0x02, 0xb2, 0x2c, 0x84, 0x33 };
        const int SpinCount = 100000;

        static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
        static byte[] Sha512(byte[] b) { using (var h = System.Security.Cryptography.SHA512.Create()) return h.ComputeHash(b); }
        static byte[] Fit(byte[] b, int size, byte pad) { var r = Enumerable.Repeat(pad, size).ToArray(); Array.Copy(b, r, Math.Min(size, b.Length)); return r; }

        static byte[] Aes(byte[] key, byte[] iv, byte[] data)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = System.Security.Cryptography.CipherMode.CBC;
                aes.Padding = System.Security.Cryptography.PaddingMode.None;
                aes.Key = key; aes.IV = iv;
                var padded = Fit(data, (data.Length + 15) / 16 * 16, 0);
                using (var t = aes.CreateEncryptor()) return t.TransformFinalBlock(padded, 0, padded.Length);
            }
        }

        /// <summary>
        /// Encrypts an xlsx package with an open password the way Office does (ECMA-376 agile
        /// encryption: AES-256, SHA-512, 100000 spins), in a compound file that NPOI writes.
        /// </summary>
        internal static byte[] Encrypt(byte[] xlsx, string password)
        {
            var rng = System.Security.Cryptography.RandomNumberGenerator.Create();
            byte[] Rand(int n) { var b = new byte[n]; rng.GetBytes(b); return b; }
            var keySalt = Rand(16); var pwSalt = Rand(16); var secret = Rand(32); var verifier = Rand(16); var hmacKey = Rand(64);

            var h = Sha512(Cat(pwSalt, System.Text.Encoding.Unicode.GetBytes(password)));
            for (int i = 0; i < SpinCount; i++) h = Sha512(Cat(BitConverter.GetBytes(i), h));
            byte[] PwKey(byte[] block) => Fit(Sha512(Cat(h, block)), 32, 0x36);
            byte[] Iv(byte[] block) => Fit(Sha512(Cat(keySalt, block)), 16, 0x36);

            var package = new MemoryStream();
            package.Write(BitConverter.GetBytes((long)xlsx.Length), 0, 8);
            for (int seg = 0, off = 0; off < xlsx.Length; seg++, off += 4096)
            {
                var chunk = new byte[Math.Min(4096, xlsx.Length - off)];
                Array.Copy(xlsx, off, chunk, 0, chunk.Length);
                var enc = Aes(secret, Iv(BitConverter.GetBytes(seg)), chunk);
                package.Write(enc, 0, enc.Length);
            }
            var packageBytes = package.ToArray();
            byte[] hmacValue;
            using (var hmac = new System.Security.Cryptography.HMACSHA512(hmacKey)) hmacValue = hmac.ComputeHash(packageBytes);

            string B64(byte[] b) => System.Convert.ToBase64String(b);
            const string algo = "saltSize=\"16\" blockSize=\"16\" keyBits=\"256\" hashSize=\"64\" cipherAlgorithm=\"AES\" cipherChaining=\"ChainingModeCBC\" hashAlgorithm=\"SHA512\"";
            var xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n"
                + "<encryption xmlns=\"http://schemas.microsoft.com/office/2006/encryption\" xmlns:p=\"http://schemas.microsoft.com/office/2006/keyEncryptor/password\" xmlns:c=\"http://schemas.microsoft.com/office/2006/keyEncryptor/certificate\">"
                + "<keyData " + algo + " saltValue=\"" + B64(keySalt) + "\"/>"
                + "<dataIntegrity encryptedHmacKey=\"" + B64(Aes(secret, Iv(BlockHmacKey), hmacKey)) + "\" encryptedHmacValue=\"" + B64(Aes(secret, Iv(BlockHmacValue), hmacValue)) + "\"/>"
                + "<keyEncryptors><keyEncryptor uri=\"http://schemas.microsoft.com/office/2006/keyEncryptor/password\"><p:encryptedKey spinCount=\"" + SpinCount + "\" " + algo
                + " saltValue=\"" + B64(pwSalt) + "\" encryptedVerifierHashInput=\"" + B64(Aes(PwKey(BlockVerifierInput), pwSalt, verifier))
                + "\" encryptedVerifierHashValue=\"" + B64(Aes(PwKey(BlockVerifierValue), pwSalt, Sha512(verifier)))
                + "\" encryptedKeyValue=\"" + B64(Aes(PwKey(BlockKeyValue), pwSalt, secret)) + "\"/></keyEncryptor></keyEncryptors></encryption>";
            var info = Cat(new byte[] { 4, 0, 4, 0, 0x40, 0, 0, 0 }, System.Text.Encoding.UTF8.GetBytes(xml));

            var fs = new POIFSFileSystem();
            fs.CreateDocument(new MemoryStream(info), "EncryptionInfo");
            fs.CreateDocument(new MemoryStream(packageBytes), "EncryptedPackage");
            var ms = new MemoryStream();
            fs.WriteFileSystem(ms);
            return ms.ToArray();
        }
    }
}
