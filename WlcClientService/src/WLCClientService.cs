/*
 * Runs as a Windows service that creates a CoreWlcClient manager from a timer and logs its
 * connection and login state to the WlcClientLog event log. OnStart clears state and starts the
 * timer, and the first tick, ten seconds in, builds the manager once and stretches the interval to
 * thirty seconds. OnStop stops the timer and then, under the same lock on the timer object, shuts
 * a connected manager down and clears state so that a later start reinitializes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;
using System.Runtime.InteropServices;
using CoreWlcClient;

namespace WlcClientService
{
    public class WLCClientService : ServiceBase
    {
        private System.Diagnostics.EventLog eventLog1;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Static, so every instance shares it; OnStart and OnStop reset it to null.
        /// </summary>
        static WLCClientManager clManager;
        private Timer timer = new Timer();
        /// <summary>
        /// Set once a manager exists, whether or not it connected; ticks skip creation while it is
        /// true.
        /// </summary>
        bool isClientInitialized = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            this.eventLog1.EntryWritten += new System.Diagnostics.EntryWrittenEventHandler(this.eventLog1_EntryWritten);
            // 
            // Service1
            // 
            this.ServiceName = "Service1";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();

        }

        #endregion

        public WLCClientService()
        {
            this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent);
            // Interval is in milliseconds, so the first tick comes ten seconds after the timer
            // starts.
            this.timer.Interval = 10000;
            this.timer.Enabled = true;
            InitializeComponent();

            GC.KeepAlive(this.timer);

            if (!EventLog.SourceExists("WlcClientService"))
            {
                EventLog.CreateEventSource("WlcClientService", "WlcClientLog");
            }
            eventLog1.Source = "WlcClientService";
            eventLog1.Log = "WlcClientLog";
        }

        protected override void OnStart(string[] args)
        {
            // Clearing the flag and the manager lets a restart after OnStop build a fresh manager
            // on the next tick.
            isClientInitialized = false;
            clManager = null;
            timer.Enabled = true;

            eventLog1.WriteEntry("[" + DateTime.Now.ToString() + "] In OnStart:Starting WLAN Controller Client Service..");

            this.timer.Start();

            eventLog1.WriteEntry("[" + DateTime.Now.ToString() + "] In OnStart:Started WLAN Controller Client Service..");

        }

        protected override void OnStop()
        {
            this.timer.Stop();
            timer.Enabled = false;
            eventLog1.WriteEntry("[" + DateTime.Now.ToString() + "] In OnStop:Stopping WLAN Controller Client Service..");
            // Locking the timer object makes this wait for a tick that is still creating a
            // manager, so the manager it sets is seen here; shutDown is called only when
            // isConnected is true.
            lock (timer)
            {
                if (clManager != null && clManager.isConnected == true)
                    clManager.shutDown();
                isClientInitialized = false;
                clManager = null;
            }
            eventLog1.WriteEntry("[" + DateTime.Now.ToString() + "] In OnStop: WLcClientService Stopped..");
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                // OnStop takes the same lock, so it waits for a manager being created here, and a
                // second tick waits instead of creating another.
                lock (timer)
                {
                    if (isClientInitialized == false)
                    {
                        eventLog1.WriteEntry("[" + DateTime.Now.ToString() + "] In OnTimedEvent: Initalizing WLAN Controller Client manager...");
                        // Raised to thirty seconds on the first tick; because creation happens
                        // once, later ticks only re-check the flag.
                        timer.Interval = 30000;
                        clManager = new CoreWlcClient.WLCClientManager();

                        // Connection and login results are only logged; the flag below is set
                        // either way, so later ticks do not retry a failed connection.
                        if (clManager.isConnected == true)
                        {
                            if (clManager.AmILoggedIn == true)
                            {
                                eventLog1.WriteEntry("[" + DateTime.Now.ToString() + "] In OnTimedEvent: Logged In" + clManager.errorMessage);
                            }
                            else
                            {
                                eventLog1.WriteEntry("[" + DateTime.Now.ToString() + "] In OnTimedEvent: Not Logged In" + clManager.errorMessage);
                            }
                        }
                        else
                        {
                            eventLog1.WriteEntry("[" + DateTime.Now.ToString() + "] In OnTimedEvent: WLAN Controller Client is not connected.." + clManager.errorMessage);
                        }
                        isClientInitialized = true;
                        eventLog1.WriteEntry("[" + DateTime.Now.ToString() + "] In OnTimedEvent: WLAN Controller Client is initialized.." + clManager.errorMessage);

                    }

                }
            }
            catch (Exception ex)
            {
                // An exception thrown before the flag is set leaves it false, so the next tick
                // builds a new manager; clManager's error message is added only if it was assigned
                // before the throw.
                eventLog1.WriteEntry("[" + DateTime.Now.ToString() + "] In OnTimedEvent:Got exception :[" + (clManager != null ? clManager.errorMessage : "") + "] [" + ex.Message + "]");
            }
        }

        private void eventLog1_EntryWritten(object sender, EntryWrittenEventArgs e)
        {

        }
    }
}
