namespace Garvovex.Windows.Win32.HResult
{
    /// <summary>
    /// COM error HRESULTs.
    /// </summary>
    public enum Error
    {
        /// <summary>RPC_E_SERVER_DIED: the server process of a COM object has ended.</summary>
        ServerDied = unchecked((int)0x80010007)
    }
}
