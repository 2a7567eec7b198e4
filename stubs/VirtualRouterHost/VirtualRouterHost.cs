// STAND-IN: not the real hosted-network library. These machines have no Wi-Fi device, so this
// plain replacement keeps the hosted network's settings and state in memory, with only the
// members that WLCClientManager calls. The stations that joined are read, one MAC a line, from
// the file named by the environment variable WLC_HOSTED_PEERS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace VirtualRouterHost {
    public class ConnectedPeer {
        public String MacAddress { get; set; }
    }

    public class VirtualRouterHost {
        private String ssid = "";
        private String password = "";
        private bool started;

        public void SetConnectionSettings(String ssid, int maxPeerCount) {
            this.ssid = ssid;
        }

        public void SetPassword(String password) {
            this.password = password;
        }

        public bool IsStarted() {
            return started;
        }

        /// <summary>
        /// Refuses what the hosted network refuses: no connection, no SSID, or a key that is not
        /// 8 to 63 characters long.
        /// </summary>
        public bool Start(NetworkInterface connection) {
            if (connection == null || String.IsNullOrEmpty(ssid) || password.Length < 8 || password.Length > 63)
                return false;
            started = true;
            return true;
        }

        public bool Stop() {
            started = false;
            return true;
        }

        public IEnumerable<NetworkInterface> GetSharableConnections() {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        public IEnumerable<ConnectedPeer> GetConnectedPeers() {
            String file = Environment.GetEnvironmentVariable("WLC_HOSTED_PEERS");
            if (!started || String.IsNullOrEmpty(file) || !File.Exists(file))
                return new ConnectedPeer[0];
            return File.ReadAllLines(file).Where(l => l.Trim().Length > 0).Select(l => new ConnectedPeer { MacAddress = l.Trim() }).ToList();
        }
    }
}
