/*
 * Service entry point: hands one EPLEXService to the Service Control Manager; ServiceBase.Run
 * blocks until the service stops.
 */
using EVVETIA.GEN.Tools;
using System.ServiceProcess;


namespace EPLEXServer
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
                new EPLEXService()
            };

            ServiceBase.Run(ServicesToRun);
        }
    }
}
