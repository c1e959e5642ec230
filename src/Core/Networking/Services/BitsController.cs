using System.ServiceProcess;

namespace EzPing.Core.Networking.Services
{
    /// <summary>
    /// The Background Intelligent Transfer Service, which downloads updates in the background.
    /// </summary>
    public static class BitsController
    {
        public static void Stop()
        {
            using (var service = new ServiceController("BITS"))
            {
                if (service.Status == ServiceControllerStatus.Running)
                {
                    service.Stop();
                }
            }
        }
    }
}
