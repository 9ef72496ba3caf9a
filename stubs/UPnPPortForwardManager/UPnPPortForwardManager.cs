// Stand-in for the UPnPPortForwardManager library. There is no router and no COM here, so the
// port mappings are only kept in this process; the local address is really read from this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UPnPPortForwardManager
{
    public static class NetworkHelper
    {
        public static string LocalIPAddress
        {
            get
            {
                var address = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return address == null ? "127.0.0.1" : address.ToString();
            }
        }
    }

    public static class UPnPNATHelper
    {
        private static readonly Dictionary<string, string> mappings = new Dictionary<string, string>();

        public static void Add(int externalPort, string protocol, int internalPort, string internalClient, bool enabled, string description)
        {
            lock (mappings)
            {
                string key = protocol + ":" + externalPort;
                if (mappings.ContainsKey(key))
                    throw new InvalidOperationException("Port mapping " + key + " already exists");
                // The enabled and description arguments are not stored and nothing reaches a
                // router, unlike the library, which hands them to the router's mapping.
                mappings[key] = internalClient + ":" + internalPort;
            }
        }

        public static void Remove(int externalPort, string protocol)
        {
            lock (mappings)
            {
                if (!mappings.Remove(protocol + ":" + externalPort))
                    throw new InvalidOperationException("No port mapping " + protocol + ":" + externalPort);
            }
        }
    }
}
