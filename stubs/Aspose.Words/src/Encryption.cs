// Stands in for Aspose.Words' docx encryption (OoxmlSaveOptions.Password): the package is encrypted
// as Office does it (ECMA-376 agile encryption, AES-256-CBC with SHA-512, [MS-OFFCRYPTO] 2.3.4.10-15)
// and put into an OLE compound file written by NPOI's POIFS, with the data-space streams that mark
// it as an encrypted package.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NPOI.POIFS.FileSystem;

namespace Aspose.Words
{
    internal static class PackageEncryption
    {
        private const int SpinCount = 100000;
        private const int KeyBytes = 32;
        private const int SegmentLength = 4096;

        private static readonly byte[] VerifierInputBlock = { 0xfe, 0xa7, 0xd2, 0x76, 0x3b, 0x4b, 0x9e, 0x79 };
        private static readonly byte[] VerifierValueBlock = { 0xd7, 0xaa, 0x0f, 0x6d, 0x30, 0x61, 0x34, 0x4e };
        private static readonly byte[] KeyValueBlock = { 0x14, 0x6e, 0x0b, 0xe7, 0xab, 0xac, 0xd0, 0xd6 };
        private static readonly byte[] HmacKeyBlock = { 0x5f, 0xb2, 0xad, 0x01, 0x0c, 0xb9, 0xe1, 0xf6 };
        private static readonly byte[] HmacValueBlock = { 0xa0, 0x67, 0x7f, 0x02, 0xb2, 0x2c, 0x84, 0x33 };

        internal static byte[] Encrypt(byte[] package, string password)
        {
            byte[] Random(int n) { var b = new byte[n]; using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b); return b; }

            var keyDataSalt = Random(16);
            var passwordSalt = Random(16);
            var secretKey = Random(KeyBytes);
            var verifierInput = Random(16);
            var hmacKey = Random(64);

            // The key that unlocks the secret key comes from the password.
            byte[] hash;
            using (var sha = SHA512.Create())
            {
                hash = sha.ComputeHash(passwordSalt.Concat(Encoding.Unicode.GetBytes(password)).ToArray());
                for (int i = 0; i < SpinCount; i++)
                    hash = sha.ComputeHash(BitConverter.GetBytes(i).Concat(hash).ToArray());
            }
            byte[] PasswordKey(byte[] block) => Sha512(hash.Concat(block).ToArray()).Take(KeyBytes).ToArray();

            var encryptedVerifierInput = Aes(PasswordKey(VerifierInputBlock), passwordSalt, verifierInput);
            var encryptedVerifierValue = Aes(PasswordKey(VerifierValueBlock), passwordSalt, Sha512(verifierInput));
            var encryptedKeyValue = Aes(PasswordKey(KeyValueBlock), passwordSalt, secretKey);

            // The package: its length, then 4096-byte segments, each with its own IV.
            var encryptedPackage = new MemoryStream();
            encryptedPackage.Write(BitConverter.GetBytes((ulong)package.Length), 0, 8);
            for (int offset = 0, segment = 0; offset < package.Length; offset += SegmentLength, segment++)
            {
                var plain = new byte[Math.Min(SegmentLength, package.Length - offset)];
                Buffer.BlockCopy(package, offset, plain, 0, plain.Length);
                var iv = Sha512(keyDataSalt.Concat(BitConverter.GetBytes(segment)).ToArray()).Take(16).ToArray();
                var cipher = Aes(secretKey, iv, Pad(plain));
                encryptedPackage.Write(cipher, 0, cipher.Length);
            }
            var packageStream = encryptedPackage.ToArray();

            byte[] hmacValue;
            using (var hmac = new HMACSHA512(hmacKey)) hmacValue = hmac.ComputeHash(packageStream);
            var encryptedHmacKey = Aes(secretKey, Sha512(keyDataSalt.Concat(HmacKeyBlock).ToArray()).Take(16).ToArray(), hmacKey);
            var encryptedHmacValue = Aes(secretKey, Sha512(keyDataSalt.Concat(HmacValueBlock).ToArray()).Take(16).ToArray(), hmacValue);

