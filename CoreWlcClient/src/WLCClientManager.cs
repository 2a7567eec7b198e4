/*
 * Runs a station client that polls a management server over HTTP, reports the hosted wireless
 * network's state and connected clients, and executes commands the server sends back. The
 * constructor loads configuration and host details, runs one exchange synchronously, then starts a
 * 20 s timer that repeats it. Each exchange builds a status document in generateDataToPost, posts
 * it, and hands the reply to processReceivedData, which updates login flags, runs any commands and
 * returns the next text to post. Login state decides whether the configuration file is reread and
 * whether the router host is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Timers;
using System.Xml;
using CoreWlcClient;
using VirtualRouterHost;
using System.Reflection;
using System.Security;

namespace CoreWlcClient {
    public class WLCClientManager {
        /// <summary>
        /// Created only by initVirtualRouter on a Win7 station after a successful login, and
        /// cleared by shutDown; while it is null, status reads "Stopped" and no peers are reported.
        /// </summary>
        private VirtualRouterHost.VirtualRouterHost theVirtualRouterHost;
        public VirtualRouterHost.VirtualRouterHost virtualRouterHost
        {
          get { return this.theVirtualRouterHost; }
          set { this.theVirtualRouterHost = value; }
        }
        /// <summary>
        /// False makes generateDataToPost reread the configuration file before each exchange; only
        /// a "success" reply sets it true.
        /// </summary>
        private Boolean amILoggedIn;
        public Boolean AmILoggedIn
        {
          get { return this.amILoggedIn; }
          set { this.amILoggedIn = value; }
        }
        private Boolean registered;
        public Boolean isRegistered
        {
          get { return this.registered; }
          set { this.registered = value; }
        }
        /// <summary>
        /// True whenever the server replied at all, even with a failed status; false after a
        /// transport error or shutDown.
        /// </summary>
        private Boolean connected;
        public Boolean isConnected
        {
          get { return this.connected; }
          set { this.connected = value; }
        }
        /// <summary>
        /// Profile credentials come from the configuration file and are sent in every header; a
        /// delete command empties both.
        /// </summary>
        private String profileID;
        public String profileid
        {
          get { return this.profileID; }
          set { this.profileID = value; }
        }
        private String profilekey;
        public String pkey
        {
          get { return this.profilekey; }
          set { this.profilekey = value; }
        }
        private String stationID;
        public String stationid
        {
          get { return this.stationID; }
          set { this.stationID = value; }
        }
        private static Dictionary<String, String> clientInfo = new Dictionary<String, String>();
        private String localIP;
        public String localip
        {
          get { return this.localIP; }
          set { this.localIP = value; }
        }
        private String publicIP;
        public String publicip
        {
          get { return this.publicIP; }
          set { this.publicIP = value; }
        }

        /// <summary>
        /// Starts true and is set from osType by initVirtualRouter on each successful login; until
        /// then generateDataToPost reports hosted network details rather than the unsupported-OS
        /// text.
        /// </summary>
        private bool is7 = true;

        private String theVersion;
        public String version
        {
          get { return this.theVersion; }
          set { this.theVersion = value; }
        }
        private String buildVersion;
        public String build
        {
          get { return this.buildVersion; }
          set { this.buildVersion = value; }
        }
        private String theStationMac;
        public String stationMac
        {
          get { return this.theStationMac; }
          set { this.theStationMac = value; }
        }
        private String theMiniportMac;
        public String miniportMac
        {
          get { return this.theMiniportMac; }
          set { this.theMiniportMac = value; }
        }
        private String theWirelessMac;
        public String wirelessMac
        {
          get { return this.theWirelessMac; }
          set { this.theWirelessMac = value; }
        }
        private String theServerHost;
        public String serverHost
        {
          get { return this.theServerHost; }
          set { this.theServerHost = value; }
        }
        private int theServerPort;
        public int serverPort
        {
          get { return this.theServerPort; }
          set { this.theServerPort = value; }
        }
        /// <summary>
        /// Also serves as the lock object shared by invokePostSubmitter and shutDown.
        /// </summary>
        System.Timers.Timer serverCaller = new System.Timers.Timer();
        private bool isShutDown = false;
        /// <summary>
        /// Static, so it is shared by all instances: maps an upper-case, dash-separated MAC to the
        /// time it was first reported as connected; entries are only added, and the first sighting
        /// wins.
        /// </summary>
        private static Dictionary<String, String> clientsConnectedSince = new Dictionary<String, String>();
        /// <summary>
        /// Configuration file of key=value lines, read by initializeConfiguration and rewritten by
        /// saveDataCache.
        /// </summary>
        public string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/Pelderix/WLC Client/wlcc_do_not_delete.txt";
        /// <summary>
        /// Status snapshot written by saveServiceData.
        /// </summary>
        public string pathOfServiceInfoFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/Pelderix/WLC Client/wlccServiceData.xml";
        private String theOsType;
        public String osType
        {
          get { return this.theOsType; }
          set { this.theOsType = value; }
        }
        private String errormessage;
        public String errorMessage
        {
          get { return this.errormessage; }
          set { this.errormessage = value; }
        }

        public WLCClientManager() {
            this.errorMessage = "";
            this.version = "1.0.1";
            this.AmILoggedIn = false;
            this.isRegistered = false;
            this.localip = IPInfo.getHostLocalIP();
            this.publicip = IPInfo.getPublicIP();
            // Indexes 0, 1 and 2 are read, so the array must hold at least three entries.
            String[] allMacs = IPInfo.getHostMacAddress();
            this.stationMac = allMacs[0];
            this.miniportMac = allMacs[1];
            this.wirelessMac = allMacs[2];
            // Propagates any read or parse error, so an unreadable configuration file makes
            // construction fail.
            this.initializeConfiguration();
            var currentAssembly = System.Reflection.Assembly.GetAssembly(this.GetType());
            if (currentAssembly != null) {
                var currentAssemblyName = currentAssembly.GetName();
                var version = currentAssemblyName.Version.ToString();
                this.version = version.Substring(0, version.LastIndexOf("."));
                this.build = version.Substring(version.LastIndexOf(".") + 1);
            }
            // Must be set before the first exchange, because a successful reply calls
            // initVirtualRouter, which compares osType.
            this.osType = Utils.getOS();
            // The first exchange runs on the constructing thread before the timer handler is
            // attached.
            this.invokePostSubmitter(null, null);
            serverCaller.Enabled = true;
            serverCaller.Interval = 20000;//20 secs
            // Ticks arrive on a thread-pool thread; invokePostSubmitter stops and restarts the
            // timer itself around each exchange.
            serverCaller.Elapsed +=new ElapsedEventHandler(invokePostSubmitter);
            serverCaller.Start();
        }

       

        /// <summary>
        /// Posts data, then posts whatever processReceivedData returns, and repeats until an empty
        /// string comes back. Any non-empty text is posted as is, including the error strings from
        /// generateDataToPost and processReceivedData. The timer is stopped while this runs, so the
        /// 20 s interval counts from the end of an exchange. shutDown takes the same lock, so it
        /// waits for an exchange in progress, and a tick that comes after it does nothing.
        /// </summary>
        public void invokePostSubmitter(Object sender, System.EventArgs e) {
            lock (serverCaller) {
                if (this.isShutDown) return;
                serverCaller.Stop();
                string data_received = "";
                // The first post is always the status document; each later post is whatever the
                // previous reply produced.
                string data = this.generateDataToPost();
                while (true) {
                    if (!String.IsNullOrEmpty(data)) {
                        try {
                            // serverPort is sent as text, so an unset port goes out as "0".
                            data_received = PostSubmitter.sendHttpSPostRequest(this.serverHost, this.serverPort+"", data);
                            data = this.processReceivedData(data_received);
                        }
                        catch (Exception ex) {
                            this.errorMessage = "ERROR: Unable to connect to server. Reason: " + ex.Message;
                            // A transport failure marks the client offline and logged out and
                            // records that in the status file; the next tick tries again.
                            this.isConnected = false;// server cannot be reached!;
                            this.AmILoggedIn = false;
                            saveServiceData();
                            break;
                        }
                    }
                    else {
                        break;
                    }
                }
                // Restarted even after a failure, so polling continues every 20 s.
                serverCaller.Start();
            }
        }


        /// <summary>
        /// Builds the identity header sent with every status post. Values are inserted as they are,
        /// Latitude and Longitude are always empty, and the Action element appears only when action
        /// is non-empty.
        /// </summary>
        private String getHeader(String action) {
            StringBuilder buff = new StringBuilder();
            buff.Append("<Header>");
            buff.Append("<StationMac>" + this.stationMac + "</StationMac>");
            buff.Append("<StationType>" + this.osType + "</StationType>");
            buff.Append("<ProfileID>" + this.profileid + "</ProfileID>");
            buff.Append("<ProfileKey>" + this.pkey + "</ProfileKey>");
            buff.Append("<LocalIP>" + this.localip + "</LocalIP>");
            buff.Append("<PublicIP>" + this.publicip + "</PublicIP>");
            buff.Append("<Latitude></Latitude>");
            buff.Append("<Longitude></Longitude>");
            buff.Append("<MiniportMac>" + this.miniportMac + "</MiniportMac>");
            buff.Append("<WirelessMac>" + this.wirelessMac + "</WirelessMac>");
            if (!String.IsNullOrEmpty(action))
                buff.Append("<Action>" + action + "</Action>");
            buff.Append("<ClientVersion>" + this.version + "</ClientVersion>");
            buff.Append("</Header>");
            return buff.ToString();
        }

        
        //1. first it will post output always
        public String generateDataToPost() {
            // Always reports a single starthostednetwork command output with a status, the hosted
            // network state and one Result per connected client. Any exception becomes an error
            // string that is stored in errorMessage and returned as the body instead.
            try {
                // While logged out, the configuration file is reread each time, so a profile
                // written to it, or one cleared by a delete command, is picked up on the next
                // exchange.
                if (!this.AmILoggedIn) {
                    this.initializeConfiguration();
                }
                StringBuilder data = new StringBuilder();
                data.Append("<Data>");
                data.Append(this.getHeader(null));
                data.Append("<Body><CommandContainer>");

                data.Append("<Command id=\"starthostednetwork\"><Output><Status>");
                // Status is success only when getVirtualAPStatus returns exactly "Running".
                if(this.getVirtualAPStatus().Equals("Running"))
                    data.Append("success</Status>");
                else
                    data.Append("failed</Status>");
                if (this.is7)
                    data.Append("<Details>Hosted network is " + this.getVirtualAPStatus() + ".</Details>");
                else
                    data.Append("<Details>OS is not suppored.</Details>");
                // The peer list is fetched once for the count and again for the loop, so the count
                // and the Results can differ if a client joins or leaves in between.
                var connectedclientsCount = this.getConnectedPeers().Count;
                data.Append("<HostedNWStatus>" + this.getVirtualAPStatus() + "</HostedNWStatus><NumConnectedClients>" + connectedclientsCount + "</NumConnectedClients>");
                if (connectedclientsCount > 0) {
                    LinkedList<String> connectedClients = this.getConnectedPeers();
                    // The ARP table supplies each client's IP address for the ClientIP element.
                    Dictionary<String, String> ipMacMaps = NetshUtils.getMapOfARPEntries(NetshUtils.ExecuteCommandSync("arp -a"));
                    foreach (String macClient in connectedClients) {
                        if (String.IsNullOrEmpty(macClient)) {
                            continue;
                        }

                        // For example, aa:bb:cc:dd:ee:ff becomes aa-bb-cc-dd-ee-ff. Its upper-case
                        // form is the key for both the connection-time map and the ARP lookup, and
                        // a lookup miss reports N/A.
                        string macAddress = macClient.Replace(':', '-');
                        //saving when clients has connected to hosted network
                        try {
                            if (!clientsConnectedSince.ContainsKey(macAddress.ToUpper()))
                                clientsConnectedSince.Add(macAddress.ToUpper(), DateTime.Now + "");
                        }
                        catch (Exception ex) {
                            //DO nothing
                        }
                        data.Append("<Result>");
                        String clientIP;
                        if (ipMacMaps.TryGetValue(macAddress.ToUpper(), out clientIP))
                            data.Append("<ClientIP>" + clientIP + "</ClientIP>");
                        else
                            data.Append("<ClientIP>N/A</ClientIP>");
                        // LastSeen is always the time of this report, in the current culture's
                        // format.
                        data.AppendLine("<LastSeen>" + DateTime.Now + "</LastSeen>");
                        data.Append("<ClientMAC>" + macAddress + "</ClientMAC>");
                        data.Append("</Result>");
                    }
                }
                data.Append("</Output></Command>");
                data.Append("</CommandContainer></Body>");
                data.Append("</Data>");
                return data.ToString();
            }
            catch (Exception ex) {
                return this.errorMessage = "ERROR: (" + DateTime.Now + ") generateDataToPost: " + ex.Message + " Trace is: " + ex.StackTrace;
            }
        }

        /// <summary>
        /// Called after each successful login. Only a "Win7" station gets a router host, which is
        /// created once and then reused; for any other osType, is7 becomes false and the host
        /// reference is left as it is.
        /// </summary>
        private void initVirtualRouter() {
            if (this.osType.Equals("Win7")) {
                this.is7 = true;
                if (this.virtualRouterHost == null)
                    this.virtualRouterHost = new VirtualRouterHost.VirtualRouterHost();
            }
            else {
                this.is7 = false;
             }
         }


        //data contains the commands to be executed by Virtual AP Client
        //2. then it will perform actions on the cvap client and send post the response with ip/mac/lastseen info
        public String processReceivedData(String data) {
            // Returns the next text to post. Empty text ends the exchange; otherwise the result is
            // the reply document with Action set to output and an Output element added under each
            // command.
            if (!String.IsNullOrEmpty(data)) {
                try {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external resources referenced by the reply are not
                    // resolved.
                    doc.XmlResolver = null;
                    String action = "";
                    doc.LoadXml(data);
                    if(doc.SelectSingleNode("//Data/Header/Action")!=null)
                        action = doc.SelectSingleNode("//Data/Header/Action").InnerText;
                    String status = "";
                    String details ="";
                    if (doc.SelectSingleNode("//Data/Header/Response/Status") != null)
                        status = doc.SelectSingleNode("//Data/Header/Response/Status").InnerText;
                    if (doc.SelectSingleNode("//Data/Header/Response/Details") != null)
                        details = doc.SelectSingleNode("//Data/Header/Response/Details").InnerText;
                    // Only an exact "success" status logs in; anything else, including a missing
                    // Status node, is treated as a rejection.
                    if ("success".Equals(status)) {
                        this.AmILoggedIn = true;
                        this.isRegistered = true;
                        this.isConnected = true;
                        this.errorMessage = "";
                        this.initVirtualRouter();
                    }
                    else {
                        this.AmILoggedIn = false;
                        // The server answered, so the client counts as connected even though the
                        // login failed; errorMessage keeps its old value when no Message node is
                        // present.
                        this.isConnected = true;
                        if (doc.SelectSingleNode("//Data/Header/Response/Message") != null)
                            this.errorMessage = "ERROR: " + doc.SelectSingleNode("//Data/Header/Response/Message").InnerText;
                        this.saveServiceData();
                        return "";
                    }
                    // Saved after the login state changes and before any command runs, so the
                    // status file reflects the login even if a command later fails.
                    this.saveServiceData();
                    // Action is compared case-insensitively; a reply without an Action node yields
                    // empty text and ends the exchange here.
                    if (!"execute".Equals(action.ToLowerInvariant())) return ""; //no more processing required
                    String theCommand = "";
                    XmlNodeList commands = doc.SelectNodes("//Data/Body/CommandContainer/Command");
                    // This node exists because action came from it. The same document is reused
                    // for the answer, so the server gets its commands back with their outputs
                    // attached.
                    doc.SelectSingleNode("//Data/Header/Action").InnerText = "output";
                    foreach (XmlNode commnd in commands) {
                        // A Command without an id attribute throws here, outside the per-command
                        // try, so the outer catch handles it and the remaining commands are
                        // skipped.
                        theCommand = commnd.Attributes["id"].Value;
                        XmlElement output = doc.CreateElement("Output");
                        String thestatus = "";
                        String thedetails = "";
                        StringBuilder buffer = new StringBuilder();
                        try {
                            if ("starthostednetwork".Equals(theCommand)) {
                                // initVirtualRouter has already run by this point, so is7 being
                                // true means the host exists.
                                if (this.is7) {
                                    XmlNodeList children = commnd.ChildNodes;
                                    String ssid = "";
                                    String pwd = "";
                                    foreach (XmlNode ch in children) {
                                        // Only the first child named input, in any letter case, is
                                        // read. Each of its children must carry name and value
                                        // attributes, and a missing one throws into the
                                        // per-command catch; an ssid or key that is not supplied
                                        // stays empty.
                                        if (ch.Name.ToLowerInvariant().Equals("input")) {
                                            //get the parameters for the hosted network
                                            XmlNodeList paramStuff = ch.ChildNodes;
                                            foreach (XmlNode paramItem in paramStuff) {
                                                if (paramItem.Attributes["name"].Value.Equals("ssid")) {
                                                    ssid = paramItem.Attributes["value"].Value;
                                                }
                                                else if (paramItem.Attributes["name"].Value.Equals("key")) {
                                                    pwd = paramItem.Attributes["value"].Value;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    this.virtualRouterHost.SetConnectionSettings(ssid, 100);
                                    this.virtualRouterHost.SetPassword(pwd);
                                    // A running network is stopped before it is restarted with the
                                    // new settings.
                                    if (this.virtualRouterHost.IsStarted()) {
                                        this.virtualRouterHost.Stop();
                                    }
                                    // First throws when no sharable connection exists, which the
                                    // per-command catch reports as failed.
                                    var chosenConnection =this.virtualRouterHost.GetSharableConnections().First();
                                    bool isStarted = this.virtualRouterHost.Start(chosenConnection);
                                    if (!isStarted) {
                                        thestatus = "failed";
                                        thedetails = "ERROR: Virtual Router could not be started. Supported hardware may not have been found.";
                                        buffer.AppendLine("<HostedNWStatus>Unknown</HostedNWStatus>");
                                    }
                                    else {
                                        thestatus = "success";
                                        thedetails = "Virtual Router started successfully.";
                                        buffer.AppendLine("<HostedNWStatus>Running</HostedNWStatus>");
                                    }
                                }
                                else {
                                    thestatus = "not supported";
                                    thedetails = "Virtual Router cannot be started. OS (" + this.osType + ") is not supported.";
                                    buffer.AppendLine("<HostedNWStatus>Stopped</HostedNWStatus>");
                                }
                                // Clients are reported as zero right after a start attempt.
                                buffer.AppendLine("<NumConnectedClients>0</NumConnectedClients>");
                            }
                            else if ("stophostednetwork".Equals(theCommand)) {
                                if (this.is7) {
                                    if (this.virtualRouterHost.IsStarted()) {
                                        if (this.virtualRouterHost.Stop()) {
                                            thestatus = "success";
                                            thedetails = "Virtual Router stopped successfully.";
                                            buffer.AppendLine("<HostedNWStatus>Stopped</HostedNWStatus>");
                                        }
                                        else {
                                            thestatus = "failed";
                                            thedetails = "ERROR: Unable to stop virtual router.";
                                            buffer.AppendLine("<HostedNWStatus>Unknown</HostedNWStatus>");
                                        }
                                    }
                                    else {
                                        thestatus = "success";
                                        thedetails = "Hosted network was not running.";
                                        buffer.AppendLine("<HostedNWStatus>Stopped</HostedNWStatus>");
                                        buffer.AppendLine("<NumConnectedClients>0</NumConnectedClients>");
                                    }
                                }
                                else {
                                    thestatus = "not supported";
                                    thedetails = "Virtual Router was not running as OS (" + this.osType + ") is not supported.";
                                    buffer.AppendLine("<HostedNWStatus>Stopped</HostedNWStatus>");
                                }

                            }
                            else if ("wirelessscan".Equals(theCommand)) {
                                String wirelessScanResult = "";
                                // netsh is used on Win7 and Vista. Any other OS uses the XP
                                // scanner, and an exception from it is kept in errorMessage and
                                // leaves the result empty.
                                if (this.is7 || this.osType.ToLower().Equals("vista")) {
                                    wirelessScanResult = NetshUtils.ExecuteCommandSync("netsh wlan show network mode=bssid");
                                }
                                else {
                                    try {
                                        wirelessScanResult = NetshUtils.ExecuteScannerOnXP();
                                    }
                                    catch (Exception ex1) {
                                        this.errorMessage = "Got scanning exception : " + ex1.Message;
                                    }
                                }
                                if (wirelessScanResult == null || wirelessScanResult.Length <= 0) {
                                    thestatus = "failed";
                                    thedetails = "ERROR: Unable to scan wireless networks. May be OS (" + this.errorMessage + ") is not supported.";
                                }
                                else {
                                    LinkedList<WirelessAPInfo> results = NetshUtils.parseWirelessScanResult(wirelessScanResult, this.osType);
                                    //send it to the server
                                    thestatus = "success";
                                    thedetails = "Wireless scan completed.";
                                    // Each access point found becomes one Result element.
                                    foreach (WirelessAPInfo r in results) {
                                        buffer.AppendLine("<Result>" + r.ToString() + "</Result>");
                                    }
                                }
                            }
                            else if ("wiredscan".Equals(theCommand)) {
                                // Each entry parsed from the arp -a output becomes one Result
                                // element.
                                String wiredScanResult = NetshUtils.ExecuteCommandSync("arp -a");
                                LinkedList<WiredScanInfo> wKlist = NetshUtils.parseARPOutput(wiredScanResult);
                                foreach (WiredScanInfo w in wKlist)
                                    buffer.AppendLine("<Result>" + w.ToString() + "</Result>");
                                //send it to the server
                                thestatus = "success";
                                thedetails = "Wired scan completed.";
                            }
                            else if ("delete".Equals(theCommand)) {
                                // Clears the profile in memory and in the configuration file, then
                                // returns empty text, so nothing is posted and any later commands
                                // in the reply are skipped. Since AmILoggedIn is false, the next
                                // generateDataToPost rereads the file and sends an empty ProfileID
                                // and ProfileKey, unless the write failed.
                                this.profileid = "";
                                this.pkey = "";
                                this.isRegistered = false;
                                this.AmILoggedIn = false;
                                //may be no need to send out output
                                this.saveDataCache();
                                thestatus = "success";
                                thedetails = "Station deleted successfully.";
                                // client will logout automatically and store the new configuration 
                                return "";
                            }
                            // A command with an unrecognised id reaches here with an empty Status
                            // and empty Details.
                            buffer.AppendLine("<Status>" + thestatus + "</Status>");
                            buffer.AppendLine("<Details>" + SecurityElement.Escape(thedetails) + "</Details>");
                            // Setting InnerXml parses the buffer, so text that is not well-formed
                            // throws into the catch below.
                            output.InnerXml = buffer.ToString();
                            commnd.AppendChild(output);
                        }
                        catch (Exception ex2) {
                            // The buffer may already hold elements written before the exception,
                            // and they are posted along with the failed status.
                            buffer.AppendLine("<Status>failed</Status>");
                            buffer.AppendLine("<Details>" + SecurityElement.Escape(ex2.Message + "\n" + ex2.StackTrace) + "</Details>");
                            output.InnerXml = buffer.ToString();
                            commnd.AppendChild(output);
                        }
                    }
                    return doc.InnerXml;
                }
                catch (Exception e) {
                    // A reply that is not well-formed XML lands here, as do errors outside the
                    // per-command catch.
                    return e.Message + "\n" + e.StackTrace;
                }
            }
            else {
                return ""; //doesnot post.
            }
        }

        /// <summary>
        /// Reads key=value lines, matching keys by case-sensitive prefix and taking everything
        /// after the first equals sign; for serverport=8080 the port becomes 8080. A line with no
        /// equals sign yields the whole line, and keys absent from the file leave earlier values in
        /// place. A missing file or a non-numeric port is recorded in errorMessage and rethrown.
        /// </summary>
        private void initializeConfiguration() {
            try {
                string[] arrLine = File.ReadAllLines(path);
                foreach (string line in arrLine) {
                    if (line.Length > 0) {
                        if (line.StartsWith("serverhost")) {
                            serverHost = line.Substring(line.IndexOf("=") + 1);
                        }
                        else if (line.StartsWith("serverport")) {
                            string tempPortString = line.Substring(line.IndexOf("=") + 1);
                            if (!String.IsNullOrEmpty(tempPortString))
                                serverPort = Convert.ToInt32(tempPortString);
                        }
                        else if (line.StartsWith("profileid")) {
                            profileid = line.Substring(line.IndexOf("=") + 1);
                        }
                        else if (line.StartsWith("pkey")) {
                            pkey = line.Substring(line.IndexOf("=") + 1);
                        }
                    }
                }
                // An empty or absent serverhost falls back to the built-in default host.
                if (String.IsNullOrEmpty(serverHost))
                    serverHost= "manage.hotspot-service.example";
            }
            catch (Exception ex) {
                errorMessage = "ERROR: (" + DateTime.Now + ") InitalizeConfiguration: " + ex.Message;
                Debugger.Log(0, "1", "\nCvapClient: Unable to read configuration informatoin from file from path [" + path + " ]: " + ex.Message);
                throw ex;
            }
        }
   
        /// <summary>
        /// Returns Running only when the host has started. A non-Win7 station with a host gives the
        /// unsupported text, and every other case, including no host, gives Stopped.
        /// </summary>
        public String getVirtualAPStatus() {
            if (this.virtualRouterHost != null && this.virtualRouterHost.IsStarted())
                return "Running";
            else if (this.virtualRouterHost != null && !this.virtualRouterHost.IsStarted() && !this.is7)
                return "Stopped, OS (" + osType + ") is not supported";
            else
                return "Stopped";
        }

        /// <summary>
        /// Returns the host's peer MACs in the host's order, or an empty list when there is no
        /// host; callers convert colons to dashes themselves.
        /// </summary>
        public LinkedList<String> getConnectedPeers() {
            LinkedList<String> peers = new LinkedList<String>();
            if (virtualRouterHost != null) {
                foreach (VirtualRouterHost.ConnectedPeer item in this.virtualRouterHost.GetConnectedPeers()) {
                    peers.AddLast(item.MacAddress);
                }
                return peers;
            }
            return peers;
        }

        /// <summary>
        /// Writes the configuration in the format initializeConfiguration reads, replacing the
        /// file, and leaves out a zero port. Any failure is swallowed, so callers cannot tell
        /// whether the write succeeded.
        /// </summary>
        public void saveDataCache() {
            try {
                if (!Directory.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/Pelderix/Cvap Client"))
                    Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/Pelderix/Cvap Client");
                TextWriter wr = new StreamWriter(this.path);
                wr.WriteLine("serverhost=" + this.serverHost);
                if(this.serverPort!=0)
                    wr.WriteLine("serverport=" + this.serverPort);
                wr.WriteLine("profileid=" + this.profileid);
                wr.WriteLine("pkey=" + this.pkey);
                wr.Close();
            }
            catch (Exception ex) {
                //DO nothing
            }
        }

        /// <summary>
        /// Writes a snapshot of the login flags, client MACs, addresses and last error to the
        /// service data file, replacing it each time. Booleans appear as True or False, lastCreated
        /// is today's date at midnight, only the error text is escaped, and write failures are
        /// ignored.
        /// </summary>
        private void saveServiceData() {
            StringBuilder buff = new StringBuilder();

            buff.Append("<data><connected>" + this.isConnected + "</connected><registered>");
            buff.Append(this.isRegistered);
            buff.Append("</registered><loggedIn>" + this.AmILoggedIn + "</loggedIn>");
            buff.Append("<lastCreated>" + DateTime.Today.ToString() + "</lastCreated>");
            if(this.stationid!=null)
                buff.Append("<stationid>"+this.stationid+"</stationid>");
            var noOfClients = this.getConnectedPeers().Count;
            buff.Append("<numberOfClient>" + noOfClients + "</numberOfClient>");
            if (noOfClients > 0) {
                LinkedList<String> connectedClients = this.getConnectedPeers();
                buff.Append("<clientsMacs>");
                foreach (String macClient in connectedClients) {
                    buff.Append("<mac>" + macClient + "</mac>");
                }
                buff.Append("</clientsMacs>");
            }
            buff.Append("<stationMac>" + this.stationMac + "</stationMac>");
            buff.Append("<wirelessMac>" + this.wirelessMac + "</wirelessMac>");
            buff.Append("<miniportMac>" + this.miniportMac + "</miniportMac>");
            buff.Append("<localIP>" + this.localip + "</localIP>");
            buff.Append("<publicIP>" + this.publicip + "</publicIP>");
            buff.Append("<version>" + this.version + "</version>");
            buff.Append("<information>" + SecurityElement.Escape(this.errorMessage) + "</information>");
            buff.Append("</data>");
            try {
                if (!Directory.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/Pelderix/Cvap Client"))
                    Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/Pelderix/Cvap Client");
                TextWriter wr = new StreamWriter(this.pathOfServiceInfoFile);
                wr.Write(buff.ToString());
                wr.Close();
            }
            catch (Exception ex) {
                //DO nothing
            }
        }

        public void shutDown() {
            lock (serverCaller) {
                this.isShutDown = true;
                if (this.serverCaller != null)
                    this.serverCaller.Stop();
                // Clearing the host reference makes getConnectedPeers return an empty list, so the
                // final snapshot reports zero clients and a logged-out state.
                this.virtualRouterHost = null;
                this.AmILoggedIn = false;
                this.isConnected = false;
                this.saveServiceData();
            }
        }
    }
}
