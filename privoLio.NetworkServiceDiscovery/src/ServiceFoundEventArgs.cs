/*
 * Carries a found service instance's address and port to ServiceFound handlers.
 */
using System;
using System.Net;

namespace privoLio.NetworkServiceDiscovery
{
	public class ServiceFoundEventArgs : EventArgs
	{
		public IPAddress IPAddress { get; set; }
		public ushort Port { get; set; }

		public ServiceFoundEventArgs(IPAddress ip, ushort port)
		{
			IPAddress = ip;
			Port = port;
		}
	}
}
