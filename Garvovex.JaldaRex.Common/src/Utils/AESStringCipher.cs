using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Garvovex.JaldaRex.Common.Utils
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) with a key derived from the passphrase by PBKDF2 over a random salt. The
    /// cipher text is Base64 of salt, IV and encrypted UTF-8 bytes, so the same plain text encrypts
    /// differently each time and decrypts only with the same passphrase.
    /// </summary>
    public class AESStringCipher : IStringCipher, global::Engine.Navigator.IxroRa.IIxroRaStringCipher
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 10000;

        private readonly string _passphrase;

        public AESStringCipher(string passphrase)
        {
            _passphrase = passphrase;
        }

        public string Encrypt(string plainText)
        {
            if (plainText == null)
            {
                return null;
            }

            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            using (var aes = CreateAes(salt))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(salt, 0, salt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(bytes, 0, bytes.Length);
                        crypto.FlushFinalBlock();
                        return Convert.ToBase64String(output.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Text that is not Base64, is too short, or was encrypted with another passphrase throws.
        /// </summary>
        public string Decrypt(string cipherText)
        {
            if (cipherText == null)
            {
                return null;
            }

            var data = Convert.FromBase64String(cipherText);
            if (data.Length < SaltSize + IvSize)
            {
                throw new CryptographicException("Cipher text is too short");
            }

            var salt = new byte[SaltSize];
            var iv = new byte[IvSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);

            using (var aes = CreateAes(salt))
            {
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, SaltSize + IvSize, data.Length - SaltSize - IvSize);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private Aes CreateAes(byte[] salt)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var derive = new Rfc2898DeriveBytes(_passphrase, salt, Iterations))
            {
                aes.Key = derive.GetBytes(KeySize);
            }
            return aes;
        }
    }
}
