namespace LanriNix.NetClient
{
    /// <summary>
    /// A transformation applied to each message body: Transform before it is framed and sent,
    /// Untransform after it is received.
    /// </summary>
    abstract class MessageFilter
    {
        public abstract byte[] Transform(byte[] buffer);

        public abstract byte[] Untransform(byte[] buffer);
    }
}
