namespace Garvovex.Printing
{
    /// <summary>
    /// Form a connection string is written in. ForEngineSide is what an engine opens the connection
    /// with (secrets in plain text); Intermediate is what is stored and sent between services
    /// (secrets encrypted); ForLogging hides secrets. The other names are the ones callers use for
    /// the same three forms.
    /// </summary>
    public enum ConnectionStringFormat
    {
        ForEngineSide = 0,
        Intermediate = 1,
        ForLogging = 2,

        Encrypted = Intermediate,
        Nsq = Intermediate,
        Connection = ForLogging,
        ConnectionStringFormatExecutive = ForLogging
    }
}
