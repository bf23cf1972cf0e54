using System.ServiceProcess;

namespace CyveLiaPrinter.Servise
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            // Hosts a single service in this process; Run blocks until the service control manager
            // stops it.
            ServicesToRun = new ServiceBase[]
            {
                new Service1()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
