using System;

namespace Engine.Navigator.IxroRa
{
    /// <summary>
    /// Kind of a IxroRa connection, read from the DocumentPath scheme: "file" is Local, "qvp" is
    /// Server, "qms"/"qmss" is Cluster.
    /// </summary>
    public enum IxroRaConnectionType
    {
        Local,
        Server,
        Cluster
    }

    /// <summary>
    /// How a IxroRa connection authenticates; the connection string's flags combine (a user name
    /// gives userpass, an Identity gives userdomain). Credentials and Connection are the repository's
    /// names for a user name and password, Identity its name for a Windows account; Setting leaves
    /// the account to the connection's settings.
    /// </summary>
    [Flags]
    public enum IxroRaAutheticationType
    {
        none = 0,
        userpass = 1,
        userdomain = 2,
        Setting = 4,

        Credentials = userpass,
        Connection = userpass,
        Identity = userdomain
    }
}
