using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace EzPing.Core.Networking.QoS
{
    /// <summary>
    /// The TCP settings of every network interface (Nagle off, every segment acknowledged at once),
    /// and in the extended set the multimedia scheduler's throttling off.
    /// </summary>
    public static class NetworkTweaks
    {
        private const string InterfacesKey = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces";
        private const string SystemProfileKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile";
        private static readonly string[] InterfaceValues = { "TcpAckFrequency", "TCPNoDelay" };

        public static bool IsApplied()
        {
            using (var interfaces = Registry.LocalMachine.OpenSubKey(InterfacesKey))
            {
                // A missing Interfaces key counts as not applied. A key with no subkeys counts as
                // applied, since All over nothing is true.
                return interfaces != null && interfaces.GetSubKeyNames().All(name =>
                {
                    using (var key = interfaces.OpenSubKey(name))
                    {
                        // A missing value, or one not stored as a DWORD, reads as something other
                        // than int and fails the check.
                        return InterfaceValues.All(value => key.GetValue(value) as int? == 1);
                    }
                });
            }
        }

        public static void Apply()
        {
            // CreateSubKey opens the key writable and creates it when it is absent.
            using (var interfaces = Registry.LocalMachine.CreateSubKey(InterfacesKey))
            {
                // Every interface subkey is written, not only the ones in use.
                foreach (var name in interfaces.GetSubKeyNames())
                {
                    using (var key = interfaces.OpenSubKey(name, true))
                    {
                        foreach (var value in InterfaceValues)
                        {
                            key.SetValue(value, 1, RegistryValueKind.DWord);
                        }
                    }
                }
            }
        }

        public static bool IsExtendedApplied()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(SystemProfileKey))
            {
                // 0xffffffff reads back as the DWORD's signed value, -1.
                return key?.GetValue("NetworkThrottlingIndex") as int? == -1 && key.GetValue("SystemResponsiveness") as int? == 0;
            }
        }

        public static void ApplyExtended()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(SystemProfileKey))
            {
                // 0xffffffff is a uint literal, so the unchecked cast keeps its bits as int -1 for
                // the DWORD.
                key.SetValue("NetworkThrottlingIndex", unchecked((int)0xffffffff), RegistryValueKind.DWord);
                key.SetValue("SystemResponsiveness", 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// The machine restarts at once, with no delay and no prompt.
        /// </summary>
        public static void Restart() => Process.Start(new ProcessStartInfo("shutdown", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
    }
}
