using System.Net.Sockets;

namespace LanriNix.NetClient
{
    /// <summary>
    /// The transport QvClient frames its messages on: a plain TCP socket (SocketComm) or a TLS
    /// stream (SSLComm).
    /// </summary>
    interface IComm
    {
        bool Blocking { get; set; }

        bool NoDelay { get; set; }

        int ReceiveTimeout { get; set; }

        void Connect(string host, int port);

        int Send(byte[] buffer);

        int Send(byte[] buffer, int offset, int size, SocketFlags flags, out SocketError error);

        int Receive(byte[] buffer, int offset, int size, SocketFlags flags, out SocketError error);

        void Close();
    }
}
