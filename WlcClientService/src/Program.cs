using System.ServiceProcess;

namespace WlcClientService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
			{
				new WLCClientService()
			};
            // Blocks until every service in the array has stopped.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
