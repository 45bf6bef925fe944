/*
 * Publishes one mDNS service instance (instance name, service type, port) through a
 * MulticastService and ServiceDiscovery, and keeps it published as the network changes. The
 * constructor validates its inputs, creates the re-advertise timer and starts multicast; interface
 * discovery and OS address changes reset that timer. Each tick withdraws the profile and announces
 * it again, but only while Advertising is true, which Start sets after publishing and Stop clears
 * before withdrawing. A non-null serviceProfile marks the published state that Advertise and
 * Unadvertise share.
 */
using Makaretu.Dns;
using System;
using System.Net.NetworkInformation;
using System.Threading;

namespace privoLio.NetworkServiceDiscovery
{
	public class ServiceAdvertiser : IDisposable
	{
		public bool Advertising { get; private set; }

		private readonly string _serviceName;
		private readonly string _instanceName;
		private readonly ushort _port;
		private readonly int _advertiseInterval;
		private readonly MulticastService mdns = new MulticastService();
		private ServiceDiscovery sd;
		private ServiceProfile serviceProfile;
		private bool readvertising;
		private readonly Timer readvertiseTimeout;

		public ServiceAdvertiser(string serviceName, string instanceName, ushort port, int advertiseInterval = 0, int advertiseDueTime = 0)
		{
			if (string.IsNullOrEmpty(serviceName))
			{
				throw new ArgumentNullException(nameof(serviceName));
			}
			if (string.IsNullOrEmpty(instanceName))
			{
				throw new ArgumentNullException(nameof(instanceName));
			}
			if (port < 1024 || port > 65535)
			{
				throw new ArgumentOutOfRangeException(nameof(port), "Must be in range of 1024 - 65535");
			}
			if (advertiseInterval < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(advertiseInterval), "Must be greater than zero (0)");
			}
			_serviceName = serviceName;
			_instanceName = instanceName;
			_port = port;
			_advertiseInterval = advertiseInterval;
			// The timer waits forever unless advertiseDueTime is positive; with an interval of 0
			// it fires at most once per due time instead of repeating.
			readvertiseTimeout = new Timer(ReAdvertise, null, advertiseDueTime > 0 ? advertiseDueTime : Timeout.Infinite, _advertiseInterval);

			mdns.NetworkInterfaceDiscovered += Mdns_NetworkInterfaceDiscovered;
			mdns.Start();
			NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
		}

		private void ResetTimeout()
		{
			// Interval is in milliseconds: with 60000 a change triggers a re-advertise 5 s later,
			// then every 60 s.
			readvertiseTimeout.Change(TimeSpan.FromSeconds(5), TimeSpan.FromMilliseconds(_advertiseInterval));
		}
		private void Mdns_NetworkInterfaceDiscovered(object sender, NetworkInterfaceEventArgs e)
		{
			ResetTimeout();
		}
		private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
		{
			ResetTimeout();
		}

		private void ReAdvertise(object state)
		{
			// The readvertising flag makes a tick that arrives mid-pass skip instead of starting a
			// second withdraw/announce.
			if (Advertising && !readvertising)
			{
				readvertising = true;
				Unadvertise();
				Advertise();
				readvertising = false;
			}
		}
		private void Advertise()
		{
			// Does nothing while a profile is already published, so a repeated Start doesn't
			// announce twice.
			if (serviceProfile == null)
			{
				try
				{
					sd = new ServiceDiscovery(mdns);
					serviceProfile = new ServiceProfile(_instanceName, _serviceName, _port);
					if (sd != null && serviceProfile != null)
					{
						// Announce pushes the records onto the network now, and Advertise lets the
						// discovery object answer later queries for them.
						sd.Announce(serviceProfile);
						sd.Advertise(serviceProfile);
					}
				}
				catch (Exception) { }
			}
		}
		private void Unadvertise()
		{
			if (serviceProfile != null)
			{
				try
				{
					var profile = serviceProfile;
					// Cleared before Unadvertise and Dispose so a failing call still lets Advertise
					// build a fresh profile.
					serviceProfile = null;
					sd.Unadvertise(profile);
					// Disposed and cleared so the next Advertise builds a new ServiceDiscovery on
					// the same multicast service.
					sd.Dispose();
					sd = null;
				}
				catch (Exception) { }
			}
		}

		public void Start()
		{
			Advertise();
			Advertising = true;
		}
		public void Stop()
		{
			Advertising = false;
			Unadvertise();
		}
		public void Dispose()
		{
			// The timer is halted before disposal so no tick republishes during teardown.
			readvertiseTimeout.Change(Timeout.Infinite, 0);
			readvertiseTimeout.Dispose();
			NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
			Stop();
			mdns.Stop();
		}
	}
}
