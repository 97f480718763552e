/*
 * The TLS side of IP connections, as MilaRexComm uses it: the per-port server settings
 * (send/receive timeouts, alive check), the idents of devices that went to standby for a
 * reboot, and the per-ident TLS connection counts.
 */
using System.Collections.Generic;

namespace GardaTia
{
    public class SslTcpServer
    {
        /// <summary>Server settings by listening port.</summary>
        public static Dictionary<int, SslTcpServer> sslDictionary = new Dictionary<int, SslTcpServer>();

        /// <summary>Idents of TLS devices that are rebooting and expected to connect again.</summary>
        public static List<string> StandbyDict = new List<string>();

        /// <summary>Number of TLS connections seen per ident.</summary>
        public static Dictionary<string, int> tlsCount = new Dictionary<string, int>();

        public int sendTimeout = 6000;
        public int receiveTimeout = 6000;
        public bool aliveCheck;
    }
}
