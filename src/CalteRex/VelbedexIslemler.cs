// VelbedexService: her dakika PeryotCalistir.checkTimerPeriods'u çağıran Windows servisi.
using System.ServiceProcess;
using System.Timers;
using CalteRex.BelvaNix;

namespace CalteRex
{
    /// <summary>
    /// One PeryotCalistir is created here and handles every tick; System.Timers.Timer raises
    /// Elapsed on pool threads, so a slow tick can overlap the next one.
    /// </summary>
    public class VelbedexIslemler : ServiceBase
    {
        Timer timer;

        public VelbedexIslemler()
        {
            this.ServiceName = "VelbedexService";
        }

        protected override void OnStart(string[] args)
        {
            timer = new Timer(60000);
            timer.Elapsed += new ElapsedEventHandler(new PeryotCalistir().checkTimerPeriods);
            timer.Start();
        }

        protected override void OnStop()
        {
            // Stop only halts further ticks; a tick already running carries on.
            timer.Stop();
        }
    }
}
