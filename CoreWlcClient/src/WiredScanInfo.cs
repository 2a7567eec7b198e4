/*
 * Holds one ARP entry from a wired scan (IP, MAC, entry type and last-seen time) and renders it as
 * XML fragments for the server.
 */
using System;
using System.Text;

namespace CoreWlcClient {
    public class WiredScanInfo {
        private String ipAddress;
        private String macAddress;
        private String type;
        private DateTime lastSeen;
        public String IpAddress {
            get { return ipAddress; }
            set { ipAddress = value; }
        }
        public String MacAddress {
            get { return macAddress; }
            set { macAddress = value; }
        }
        public String Type {
            get { return type; }
            set { type = value; }
        }
        public DateTime LastSeen {
            get { return lastSeen; }
            set { lastSeen = value; }
        }
        /// <summary>
        /// Emits four sibling elements, one per line, with no enclosing element, so callers wrap
        /// the result in a Result element. Values are not escaped, and LastSeen uses the current
        /// culture, showing DateTime's default value when it was never set.
        /// </summary>
        public override string ToString() {
            StringBuilder buff = new StringBuilder();
            buff.AppendLine("<IpAddress>" + ipAddress + "</IpAddress>");
            buff.AppendLine("<MacAddress>" + macAddress + "</MacAddress>");
            buff.AppendLine("<LastSeen>" + lastSeen + "</LastSeen>");
            buff.AppendLine("<Type>" + type + "</Type>");
            return buff.ToString();
         }
    }
}
