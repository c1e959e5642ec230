/*
 * Code-behind for the main window, with handlers for closing and for hyperlink navigation. When
 * the window closes and its DataContext is an AppViewModel, the handler stops the refresh timer
 * and the process observer, then removes all firewall rules and QoS policies. If the DataContext
 * is not an AppViewModel, none of this cleanup runs. A link click starts a process with the link's
 * absolute URI and marks the event as handled.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using EzPing.Core.Networking.Firewall;
using EzPing.Core.Networking.QoS;
using MahApps.Metro.Controls;

namespace Traffic
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            this.InitializeComponent();
        
        }

        private void OnClosed(object sender, System.EventArgs e)
        {
            var mainViewModel = this.DataContext as AppViewModel;
            if (mainViewModel == null)
            {
                return;
            }
            
            mainViewModel.RefreshTimer.Stop();
            mainViewModel.ApplicationModel.ProcessObserver.Stop();
            FirewallController.RemoveAllFirewallRules();
            QosController.RemoveAllQosPolicy();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));

            e.Handled = true;
        }
    }
}
