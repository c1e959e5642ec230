using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace EzPing.Core.Networking.Firewall
{
    public enum FirewallDirection
    {
        Out
    }

    public enum FirewallAction
    {
        Block
    }

    public sealed class FirewallRule
    {
        public FirewallRule(string name, string applicationPath)
        {
            Name = name;
            ApplicationPath = applicationPath;
        }

        public string Name { get; }

        public string ApplicationPath { get; }

        public FirewallDirection Direction { get; set; }

        public FirewallAction Action { get; set; }
    }

    /// <summary>
    /// Adds Windows Firewall rules through netsh and remembers their names, so that all of them can be
    /// removed again.
    /// </summary>
    public static class FirewallController
    {
        /// <summary>
        /// Only names added by this process are here, so RemoveAllFirewallRules deletes only those.
        /// </summary>
        private static readonly HashSet<string> Rules = new HashSet<string>();

        /// <summary>
        /// Each rule name is added once; a rule of a name already added is left alone.
        /// </summary>
        public static void AddFirewallRule(FirewallRule rule)
        {
            lock (Rules)
            {
                // The name is recorded before netsh runs, so concurrent calls with one name start
                // only one netsh.
                if (!Rules.Add(rule.Name))
                {
                    return;
                }
            }

            // The enum names, lowercased, are netsh's keywords: Out becomes "out", Block becomes
            // "block".
            var direction = rule.Direction.ToString().ToLowerInvariant();
            var action = rule.Action.ToString().ToLowerInvariant();
            Netsh($"advfirewall firewall add rule name=\"{rule.Name}\" dir={direction} action={action} program=\"{rule.ApplicationPath}\" enable=yes");
        }

        public static void RemoveAllFirewallRules()
        {
            string[] names;
            lock (Rules)
            {
                // The names are copied and the set is cleared under the lock, so the slow netsh
                // calls run outside it.
                names = Rules.ToArray();
                Rules.Clear();
            }

            foreach (var name in names)
            {
                // netsh deletes every rule that has this name.
                Netsh($"advfirewall firewall delete rule name=\"{name}\"");
            }
        }

        /// <summary>
        /// The removal runs on the thread pool, so the caller isn't held by the netsh calls.
        /// </summary>
        public static Task RemoveAllFirewallRulesAsync() => Task.Run(RemoveAllFirewallRules);

        private static void Netsh(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                // Each call blocks until netsh has exited, so rules are added and removed one
                // after another.
                process.WaitForExit();
            }
        }
    }
}
