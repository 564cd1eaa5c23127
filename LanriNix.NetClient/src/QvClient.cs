/*
 * Runs one client connection to a server over a plain socket or an SSLComm channel, and frames
 * every message with a four-byte big-endian length. Setters work only while the state is Idle.
 * Connect, or the first Execute, calls Open, which connects and, unless tunneling or certificates
 * are in use, negotiates protocol, authentication and encryption through a hand-built XML
 * envelope; a negotiated CryptoFilter then transforms every later message. With qvpx or qvpx2,
 * Execute sends a request and blocks for its reply. With qvp, Call objects send sequence-numbered
 * binary packets, a background thread matches replies by sequence number, and RecieveData and
 * GetImage drain the queued responses, events and images.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Net.Sockets;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using System.Diagnostics;

namespace LanriNix.NetClient
{
    /// <summary>
    /// Owns m_Comm once Open has run; Dispose closes it and sets the state to Closed, after which
    /// Open throws instead of reconnecting, and sends silently do nothing.
    /// </summary>
    public class QvClient : IDisposable
    {
        /// <summary>
        /// Chooses what Open asks for in the envelope: Anonymous adds no authenticate element,
        /// PublicOnly asks for public_only, and Authenticate and Admin ask for "true" or "admin".
        /// </summary>
        public enum Mode
        {
            Anonymous,
            Authenticate,
            Admin,
            PublicOnly
        };

        /// <summary>
        /// Host name or address, optionally followed by ":port"; Open treats null or empty as
        /// 127.0.0.1.
        /// </summary>
        private string m_Host;
        
        private Mode   m_Mode;

        /// <summary>
        /// Open starts the envelope with this text and also requires the server's reply to begin
        /// with it, followed by the protocol name.
        /// </summary>
        static string negotiatePrefix = "<?xml version=\"1.0\"?><prot>";
        /// <summary>
        /// When negotiation is refused, Open strips this prefix and denySuffix from the reply so
        /// that only the reason goes into the exception message.
        /// </summary>
        static string denyPrefix = "<?xml version=\"1.0\"?><denied>";
        /// <summary>
        /// Includes the terminating NUL that the server's replies carry, so the suffix matches the
        /// raw reply text.
        /// </summary>
        static string denySuffix = "</denied>\0";
        /// <summary>
        /// Sent after a successful negotiation reply; the server must echo exactly this text plus a
        /// trailing NUL.
        /// </summary>
        static string eofString  = "<?xml version=\"1.0\"?><eof/>";

        /// <summary>
        /// XText.ToString escapes characters such as &amp; and &lt;, so user-supplied values can be
        /// placed as element text in the envelope without breaking its XML.
        /// </summary>
        static string XmlEncode(string text)
        {
            return (new XText(text)).ToString();
        }

        /// <summary>
        /// Static, so ClientKeyExchange creation, setup, exchange and disposal, together with the
        /// static ResetProvider call, run one at a time across every QvClient instance.
        /// </summary>
        static readonly object m_cryptoLock = new object();

        private string m_MachineId;
        private string m_Platform;
        private string m_WebServer;
        private string m_Hostname;
        /// <summary>
        /// When set, Open asks for iis_authenticate and later sends this value unchanged; Connect
        /// rejects it together with Mode.Admin.
        /// </summary>
        private string m_Ticket;
        private string m_Invite;
        /// <summary>
        /// Joined with ';' into a single language element, and only when the array has at least one
        /// entry.
        /// </summary>
        private string[] m_Languages;
        private string m_DPI;
        /// <summary>
        /// Sent as color_depth only when positive, so the default 0 omits it.
        /// </summary>
        private int    m_ColorDepth;
        /// <summary>
        /// When non-null, Open requests the alternate logon and later sends "UserName:Password" as
        /// one message.
        /// </summary>
        private string m_UserName;
        private string m_Password;
        /// <summary>
        /// Filled from the principal attribute of the server's reply during integrated
        /// authentication.
        /// </summary>
        private string m_Principal;
        private string m_ServicePrincipalName;
        /// <summary>
        /// Taken from the session element of the negotiation reply; RecieveData echoes it in the
        /// mark attribute.
        /// </summary>
        private string m_Session;

        /// <summary>
        /// Created by Open: an SSLComm when https was requested, otherwise a SocketComm wrapping a
        /// new IPv4 stream socket.
        /// </summary>
        IComm m_Comm = null;

        /// <summary>
        /// Set together by AddFilter to the same CryptoFilter object; while null, messages are sent
        /// and read unchanged.
        /// </summary>
        MessageFilter m_TransformFilter = null;
        MessageFilter m_UntransformFilter = null;


        /// <summary>
        /// When true, Open returns right after connecting, skipping negotiation, authentication,
        /// encryption and the qvp receiver thread.
        /// </summary>
        bool   m_UseCerts = false;
        public enum AuthenticationProt
        {
            Negotiate, 
            Kerberos,
            NTLM
        };

        /// <summary>
        /// Shared by all instances; when true, reads use an infinite receive timeout and no overall
        /// deadline.
        /// </summary>
        static public bool WaitForEver { get { return m_WaitForEver; } set { m_WaitForEver = value; } }
        /// <summary>
        /// Seconds, shared by all instances; GetMessageDataFromSocket turns it into milliseconds,
        /// so the default 60 gives a 60000 ms limit.
        /// </summary>
        static public int  Timeout { get { return m_Timeout; } set { m_Timeout = value; } }
     
        static private bool m_WaitForEver = false;
        static private int m_Timeout = 60;

        /// <summary>
        /// Only stores settings and does not connect; call Connect, or Execute, afterwards.
        /// </summary>
        public QvClient(string host, Boolean https)
        {
            m_Host      = host;

            m_UseCerts = https;
        }

        public QvClient(string host) : this(host, false)
        {

        }

        public enum CryptoType
        {
            None,
            Standard,
            Require
        };

        /// <summary>
        /// Require makes Open throw when the reply has no encrypted element. With None no encrypted
        /// request is sent, yet if the server still answers with encrypted, the key exchange runs
        /// anyway.
        /// </summary>
        CryptoType m_Crypto = CryptoType.Require;

        public CryptoType Crypto
        {
            get
            {
                return m_Crypto;
            }

            set
            {
                // Like every setter here, this throws once the state has left Idle, because Open
                // reads these fields only while it builds the envelope.
                if (this.m_State != State.Idle)
                {
                    throw new Exception("Crypto must be set before Connect");
                }

                this.m_Crypto = value;
            }
        }

        /// <summary>
        /// The member name itself, such as "qvpx", is sent as the protocol version. qvp selects the
        /// asynchronous Call path, adds use_delta false and starts the receiver thread; qvpx and
        /// qvpx2 are required by Execute.
        /// </summary>
        public enum QvProtocol
        {
            qvp,
            qvpx,

            qvpx2,
        };

        QvProtocol m_Protocol = QvProtocol.qvpx;

        public string MachineId
        {
            get
            {
                return this.m_MachineId;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("MachineId must be set before Connect");
                }

                this.m_MachineId = value;
            }
        }

        public string Platform
        {
            get
            {
                return this.m_Platform;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("Platform must be set before Connect");
                }

                this.m_Platform = value;
            }
        }

        public string WebServer
        {
            get
            {
                return this.m_WebServer;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("WebServer must be set before Connect");
                }

                this.m_WebServer = value;
            }
        }

        public string Hostname
        {
            get
            {
                return this.m_Hostname;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("WebServer must be set before Connect");
                }

                this.m_Hostname = value;
            }
        }

        public string Invite
        {
            get
            {
                return this.m_Invite;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("Invite must be set before Connect");
                }

                this.m_Invite = value;
            }
        }
      
        public string ServicePrincipalName
        {
            get
            {
                return this.m_ServicePrincipalName;
            }

            set
            {
                if (m_State != State.Idle)
                {
                    throw new Exception("ServicePrincipalName must be set before Connect");
                }

                m_ServicePrincipalName = value;
            }
        }

        public string Ticket
        {
            get
            {
                return this.m_Ticket;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("Ticket must be set before Connect");
                }

                this.m_Ticket = value;
            }
        }

        public string[] Languages
        {
            get
            {
                return this.m_Languages;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("Languages must be set before Connect");
                }

                this.m_Languages = value;
            }
        }

        public string DPI
        {
            get
            {
                return this.m_DPI;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("DPI must be set before Connect");
                }

                this.m_DPI = value;
            }
        }


        public int ColorDepth
        {
            get
            {
                return this.m_ColorDepth;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("ColorDepth must be set before Connect");
                }

                this.m_ColorDepth = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.m_UserName;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("UserName must be set before Connect");
                }

                this.m_UserName = value;
            }
        }
        
        public string Password
        {
            get
            {
                return this.m_Password;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("Password must be set before Connect");
                }
                
                this.m_Password = value;
            }
        }

        /// <summary>
        /// Read-only; stays null unless integrated authentication took place.
        /// </summary>
        public string Principal
        {
            get
            {
                return m_Principal;
            }
        }

        /// <summary>
        /// Open may clear this after negotiation when the server does not answer with aes, so the
        /// getter then reports false.
        /// </summary>
        bool m_TryAES = true;

        public bool TryAESEncryption
        {
            get
            {
                return m_TryAES;
            }

            set
            {
                if (this.m_State != State.Idle)
                {
                    throw new Exception("TryAESEncryption must be set before Connect");
                }

                m_TryAES = value;
            }
        }

        /// <summary>
        /// Null until the server's negotiation reply includes a session element.
        /// </summary>
        public string Session
        {
            get
            {
                return this.m_Session;
            }
        }

        public QvProtocol Protocol
        {
            get
            {
                return m_Protocol;
            }
            set
            {
                if (m_State != State.Idle)
                {
                    throw new Exception("QvProtocol must be set before Connect");
                }

                this.m_Protocol = value;
            }
        }

        /// <summary>
        /// Static and shared by all instances; unless set, it holds Negotiate, the first enum
        /// member. Open passes it to ClientAuthentication.
        /// </summary>
        public static AuthenticationProt QvsAuthenticationProt { get; set; }

        /// <summary>
        /// Idle until Open. While connecting, Open moves through Closed and Error, so a failed
        /// connect leaves a non-Idle state and a later Open throws instead of retrying.
        /// </summary>
        enum State
        {
            Closed,
            Idle,
            Open,
            Error,
        }
   
        /// <summary>
        /// True by default and cleared only by Connect. Execute on a client that was never
        /// connected therefore opens with tunneling: port 4774, ProtocolType.IP, and no
        /// negotiation.
        /// </summary>
        bool m_Tunneling = true;

        State m_State = State.Idle;

        /// <summary>
        /// Allowed once and only from Idle; it fixes the mode and runs the full negotiation in
        /// Open.
        /// </summary>
        public void Connect(Mode mode)
        {
            if (m_State != State.Idle)
            {
                throw new Exception("Connect can be done only once");
            }

            m_Tunneling = false;
            m_Mode = mode;

            // Setting Error before throwing makes the rejection final, since Open and setters then
            // refuse to run.
            if (m_Ticket != null && m_Mode == Mode.Admin)
            {
                m_State = State.Error;
                throw new Exception("Admin by ticket isn't supported");
            }
            Open();
        }

        /// <summary>
        /// Connects inside the constructor, so every setter afterwards throws; the connection uses
        /// only default settings.
        /// </summary>
        public QvClient(string host, Mode mode, Boolean https)
            : this(host, https)
        {
            Connect(mode);
        }

        public QvClient(string host, Mode mode)
            : this(host, mode, false)
        {
        }

        /// <summary>
        /// Completed RequestCalls added by the receiver thread; RecieveData swaps in a new list and
        /// renders the old one.
        /// </summary>
        List<RequestCall> m_RequestQueue = new List<RequestCall>();

        /// <summary>
        /// Maps each object handle to the OR of every event flag reported for it since the last
        /// RecieveData.
        /// </summary>
        Dictionary<int, int> m_Events = new Dictionary<int, int>();

        /// <summary>
        /// Image bytes from replies, keyed by the call's handle and the path in the reply; GetImage
        /// removes an entry when it returns it.
        /// </summary>
        Dictionary<ImageMapKey, byte[]> m_ImageMap = new Dictionary<ImageMapKey, byte[]>();

        /// <summary>
        /// Calls awaiting replies, keyed by sequence number; Remember adds before sending, and the
        /// receiver thread removes a RequestCall once its reply is matched.
        /// </summary>
        Dictionary<uint, Call> m_SequenceMapper = new Dictionary<uint, Call>();

        private void CheckQvpxProtocol()
        {
            if (m_Protocol != QvProtocol.qvpx &&
                m_Protocol != QvProtocol.qvpx2)
            {
                throw new Exception("Method require qvpx protocol");
            }
        }

        /// <summary>
        /// Sends the UTF-8 request as is, without the "#size" prefix that ExecuteWithAttachments
        /// adds, and returns the reply as text.
        /// </summary>
        public string Execute(string request)
        {
            CheckQvpxProtocol();

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(request);

            bytes = Execute(bytes);

            string s;

            // A reply starting with '#' carries its XML length in decimal before the first '<':
            // for "#4<a/>", at is 2, the digits "4" give size 4, and the result is "<a/>", so any
            // trailing attachment bytes are dropped.
            if (bytes[0] == '#')
            {
                int at = Array.IndexOf(bytes, (byte)'<');
                int size;

                if (!Int32.TryParse(System.Text.Encoding.UTF8.GetString(bytes, 1, at - 1), out size))
                {
                    throw new Exception("Failed to parse reply");
                }

                s = System.Text.Encoding.UTF8.GetString(bytes, at, size);
            }
            else
            {
                s = System.Text.Encoding.UTF8.GetString(bytes);
            }

            return s;
        }

        /// <summary>
        /// Request layout: '#', the decimal UTF-8 byte length of the request, the request, then for
        /// each attachment a size prefix written by InsertSize and its bytes. Replies use the same
        /// layout and are split into an array whose first element is the XML.
        /// </summary>
        public byte[][] ExecuteWithAttachments(string request, params byte[][] attachments)
        {
            CheckQvpxProtocol();

            byte[] bytes;

            if (attachments.Length > 0)
            {
                // The decimal length counts UTF-8 bytes, not characters, so the receiver can cut
                // the XML out of the byte stream.
                int required = System.Text.Encoding.UTF8.GetByteCount(request);

                string strSizedUtf8 = "#" + required.ToString();

                strSizedUtf8 += request;

                required = System.Text.Encoding.UTF8.GetByteCount(strSizedUtf8);

                int at = required;

                for (int i = 0; i < attachments.Length; i++)
                {
                    required += attachments[i].Length;
                    // Reserves eight bytes per attachment for its size prefix; InsertSize uses at
                    // most four, and the surplus is trimmed after copying.
                    required += 8;
                }

                byte[] data = new byte[required];

                System.Text.Encoding.UTF8.GetBytes(strSizedUtf8).CopyTo(data, 0);

                int skip = 0;

                for (int i = 0; i < attachments.Length; i++)
                {
                    // Example: request "<x/>" gives "#4<x/>" (6 bytes); one 100-byte attachment
                    // reserves 6+100+8=114, InsertSize writes two bytes 0xA4 0x01, skip becomes 6,
                    // and the buffer shrinks to 108.
                    int span = InsertSize(data, ref at, attachments[i].Length);
                    skip += 8 - span;

                    attachments[i].CopyTo(data, at);
                    at += attachments[i].Length;
                }

                required -= skip;

                Array.Resize(ref data, required);

                bytes = Execute(data);
            }
            else
            {
                int required = System.Text.Encoding.UTF8.GetByteCount(request);

                string strSizedUtf8 = "#" + required.ToString();

                strSizedUtf8 += request;

                bytes = Execute(System.Text.Encoding.UTF8.GetBytes(strSizedUtf8));
            }



            // A reply without '#' is returned whole as the only element, with no attachments split
            // out.
            if (bytes[0] != '#')
            {
                return new byte[][] { bytes };
            }
            else
            {
                List<byte[]> list = new List<byte[]>();

                int from = Array.IndexOf(bytes, (byte)'<');
                int size;

                if (!Int32.TryParse(System.Text.Encoding.UTF8.GetString(bytes, 1, from - 1), out size))
                {
                    throw new Exception("Failed to parse reply");
                }

                list.Add(new byte[size]);
                Array.ConstrainedCopy(bytes, from, list[0], 0, size);

                int to = size + from;

                // Each attachment after the XML is a ReadSize prefix and that many bytes, repeated
                // until the reply is used up; a prefix that runs past the end throws "Failed to
                // parse reply".
                while (to < bytes.Length)
                {
                    int s = ReadSize(bytes, ref to);

                    byte[] attachment = new byte[s];

                    Array.ConstrainedCopy(bytes, to, attachment, 0, s);
                    list.Add(attachment);

                    to += s;
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Opens the connection on first use, which is why Execute works without Connect. An empty
        /// request is returned at once without sending. The request goes through the transform
        /// filter inside SendMessageOnSocket, and the reply is untransformed here.
        /// </summary>
        public byte[] Execute(byte[] request)
        {
            CheckQvpxProtocol();
            this.Open();

            if (request.Length == 0)
            {
                return request;
            }

            this.SendMessageOnSocket(request);

            // Uses no explicit timeout, so a slow reply raises TimeoutException after Timeout
            // seconds instead of returning -1.
            int size = this.GetMessageSizeFromSocket();
            byte[] result = new byte[size];
            this.GetMessageDataFromSocket(result);

            if (m_UntransformFilter != null)
            {
                result = m_UntransformFilter.Untransform(result);
            }

            return result;
        }

        /// <summary>
        /// Decodes an unsigned value whose leading one-bits give the count of extra bytes. Low bits
        /// come from the first byte and later bytes follow little-endian: 0xAC 0x04 gives
        /// 0xAC&amp;0x3F = 44 plus 4&lt;&lt;6 = 256, which is 300.
        /// </summary>
        private static uint ReadUInt(byte[] bytes, ref int at)
        {
            UInt32 result;
            byte b;

            b = bytes[at++];

            if ((b & 0x80) == 0)
            {
                result = b;
            }
            else if ((b & 0x40) == 0)
            {
                result = (UInt32)(b & 0x3F);
                b = bytes[at++];
                result += (UInt32)(b) << 6;
            }
            else if ((b & 0x20) == 0)
            {
                result = (UInt32)(b & 0x1F);
                b = bytes[at++];
                result += (UInt32)(b) << 5;
                b = bytes[at++];
                result += (UInt32)(b) << 13;
            }
            else if ((b & 0x10) == 0)
            {
                result = (UInt32)(b & 0x0F);
                b = bytes[at++];
                result += (UInt32)(b) << 4;
                b = bytes[at++];
                result += (UInt32)(b) << 12;
                b = bytes[at++];
                result += (UInt32)(b) << 20;
            }
            else
            {
                result = (UInt32)(b & 0x07);
                b = bytes[at++];
                result += (UInt32)(b) << 3;
                b = bytes[at++];
                result += (UInt32)(b) << 11;
                b = bytes[at++];
                result += (UInt32)(b) << 19;
                b = bytes[at++];
                result += (UInt32)(b) << 27;
            }

            return result;
        }

        /// <summary>
        /// Length comes from ReadSize, so strings must be shorter than 134217728 bytes, and the
        /// offset moves past the text.
        /// </summary>
        private static String ReadString(byte[] buff, ref int at)
        {
            int len = ReadSize(buff, ref at);
            String result = Encoding.UTF8.GetString(buff, at, len);
            at += len;

            return result;
        }

        private static byte[] ReadBytes(byte[] buff, ref int at)
        {
            int len = ReadSize(buff, ref at);
            byte[] result = new byte[len];
            Array.Copy(buff, at, result, 0, len);
            at += len;

            return result;
        }

        /// <summary>
        /// Decodes with ReadLong and keeps only the low 32 bits of the result.
        /// </summary>
        private static int ReadInt(byte[] bytes, ref int at)
        {
            Int64 result = ReadLong(bytes, ref at);
            return (int)result;
        }

        /// <summary>
        /// Signed version of the ReadUInt format: after the value bits are gathered, the top bit of
        /// each form is treated as the sign. For example, the single byte 0x7F gives 127, bit 64 is
        /// set, so the result is 127-128 = -1.
        /// </summary>
        private static Int64 ReadLong(byte[] bytes, ref int at)
        {
            byte b;
            Int64 result;

            b = bytes[at++];

            if ((b & 0x80) == 0)
            {
                result = b;
                if ((result & 64) != 0)
                {
                    result -= 128;
                }
            }
            else if ((b & 0x40) == 0)
            {
                result = (Int64)(b & 0x3F);
                b = bytes[at++];
                result += (Int64)(b) << 6;
                if ((result & 8192) != 0)
                {
                    result -= 16384;
                }
            }
            else if ((b & 0x20) == 0)
            {
                result = (Int64)(b & 0x1F);
                b = bytes[at++];
                result += (Int64)(b) << 5;
                b = bytes[at++];
                result += (Int64)(b) << 13;
                if ((result & 1048576) != 0)
                {
                    result -= 2097152;
                }
            }
            else if ((b & 0x10) == 0)
            {
                result = (Int64)(b & 0x0F);
                b = bytes[at++];
                result += (Int64)(b) << 4;
                b = bytes[at++];
                result += (Int64)(b) << 12;
                b = bytes[at++];
                result += (Int64)(b) << 20;
                if ((result & 134217728) != 0)
                {
                    result -= 268435456;
                }
            }
            else if ((b & 0x08) == 0)
            {
                result = (Int64)(b & 0x07);
                b = bytes[at++];
                result += (Int64)(b) << 3;
                b = bytes[at++];
                result += (Int64)(b) << 11;
                b = bytes[at++];
                result += (Int64)(b) << 19;
                b = bytes[at++];
                result += (Int64)(b) << 27;
                if ((result & 17179869184) != 0)
                {
                    result -= 34359738368;
                }
            }
            else
            {
                // The six-byte form gathers 42 bits and applies no sign adjustment.
                result = (Int64)(b & 0x03);
                b = bytes[at++];
                result += (Int64)(b) << 2;
                b = bytes[at++];
                result += (Int64)(b) << 10;
                b = bytes[at++];
                result += (Int64)(b) << 18;
                b = bytes[at++];
                result += (Int64)(b) << 26;
                b = bytes[at++];
                result += (Int64)(b) << 34;
            }

            return result;
        }

        /// <summary>
        /// Size of a byte array once written by Encode: its InsertSize length prefix plus the data.
        /// </summary>
        private static int EncodedLength(byte[] request)
        {
            return EncodedLength(request.Length) + request.Length;
        }

        private static void Encode(byte[] buf, ref int at, byte[] request)
        {
            Encode(buf, ref at, request.Length);
            Array.Copy(request, 0, buf, at, request.Length);
            at += request.Length;
        }

        /// <summary>
        /// Thresholds must match Encode(uint) branch for branch, because Call.Send sizes its packet
        /// with this and then checks the final offset.
        /// </summary>
        private static int EncodedLength(uint x)
        {
            if (x < 128)
            {
                return 1;
            }
            else if (x < 16384)
            {
                return 2;
            }
            else if (x < 2097152)
            {
                return 3;
            }
            else if (x < 0x10000000)
            {
                return 4;
            }
            else
            {
                return 5;
            }
        }

        /// <summary>
        /// Unsigned writer matching ReadUInt: 300 falls in the two-byte range and is written as
        /// 0x80+(300&amp;0x3F)=0xAC, then 300&gt;&gt;6=4.
        /// </summary>
        private static void Encode(byte[] buf, ref int at, uint x)
        {
            if (x < 128)
            {
                buf[at++] = (byte)x;
            }
            else if (x < 16384)
            {
                buf[at++] = (byte)(0x80 + (x & 0x3F));
                buf[at++] = (byte)(x >> 6);
            }
            else if (x < 2097152)
            {
                buf[at++] = (byte)(0xC0 + (x & 0x1F));
                buf[at++] = (byte)(x >> 5);
                buf[at++] = (byte)(x >> 13);
            }
            else if (x < 0x10000000)
            {
                buf[at++] = (byte)(0xE0 + (x & 0x0F));
                buf[at++] = (byte)(x >> 4);
                buf[at++] = (byte)(x >> 12);
                buf[at++] = (byte)(x >> 20);
            }
            else
            {
                buf[at++] = (byte)(0xF0 + (x & 0x07));
                buf[at++] = (byte)(x >> 3);
                buf[at++] = (byte)(x >> 11);
                buf[at++] = (byte)(x >> 19);
                buf[at++] = (byte)(x >> 27);
            }
        }

        /// <summary>
        /// Mirrors InsertSize; any negative value counts as one byte, because InsertSize writes
        /// every value below 64 in one byte.
        /// </summary>
        private static int EncodedLength(int x)
        {
            if (x < 64)
            {
                return 1;
            }
            else if (x < 8192)
            {
                return 2;
            }
            else if (x < 1048576)
            {
                return 3;
            }
            else
            {
                return 4;
            }
        }

        /// <summary>
        /// Signed writer, so handles and function codes read back with ReadInt; -1 is written as
        /// the single byte 0x7F.
        /// </summary>
        private static void Encode(byte[] buf, ref int pos, int x)
        {
            InsertSize(buf, ref pos, x);
        }

        /// <summary>
        /// Returns at once if already Open and throws from any other non-Idle state. After
        /// connecting, non-tunneled and non-certificate connections exchange the envelope, the eof
        /// handshake, optional integrated authentication, key exchange, then password or ticket.
        /// Each must pass before the next, and qvp then starts the receiver thread.
        /// </summary>
        private void Open()
        {
            string host;
            int port;

            if (this.m_State == State.Open)
            {
                return;
            }

            if (this.m_State != State.Idle)
            {
                throw new Exception("Failed to open");
            
            }

            // Leaving Idle before anything can throw means a failure while parsing the host leaves
            // the client unusable instead of half Idle.
            this.m_State = State.Closed;

            host = (!String.IsNullOrEmpty(this.m_Host)) ? this.m_Host : "127.0.0.1";

            port = m_Tunneling ? 4774 : 4747;

            // A port after the first colon overrides the default: "server:5000" connects to host
            // "server" on port 5000. int.Parse throws if the text after the colon is not a number.
            int idx = host.IndexOf(":");
            if (idx > 0)
            {
                port = int.Parse(host.Substring(idx + 1));
                host = host.Substring(0, idx);
            }

            // The socket is IPv4 only, so "localhost" is mapped to the IPv4 loopback address.
            if (host == "localhost")
            {
                host = "127.0.0.1";
            }
            
            if (m_UseCerts)
            {
                m_Comm = new SSLComm();
        	}
            else
            {
                m_Comm = new SocketComm(new Socket(AddressFamily.InterNetwork, SocketType.Stream, (m_Tunneling ? ProtocolType.IP : ProtocolType.Tcp)));
            }         

            // Error covers the connect call; if m_Comm.Connect throws, the state stays Error and
            // later Open calls throw.
            this.m_State = State.Error;
            m_Comm.Connect(host, port);
            // The channel rests non-blocking; GetMessageDataFromSocket switches it to blocking
            // only for the duration of a read.
            m_Comm.Blocking = false;
            m_Comm.NoDelay = true;

            this.m_State = State.Open;

            if (m_UseCerts)
            {
                return;
            }
                

            if (!m_Tunneling)
            {
                string ProtocolVersion = m_Protocol.ToString();
                string ProtocolEnvelop = negotiatePrefix + XmlEncode(ProtocolVersion);

                string response;

                // Only one authentication request is added: public_only, iis_authenticate for a
                // ticket, alternate logon for a user name, or integrated "wanted" with the current
                // thread's user name as a hint.
                if (m_Mode == Mode.PublicOnly)
                {
                    ProtocolEnvelop += "<authenticate wanted=\"public_only\" />";
                }
                else if (m_Mode != Mode.Anonymous)
                {
                    if (m_Ticket != null)
                    {
                        ProtocolEnvelop += "<iis_authenticate />";
                    }
                    else
                    {
                        if (m_UserName != null)
                        {
                            ProtocolEnvelop += "<authenticate alternate logon=\"";
                            ProtocolEnvelop += (m_Mode == Mode.Admin) ? "admin" : "true";
                            ProtocolEnvelop += "\"/>";
                        }
                        else
                        {
                            // Any failure reading the thread principal, including a null principal
                            // or identity, just leaves out the any_username element.
                            string anyUsername = null;
                            try 
                            {
                                anyUsername = Thread.CurrentPrincipal.Identity.Name;
                            }
                            catch (Exception)
                            {
                            }
                            if (anyUsername != null)
                            {
                                ProtocolEnvelop += "<any_username>";
                                ProtocolEnvelop += XmlEncode(anyUsername);
                                ProtocolEnvelop += "</any_username>";
                            }


                            ProtocolEnvelop += "<authenticate wanted=\"";
                            ProtocolEnvelop += (m_Mode == Mode.Admin) ? "admin" : "true";
                            ProtocolEnvelop += "\"/>";
                        }
                    }
                }

                if (m_Languages != null && m_Languages.Length > 0)
                {
                    ProtocolEnvelop += "<language>" + XmlEncode(string.Join(";", m_Languages)) + "</language>";
                }

                if (m_DPI != null)
                {
                    ProtocolEnvelop += "<dpi>" + XmlEncode(m_DPI) + "</dpi>";
                }

                if (m_ColorDepth > 0)
                {
                    ProtocolEnvelop += "<color_depth>" + XmlEncode(m_ColorDepth.ToString()) + "</color_depth>";
                }

                if (m_Protocol == QvProtocol.qvp)
                {
                    ProtocolEnvelop += "<use_delta>false</use_delta>";
                }

                if (m_MachineId != null)
                {
                    ProtocolEnvelop += "<machine_id>" + XmlEncode(m_MachineId) + "</machine_id>";
                }

                if (m_Platform != null)
                {
                    ProtocolEnvelop += "<platform>" + XmlEncode(m_Platform) + "</platform>";
                }

                if (m_WebServer != null)
                {
                    ProtocolEnvelop += "<webserver>" + XmlEncode(m_WebServer) + "</webserver>";
                }

                if (m_Invite != null)
                {
                    ProtocolEnvelop += "<invite>" + XmlEncode(m_Invite) + "</invite>";
                }

                if (m_Hostname != null)
                {
                    ProtocolEnvelop += "<hostname>" + XmlEncode(m_Hostname) + "</hostname>";
                }

                ProtocolEnvelop += "<build>" + XmlEncode("11440") + "</build>";

                ClientKeyExchange ke = null;

                // The ClientKeyExchange is created and prepared under the shared lock;
                // AcquireContext returning CALG_AES_128 adds algorithm="aes" to the request.
                if (m_Crypto != CryptoType.None)
                {
                    lock (m_cryptoLock)
                    {
                        ProtocolEnvelop += "<encrypted wanted=\"true\" ";

                        ke = new LanriNix.NetClient.ClientKeyExchange(this);
                        ke.TryAESEncryption = m_TryAES;

                        if (ke.AcquireContext() == ClientKeyExchange.Algorithm.CALG_AES_128)
                        {
                            ProtocolEnvelop += "algorithm=\"aes\" ";
                        }

                        ProtocolEnvelop += "/>";
                    }
                }

                ProtocolEnvelop += "</prot>";
                SendMessageOnSocket(ProtocolEnvelop);

                response = GetMessageFromSocket();

                // The reply must begin with the prefix plus the same protocol name, for example
                // "...<prot>qvpx"; anything else is a refusal or an error.
                if (!response.StartsWith(negotiatePrefix + ProtocolVersion))
                {
                    string errorPrefix = response;

                    // Turns "<?xml version=\"1.0\"?><denied>reason</denied>" plus NUL into
                    // "reason" for the exception message.
                    if (errorPrefix.StartsWith(denyPrefix))
                    {
                        errorPrefix = errorPrefix.Substring(denyPrefix.Length);
                    }
                    if (errorPrefix.EndsWith(denySuffix))
                    {
                        errorPrefix = errorPrefix.Substring(0, errorPrefix.Length - denySuffix.Length);
                    }

                    throw new Exception("Negotiation failed: " + errorPrefix);
                }

                SendMessageOnSocket(eofString);
                
                string eof = GetMessageFromSocket();
                if (eof != (eofString + "\0"))
                {
                    throw new Exception("Unexpected response [eof expected]: " + eof);
                }

                // The checked prefix occupies index 0, so a real session element can only be found
                // at an index above zero.
                if (response.IndexOf("<session>") > 0)
                {
                    Match match = Regex.Match(response, "<session>([^<]+)</session>");

                    if (!match.Success)
                    {
                        throw new Exception("Unexpected response [session expected]: " + response);
                    }

                    m_Session = match.Groups[1].Value;
                }


                // Integrated authentication is chosen when the reply has an authenticate element
                // that is not the alternate logon. It is valid only in Authenticate or Admin mode
                // with neither ticket nor user name set.
                if (response.IndexOf("<authenticate ") > 0 && response.IndexOf("<authenticate alternate logon") == -1)
                {
                    if (m_Mode == Mode.PublicOnly ||
                        m_Mode == Mode.Anonymous ||
                        m_Ticket != null ||
                        m_UserName != null)
                    {
                        throw new Exception("Authentication Failed (wrong type)");
                    }
                    Match match = Regex.Match(response, " principal=\"([^\"]*)");

                    if (!match.Success)
                    {
                        throw new Exception("Unexpected response [principal expected]: " + response);
                    }

                    m_Principal = match.Groups[1].Value;

                    // Ok is checked only after Done, and the finally disposes the authenticator
                    // whether the exchange succeeds or throws.
                    ClientAuthentication ca = new ClientAuthentication(this, m_Principal, m_ServicePrincipalName, QvsAuthenticationProt);
                    try
                    {
                        ca.Init();

                        // Each packet is a length, one phase letter byte, then length-1 payload
                        // bytes, the framing SendMessageOnSocket(string, byte[]) writes for the
                        // other direction.
                        while (!ca.Done())
                        {
                            int s = GetMessageSizeFromSocket();

                            byte[] phase = new byte[1];
                            GetMessageDataFromSocket(phase);
                            char letter = (char)phase[0];

                            byte[] data = new byte[s - 1];
                            GetMessageDataFromSocket(data);
                            ca.OnPacketArrived(letter, data);
                        }
                        if (!ca.Ok())
                        {
                            throw new Exception("Authentication Failed");
                        }

                    }
                    finally
                    {
                        ca.Dispose();
                    }


                }

                if (response.IndexOf("<encrypted") > 0)
                {
                    lock (m_cryptoLock)
                    {
                        // Without algorithm="aes" in the reply, AES is switched off for this
                        // client, and an exchange already prepared for AES has the shared provider
                        // reset before it continues.
                        if (response.IndexOf("<encrypted algorithm=\"aes\"") <= 0)
                        {
                            m_TryAES = false;

                            if (ke != null && ke.TryAESEncryption)
                            {
                                ClientKeyExchange.ResetProvider();
                                ke.TryAESEncryption = m_TryAES;
                            }
                        }

                        // Covers Crypto None, where no exchange was prepared but the server still
                        // asked for encryption.
                        if (ke == null)
                        {
                            ke = new LanriNix.NetClient.ClientKeyExchange(this);
                            ke.TryAESEncryption = m_TryAES;
                        }

                        try
                        {
                            ke.Init();
                            while (!ke.Done())
                            {
                                int s = GetMessageSizeFromSocket();

                                byte[] phase = new byte[1];
                                GetMessageDataFromSocket(phase);
                                char letter = (char)phase[0];

                                byte[] data = new byte[s - 1];
                                GetMessageDataFromSocket(data);
                                ke.OnPacketArrived(letter, data);
                            }

                            if (!ke.Ok())
                            {
                                throw new Exception("KeyExchange Failed");
                            }

                            // From here every message in both directions passes through the
                            // CryptoFilter, including the password or ticket sent below.
                            this.AddFilter(new CryptoFilter(ke.GetKeys()));
                        }
                        finally
                        {
                            ke.Dispose();
                        }
                    }
                }
                else if (this.m_Crypto == CryptoType.Require)
                {
                    // The prepared but unused exchange is still disposed under the shared lock
                    // before failing for lack of encryption.
                    if (ke != null)
                    {
                        lock (m_cryptoLock)
                        {
                            ke.Dispose();
                        }
                    }
                    throw new Exception("Authentication Failed (no crypto)");
                }
                else
                {
                    if (ke != null)
                    {
                        lock (m_cryptoLock)
                        {
                            ke.Dispose();
                        }
                    }
                }


                // The alternate logon needs a user name and no ticket, outside PublicOnly and
                // Anonymous mode; the server must answer "OK", with trailing NULs trimmed.
                if (response.IndexOf("<authenticate alternate logon") > 0)
                {
                    if (m_Mode == Mode.PublicOnly ||
                        m_Mode == Mode.Anonymous ||
                        m_Ticket != null ||
                        m_UserName == null)
                    {
                        throw new Exception("Authentication Failed (wrong type)");
                    }

                    // Sent after any key exchange, so the credentials are encrypted when
                    // encryption was negotiated and travel as plain UTF-8 otherwise.
                    SendMessageOnSocket(m_UserName + ":" + m_Password);

                    string ok = GetMessageFromSocket().TrimEnd(new char[] { '\0' });
                    if (ok != "OK")
                    {
                        throw new Exception("Unexpected response [OK expected]: " + ok);
                    }
                }

                // Ticket logon is valid only when a ticket is set and the mode is Authenticate or
                // Admin; Connect has already rejected Admin with a ticket.
                if (response.IndexOf("<iis_authenticate") > 0)
                {
                    if (m_Mode == Mode.PublicOnly ||
                        m_Mode == Mode.Anonymous ||
                        m_Ticket == null)
                    {
                        throw new Exception("Authentication Failed (wrong type)");
                    }

                    SendMessageOnSocket(m_Ticket);

                    string ok = GetMessageFromSocket().TrimEnd(new char[] { '\0' });
                    if (ok != "OK")
                    {
                        throw new Exception("Unexpected response [OK expected]: " + ok);
                    }

                }
            }


            // Only qvp uses sequence-numbered calls, so only it needs a background reader; as a
            // background thread it does not keep the process alive.
            if (m_Protocol == QvProtocol.qvp)
            {
                new Thread(new ThreadStart(this.Reciever)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Loops until any exception, including a closed or failed connection. Matched RequestCalls
        /// are queued for RecieveData and dropped from the sequence map; the loop then queues one
        /// CloseCall so the consumer sees a close result.
        /// </summary>
        private void Reciever()
        {
            try
            {
                while (true)
                {
                    // Null means the read timed out before any byte arrived, or the reply's
                    // sequence number was unknown, for example after AbortOngoing.
                    Call call = this.Recieve();

                    if (call != null)
                    {
                        if (call is RequestCall)
                        {
                            lock (m_RequestQueue)
                            {
                                m_RequestQueue.Add((RequestCall)call);
                            }

                            lock (m_SequenceMapper)
                            {
                                m_SequenceMapper.Remove(call.SeqNo);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RequestCall close = new CloseCall(e);

                lock (m_RequestQueue)
                {
                    m_RequestQueue.Add(close);
                }
            }
        }

        /// <summary>
        /// Only one filter is supported; the same object both transforms outgoing and untransforms
        /// incoming messages.
        /// </summary>
        private void AddFilter(MessageFilter filter)
        {
            if (m_TransformFilter != null)
            {
                throw new NotImplementedException();
            }

            this.m_TransformFilter = filter;
            this.m_UntransformFilter = filter;
        }

        /// <summary>
        /// Reads one framed message, untransforms it and decodes it as UTF-8; a zero length yields
        /// an empty string without touching the filter. Server text replies keep their trailing
        /// NUL.
        /// </summary>
        private string GetMessageFromSocket()
        {
            string s;
            int size = GetMessageSizeFromSocket();

            if (size == 0)
            {
                return String.Empty;
            }

            byte[] buffer = new byte[size];

            GetMessageDataFromSocket(buffer);
            if (m_UntransformFilter != null)
            {
                buffer = m_UntransformFilter.Untransform(buffer);
            }
            s = System.Text.Encoding.UTF8.GetString(buffer);

            return s;
        }

        internal void SendMessageOnSocket(string buffer)
        {
            SendMessageOnSocket(System.Text.Encoding.UTF8.GetBytes(buffer));
        }

        private int GetMessageSizeFromSocket()
        {
            return GetMessageSizeFromSocket(-1);
        }

        /// <summary>
        /// Returns -1 only when a non-negative timeout expires before the first byte; with -1 a
        /// timeout throws instead.
        /// </summary>
        private int GetMessageSizeFromSocket(double timeout)
        {
            byte[] buf = new byte[4];

            if (!GetMessageDataFromSocket(buf, timeout))
            {
                return -1;
            }

            // Big-endian: bytes 00 00 01 2C give 300. A set top bit makes the value negative,
            // which is rejected.
            int ret = 0;
            ret += buf[0] << 24;
            ret += buf[1] << 16;
            ret += buf[2] << 8;
            ret += buf[3];

            if (ret < 0)
            {
                throw new Exception("Invalid size: " + ret);
            }

            return ret;
        }

        private void GetMessageDataFromSocket(byte[] buffer)
        {
            GetMessageDataFromSocket(buffer, -1);
        }

        /// <summary>
        /// Fills the whole buffer or throws. It returns false only when a caller-given timeout
        /// passes before anything was read, which lets the receiver thread poll. The limit is an
        /// overall deadline for the buffer, not a per-read timeout.
        /// </summary>
        private bool GetMessageDataFromSocket(byte[] buffer, double timeout)
        {
            SocketError error;
            int read;
            int at;
            int need;
            DateTime timer;

            if (this.m_State != State.Open)
            {
                throw new Exception("Socket not open");
            }

            need = buffer.Length;

            if (need == 0)
            {
                return true;
            }

            m_Comm.Blocking = true;
            at = 0;
            // Seconds become milliseconds with a 1 ms floor: a timeout of -1 uses Timeout, so 60
            // gives 60000, and 0 gives 1.
            int limit = Math.Max(1, (int)(1000 * (timeout >= 0 ? timeout : m_Timeout)));
            m_Comm.ReceiveTimeout = m_WaitForEver ? -1 : limit;
            timer = DateTime.UtcNow;

            while (true)
            {
                read = m_Comm.Receive(buffer, at, need - at, SocketFlags.None, out error);

                // Only an empty wait counts as a timeout result; once part of a message has
                // arrived, running out of time throws instead, so a half-read message is never
                // reported as no data.
                if ((error == SocketError.TimedOut || error == SocketError.WouldBlock && read == 0) && at == 0 && timeout >= 0)
                {
                    m_Comm.Blocking = false;
                    return false;
                }

                if (error == SocketError.Success || error == SocketError.WouldBlock)
                {
                    //success
                }
                else
                {
                    throw new SocketException((int)error);
                }


                // On a blocking receive, zero bytes with no error means the peer closed the
                // connection.
                if (read == 0)
                {
                    throw new Exception("m_Sock.Receive throws zero");
                }

                if (error != SocketError.Success || read == 0)
                {
                    m_Comm.Blocking = false;
                    throw new Exception(String.Format("The communication with IxroRa Server failed ({0})!",error.ToString()));
                }

                at += read;

                if (at >= need)
                {
                    break;
                }

                if (m_WaitForEver)
                {
                    continue;
                }

                // Shrinks the next receive timeout to what is left of the deadline: after 45000 ms
                // of a 60000 ms limit, the next wait is 15000 ms.
                int remain = limit - (int)(DateTime.UtcNow - timer).TotalMilliseconds;

                if (remain <= 0)
                {
                    m_Comm.Blocking = false;
                    throw new TimeoutException();
                }
                
                m_Comm.ReceiveTimeout = remain;
            }

            m_Comm.Blocking = false;

            return true;
        }

        /// <summary>
        /// Quietly does nothing unless Open. The filter runs first, so the length prefix counts the
        /// transformed bytes, and prefix and body go out as two sends.
        /// </summary>
        internal void SendMessageOnSocket(byte[] buffer)
        {
            int size;
            byte[] data;

            if (this.m_State != State.Open)
            {
                return;
            }

            if (m_TransformFilter != null)
            {
                buffer = m_TransformFilter.Transform(buffer);
            }

            size = buffer.Length;
            data = new byte[] { (byte)(size >> 24), 
                               (byte)(size >> 16), 
                               (byte)(size >> 8), 
                               (byte)size};

            m_Comm.Send(data);
            m_Comm.Send(buffer);
        }


        /// <summary>
        /// Frames a one-letter phase and an optional payload, the layout the exchange loops in Open
        /// read. The size assumes the phase encodes to a single UTF-8 byte, and no filter is
        /// applied.
        /// </summary>
        internal void SendMessageOnSocket(string phase, byte[] buffer)
        {
            if (this.m_State != State.Open)
            {
                return;
            }

            int size = 1;

            if (buffer != null)
            {
                size += buffer.Length;
            }
            
            byte[] header = new byte[] { (byte)(size >> 24), 
                                         (byte)(size >> 16), 
                                         (byte)(size >> 8), 
                                         (byte)size};

            m_Comm.Send(header);
            m_Comm.Send(System.Text.Encoding.UTF8.GetBytes(phase));
            
            if (buffer != null)
            {
                m_Comm.Send(buffer);
            }
        }
        public void Dispose()
        {
            if (m_Comm != null)
            {
                m_Comm.Close();
            }

            m_State = QvClient.State.Closed;
        }

        /// <summary>
        /// Reports closed when not Open. Otherwise a zero-byte send probes the channel: Success or
        /// WouldBlock means still open, and any other error or a disposed channel means closed.
        /// </summary>
        public Boolean CheckClosed()
        {
            if (m_State != State.Open)
            {
                return true;
            }

            byte[] emptyarray = new byte[0];

            try
            {
                SocketError errorCode;
                m_Comm.Send(emptyarray, 0, 0, SocketFlags.None, out errorCode);
                
                if (errorCode == SocketError.WouldBlock || (int)errorCode == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch(ObjectDisposedException)
            {
                return true;
            }

        }

        /// <summary>
        /// Bounds-checked byte read, so truncated replies fail with "Failed to parse reply" instead
        /// of IndexOutOfRangeException.
        /// </summary>
        private static byte Get(byte[] buf, ref int pos) 
        {
            if (pos >= buf.Length)
            {
                throw new Exception("Failed to parse reply");
            }

            return buf[pos++];
        }

        /// <summary>
        /// Signed decoding like ReadLong, limited to the one- to four-byte forms. Longer forms and
        /// negative results both throw, so valid sizes run from 0 to 134217727.
        /// </summary>
        public static int ReadSize(byte[] buf, ref int pos)
        {
            int size;
            byte b = Get(buf, ref pos);

            if ((b & 0x80) == 0)
            {
                size = b;
                if ((size & 64) != 0)
                {
                    size -= 128;
                }
            }
            else if ((b & 0x40) == 0)
            {
                size = (b & 0x3F);
                b = Get(buf, ref pos);
                size += b << 6;
                if ((size & 8192) != 0)
                {
                    size -= 16384;
                }
            }
            else if ((b & 0x20) == 0)
            {
                size = (b & 0x1F);
                b = Get(buf, ref pos);
                size += (b << 5);
                b = Get(buf, ref pos);
                size += (b << 13);
                if ((size & 1048576) != 0)
                {
                    size -= 2097152;
                }
            }
            else if ((b & 0x10) == 0)
            {
                size = (b & 0x0F);
                b = Get(buf, ref pos);
                size += (b << 4);
                b = Get(buf, ref pos);
                size += (b << 12);
                b = Get(buf, ref pos);
                size += (b << 20);
                if ((size & 134217728) != 0)
                {
                    size -= 268435456;
                }
            }
            else
            {
                throw new Exception("Failed to parse reply");
            }

            if (size < 0)
            {
                throw new Exception("Failed to parse reply");
            }

            return size;
        }

        /// <summary>
        /// Writes the signed form read by ReadSize and ReadInt and returns the bytes used. 100
        /// becomes 0xA4 0x01, and -1 becomes the single byte 0x7F; sizes from 134217728 up would be
        /// read back as negative and rejected.
        /// </summary>
        private static int InsertSize(byte[] buf, ref int pos, int x)
        {
            if (x < 64)
            {
                buf[pos++] = (byte)(x & 0x7F);
                return 1;
            }
            else if (x < 8192)
            {
                buf[pos++] = (byte)(0x80 + (x & 0x3F));
                buf[pos++] = (byte)(x >> 6);
                return 2;
            }
            else if (x < 1048576)
            {
                buf[pos++] = (byte)(0xC0 + (x & 0x1F));
                buf[pos++] = (byte)(x >> 5);
                buf[pos++] = (byte)(x >> 13);
                return 3;
            }
            else
            {
                buf[pos++] = (byte)(0xE0 + (x & 0x0F));
                buf[pos++] = (byte)(x >> 4);
                buf[pos++] = (byte)(x >> 12);
                buf[pos++] = (byte)(x >> 20);
                return 4;
            }
        }

        /// <summary>
        /// Shared by every QvClient, so sequence numbers are unique across instances; the first one
        /// issued is 1.
        /// </summary>
        private static uint m_LastSeqNo = 0;

        internal static uint GetSeqNo()
        {
            lock (typeof(QvClient))
            {
                return ++m_LastSeqNo;
            }
        }

        /// <summary>
        /// Waits up to Timeout seconds for the first byte. A reply is a 2 byte, the sequence number
        /// as a ReadUInt, then the call-specific body parsed by the matching Call. Replies for
        /// unknown sequence numbers are read and then discarded.
        /// </summary>
        private Call Recieve()
        {
            int size = GetMessageSizeFromSocket(m_Timeout);

            if (size == -1)
            {
                return null;
            }

            byte[] buff = new byte[size];
            this.GetMessageDataFromSocket(buff);

            if (m_UntransformFilter != null)
            {
                buff = m_UntransformFilter.Untransform(buff);
            }

            if (buff.Length < 1 || buff[0] != 2)
            {
                throw new Exception("Invalid response: bad header");
            }

            int at = 1;

            uint cookie = ReadUInt(buff, ref at);

            Trace.WriteLine(String.Format("Forget: {0}", cookie));

            Call parent;

            lock (m_SequenceMapper)
            {
                if (!m_SequenceMapper.TryGetValue(cookie, out parent))
                {
                    return null;
                }
            }

            Trace.WriteLine(String.Format("Forget; {0}", cookie));
            parent.Recieve(buff, at);
            return parent;
        }

        /// <summary>
        /// Dictionary.Add throws if the sequence number is already registered.
        /// </summary>
        private void Remember(Call call)
        {
            Trace.WriteLine(String.Format("Remember: {0}", call.SeqNo));

            lock (m_SequenceMapper)
            {
                m_SequenceMapper.Add(call.SeqNo, call);
            }
            Trace.WriteLine(String.Format("Remember; {0}", call.SeqNo));
        }

        /// <summary>
        /// Polls every 100 ms for up to about five seconds until a reply is queued, then returns
        /// whatever exists, possibly an empty result. The pending count is calls still awaiting
        /// replies; queued responses and accumulated events are swapped out, so each is reported
        /// once.
        /// </summary>
        public string RecieveData()
        {
            DateTime now = DateTime.Now;

            do
            {
                lock (m_RequestQueue)
                {
                    if (m_RequestQueue.Count > 0)
                    {
                        break;
                    }
                }

                Thread.Sleep(100);
            }
            while ((DateTime.Now - now).TotalMilliseconds <= 5000);

            int count;

            lock (m_SequenceMapper)
            {
                count = m_SequenceMapper.Count;
            }


            List<RequestCall> requestQueue;

            lock (m_RequestQueue)
            {
                requestQueue = m_RequestQueue;
                m_RequestQueue = new List<RequestCall>();
            }

            Dictionary<int, int> events;

            lock (m_Events)
            {
                events = m_Events;
                m_Events = new Dictionary<int, int>();
            }

            // The result element carries the pending count and the session, and wraps the raw
            // response XML of each queued call, in arrival order.
            string s = "<result pending='" + count + "' stamp='qvamm' mark='" + m_Session + "'>";

            foreach (RequestCall call in requestQueue)
            {
                s += call.Response;
            }

            foreach (KeyValuePair<int, int> pair in events)
            {
                s += "<event handle='" + pair.Key + "' value='" + pair.Value + "' type='";
                // A flag value with bit 0x2000 set is reported as "close", anything else as
                // "data"; 0x2001 gives close.
                s += (pair.Value & 0x2000) > 0 ? "close" : "data";
                s += "'/>";
            }

            s += "</result>";

            return s;
        }



        /// <summary>
        /// Used as a dictionary key; default struct equality compares both fields, so the handle
        /// and the exact name must both match.
        /// </summary>
        struct ImageMapKey
        {
            public int Handle;
            public String Name;

            public ImageMapKey(int handle, String name)
            {
                this.Handle = handle;
                this.Name = name;
            }
        };

        /// <summary>
        /// Take-once lookup: returns null if no image is stored and removes the entry it returns.
        /// </summary>
        public byte[] GetImage(int handle, string name)
        {
            ImageMapKey key;
            byte[] bytes = null;

            lock (m_ImageMap)
            {
                key = new ImageMapKey(handle, name);
                if (!m_ImageMap.TryGetValue(key, out bytes))
                {
                    return null;
                }

                m_ImageMap.Remove(key);
            }

            return bytes;
        }

        /// <summary>
        /// Sends an image request, then polls every 100 ms for up to 500000 ms for an image stored
        /// under this handle and name. It relies on the receiver thread, so it only completes with
        /// qvp, and returns null on timeout.
        /// </summary>
        public byte[] GetImage(int handle, int func, string name, int width, int height)
        {
            new GetImageCall(this, handle, func, name, width, height);

            DateTime now = DateTime.Now;

            byte[] bytes;

            do
            {
                bytes = GetImage(handle, name);
                if (bytes != null)
                {
                    return bytes;
                }

                Thread.Sleep(100);
            }
            while ((DateTime.Now - now).TotalMilliseconds <= 500000);

            return null;
        }

        /// <summary>
        /// Fire and forget: the reply arrives through the receiver thread and is returned by a
        /// later RecieveData.
        /// </summary>
        public void RequestDocument(string path)
        {
            new OpenDocCall(this, path);
        }

        public void RequestLayout(int handle, int func)
        {
            new GetLayoutCall(this, handle, func);
        }

        public void RequestChange(int handle, int func, XmlNodeList nodes)
        {
            new ChangeCall(this, handle, func, nodes);
        }

        /// <summary>
        /// Forgets outstanding calls, stored images and queued responses; late replies to forgotten
        /// calls are then dropped by Recieve.
        /// </summary>
        public void AbortOngoing()
        {
            lock (m_SequenceMapper)
            {
                m_SequenceMapper.Clear();
            }

            lock (m_ImageMap)
            {
                m_ImageMap.Clear();
            }

            lock (m_RequestQueue)
            {
                m_RequestQueue.Clear();
            }
        }

        /// <summary>
        /// One request-reply exchange on the qvp path. The constructor takes a sequence number and
        /// an XML writer; subclasses write the request body and call Send; Recieve parses the reply
        /// shared by all calls and hands the body to Deserialize.
        /// </summary>
        abstract class Call
        {
            protected QvClient m_Owner;
            uint m_SeqNo;
            int m_Func;

            protected byte[] m_Buffer;
            protected int m_At = 0;
            protected int m_Handle = -1;

            int m_Exception;

            System.IO.StringWriter m_Stream;
            protected System.Xml.XmlTextWriter m_Writer;

            /// <summary>
            /// A null owner skips the sequence number and writer, which suits CloseCall, a result
            /// built locally and never sent.
            /// </summary>
            internal Call(QvClient owner, int handle, int func)
            {
                m_Owner = owner;
                m_Handle = handle;
                m_Func = func;

                if (m_Owner == null)
                {
                    return;
                }

                m_SeqNo = QvClient.GetSeqNo();

                m_Stream = new System.IO.StringWriter();
                m_Writer = new System.Xml.XmlTextWriter(m_Stream);
            }

            /// <summary>
            /// Packet layout: 1, sequence number, handle, function, 0, then the request XML with a
            /// size prefix. The buffer is sized up front, and the final offset must match exactly.
            /// </summary>
            protected void Send()
            {
                byte[] request = System.Text.Encoding.UTF8.GetBytes(m_Stream.GetStringBuilder().ToString());

                byte[] packet = new byte[1 + QvClient.EncodedLength(m_SeqNo) + QvClient.EncodedLength(m_Handle) + QvClient.EncodedLength(m_Func) + 1 + QvClient.EncodedLength(request)];

                packet[m_At++] = 1;
                QvClient.Encode(packet, ref m_At, m_SeqNo);
                QvClient.Encode(packet, ref m_At, m_Handle);
                QvClient.Encode(packet, ref m_At, m_Func);
                packet[m_At++] = 0;
                QvClient.Encode(packet, ref m_At, request);

                if (m_At != packet.Length)
                {
                    throw new Exception("Message not complete");
                }

                // Registering before sending ensures the receiver thread can match a reply that
                // comes back before the send returns.
                m_Owner.Remember(this);

                m_Owner.SendMessageOnSocket(packet);
                packet = null;
            }

            internal UInt32 SeqNo
            {
                get
                {
                    return m_SeqNo;
                }
            }

            internal Int32 Exception
            {
                get
                {
                    return m_Exception;
                }
            }

            /// <summary>
            /// Reply body: an exception code, the Deserialize body only when that code is 0, an
            /// event list, then a macro count that must be 0. Every byte must be consumed.
            /// </summary>
            internal void Recieve(byte[] buffer, int at)
            {
                if (m_Buffer != null)
                {
                    throw new System.Exception("Message not sent");
                }

                m_Buffer = buffer;
                m_At = at;

                m_Exception = QvClient.ReadInt(m_Buffer, ref m_At);

                if (m_Exception == 0)
                {
                    Deserialize();
                }

                int eventCount = QvClient.ReadInt(m_Buffer, ref m_At);

                if (eventCount < 0)
                {
                    throw new System.Exception("Invalid event count: " + eventCount);
                }

                lock (m_Owner.m_Events)
                {
                    for (int i = 0; i < eventCount; i++)
                    {
                        int flag = QvClient.ReadInt(m_Buffer, ref m_At);
                        int first = QvClient.ReadInt(m_Buffer, ref m_At);
                        int count = QvClient.ReadInt(m_Buffer, ref m_At);

                        // Each event covers count consecutive handles starting at first; flag 1
                        // with first 10 and count 3 ORs 1 into handles 10, 11 and 12.
                        for (int j = 0; j < count; j++)
                        {
                            int handle = j + first;

                            int already;

                            if (m_Owner.m_Events.TryGetValue(handle, out already))
                            {
                                m_Owner.m_Events[handle] = m_Owner.m_Events[handle] | flag;
                            }
                            else
                            {
                                m_Owner.m_Events.Add(handle, flag);
                            }
                        }
                    }
                }

                int macorCount = QvClient.ReadInt(m_Buffer, ref m_At);
                
                if (macorCount != 0)
                {
                    throw new System.Exception("Too many macros: " + macorCount);
                }

                if (m_At != buffer.Length)
                {
                    throw new System.Exception("Invalid response tail");
                }
            }


            protected abstract void Deserialize();
        }

        /// <summary>
        /// A call whose reply is returned to the caller as XML text through RecieveData.
        /// </summary>
        abstract class RequestCall : Call
        {
            protected String m_Response;
            protected RequestCall(QvClient owner, int handle, int func)
                : base(owner, handle, func)
            {
            }

            internal String Response
            {
                get
                {
                    return m_Response;
                }
            }

            /// <summary>
            /// Reads the response text, then a count of image entries, each a path and its bytes,
            /// stored under this call's handle. When a key already exists, the earlier image is
            /// kept.
            /// </summary>
            protected override void Deserialize()
            {
                m_Response = QvClient.ReadString(m_Buffer, ref m_At);

                int mapCount = QvClient.ReadInt(m_Buffer, ref m_At);

                for (int i = 0; i < mapCount; i++)
                {
                    String path = QvClient.ReadString(m_Buffer, ref m_At);
                    byte[] bytes = QvClient.ReadBytes(m_Buffer, ref m_At);

                    QvClient.ImageMapKey key = new QvClient.ImageMapKey(m_Handle, path);

                    Trace.WriteLine(String.Format("Image[{0}]", path));

                    lock (m_Owner.m_ImageMap)
                    {
                        if (!m_Owner.m_ImageMap.ContainsKey(key))
                        {
                            m_Owner.m_ImageMap.Add(key, bytes);
                        }
                    }
                }

                Trace.WriteLine(m_Response);
            }
        }

        /// <summary>
        /// Built by the receiver thread when its loop ends; the exception is not used, and the
        /// fixed response tells the consumer the connection closed.
        /// </summary>
        class CloseCall : RequestCall
        {
            public CloseCall(System.Exception e)
                : base(null, -1, -1)
            {
                m_Response = "<result handle='-1'><close/></result>";
            }

            protected override void Deserialize()
            {
            }
        }

        /// <summary>
        /// Sends an open element with the document path, with handle -1 and function 115.
        /// </summary>
        class OpenDocCall : RequestCall
        {
            internal OpenDocCall(QvClient owner, string path)
                : base(owner, -1, 115)
            {
                m_Writer.WriteStartElement("open");
                m_Writer.WriteAttributeString("path", path);
                m_Writer.WriteEndElement();

                Trace.WriteLine("Open: " + path);
                Send();
            }
        }

        class GetLayoutCall : RequestCall
        {
            /// <summary>
            /// With handle -1 and func -1, function 115 is used, the same code OpenDocCall sends.
            /// </summary>
            internal GetLayoutCall(QvClient owner, int handle, int func)
                : base(owner, handle, handle == -1 && func == -1 ? 115 : func)
            {
                m_Writer.WriteStartElement("layout");
                m_Writer.WriteEndElement();

                Trace.WriteLine("Layout[" + handle + "]");
                Send();
            }
        }

        class GetImageCall : RequestCall
        {
            /// <summary>
            /// The image name goes out as the stamp attribute, and width and height as decimal
            /// text.
            /// </summary>
            internal GetImageCall(QvClient owner, int handle, int func, string name, int width, int height)
                : base(owner, handle, func)
            {
                m_Writer.WriteStartElement("image");
                m_Writer.WriteAttributeString("stamp", name);
                m_Writer.WriteAttributeString("width", width.ToString());
                m_Writer.WriteAttributeString("height", height.ToString());
                m_Writer.WriteEndElement();

                Trace.WriteLine("Image[" + handle + ", " + name + "]");
                Send();
            }
        }

        class ChangeCall : RequestCall
        {
            internal ChangeCall(QvClient owner, int handle, int func, XmlNodeList nodes)
                : base(owner, handle, func)
            {
                m_Writer.WriteStartElement("change");

                // Each node is copied verbatim into the change element; a node in the list that is
                // not an XmlElement throws InvalidCastException here.
                foreach (XmlElement node in nodes)
                {
                    m_Writer.WriteRaw(node.OuterXml);    
                }
                m_Writer.WriteEndElement();

                Trace.WriteLine("Change[" + handle + "]");
                Send();
            }
        }
    }
}
