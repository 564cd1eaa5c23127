/*
 * Encrypts and decrypts message bodies with one shared key object. A lock serializes the calls
 * because each encryption rewrites that object's IV.
 */
using System;
using System.Security.Cryptography;

namespace LanriNix.NetClient
{
    /// <summary>
    /// Encrypts each message with the session key agreed by ClientKeyExchange. Every message gets
    /// a fresh IV, sent in front of the CBC/PKCS7 cipher text.
    /// </summary>
    class CryptoFilter : MessageFilter
    {
        private readonly SymmetricAlgorithm m_Keys;

        public CryptoFilter(SymmetricAlgorithm keys)
        {
            m_Keys = keys;
        }

        public override byte[] Transform(byte[] buffer)
        {
            // GenerateIV changes the shared object's IV, so the lock keeps another message from
            // encrypting or decrypting between that change and CreateEncryptor.
            lock (m_Keys)
            {
                m_Keys.GenerateIV();
                byte[] iv = m_Keys.IV;
                using (ICryptoTransform encryptor = m_Keys.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(buffer, 0, buffer.Length);
                    // With AES a 20-byte body pads to 32 bytes of cipher, giving 48 bytes with the
                    // 16-byte IV in front; a body that is an exact multiple of the block gains a
                    // full padding block.
                    byte[] result = new byte[iv.Length + cipher.Length];
                    iv.CopyTo(result, 0);
                    cipher.CopyTo(result, iv.Length);
                    return result;
                }
            }
        }

        public override byte[] Untransform(byte[] buffer)
        {
            lock (m_Keys)
            {
                int ivLength = m_Keys.BlockSize / 8;
                if (buffer.Length < ivLength)
                {
                    throw new CryptographicException("Encrypted message too short");
                }

                byte[] iv = new byte[ivLength];
                Array.Copy(buffer, iv, ivLength);
                // Key and IV are passed explicitly, so the shared IV property is left as it was.
                using (ICryptoTransform decryptor = m_Keys.CreateDecryptor(m_Keys.Key, iv))
                {
                    return decryptor.TransformFinalBlock(buffer, ivLength, buffer.Length - ivLength);
                }
            }
        }
    }
}
