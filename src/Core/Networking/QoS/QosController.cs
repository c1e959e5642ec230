using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace EzPing.Core.Networking.QoS
{
    /// <summary>
    /// Sets a QoS policy per application under the policy key that Windows reads them from. Only
    /// policies of this program's prefix are touched; key names compare as the registry does,
    /// ignoring case.
    /// </summary>
    public static class QosController
    {
        private const string PoliciesKey = @"SOFTWARE\Policies\Microsoft\Windows\QoS";
        private const string Prefix = "Traffic ";

        public static void SetQosPolicy(string name, string applicationPath, int dscp)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(PoliciesKey + @"\" + Prefix + name))
            {
                key.SetValue("Version", "1.0");
                key.SetValue("Application Name", Path.GetFileName(applicationPath));
                foreach (var anyValue in new[] { "Protocol", "Local Port", "Local IP", "Local IP Prefix Length", "Remote Port", "Remote IP", "Remote IP Prefix Length" })
                {
                    key.SetValue(anyValue, "*");
                }
                key.SetValue("DSCP Value", dscp.ToString());
                key.SetValue("Throttle Rate", "-1");
            }
        }

        public static void RemoveAllQosPolicy()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(PoliciesKey, true))
            {
                foreach (var name in key?.GetSubKeyNames().Where(x => x.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)) ?? Enumerable.Empty<string>())
                {
                    key.DeleteSubKeyTree(name);
                }
            }
        }

        public static Task RemoveAllQosPolicyAsync() => Task.Run(RemoveAllQosPolicy);
    }
}
