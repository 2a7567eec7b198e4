using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CoreWlcClient {
    /// <summary>
    /// Addresses of this station that go into the header of every post.
    /// </summary>
    static class IPInfo {
        private static NetworkInterface[] upInterfaces() {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
        }

        public static String getHostLocalIP() {
            foreach (NetworkInterface adapter in upInterfaces()) {
                IPAddress ip = adapter.GetIPProperties().UnicastAddresses.Select(u => u.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (ip != null)
                    return ip.ToString();
            }
            return "";
        }

        /// <summary>
        /// The first of the host's own IPv4 addresses that is not private, loopback or
        /// link-local. No outside service is asked, so a station behind NAT gets "N/A".
        /// </summary>
        public static String getPublicIP() {
            foreach (IPAddress ip in upInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address)) {
                if (ip.AddressFamily != AddressFamily.InterNetwork)
                    continue;
                byte[] b = ip.GetAddressBytes();
                if (b[0] == 10 || b[0] == 127 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254))
                    continue;
                return ip.ToString();
            }
            return "N/A";
        }

        /// <summary>
        /// Station, miniport (the hosted network's virtual adapter) and wireless MACs, upper-case
        /// and dash-separated; an adapter that is not there gives "".
        /// </summary>
        public static String[] getHostMacAddress() {
            NetworkInterface[] all = NetworkInterface.GetAllNetworkInterfaces();
            String localIP = getHostLocalIP();
            NetworkInterface station = all.FirstOrDefault(n => n.GetIPProperties().UnicastAddresses.Any(u => u.Address.ToString() == localIP));
            NetworkInterface miniport = all.FirstOrDefault(n => n.Description.Contains("Hosted Network Virtual Adapter"));
            NetworkInterface wireless = all.FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            return new String[] { macOf(station), macOf(miniport), macOf(wireless) };
        }

        private static String macOf(NetworkInterface adapter) {
            if (adapter == null)
                return "";
            return String.Join("-", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }
    }
}
