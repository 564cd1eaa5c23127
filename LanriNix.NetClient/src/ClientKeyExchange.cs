using System;
using System.Diagnostics;
using System.Security.Cryptography;

namespace LanriNix.NetClient
{
    /// <summary>
    /// Client side of the session key exchange that follows an encrypted negotiation. The client
    /// sends its RSA public key (CSP blob) with phase 'B'; the server answers 'D' with the session
    /// key encrypted to that key (OAEP), or 'E'. The client confirms with 'D', or 'E' when the key
    /// cannot be used. The session key is AES-128 when the server agreed to "aes", else
    /// Triple DES (192 bits).
    /// </summary>
    class ClientKeyExchange : IDisposable
    {
        public enum Algorithm
        {
            CALG_3DES = 0x6603,
            CALG_AES_128 = 0x660E
        }

        private enum State
        {
            Idle,
            Busy,
            Done,
            Err
        }

        // The RSA key pair is shared by all connections, as one provider; callers hold
        // QvClient's crypto lock around every use.
        private static RSACryptoServiceProvider s_Provider;
        private static Algorithm s_ProviderAlgorithm;

        private readonly QvClient m_Sock;
        private State m_State;
        private State m_OtherState;
        private Algorithm m_Algorithm;
        private SymmetricAlgorithm m_Keys;

        public ClientKeyExchange(QvClient socket)
        {
            m_Sock = socket;
            TryAESEncryption = true;
        }

        public bool TryAESEncryption { get; set; }

        /// <summary>
        /// Drops the shared provider, so the next AcquireContext creates it for the algorithm
        /// then wanted.
        /// </summary>
        public static void ResetProvider()
        {
            if (s_Provider != null)
            {
                s_Provider.Clear();
                s_Provider = null;
            }
        }

        public Algorithm AcquireContext()
        {
            Algorithm wanted = TryAESEncryption ? Algorithm.CALG_AES_128 : Algorithm.CALG_3DES;

            if (s_Provider == null || s_ProviderAlgorithm != wanted)
            {
                ResetProvider();
                s_Provider = new RSACryptoServiceProvider(1024);
                s_ProviderAlgorithm = wanted;
            }

            m_Algorithm = wanted;
            return m_Algorithm;
        }

        internal void Init()
        {
            AcquireContext();
            m_State = State.Busy;
            m_Sock.SendMessageOnSocket("B", s_Provider.ExportCspBlob(false));
        }

        internal bool Done()
        {
            return (m_State == State.Done && m_OtherState == State.Done) || m_State == State.Err;
        }

        internal bool Ok()
        {
            return m_State == State.Done && m_OtherState == State.Done;
        }

        internal void OnPacketArrived(char phase, byte[] buffer)
        {
            Trace.WriteLine("KeyExchange.OnPacketArrived(" + phase + ")");

            if (phase != 'D')
            {
                // 'E' or anything unexpected ends the exchange as failed.
                m_OtherState = State.Err;
                m_State = State.Err;
                return;
            }

            m_OtherState = State.Done;

            try
            {
                byte[] key = s_Provider.Decrypt(buffer, true);
                SymmetricAlgorithm keys = m_Algorithm == Algorithm.CALG_AES_128 ? (SymmetricAlgorithm)Aes.Create() : TripleDES.Create();
                keys.Mode = CipherMode.CBC;
                keys.Padding = PaddingMode.PKCS7;
                keys.Key = key;
                m_Keys = keys;
                m_State = State.Done;
            }
            catch (CryptographicException e)
            {
                Trace.WriteLine("Error: KeyExchange " + e.Message);
                m_State = State.Err;
            }

            m_Sock.SendMessageOnSocket(m_State == State.Done ? "D" : "E", null);
        }

        public SymmetricAlgorithm GetKeys()
        {
            return m_Keys;
        }

        public void Dispose()
        {
            // The agreed keys now belong to the filter made from GetKeys; a failed exchange
            // leaves none behind.
            if (!Ok() && m_Keys != null)
            {
                m_Keys.Dispose();
                m_Keys = null;
            }
        }
    }
}
