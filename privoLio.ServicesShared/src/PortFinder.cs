/*
 * Picks a TCP port according to a PortConfiguration. In dynamic mode the operating system assigns
 * a free loopback port. Otherwise a nonzero ChosenPort is kept, and zero starts a scan for the
 * lowest port from 20200 upward that no active TCP connection, TCP listener or UDP listener uses.
 * The result is written back to the configuration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace privoLio.ServicesShared
{
    /// <summary>
    /// Finds a free port based on the specified <see cref="PortConfiguration"/>.
    /// </summary>
    public class PortFinder
    {
        private readonly PortConfiguration _portConfig;
        private readonly int _startPortHybrid = 20200;

        /// <summary>
        /// Initializes a new instance of the <see cref="PortFinder"/> class.
        /// </summary>
        /// <param name="portConfiguration">The port configuration.</param>
        public PortFinder(PortConfiguration portConfiguration)
        {
            _portConfig = portConfiguration;
        }

        /// <summary>
        /// Gets a free port.
        /// </summary>
        /// <returns>The free port number.</returns>
        public int GetFreePort()
        {
            int port = 0;

            // dynamic
            if (string.Compare(_portConfig.Modus, "dynamic", true) == 0)
            {
                if (port == 0)
                {
                    // Binding to port 0 makes the system choose a free port; the listener is
                    // stopped at once so the port is released again.
                    var listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                }
            }
            else
            {
                // hybrid
                port = _portConfig.ChosenPort;
                if (port == 0)
                {
                    // Gathers every port at or above the scan start that is currently in use.
                    var removelist = new List<int>();
                    var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

                    var tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
                    removelist.AddRange(tcpConnInfoArray.Where(n => n.LocalEndPoint.Port >= _startPortHybrid).Select(n => n.LocalEndPoint.Port));

                    var tcpListenInfoArray = ipGlobalProperties.GetActiveTcpListeners();
                    removelist.AddRange(tcpListenInfoArray.Where(n => n.Port >= _startPortHybrid).Select(n => n.Port));

                    var udpListenInfoArray = ipGlobalProperties.GetActiveUdpListeners();
                    removelist.AddRange(udpListenInfoArray.Where(n => n.Port >= _startPortHybrid).Select(n => n.Port));
                    removelist.Sort();

                    // Example: with 20200 and 20201 in use the result is 20202; if every port up
                    // to 65534 is taken, port stays 0.
                    for (int i = _startPortHybrid; i < 65535; i++)
                    {
                        if (!removelist.Contains(i))
                        {
                            port = i;
                            break;
                        }
                    }
                }
            }

            // In hybrid mode a later call on the same configuration returns this port without
            // scanning again.
            _portConfig.ChosenPort = port;

            return port;
        }
    }
}
