// Stands in for SuperSocket 1.6 (SuperSocket.SocketBase, .SocketEngine, .WebSocket), which no
// registry serves: a WebSocket server (RFC 6455 handshake, text/binary/close frames) over
// TcpListener, optionally TLS through SslStream with a certificate from the machine store, that
// accepts any request path and raises the session events the navigator plug-in handles.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;

namespace SuperSocket.SocketBase
{
    public enum SocketMode { Tcp, Udp }

    public enum CloseReason { Unknown, ServerShutdown, ClientClosing, ServerClosing, ApplicationError, SocketError, TimeOut, ProtocolError }

    public delegate void SessionHandler<TSession>(TSession session);

    public delegate void SessionHandler<TSession, TParam>(TSession session, TParam value);
}

namespace SuperSocket.SocketBase.Config
{
    public class CertificateConfig
    {
        public string Thumbprint { get; set; }
        public StoreLocation StoreLocation { get; set; }
        public string StoreName { get; set; }
    }

    /// <summary>
    /// This stub never reads Mode, LogAllSocketException or MaxConnectionNumber. As a result there
    /// is no limit on connections, unlike SuperSocket, which refuses sessions beyond
    /// MaxConnectionNumber.
    /// </summary>
    public class ServerConfig
    {
        public string Ip { get; set; }
        public int Port { get; set; }
        public string Security { get; set; }
        public CertificateConfig Certificate { get; set; }
        public bool LogAllSocketException { get; set; }
        public string Name { get; set; }
        public SocketMode Mode { get; set; }
        public int MaxRequestLength { get; set; }
        public int MaxConnectionNumber { get; set; }
    }
}

namespace SuperSocket.SocketEngine
{
    // Referenced so that the engine assembly is loaded with the caller.
    public class AssemblyImport { }
}

namespace SuperSocket.WebSocket
{
    public class WebSocketSession
    {
        readonly Stream _stream;
        readonly TcpClient _client;
        readonly object _writeLock = new object();
        int _closed;

        internal WebSocketSession(TcpClient client, Stream stream, string path, string origin)
        {
            _client = client;
            _stream = stream;
            Path = path;
            Origin = origin;
        }

        public string Path { get; }
        public string Origin { get; }

        internal event Action<CloseReason> Closed;

        public void Send(string message) => Write(0x1, Encoding.UTF8.GetBytes(message));

        internal void Write(int opcode, byte[] payload)
        {
            var header = new MemoryStream();
            header.WriteByte((byte)(0x80 | opcode));
            if (payload.Length < 126) header.WriteByte((byte)payload.Length);
            else if (payload.Length <= ushort.MaxValue) { header.WriteByte(126); header.WriteByte((byte)(payload.Length >> 8)); header.WriteByte((byte)payload.Length); }
            else { header.WriteByte(127); for (int i = 7; i >= 0; i--) header.WriteByte((byte)((long)payload.Length >> (8 * i))); }
            lock (_writeLock)
            {
                header.WriteTo(_stream);
                _stream.Write(payload, 0, payload.Length);
                _stream.Flush();
            }
        }

