/*
 * Exercises WLCClientManager against a local HTTPS test server, or against a port that nothing
 * listens on. RegistrationTests checks what constructing a manager posts and saves: the header
 * fields, the login result and the service data file. CommandTests hands server replies straight
 * to processReceivedData and reads the Output element of the answer. It sets environment variables
 * to temporary files whose contents the asserts then expect back. ParsingTests calls the arp and
 * netsh readers of NetshUtils directly on fixed text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using CoreWlcClient;
using Xunit;

namespace WlcClient.Tests
{
    public class RegistrationTests : ConfigTest
    {
        private WLCClientManager manager;

        /// <summary>
        /// The constructor itself registers, so the config has to be written first, and the asserts
        /// run right after construction.
        /// </summary>
        private void Register(int port)
        {
            WriteConfig(port);
            manager = new WLCClientManager();
        }

        public override void Dispose()
        {
            // manager is null if Register never ran or the constructor threw, hence the
            // null-conditional call.
            manager?.shutDown();
            base.Dispose();
        }

        [Fact]
        public void RegistersAndLogsInWithTheHeader()
        {
            using (var server = new HttpsTestServer(request => HttpsTestServer.Reply("success")))
            {
                Register(server.Port);

                // The error message is passed as the assert's text, so a failed login shows its
                // reason.
                Assert.True(manager.AmILoggedIn, manager.errorMessage);
                // The first request the server saw is the login post, and its header carries the
                // profile from WriteConfig and the station's own addresses.
                var header = Xml(server.Requests[0]).SelectSingleNode("/Data/Header");
                Assert.Equal("P1", header["ProfileID"].InnerText);
                Assert.Equal("K1", header["ProfileKey"].InnerText);
                Assert.Equal("1.0.1", header["ClientVersion"].InnerText);
                Assert.Equal(manager.stationMac, header["StationMac"].InnerText);
                // getHostMacAddress gives upper-case, dash-separated MACs; an adapter holding the
                // local IP must exist, or stationMac is "" and this fails.
                Assert.Matches("^([0-9A-F]{2}-){5}[0-9A-F]{2}$", manager.stationMac);
                Assert.Equal(manager.localip, header["LocalIP"].InnerText);
                Assert.Equal("True", Xml(File.ReadAllText(ServiceDataFile)).SelectSingleNode("/data/loggedIn").InnerText);
            }
        }

        [Fact]
        public void AFailedResponseLogsOutWithTheServersMessage()
        {
            using (var server = new HttpsTestServer(request => HttpsTestServer.Reply("failed", "Invalid profile ID or key.")))
            {
                Register(server.Port);

                // A failed reply still counts as connected: AmILoggedIn is false while isConnected
                // stays true, and the server's message gets an ERROR: prefix and is also saved as
                // information.
                Assert.False(manager.AmILoggedIn);
                Assert.True(manager.isConnected);
                Assert.Equal("ERROR: Invalid profile ID or key.", manager.errorMessage);
                Assert.Equal(manager.errorMessage, Xml(File.ReadAllText(ServiceDataFile)).SelectSingleNode("/data/information").InnerText);
            }
        }

        [Fact]
        public void AnUnreachableServerIsReportedAndSaved()
        {
            // A port that was free a moment ago makes the connection get refused, so the error is
            // reported straight away.
            Register(ClosedPort());

            Assert.StartsWith("ERROR: Unable to connect to server. Reason: ", manager.errorMessage);
            Assert.Equal("False", Xml(File.ReadAllText(ServiceDataFile)).SelectSingleNode("/data/connected").InnerText);
        }

        public static int ClosedPort()
        {
            // Port 0 lets the OS pick a free port, which is read and then released; nothing keeps
            // it free afterwards.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static XmlDocument Xml(string text)
        {
            var doc = new XmlDocument();
            doc.LoadXml(text);
            return doc;
        }
    }

    /// <summary>
    /// The server's commands, each handed to processReceivedData as the server sends them.
    /// </summary>
    public class CommandTests : ConfigTest
    {
        private readonly WLCClientManager manager;

        public CommandTests()
        {
            // With nothing listening, the constructor's login fails, so each test starts without a
            // server and gives commands directly.
            WriteConfig(RegistrationTests.ClosedPort());
            manager = new WLCClientManager();
            // The hosted network is driven on Win7 alone, whatever kernel version Mono reports.
            manager.osType = "Win7";
        }

        public override void Dispose()
        {
            manager.shutDown();
            base.Dispose();
        }

        private XmlNode Run(string command)
        {
            // Wraps one Command in a successful execute reply, as the server sends it, and expects
            // the manager's answer to be an output post; returns that Command's Output.
            var answer = manager.processReceivedData(HttpsTestServer.Reply("success", action: "execute", commands: command));
            var doc = RegistrationTests.Xml(answer);
            Assert.Equal("output", doc.SelectSingleNode("/Data/Header/Action").InnerText);
            return doc.SelectSingleNode("/Data/Body/CommandContainer/Command/Output");
        }

        private static string Start(string key)
        {
            return "<Command id=\"starthostednetwork\"><Input><Param name=\"ssid\" value=\"Lobby\"/><Param name=\"key\" value=\"" + key + "\"/></Input></Command>";
        }

        [Fact]
        public void StartsAndStopsTheHostedNetwork()
        {
            // The key "secret12" is eight characters long, the least that Start accepts.
            var output = Run(Start("secret12"));
            Assert.Equal("success", output["Status"].InnerText);
            Assert.Equal("Running", output["HostedNWStatus"].InnerText);

            output = Run("<Command id=\"stophostednetwork\"/>");
            Assert.Equal("success", output["Status"].InnerText);
            Assert.Equal("Virtual Router stopped successfully.", output["Details"].InnerText);

            // A second stop finds the network down; it is told apart only by Details, and it
            // reports Stopped.
            output = Run("<Command id=\"stophostednetwork\"/>");
            Assert.Equal("Hosted network was not running.", output["Details"].InnerText);
            Assert.Equal("Stopped", output["HostedNWStatus"].InnerText);
        }

        [Fact]
        public void AShortKeyFailsToStart()
        {
            // Seven characters is one below the eight Start needs, so Start fails: the output says
            // Unknown while getVirtualAPStatus still says Stopped.
            var output = Run(Start("secret1"));
            Assert.Equal("failed", output["Status"].InnerText);
            Assert.Equal("Unknown", output["HostedNWStatus"].InnerText);
            Assert.Equal("Stopped", manager.getVirtualAPStatus());
        }

        [Fact]
        public void WirelessScanGivesAResultForEachBssid()
        {
            // Each tab-separated line is one BSSID with SSID, type, authentication, encryption,
            // BSSID, signal, radio type and channel; the first two lines share the Home network.
            Environment.SetEnvironmentVariable("WLC_WLAN_NETWORKS", TempFile("networks.tsv",
                "Home\tInfrastructure\tWPA2-Personal\tCCMP\t00:11:22:33:44:55\t80%\t802.11n\t6\n" +
                "Home\tInfrastructure\tWPA2-Personal\tCCMP\t00:11:22:33:44:56\t40%\t802.11n\t11\n" +
                "Cafe\tInfrastructure\tOpen\tNone\taa:bb:cc:00:00:01\t60%\t802.11g\t1\n"));
            var output = Run("<Command id=\"wirelessscan\"/>");
            Assert.Equal("success", output["Status"].InnerText);
            var results = output.SelectNodes("Result").Cast<XmlNode>().ToList();
            // The results keep the file's order.
            Assert.Equal(new[] { "00:11:22:33:44:55", "00:11:22:33:44:56", "aa:bb:cc:00:00:01" }, results.Select(r => r["BSSID"].InnerText));
            Assert.Equal("Cafe", results[2]["SSID"].InnerText);

            // Elsewhere than Win7 and Vista the XP scanner runs, and Mono has no WMI to give it.
            manager.osType = "XP";
            Assert.Equal("failed", Run("<Command id=\"wirelessscan\"/>")["Status"].InnerText);
        }

        [Fact]
        public void WiredScanGivesAResultForEachArpEntry()
        {
            Environment.SetEnvironmentVariable("WLC_ARP_FILE", TempFile("arp.txt", ArpText));
            // The four entries of ArpText span two interfaces, and each becomes one Result in
            // order, including the repeated MAC.
            var output = Run("<Command id=\"wiredscan\"/>");
            Assert.Equal("success", output["Status"].InnerText);
            Assert.Equal(new[] { "192.168.137.12", "192.168.137.13", "10.0.0.1", "10.0.0.9" },
                output.SelectNodes("Result/IpAddress").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void DeleteClearsTheProfileAndPostsNothing()
        {
            // delete answers with an empty string, so nothing is posted back, and it blanks the
            // profileid and pkey lines of the config.
            Assert.Equal("", manager.processReceivedData(HttpsTestServer.Reply("success", action: "execute", commands: "<Command id=\"delete\"/>")));
            var lines = File.ReadAllLines(ConfigFile);
            Assert.Contains("profileid=", lines);
            Assert.Contains("pkey=", lines);
            Assert.False(manager.AmILoggedIn);
        }

        [Fact]
        public void StatusReportListsPeersWithTheirArpAddress()
        {
            // The network must be running, because GetConnectedPeers returns nothing while it is
            // stopped.
            Run(Start("secret12"));
            Environment.SetEnvironmentVariable("WLC_ARP_FILE", TempFile("arp.txt", ArpText));
            // The first peer is aa-bb-cc-dd-ee-02 of ArpText written with colons and lower case,
            // so it is found only in the map's upper-case dash form; the second has no arp entry.
            Environment.SetEnvironmentVariable("WLC_HOSTED_PEERS", TempFile("peers.txt", "aa:bb:cc:dd:ee:02\n00:00:00:00:00:77\n"));
            // The status report comes from generateDataToPost rather than from a command, under
            // the starthostednetwork Command element.
            var output = RegistrationTests.Xml(manager.generateDataToPost()).SelectSingleNode("//Command[@id='starthostednetwork']/Output");
            Assert.Equal("Running", output["HostedNWStatus"].InnerText);
            // The count includes the peer without an IP, which is listed as N/A.
            Assert.Equal("2", output["NumConnectedClients"].InnerText);
            Assert.Equal(new[] { "192.168.137.13", "N/A" }, output.SelectNodes("Result/ClientIP").Cast<XmlNode>().Select(n => n.InnerText));
        }

        /// <summary>
        /// Windows arp -a layout, with blank, Interface and header lines around the entries;
        /// aa-bb-cc-dd-ee-01 appears under both interfaces, with different IPs and types.
        /// </summary>
        public const string ArpText =
            "\r\nInterface: 192.168.137.1 --- 0xb\r\n" +
            "  Internet Address      Physical Address      Type\r\n" +
            "  192.168.137.12        aa-bb-cc-dd-ee-01     dynamic\r\n" +
            "  192.168.137.13        aa-bb-cc-dd-ee-02     dynamic\r\n" +
            "\r\nInterface: 10.0.0.5 --- 0x4\r\n" +
            "  Internet Address      Physical Address      Type\r\n" +
            "  10.0.0.1              00-50-56-c0-00-08     dynamic\r\n" +
            "  10.0.0.9              aa-bb-cc-dd-ee-01     static\r\n";
    }

    public class ParsingTests
    {
        [Fact]
        public void ArpEntriesAcrossInterfacesKeepTheFirstIpOfAMac()
        {
            var map = NetshUtils.getMapOfARPEntries(CommandTests.ArpText);
            Assert.Equal(3, map.Count);
            Assert.Equal("192.168.137.12", map["AA-BB-CC-DD-EE-01"]);
            Assert.Equal("10.0.0.1", map["00-50-56-C0-00-08"]);

            // The list drops nothing and keeps each MAC as written, so the fourth entry is the
            // static repeat in lower case.
            var entries = NetshUtils.parseARPOutput(CommandTests.ArpText).ToList();
            Assert.Equal(4, entries.Count);
            Assert.Equal("aa-bb-cc-dd-ee-01", entries[3].MacAddress);
            Assert.Equal("static", entries[3].Type);
        }

        [Fact]
        public void EachBssidCarriesItsNetwork()
        {
            // The header lines match no key and are skipped while no BSSID has been seen; blank
            // and colon-free lines are skipped too.
            const string netsh = "Interface name : Wi-Fi\r\nThere are 2 networks currently visible.\r\n\r\n" +
                "SSID 1 : Home\r\n    Network type            : Infrastructure\r\n    Authentication          : WPA2-Personal\r\n    Encryption              : CCMP\r\n" +
                "    BSSID 1                 : 00:11:22:33:44:55\r\n         Signal             : 80%\r\n         Radio type         : 802.11n\r\n         Channel            : 6\r\n" +
                "    BSSID 2                 : 00:11:22:33:44:56\r\n         Signal             : 40%\r\n         Radio type         : 802.11g\r\n         Channel            : 11\r\n\r\n" +
                "SSID 2 : Cafe\r\n    Network type            : Infrastructure\r\n    Authentication          : Open\r\n    Encryption              : None\r\n" +
                "    BSSID 1                 : aa:bb:cc:00:00:01\r\n         Signal             : 60%\r\n         Radio type         : 802.11g\r\n         Channel            : 1\r\n";
            var aps = NetshUtils.parseWirelessScanResult(netsh, "Win7").ToList();
            Assert.Equal(3, aps.Count);
            // The second BSSID takes Home's authentication and encryption, but its own signal,
            // radio type and channel.
            Assert.Equal(new[] { "Home", "WPA2-Personal", "CCMP", "00:11:22:33:44:56", "40%", "802.11g", "11" },
                new[] { aps[1].SSID, aps[1].Authentication, aps[1].Encryption, aps[1].BSSID, aps[1].Signal, aps[1].RadioType, aps[1].Channel });
            // SSID 2 starts a fresh network, so Cafe's BSSID gets Open and None, not Home's
            // values.
            Assert.Equal(new[] { "Cafe", "Open", "None", "1" }, new[] { aps[2].SSID, aps[2].Authentication, aps[2].Encryption, aps[2].Channel });
        }
    }
}
