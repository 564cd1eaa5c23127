using System;
using System.Net;

namespace Garvovex.JaldaRex.Scheduler
{
    internal class NetworkUtils
    {
        /// <summary>
        /// Returns true when any address the host name resolves to is a loopback address or one of
        /// this machine's own addresses. Any resolution error yields false instead of throwing.
        /// </summary>
        public static bool IsLocalIpAddress(string host)
        {
            IPAddress[] hostAdds, localAdds;
            try
            {
                // get host IP addresses
                hostAdds = Dns.GetHostAddresses(host);
                // get local IPs
                localAdds = Dns.GetHostAddresses(Dns.GetHostName());

                // test if any host IP equals to any local IP or to localhost
                foreach (IPAddress hostAdd in hostAdds)
                {
                    // is localhost
                    if (IPAddress.IsLoopback(hostAdd))
                        return true;

                    // is local address
                    foreach (IPAddress localAdd in localAdds)
                    {
                        if (hostAdd.Equals(localAdd))
                            return true;
                    }
                }
            }
            catch (Exception) { }

            return false;
        }
    }
}
