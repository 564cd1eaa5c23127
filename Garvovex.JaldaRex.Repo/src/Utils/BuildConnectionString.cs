/*
 * Checks and normalizes a stored data connection, then turns it into an encrypted connection
 * string. FromDataConnection runs Sanitize first. Sanitize throws ServiceException on bad input
 * and, for IxroRa connections, rewrites DocumentPath in place, so the DataConnection passed in is
 * changed. FromDataConnection then picks a builder by navigator and connection type, copies the
 * fields that the authentication mode calls for, and asks the builder for the encrypted form. An
 * ArgumentException from a builder is rethrown through ConnectionExceptionManager; other exception
 * types pass through unwrapped.
 */
using Engine.Navigator.SelneTro;
using Engine.Navigator.IxroRa;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.Printing;
using System;

namespace Garvovex.JaldaRex.Repo.Utils
{
    /// <summary>
    /// Turns a stored data connection into an encrypted connection string, for either a SelneTro
    /// app or one of three IxroRa connection kinds.
    /// </summary>
    public static class BuildConnectionString
    {
        /// <summary>
        /// stringCipher is handed only to the IxroRa builders; the SelneTro path does not use it.
        /// </summary>
        public static string FromDataConnection(DataConnection dataConnection, IIxroRaStringCipher stringCipher)
        {
            Sanitize(dataConnection);

            string result;

            // The navigator check comes before the Type switch, so a SelneTro connection never
            // reads Type.
            if (dataConnection.Navigator == "selnetro")
            {
                var senseBuilder = new SelneTroConnectionString.Builder();
                // The Uri is built outside the try, so an exception here is not wrapped by
                // ConnectionExceptionManager; Sanitize has already required a well-formed absolute
                // proxy URL.
                senseBuilder.ProxyUrl = new Uri(dataConnection.SelneTroConnection.ProxyUrl);
                senseBuilder.AppId = dataConnection.SelneTroConnection.AppId;
                senseBuilder.Identity = dataConnection.SelneTroConnection.Identity;

                try
                {
                    result = senseBuilder.GetConnectionString().ToString(ConnectionStringFormat.Encrypted);
                }
                catch (ArgumentException ex)
                {
                    throw ConnectionExceptionManager.ConnectionException(ex);
                }

                return result;
            }

            switch (dataConnection.Type)
            {
                case IxroRaConnectionType.Local:
                {
                    var connection = dataConnection.IxroRaLocalConnection;
                    var builder = new IxroRaConnectionString.LocalAndServerBuilder(stringCipher);
                    builder.DocumentPath = connection.DocumentPath;

                    // Local applies only Credentials; any other authentication value leaves user
                    // name and password unset on the builder.
                    if (connection.HasAuthentication == IxroRaAutheticationType.Credentials)
                    {
                        builder.Username = connection.Username;
                        builder.Password = connection.Password;
                    }

                    try
                    {
                        result = builder.GetConnectionString().ToString(ConnectionStringFormat.Encrypted);
                    }
                    catch (ArgumentException ex)
                    {
                        throw ConnectionExceptionManager.ConnectionException(ex);
                    }
                    break;
                }
                case IxroRaConnectionType.Server:
                {
                    var connection = dataConnection.IxroRaServerConnection;
                    var builder = new IxroRaConnectionString.LocalAndServerBuilder(stringCipher);
                    builder.DocumentPath = connection.DocumentPath;

                    // Server is the only kind that takes either Credentials or Identity; since
                    // HasAuthentication holds one value, at most one of these two blocks runs.
                    if (connection.HasAuthentication == IxroRaAutheticationType.Credentials)
                    {
                        builder.Username = connection.Username;
                        builder.Password = connection.Password;
                    }

                    if (connection.HasAuthentication == IxroRaAutheticationType.Identity)
                    {
                        builder.Identity = connection.Identity;
                    }

                    try
                    {
                        result = builder.GetConnectionString().ToString(ConnectionStringFormat.Encrypted);
                    }
                    catch (ArgumentException ex)
                    {
                        throw ConnectionExceptionManager.ConnectionException(ex);
                    }
                    break;
                }
                case IxroRaConnectionType.Cluster:
                {
                    var connection = dataConnection.IxroRaClusterConnection;
                    var builder = new IxroRaConnectionString.ClusterBuilder(stringCipher);
                    builder.QmsUrl = new Uri(connection.QmsUrl);
                    builder.ClusterId = connection.ClusterId;
                    builder.DocumentPath = connection.DocumentPath;

                    // Cluster applies only Identity; Credentials leaves user name and password
                    // unset on the builder.
                    if (connection.HasAuthentication == IxroRaAutheticationType.Identity)
                    {
                        builder.Identity = connection.Identity;
                    }

                    try
                    {
                        result = builder.GetConnectionString().ToString(ConnectionStringFormat.Encrypted);
                    }
                    catch (ArgumentException ex)
                    {
                        throw ConnectionExceptionManager.ConnectionException(ex);
                    }
                    break;
                }
                default:
                    throw ConnectionExceptionManager.ConnectionException(null);
            }

            return result;
        }

