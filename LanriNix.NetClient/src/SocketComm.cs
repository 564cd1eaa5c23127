using System.Net.Sockets;

namespace LanriNix.NetClient
{
    /// <summary>
    /// Plain socket transport: every call goes straight to the socket it was made with.
    /// </summary>
    class SocketComm : IComm
    {
        private readonly Socket m_Socket;

        public SocketComm(Socket socket)
        {
            m_Socket = socket;
        }

        public bool Blocking
        {
            get { return m_Socket.Blocking; }
            set { m_Socket.Blocking = value; }
        }

        public bool NoDelay
        {
            get { return m_Socket.NoDelay; }
            set { m_Socket.NoDelay = value; }
        }

        public int ReceiveTimeout
        {
            get { return m_Socket.ReceiveTimeout; }
            set { m_Socket.ReceiveTimeout = value; }
        }

        public void Connect(string host, int port)
        {
            m_Socket.Connect(host, port);
        }

        public int Send(byte[] buffer)
        {
            // The socket is left non-blocking between calls, so a send is made blocking for its
            // duration to write the whole buffer.
            bool blocking = m_Socket.Blocking;
            m_Socket.Blocking = true;
            try
            {
                return m_Socket.Send(buffer);
            }
            finally
            {
                m_Socket.Blocking = blocking;
            }
        }

        public int Send(byte[] buffer, int offset, int size, SocketFlags flags, out SocketError error)
        {
            return m_Socket.Send(buffer, offset, size, flags, out error);
        }

        public int Receive(byte[] buffer, int offset, int size, SocketFlags flags, out SocketError error)
        {
            return m_Socket.Receive(buffer, offset, size, flags, out error);
        }

        public void Close()
        {
            m_Socket.Close();
        }
    }
}
