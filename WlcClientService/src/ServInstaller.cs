/*
 * Extends the standard service installer so the service named WlcClient starts as soon as
 * installation commits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;

namespace WlcClientService
{
    public class ServInstaller : ServiceInstaller
    {
        /// <summary>
        /// Committed runs only after a successful install, so a rolled-back install never starts
        /// it.
        /// </summary>
        protected override void OnCommitted(IDictionary savedState)
        {
            using (ServiceController sc = new ServiceController("WlcClient"))
            {
                sc.Start();
            }
        }
    }
}
