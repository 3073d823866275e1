// Servisin ve kurulumun testleri: aynı servis adı, başlatılınca çalışan ve durdurulunca duran zamanlayıcı.
using System.Reflection;
using System.ServiceProcess;
using System.Timers;
using Xunit;

namespace CalteRex.Tests
{
    /// <summary>
    /// Checks that the installer and the service agree on a service name, and that the service's
    /// timer follows OnStart and OnStop.
    /// </summary>
    public class ServisTests
    {
        [Fact]
        public void KurulumVeServisAyniServisiAdlandirir()
        {
            var installer = new Velbedex.ProjectInstaller();
            // The cast assumes the second entry of Installers is a ServiceInstaller; any other
            // type there makes it throw InvalidCastException.
            var serviceInstaller = (ServiceInstaller)installer.Installers[1];

            Assert.Equal(new VelbedexIslemler().ServiceName, serviceInstaller.ServiceName);
        }

        [Fact]
        public void ServisBaslayincaZamanlayiciCalisirDuruncaDurur()
        {
            var servis = new VelbedexIslemler();
            // mono-service, Windows'un servis yöneticisi gibi OnStart ve OnStop'u çağırır.
            MethodInfo onStart = typeof(ServiceBase).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo onStop = typeof(ServiceBase).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance);
            // The private field "timer" is read by reflection, so renaming it leaves timerAlani
            // null and the test fails with NullReferenceException.
            FieldInfo timerAlani = typeof(VelbedexIslemler).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance);

            // OnStart's single parameter is the argument array, so an empty string[] is wrapped as
            // the only invoke argument.
            onStart.Invoke(servis, new object[] { new string[0] });
            var timer = (Timer)timerAlani.GetValue(servis);
            Assert.True(timer.Enabled);
            // An interval of 60000 ms means the timer fires once a minute.
            Assert.Equal(60000, timer.Interval);

            // OnStop takes no parameters, so null is passed as the argument array.
            onStop.Invoke(servis, null);
            Assert.False(timer.Enabled);
        }
    }
}