        public void Close(CloseReason reason)
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0) return;
            // A peer that has already gone fails the close frame; Mono's SslStream wraps that in an AggregateException.
            try { Write(0x8, new byte[] { 0x03, 0xE8 }); } catch (IOException) { } catch (ObjectDisposedException) { } catch (AggregateException) { }
            _client.Close();
            Closed?.Invoke(reason);
        }
    }

    public class WebSocketServer : IDisposable
    {
        ServerConfig _config;
        TcpListener _listener;
        readonly ConcurrentDictionary<WebSocketSession, bool> _sessions = new ConcurrentDictionary<WebSocketSession, bool>();

        public event SessionHandler<WebSocketSession> NewSessionConnected;
        public event SessionHandler<WebSocketSession, string> NewMessageReceived;
        public event SessionHandler<WebSocketSession, byte[]> NewDataReceived;
        public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;

        /// <summary>
        /// This stub's Setup always returns true. An Ip that is null, or that is neither Any,
        /// IPv6Any nor a parsable address, throws from IPAddress.Parse, where SuperSocket reports a
        /// failed setup by returning false.
        /// </summary>
        public bool Setup(ServerConfig config)
        {
            _config = config;
            var ip = string.Equals(config.Ip, "Any", StringComparison.OrdinalIgnoreCase) ? IPAddress.Any
                : string.Equals(config.Ip, "IPv6Any", StringComparison.OrdinalIgnoreCase) ? IPAddress.IPv6Any
                : IPAddress.Parse(config.Ip);
            _listener = new TcpListener(ip, config.Port);
            return true;
        }

        X509Certificate2 Certificate()
        {
            var c = _config.Certificate;
            if (c == null) return null;
            var store = new X509Store(c.StoreName, c.StoreLocation);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                return store.Certificates.Find(X509FindType.FindByThumbprint, c.Thumbprint, false).Cast<X509Certificate2>().FirstOrDefault()
                       ?? throw new InvalidOperationException("Certificate not found: " + c.Thumbprint);
            }
            finally { store.Close(); }
        }

        public bool Start()
        {
            // Any Security value other than empty or None turns on TLS 1.2 alone. SuperSocket
            // instead reads the value as the SSL or TLS protocol to use.
            var certificate = string.IsNullOrEmpty(_config.Security) || _config.Security == "None" ? null : Certificate();
            _listener.Start();
            new Thread(() => Accept(certificate)) { IsBackground = true, Name = _config.Name }.Start();
            return true;
        }

        void Accept(X509Certificate2 certificate)
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }
                new Thread(() => Serve(client, certificate)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client, X509Certificate2 certificate)
        {
            WebSocketSession session = null;
            try
            {
                Stream stream = client.GetStream();
                if (certificate != null)
                {
                    var ssl = new SslStream(stream, false);
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                    stream = ssl;
                }
                var request = ReadHeader(stream);
                var lines = request.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                var path = lines[0].Split(' ')[1];
                string Header(string name) => lines.Skip(1).Where(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                    .Select(l => l.Substring(name.Length + 1).Trim()).FirstOrDefault();
                var key = Header("Sec-WebSocket-Key");
                // Only the RFC 6455 handshake is answered, and no subprotocol is negotiated,
                // whereas SuperSocket also accepts the older draft handshakes. A request without
                // Sec-WebSocket-Key is dropped without any reply.
                if (key == null) { client.Close(); return; }
                string accept;
                using (var sha1 = SHA1.Create())
                    accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                stream.Write(response, 0, response.Length);
                stream.Flush();

                session = new WebSocketSession(client, stream, path, Header("Origin"));
                var s = session;
                session.Closed += reason => { if (_sessions.TryRemove(s, out _)) SessionClosed?.Invoke(s, reason); };
                _sessions[session] = true;
                NewSessionConnected?.Invoke(session);
                ReadFrames(session, stream);
            }
            catch (Exception)
            {
                if (session != null) session.Close(CloseReason.SocketError); else client.Close();
            }
        }

        static string ReadHeader(Stream stream)
        {
            var bytes = new MemoryStream();
            while (true)
            {
                var b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                bytes.WriteByte((byte)b);
                var n = bytes.Length;
                if (n >= 4)
                {
                    var buf = bytes.GetBuffer();
                    if (buf[n - 4] == '\r' && buf[n - 3] == '\n' && buf[n - 2] == '\r' && buf[n - 1] == '\n')
                        return Encoding.ASCII.GetString(buf, 0, (int)n);
                }
            }
        }

        void ReadFrames(WebSocketSession session, Stream stream)
        {
            var message = new MemoryStream();
            int messageOpcode = 0;
            while (true)
            {
                var b0 = ReadExactly(stream, 2);
                var fin = (b0[0] & 0x80) != 0;
                var opcode = b0[0] & 0x0F;
                var masked = (b0[1] & 0x80) != 0;
                long length = b0[1] & 0x7F;
                if (length == 126) { var l = ReadExactly(stream, 2); length = (l[0] << 8) | l[1]; }
                else if (length == 127) { var l = ReadExactly(stream, 8); length = 0; foreach (var x in l) length = (length << 8) | x; }
                if (_config.MaxRequestLength > 0 && length > _config.MaxRequestLength) { session.Close(CloseReason.ProtocolError); return; }
                var mask = masked ? ReadExactly(stream, 4) : null;
                var payload = ReadExactly(stream, (int)length);
                if (mask != null) for (int i = 0; i < payload.Length; i++) payload[i] ^= mask[i % 4];

                if (opcode == 0x8) { session.Close(CloseReason.ClientClosing); return; }
                if (opcode == 0x9) { session.Write(0xA, payload); continue; }
                if (opcode == 0xA) continue;
                if (opcode != 0) messageOpcode = opcode;
                message.Write(payload, 0, payload.Length);
                if (!fin) continue;
                var data = message.ToArray();
                message.SetLength(0);
                if (messageOpcode == 0x1) NewMessageReceived?.Invoke(session, Encoding.UTF8.GetString(data));
                else NewDataReceived?.Invoke(session, data);
            }
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        public void Stop()
        {
            _listener?.Stop();
            foreach (var session in _sessions.Keys.ToArray()) session.Close(CloseReason.ServerShutdown);
        }

        public void Dispose() => Stop();
    }
}