        /// <summary>
        /// The method is public as well as called by FromDataConnection, so it may run twice on the
        /// same object; an already prefixed Server path is stripped before the prefix is re-added,
        /// so it is not prefixed twice.
        /// </summary>
        public static void Sanitize(DataConnection dataConnection)
        {
            if(dataConnection.Navigator == "selnetro")
            {
                // Only the proxy URL is checked for SelneTro; it must be absolute, or the Uri
                // constructor in FromDataConnection would fail later.
                if (!Uri.IsWellFormedUriString(dataConnection.SelneTroConnection.ProxyUrl, UriKind.Absolute)) throw new ServiceException("Invalid Proxy Url", ServiceExceptionCode.InvalidSenseProxyUrl);
            }
            else
            {
                IxroRaConnection connection;

                switch (dataConnection.Type)
                {
                    case IxroRaConnectionType.Local:
                        connection = dataConnection.IxroRaLocalConnection;
                        break;
                    case IxroRaConnectionType.Server:
                        connection = dataConnection.IxroRaServerConnection;
                        break;
                    case IxroRaConnectionType.Cluster:
                        connection = dataConnection.IxroRaClusterConnection;
                        break;
                    default:
                        throw new ServiceException("Connection type not defined", ServiceExceptionCode.GenericError);
                }

                // A null path gets the same error code as a missing extension; an empty or blank
                // path passes this check but fails the .qvw test after trimming.
                if (connection.DocumentPath == null)
                    throw new ServiceException("Missing document path", ServiceExceptionCode.InvalidConnectionDocumentPath);

                connection.DocumentPath = connection.DocumentPath.Trim();

                // The test runs after Trim and ignores case, so " Sales.QVW " passes and is stored
                // as "Sales.QVW".
                if (!connection.DocumentPath.EndsWith(".qvw", StringComparison.InvariantCultureIgnoreCase))
                    throw new ServiceException("Missing .qvw in document path", ServiceExceptionCode.InvalidConnectionDocumentPath);

                if (dataConnection.Type == IxroRaConnectionType.Server)
                {
                    if (connection.DocumentPath.StartsWith("qvp://"))
                    {
                        // StartsWith here is case-sensitive, so an upper-case prefix is left in
                        // place; Replace removes every occurrence of the prefix, not just the
                        // leading one.
                        connection.DocumentPath = connection.DocumentPath.Replace("qvp://", "");
                    }

                    // This is one left-to-right pass: "srv/a//b.qvw" becomes "srv/a/b.qvw", while
                    // a run of three slashes shrinks only to two.
                    connection.DocumentPath = connection.DocumentPath.Replace("//", "/");

                    connection.DocumentPath = $"qvp://{connection.DocumentPath}";
                }

                if(dataConnection.Type == IxroRaConnectionType.Cluster)
                {
                    // The cast is valid because the Cluster branch above picked
                    // IxroRaClusterConnection.
                    var connectionInstance = (IxroRaClusterConnection)connection;

                    if (!connectionInstance.QmsUrl.StartsWith("http://") && !connectionInstance.QmsUrl.StartsWith("https://"))
                        throw new ServiceException("Cluster address is missing http or https protocol", ServiceExceptionCode.InvalidClusterAddress);
                }
            }
        }
    }
}
