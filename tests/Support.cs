/*
 * Gives the tests a shared fixture base and a loopback HTTPS server. Each ConfigTest snapshots the
 * config and service data files when built and puts them back in Dispose, so a test can overwrite
 * them freely. A static constructor runs once per process and puts the stub executables ahead of
 * the normal PATH. HttpsTestServer accepts one request per connection on a background thread,
 * records each body and replies with the callback's text. Reply builds that text as response XML,
 * and WriteConfig with a server's Port directs the configuration at it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Xunit;

// The manager's config file and static state are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WlcClient.Tests
{
    /// <summary>
    /// Puts stubs/bin first on PATH, and keeps the config and service data files as they were
    /// before each test.
    /// </summary>
    public abstract class ConfigTest : IDisposable
    {
        /// <summary>
        /// These are the real shared files, not copies, which is why test parallelization is
        /// disabled.
        /// </summary>
        public static readonly string Folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/Pelderix/WLC Client/";
        public static readonly string ConfigFile = Folder + "wlcc_do_not_delete.txt";
        public static readonly string ServiceDataFile = Folder + "wlccServiceData.xml";
        /// <summary>
        /// The GUID in "N" format makes the folder unique to each test instance; Dispose deletes it
        /// with all its contents.
        /// </summary>
        protected readonly string Temp = Path.Combine(Path.GetTempPath(), "wlc-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Maps each file's path to its contents before the test, or to null if it did not exist.
        /// </summary>
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        static ConfigTest()
        {
            // Climbs parent folders from the test binaries until one holds a "stubs" folder.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            // Prepending means executables in stubs/bin are found before same-named system ones.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir.FullName, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        protected ConfigTest()
        {
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory(Temp);
            foreach (var f in new[] { ConfigFile, ServiceDataFile })
                saved[f] = File.Exists(f) ? File.ReadAllText(f) : null;
        }

        /// <summary>
        /// WriteConfig(5000) replaces the whole file with "serverhost=localhost",
        /// "serverport=5000", "profileid=P1" and "pkey=K1", each ending in "\n".
        /// </summary>
        public static void WriteConfig(int port, string profileid = "P1", string pkey = "K1")
        {
            File.WriteAllText(ConfigFile, "serverhost=localhost\nserverport=" + port + "\nprofileid=" + profileid + "\npkey=" + pkey + "\n");
        }

        protected string TempFile(string name, string text)
        {
            var path = Path.Combine(Temp, name);
            File.WriteAllText(path, text);
            return path;
        }

        public virtual void Dispose()
        {
            // A file that was absent before the test is deleted; any other file gets its saved
            // text back.
            foreach (var f in saved)
                if (f.Value == null) File.Delete(f.Key);
                else File.WriteAllText(f.Key, f.Value);
            Directory.Delete(Temp, true);
            // Cleared so that a later test does not inherit values this test set.
            foreach (var v in new[] { "WLC_HOSTED_PEERS", "WLC_ARP_FILE", "WLC_WLAN_NETWORKS" })
                Environment.SetEnvironmentVariable(v, null);
        }
    }

    /// <summary>
    /// A small HTTPS server on loopback with a certificate that only this test process trusts.
    /// Each POST body is recorded and answered by the given function.
    /// </summary>
    public class HttpsTestServer : IDisposable
    {
        /// <summary>
        /// Shared by every server in the process and created on the first constructor call.
        /// </summary>
        private static X509Certificate2 certificate;
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<string, string> answer;
        /// <summary>
        /// Appended under its own lock on the server thread, in arrival order.
        /// </summary>
        public readonly List<string> Requests = new List<string>();

        public HttpsTestServer(Func<string, string> answer)
        {
            this.answer = answer;
            if (certificate == null) certificate = MakeCertificate();
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private static X509Certificate2 MakeCertificate()
        {
            // The first openssl call makes a self-signed localhost key and certificate in a
            // scratch folder; the second packs them into a PFX with password "test".
            var dir = Path.Combine(Path.GetTempPath(), "wlc-test-cert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var args in new[] {
                "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -addext subjectAltName=DNS:localhost -keyout key.pem -out cert.pem",
                "pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1" })
                using (var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
                {
                    // Draining stderr before WaitForExit keeps openssl from blocking on a full
                    // pipe.
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                }
            var cert = new X509Certificate2(Path.Combine(dir, "cert.pfx"), "test");
            Directory.Delete(dir, true);
            // Process-wide: a certificate passes if it validates normally or its hash equals the
            // test certificate's.
            ServicePointManager.ServerCertificateValidationCallback = (sender, c, chain, errors) =>
                errors == SslPolicyErrors.None || c.GetCertHashString() == certificate.GetCertHashString();
            return cert;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var ssl = new SslStream(client.GetStream()))
                    {
                        // TLS 1.2 only, with no client certificate and no revocation check.
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)ssl.ReadByte());
                        // A client that sent "Expect: 100-continue" holds back the body until this
                        // interim reply arrives.
                        if (head.ToString().Contains("100-continue"))
                            Write(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
                        var length = 0;
                        foreach (var line in head.ToString().Split('\n'))
                            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                length = int.Parse(line.Substring(15).Trim());
                        var body = new byte[length];
                        // Read can return fewer bytes than asked, so it loops until the body is
                        // full.
                        for (var read = 0; read < length;) read += ssl.Read(body, read, length - read);
                        var request = Encoding.UTF8.GetString(body);
                        lock (Requests) Requests.Add(request);
                        var reply = Encoding.UTF8.GetBytes(answer(request));
                        Write(ssl, "HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nConnection: close\r\nContent-Length: " + reply.Length + "\r\n\r\n");
                        ssl.Write(reply);
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private static void Write(Stream s, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reply("OK") gives Status OK, an empty Message and no Action element, since an empty
        /// action omits it; commands go inside CommandContainer.
        /// </summary>
        public static string Reply(string status, string message = "", string action = "", string commands = "")
        {
            return "<Data><Header><Response><Status>" + status + "</Status><Details></Details><Message>" + message +
                   "</Message></Response>" + (action == "" ? "" : "<Action>" + action + "</Action>") +
                   "</Header><Body><CommandContainer>" + commands + "</CommandContainer></Body></Data>";
        }

        public void Dispose()
        {
            // Stopping makes the blocked accept throw, which ends the Serve loop.
            listener.Stop();
        }
    }
}
