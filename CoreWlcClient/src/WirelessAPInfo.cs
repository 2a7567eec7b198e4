using System;
using System.Security;
using System.Text;

namespace CoreWlcClient {
    /// <summary>
    /// One access point (BSSID) found by a wireless scan and sent to the server as the content of
    /// a Result element.
    /// </summary>
    public class WirelessAPInfo {
        private String ssid;
        private String networkType;
        private String authentication;
        private String encryption;
        private String bssid;
        private String signal;
        private String radioType;
        private String channel;
        public String SSID {
            get { return ssid; }
            set { ssid = value; }
        }
        public String NetworkType {
            get { return networkType; }
            set { networkType = value; }
        }
        public String Authentication {
            get { return authentication; }
            set { authentication = value; }
        }
        public String Encryption {
            get { return encryption; }
            set { encryption = value; }
        }
        public String BSSID {
            get { return bssid; }
            set { bssid = value; }
        }
        public String Signal {
            get { return signal; }
            set { signal = value; }
        }
        public String RadioType {
            get { return radioType; }
            set { radioType = value; }
        }
        public String Channel {
            get { return channel; }
            set { channel = value; }
        }
        /// <summary>
        /// Emits one element per line with no enclosing element, so the caller wraps it in Result.
        /// The SSID is free text, so it is escaped.
        /// </summary>
        public override string ToString() {
            StringBuilder buff = new StringBuilder();
            buff.AppendLine("<SSID>" + SecurityElement.Escape(ssid) + "</SSID>");
            buff.AppendLine("<NetworkType>" + networkType + "</NetworkType>");
            buff.AppendLine("<Authentication>" + authentication + "</Authentication>");
            buff.AppendLine("<Encryption>" + encryption + "</Encryption>");
            buff.AppendLine("<BSSID>" + bssid + "</BSSID>");
            buff.AppendLine("<Signal>" + signal + "</Signal>");
            buff.AppendLine("<RadioType>" + radioType + "</RadioType>");
            buff.AppendLine("<Channel>" + channel + "</Channel>");
            return buff.ToString();
        }
    }
}
