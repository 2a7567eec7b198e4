using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace CoreWlcClient {
    /// <summary>
    /// Runs arp and netsh, and reads their Windows output into the manager's scan results.
    /// </summary>
    static class NetshUtils {
        /// <summary>
        /// The first word is the program, found on PATH, and the rest its arguments; no shell is
        /// used. Returns the standard output, or "" when the program can't be run.
        /// </summary>
        public static String ExecuteCommandSync(String command) {
            try {
                String[] parts = command.Split(new char[] { ' ' }, 2);
                ProcessStartInfo info = new ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : "");
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.CreateNoWindow = true;
                using (Process proc = Process.Start(info)) {
                    String result = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                    return result;
                }
            }
            catch (Exception) {
                return "";
            }
        }

        /// <summary>
        /// The entry lines of Windows "arp -a" output, such as
        /// "  192.168.137.12        aa-bb-cc-dd-ee-ff     dynamic", as IP, MAC and type.
        /// Interface and header lines are skipped.
        /// </summary>
        private static IEnumerable<String[]> arpEntries(String arpOutput) {
            foreach (String line in arpOutput.Split('\n')) {
                String[] fields = line.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                IPAddress ip;
                if (fields.Length == 3 && IPAddress.TryParse(fields[0], out ip) && Regex.IsMatch(fields[1], "^([0-9A-Fa-f]{2}[-:]){5}[0-9A-Fa-f]{2}$"))
                    yield return fields;
            }
        }

        /// <summary>
        /// Keys are upper-case, dash-separated MACs, the form the manager looks peers up by. A MAC
        /// listed twice keeps its first IP.
        /// </summary>
        public static Dictionary<String, String> getMapOfARPEntries(String arpOutput) {
            Dictionary<String, String> map = new Dictionary<String, String>();
            foreach (String[] entry in arpEntries(arpOutput)) {
                String mac = entry[1].Replace(':', '-').ToUpper();
                if (!map.ContainsKey(mac))
                    map.Add(mac, entry[0]);
            }
            return map;
        }

        public static LinkedList<WiredScanInfo> parseARPOutput(String arpOutput) {
            LinkedList<WiredScanInfo> list = new LinkedList<WiredScanInfo>();
            DateTime scanTime = DateTime.Now;
            foreach (String[] entry in arpEntries(arpOutput)) {
                WiredScanInfo info = new WiredScanInfo();
                info.IpAddress = entry[0];
                info.MacAddress = entry[1];
                info.Type = entry[2];
                info.LastSeen = scanTime;
                list.AddLast(info);
            }
            return list;
        }

        /// <summary>
        /// Reads "netsh wlan show network mode=bssid" output, which ExecuteScannerOnXP imitates:
        /// each "SSID n : name" line starts a network, whose type, authentication and encryption
        /// every following "BSSID n : mac" entry carries, with its own signal, radio type and
        /// channel.
        /// </summary>
        public static LinkedList<WirelessAPInfo> parseWirelessScanResult(String output, String osType) {
            LinkedList<WirelessAPInfo> list = new LinkedList<WirelessAPInfo>();
            WirelessAPInfo network = new WirelessAPInfo();
            WirelessAPInfo ap = null;
            foreach (String line in output.Split('\n')) {
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                String key = line.Substring(0, colon).Trim();
                String value = line.Substring(colon + 1).Trim();
                if (key.StartsWith("SSID")) {
                    network = new WirelessAPInfo();
                    network.SSID = value;
                    ap = null;
                }
                else if (key.StartsWith("BSSID")) {
                    ap = new WirelessAPInfo();
                    ap.SSID = network.SSID;
                    ap.NetworkType = network.NetworkType;
                    ap.Authentication = network.Authentication;
                    ap.Encryption = network.Encryption;
                    ap.BSSID = value;
                    list.AddLast(ap);
                }
                else if (key == "Network type")
                    network.NetworkType = value;
                else if (key == "Authentication")
                    network.Authentication = value;
                else if (key == "Encryption")
                    network.Encryption = value;
                else if (ap == null)
                    continue;
                else if (key == "Signal")
                    ap.Signal = value;
                else if (key == "Radio type")
                    ap.RadioType = value;
                else if (key == "Channel")
                    ap.Channel = value;
            }
            return list;
        }

        /// <summary>
        /// XP has no "netsh wlan": the BSSID list comes from WMI and is written out in netsh's
        /// layout, one network for each BSSID, for parseWirelessScanResult.
        /// </summary>
        public static String ExecuteScannerOnXP() {
            StringBuilder buff = new StringBuilder();
            String[] radioTypes = { "802.11 FH", "802.11b", "802.11a", "802.11g" };
            int n = 0;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSNdis_80211_BSSIList");
            foreach (ManagementObject bssList in searcher.Get()) {
                foreach (ManagementBaseObject bss in (ManagementBaseObject[])bssList["Ndis80211BSSIList"]) {
                    n++;
                    long radio = Convert.ToInt64(bss["Ndis80211NetworkTypeInUse"]);
                    buff.AppendLine("SSID " + n + " : " + Encoding.ASCII.GetString((byte[])bss["Ndis80211Ssid"]).Trim('\0', ' '));
                    buff.AppendLine("    Network type : " + (Convert.ToInt64(bss["Ndis80211InfrastructureMode"]) == 1 ? "Infrastructure" : "Adhoc"));
                    buff.AppendLine("    Encryption : " + (Convert.ToInt64(bss["Ndis80211Privacy"]) == 0 ? "None" : "WEP"));
                    buff.AppendLine("    BSSID 1 : " + BitConverter.ToString((byte[])bss["Ndis80211MacAddress"]).Replace('-', ':').ToLower());
                    buff.AppendLine("         Signal : " + bss["Ndis80211Rssi"] + " dBm");
                    buff.AppendLine("         Radio type : " + (radio >= 0 && radio < radioTypes.Length ? radioTypes[radio] : ""));
                }
            }
            return buff.ToString();
        }
    }
}
