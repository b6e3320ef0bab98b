using System.Net;
using System.Net.Sockets;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Helper class that allows resolving IPv4 addresses from host names.
/// </summary>
public static class HostNameResolver
{
    /// <summary>
    /// Converts a provided host name to an IPv4 address.
    /// </summary>
    /// <param name="hostName">The host name to convert.</param>
    /// <returns>The host name's IPv4 address.</returns>
    public static string GetIPAddressFromHostName(string hostName)
    {
        // Stays null when the host has no IPv4 address.
        string ipAddress = null;
       
        // The first IPv4 entry wins and IPv6 entries are skipped. Dns.GetHostEntry throws when the
        // name cannot be resolved.
        foreach (IPAddress ip in Dns.GetHostEntry(hostName).AddressList)
        {
            if (ip.AddressFamily.Equals(AddressFamily.InterNetwork))
            {
                ipAddress = ip.ToString();
                break;
            }
        }
        return ipAddress;
    }
}
