/*
 * Calls the service's timer handler and OnStop by reflection, with Mono's event log moved into the
 * temp folder, and reads the log entries back to see what each step did. A first tick without a
 * config fails and must leave the timer at 30000 ms. A second tick against a local HTTPS server
 * logs in. OnStop then writes a disconnected, zero-client service data file and clears the manager
 * field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using WlcClientService;
using Xunit;

namespace WlcClient.Tests
{
    public class ServiceTests : ConfigTest
    {
        [Fact]
        public void TickRetriesAfterAFailureThenLogsInAndStopShutsDown()
        {
            // Points Mono's event log at the temp folder so the test can read its entries back.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Temp);
            var service = new WLCClientService();
            // The test drives the ticks itself.
            var timer = (Timer)Get(service, "timer");
            timer.Stop();
            // Without a config file the tick hits an exception, which the handler is expected to
            // log rather than throw.
            File.Delete(ConfigFile);
            Invoke(service, "OnTimedEvent", null, null);
            Assert.Contains("In OnTimedEvent:Got exception", LastEntry());
            Assert.Equal(30000, timer.Interval);

            using (var server = new HttpsTestServer(request => HttpsTestServer.Reply("success")))
            {
                WriteConfig(server.Port);
                Invoke(service, "OnTimedEvent", null, null);
                // Other entries are logged after the login, so the whole log is searched rather
                // than the last entry.
                Assert.Contains(new EventLog("WlcClientLog").Entries.Cast<EventLogEntry>(), e => e.Message.Contains("In OnTimedEvent: Logged In"));
                Assert.Contains("WLAN Controller Client is initialized..", LastEntry());

                Invoke(service, "OnStop");
                Assert.Contains("In OnStop: WLcClientService Stopped..", LastEntry());
                Assert.Contains("<connected>False</connected>", File.ReadAllText(ServiceDataFile));
                Assert.Contains("<numberOfClient>0</numberOfClient>", File.ReadAllText(ServiceDataFile));
                Assert.Null(Get(service, "clManager"));
            }
        }

        private static string LastEntry()
        {
            return new EventLog("WlcClientLog").Entries.Cast<EventLogEntry>().Last().Message;
        }

        private static object Get(object service, string field)
        {
            // Static fields are searched as well, so the helper works for either kind of field.
            return typeof(WLCClientService).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(service);
        }

        private static void Invoke(object service, string method, params object[] args)
        {
            typeof(WLCClientService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        public override void Dispose()
        {
            // Cleared so that later tests use the default event log again.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            base.Dispose();
        }
    }
}
