namespace Garvovex.Offloading
{
    /// <summary>
    /// Code run for a COM server process that an OffloadClient starts, before the server's object
    /// is taken.
    /// </summary>
    public interface IComClientRemoteCode
    {
        void Execute(IOffloadServer server);
    }

    /// <summary>
    /// The server process an offloaded start is made for.
    /// </summary>
    public interface IOffloadServer
    {
        string ExePath { get; }
        string Parameters { get; }
        System.Guid ClassId { get; }
    }
}
