/*
 * Carries the framed messages over TLS. Stream IOExceptions are mapped to the SocketError codes
 * that the plain socket transport reports, so callers handle both transports the same way.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;

namespace LanriNix.NetClient
{
    /// <summary>
    /// TLS transport: a TCP connection wrapped in an SslStream, authenticated against the host
    /// name it was connected to with the machine's certificate validation.
    /// </summary>
    class SSLComm : IComm
    {
        private TcpClient m_Client;
        private SslStream m_Stream;

        /// <summary>
        /// The stream always reads and writes blocking; the value is kept for the callers that
        /// switch it around each receive.
        /// </summary>
        public bool Blocking { get; set; }

        /// <summary>
        /// NoDelay and ReceiveTimeout reach into the client and stream that Connect creates, so
        /// Connect must have run before they are used.
        /// </summary>
        public bool NoDelay
        {
            get { return m_Client.NoDelay; }
            set { m_Client.NoDelay = value; }
        }

        public int ReceiveTimeout
        {
            get { return m_Stream.ReadTimeout; }
            set { m_Stream.ReadTimeout = value; }
        }

        public void Connect(string host, int port)
        {
            m_Client = new TcpClient(host, port);
            // With leaveInnerStreamOpen false, closing the SslStream also closes the network
            // stream under it.
            m_Stream = new SslStream(m_Client.GetStream(), false);
            m_Stream.AuthenticateAsClient(host);
        }

        public int Send(byte[] buffer)
        {
            m_Stream.Write(buffer, 0, buffer.Length);
            // Flush passes the write on to the network stream at once.
            m_Stream.Flush();
            return buffer.Length;
        }

        /// <summary>
        /// The flags are ignored here; a failed write reports 0 bytes together with the mapped
        /// error.
        /// </summary>
        public int Send(byte[] buffer, int offset, int size, SocketFlags flags, out SocketError error)
        {
            try
            {
                m_Stream.Write(buffer, offset, size);
                m_Stream.Flush();
                error = SocketError.Success;
                return size;
            }
            catch (IOException e)
            {
                error = ErrorOf(e);
                return 0;
            }
        }

        public int Receive(byte[] buffer, int offset, int size, SocketFlags flags, out SocketError error)
        {
            try
            {
                // A read of 0 with Success means the peer closed the connection.
                int read = m_Stream.Read(buffer, offset, size);
                error = SocketError.Success;
                return read;
            }
            catch (IOException e)
            {
                error = ErrorOf(e);
                return 0;
            }
        }

        public void Close()
        {
            if (m_Stream != null)
            {
                m_Stream.Close();
            }
            if (m_Client != null)
            {
                m_Client.Close();
            }
        }

        private static SocketError ErrorOf(IOException e)
        {
            // A read timeout, for instance, surfaces as an IOException around a SocketException,
            // so the caller gets TimedOut; any other IOException becomes the generic SocketError.
            SocketException inner = e.InnerException as SocketException;
            return inner != null ? inner.SocketErrorCode : SocketError.SocketError;
        }
    }
}
