using System.ServiceProcess;

namespace lorraNo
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
                new HMS()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
