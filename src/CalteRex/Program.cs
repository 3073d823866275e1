using System.ServiceProcess;
using System.Data.SqlClient;


namespace CalteRex
{
    static class Program
    {
        /// <summary>
        /// Servisin giriş noktası
        /// </summary>
        static void Main()
        {
            
            
            // Every service hosted by this process must be listed here; ServiceBase.Run blocks
            // until all of them stop.
            ServiceBase[] ServicesToRun = new ServiceBase[]
            {
                new VelbedexIslemler()
            };
            
            ServiceBase.Run(ServicesToRun);
        }
    }
}