            string B(byte[] b) => Convert.ToBase64String(b);
            const string cipherAttributes = "blockSize=\"16\" keyBits=\"256\" hashSize=\"64\" cipherAlgorithm=\"AES\" cipherChaining=\"ChainingModeCBC\" hashAlgorithm=\"SHA512\"";
            var xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n"
                + "<encryption xmlns=\"http://schemas.microsoft.com/office/2006/encryption\" xmlns:p=\"http://schemas.microsoft.com/office/2006/keyEncryptor/password\" xmlns:c=\"http://schemas.microsoft.com/office/2006/keyEncryptor/certificate\">"
                + "<keyData saltSize=\"16\" " + cipherAttributes + " saltValue=\"" + B(keyDataSalt) + "\"/>"
                + "<dataIntegrity encryptedHmacKey=\"" + B(encryptedHmacKey) + "\" encryptedHmacValue=\"" + B(encryptedHmacValue) + "\"/>"
                + "<keyEncryptors><keyEncryptor uri=\"http://schemas.microsoft.com/office/2006/keyEncryptor/password\">"
                + "<p:encryptedKey spinCount=\"" + SpinCount + "\" saltSize=\"16\" " + cipherAttributes + " saltValue=\"" + B(passwordSalt) + "\""
                + " encryptedVerifierHashInput=\"" + B(encryptedVerifierInput) + "\" encryptedVerifierHashValue=\"" + B(encryptedVerifierValue) + "\" encryptedKeyValue=\"" + B(encryptedKeyValue) + "\"/>"
                + "</keyEncryptor></keyEncryptors></encryption>";

            var info = new MemoryStream();
            var w = new BinaryWriter(info);
            w.Write((ushort)4); w.Write((ushort)4); w.Write(0x40u);
            w.Write(Encoding.UTF8.GetBytes(xml));
            w.Flush();

            var fs = new POIFSFileSystem();
            var dataSpaces = fs.Root.CreateDirectory("\u0006DataSpaces");
            dataSpaces.CreateDocument("Version", new MemoryStream(Version()));
            dataSpaces.CreateDocument("DataSpaceMap", new MemoryStream(DataSpaceMap()));
            dataSpaces.CreateDirectory("DataSpaceInfo").CreateDocument("StrongEncryptionDataSpace", new MemoryStream(DataSpaceDefinition()));
            dataSpaces.CreateDirectory("TransformInfo").CreateDirectory("StrongEncryptionTransform").CreateDocument("\u0006Primary", new MemoryStream(Primary()));
            fs.Root.CreateDocument("EncryptionInfo", new MemoryStream(info.ToArray()));
            fs.Root.CreateDocument("EncryptedPackage", new MemoryStream(packageStream));
            var output = new MemoryStream();
            fs.WriteFileSystem(output);
            return output.ToArray();
        }

        private static byte[] Sha512(byte[] data) { using (var sha = SHA512.Create()) return sha.ComputeHash(data); }

        private static byte[] Pad(byte[] data) => data.Length % 16 == 0 ? data : data.Concat(new byte[16 - data.Length % 16]).ToArray();

        private static byte[] Aes(byte[] key, byte[] iv, byte[] data)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                aes.IV = iv;
                using (var enc = aes.CreateEncryptor())
                    return enc.TransformFinalBlock(Pad(data), 0, Pad(data).Length);
            }
        }

        // ---- the data-space streams ([MS-OFFCRYPTO] 2.1) ----

        /// <summary>A UNICODE-LP-P4 string: byte length, UTF-16 text, padded to four bytes.</summary>
        private static void Lp(BinaryWriter w, string s)
        {
            var bytes = Encoding.Unicode.GetBytes(s);
            w.Write(bytes.Length);
            w.Write(bytes);
            for (int i = bytes.Length; i % 4 != 0; i++) w.Write((byte)0);
        }

        private static byte[] Build(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            write(w);
            w.Flush();
            return ms.ToArray();
        }

        private static void Versions(BinaryWriter w) { for (int i = 0; i < 3; i++) { w.Write((ushort)1); w.Write((ushort)0); } }

        private static byte[] Version() => Build(w => { Lp(w, "Microsoft.Container.DataSpaces"); Versions(w); });

        private static byte[] DataSpaceMap() => Build(w =>
        {
            var entry = Build(e =>
            {
                e.Write(1);          // one reference component
                e.Write(0);          // a stream
                Lp(e, "EncryptedPackage");
                Lp(e, "StrongEncryptionDataSpace");
            });
            w.Write(8);              // header length
            w.Write(1);              // one entry
            w.Write(entry.Length + 4);
            w.Write(entry);
        });

        private static byte[] DataSpaceDefinition() => Build(w =>
        {
            w.Write(8);
            w.Write(1);
            Lp(w, "StrongEncryptionTransform");
        });

        private static byte[] Primary() => Build(w =>
        {
            var id = Build(i => Lp(i, "{FF9A3F03-56EF-4613-BDD5-5A41C1D07246}"));
            w.Write(8 + id.Length);  // bytes before the transform name
            w.Write(1);              // transform type
            w.Write(id);
            Lp(w, "Microsoft.Container.EncryptionTransform");
            Versions(w);
            w.Write(0);              // encryption name: empty
            w.Write(0);              // block size
            w.Write(0);              // cipher mode
            w.Write(4);              // reserved
        });
    }
}
