/*
 * Watches mDNS for one service type, optionally one instance, and raises ServiceFound with an IPv4
 * address and port. Discovery runs as a chain: a new interface queries all services, a matching
 * service type queries its instances, each instance gets an SRV query, and the SRV answer's target
 * gets an A query. Port, target and address are fields shared across answer messages, and an
 * instance shutdown clears the address and port. Start wires the handlers and must come before any
 * of this.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Makaretu.Dns;

namespace privoLio.NetworkServiceDiscovery
{
	public class ServiceObserver : IDisposable
	{
		public event EventHandler<ServiceFoundEventArgs> ServiceFound;

		private readonly string _serviceName;
		private readonly string _instanceName;
		private ServiceDiscovery sd;
		private IPAddress _address;
		private ushort _port;
		private DomainName _target;
		private bool running;

		private readonly MulticastService mdns = new MulticastService();

		public ServiceObserver(string serviceName, string instanceName = null)
		{
			_serviceName = serviceName;
			_instanceName = instanceName;
		}

		public void Start()
		{
			if (!running)
			{
				running = true;
				sd = new ServiceDiscovery(mdns);
				sd.ServiceDiscovered += Sd_ServiceDiscovered;
				sd.ServiceInstanceDiscovered += Sd_ServiceInstanceDiscovered;
				sd.ServiceInstanceShutdown += Sd_ServiceInstanceShutdown;
				mdns.AnswerReceived += Mdns_AnswerReceived;
				mdns.NetworkInterfaceDiscovered += Mdns_NetworkInterfaceDiscovered;
				mdns.Start();
			}
		}
		public void Stop()
		{
			if (running)
			{
				sd.ServiceDiscovered -= Sd_ServiceDiscovered;
				sd.ServiceInstanceDiscovered -= Sd_ServiceInstanceDiscovered;
				sd.ServiceInstanceShutdown -= Sd_ServiceInstanceShutdown;
				sd = null;
				mdns.Stop();
				running = false;
			}
		}

		private void Mdns_NetworkInterfaceDiscovered(object sender, NetworkInterfaceEventArgs e)
		{
			// Relies on Start having created sd, since this handler is attached only there.
			sd.QueryAllServices();
		}

		private void Mdns_AnswerReceived(object sender, MessageEventArgs e)
		{
			// Any SRV answer seen on the network is checked, not only replies to this observer's
			// own queries.
			foreach (SRVRecord r in e.Message.Answers.OfType<SRVRecord>())
			{
				// A null instance name accepts every instance; otherwise the first label is
				// compared case-insensitively, e.g. "Printer._http._tcp.local" matches "printer".
				bool instanceMatch = _instanceName == null || (r.Name.Labels.Count > 0 && string.Equals(r.Name.Labels[0], _instanceName, StringComparison.OrdinalIgnoreCase));
				// The service name is matched as a substring of the full record name.
				if (r.Name.ToString().Contains(_serviceName) && instanceMatch)
				{
					// The port and host are kept until an A record arrives, because SRV and address
					// answers can come in separate messages.
					_port = r.Port;
					_target = r.Target;
					mdns.SendQuery(r.Target, DnsClass.IN, DnsType.A);
				}
			}
			foreach (AddressRecord r in e.Message.Answers.OfType<AddressRecord>())
			{
				// Only the host named by the matching SRV answer is taken, so the address belongs to
				// the instance found and not to another device answering for its own name.
				if (r.Name.Equals(_target))
				{
					_address = r.Address;
					// Only IPv4 addresses are reported, and only once a port is known; after a
					// shutdown sets port to 0, A answers are stored but raise nothing until a new
					// SRV answer arrives.
					if (_address != null && _address.AddressFamily == AddressFamily.InterNetwork && _port != 0)
					{
						OnServiceFound(new ServiceFoundEventArgs(_address, _port));
					}
				}
			}
		}
		private void Sd_ServiceInstanceDiscovered(object sender, ServiceInstanceDiscoveryEventArgs e)
		{
			if (e.ServiceInstanceName.ToString().Contains(_serviceName))
			{
				mdns.SendQuery(e.ServiceInstanceName, DnsClass.IN, DnsType.SRV);
			}
		}
		private void Sd_ServiceDiscovered(object sender, DomainName e)
		{
			// Needs an exact match, e.g. "_http._tcp" matches only "_http._tcp.local", in any
			// letter case.
			if (string.Equals(_serviceName + ".local", e.ToString(), StringComparison.OrdinalIgnoreCase))
			{
				sd.QueryServiceInstances(_serviceName);
			}
		}
		private void Sd_ServiceInstanceShutdown(object sender, ServiceInstanceShutdownEventArgs e)
		{
			if (e.ServiceInstanceName.ToString().Contains(_serviceName))
			{
				_address = null;
				// The target stays set, so a later A answer still updates the address but raises
				// no event.
				_port = 0;
			}
		}

		protected virtual void OnServiceFound(ServiceFoundEventArgs e)
		{
			ServiceFound?.Invoke(this, e);
		}

		public void Dispose()
		{
			if (sd != null)
			{
				sd.ServiceInstanceDiscovered -= Sd_ServiceInstanceDiscovered;
				sd.Dispose();
			}
			// The multicast service is stopped even when sd was never created.
			mdns.Stop();
		}
	}
}
