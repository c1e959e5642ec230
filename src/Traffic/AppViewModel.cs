using System;
using System.Windows.Threading;
using EzPing.Core.Networking.QoS;
using MahApps.Metro.Controls.Dialogs;

namespace Traffic
{
    public sealed class AppViewModel
    {
        /// <summary>
        /// The dispatcher of the constructing thread is captured, so this must be built on the UI
        /// thread.
        /// </summary>
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// DispatcherTimer ticks run on that dispatcher.
        /// </summary>
        private readonly DispatcherTimer m_refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// The monitor is created stopped, and nothing here starts it.
        /// </summary>
        private readonly DispatcherTimer m_timeLimiterMonitor = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        private readonly SettingsModel m_settingsModel;
        private readonly ApplicationList m_applicationModel;
        private readonly IDialogCoordinator m_dialogCoordinator = new DialogCoordinator();
        private readonly ResetNetworkCommand m_resetNetworkCommand;
        private readonly StopNetworkServicesCommand m_stopNetworkServicesCommand;

        public AppViewModel()
        {
            // Ticks wait in the dispatcher's queue, so starting the timer before ApplicationList
            // subscribes loses none while this constructor runs.
            m_refreshTimer.Start();
            // SettingsModel is built before ApplicationList, because setting an item's Priority
            // goes through SettingsModel.
            m_settingsModel = new SettingsModel(this);
            // A reset clears every QoS policy, so the monitor that the reset starts sets the chosen
            // priorities again.
            m_timeLimiterMonitor.Tick += (sender, e) => m_settingsModel.RefreshSpeeds();
            m_applicationModel = new ApplicationList(this);
            m_resetNetworkCommand = new ResetNetworkCommand(this);
            m_stopNetworkServicesCommand = new StopNetworkServicesCommand(this);
        }

        public Dispatcher Dispatcher => m_dispatcher;

        public DispatcherTimer RefreshTimer => m_refreshTimer;

        public DispatcherTimer TimeLimiterMonitor => m_timeLimiterMonitor;

        public SettingsModel SettingsModel => m_settingsModel;

        public ApplicationList ApplicationModel => m_applicationModel;

        public IDialogCoordinator DialogCoordinator => m_dialogCoordinator;

        public ResetNetworkCommand ResetNetworkCommand => m_resetNetworkCommand;

        public StopNetworkServicesCommand StopNetworkServicesCommand => m_stopNetworkServicesCommand;
    }

    public sealed class SettingsModel
    {
        private readonly AppViewModel m_mainViewModel;

        public SettingsModel(AppViewModel mainViewModel)
        {
            m_mainViewModel = mainViewModel;
        }

        /// <summary>
        /// While set, each program that opens gets an outbound block rule.
        /// </summary>
        public bool RankedModeActive { get; set; }

        /// <summary>
        /// Sets the QoS policy of every application whose priority isn't Normal or has changed, and
        /// marks that priority applied.
        /// </summary>
        public void RefreshSpeeds()
        {
            foreach (var application in m_mainViewModel.ApplicationModel.Applications)
            {
                // An item set back to Normal still counts as changed, so it gets a policy with
                // DSCP 0 rather than having its policy removed.
                if (application.Priority == PriorityLevel.Normal && !application.PriorityChanged)
                {
                    continue;
                }

                // 46 is Expedited Forwarding and 8 is Class Selector 1. Example: High gives 46,
                // Low gives 8, Normal gives 0.
                var dscp = application.Priority == PriorityLevel.High ? 46 : application.Priority == PriorityLevel.Low ? 8 : 0;
                QosController.SetQosPolicy(application.Name, application.Location, dscp);
                // This clears PriorityChanged. High and Low items are still rewritten on every
                // call.
                application.PriorityActive = application.Priority;
            }
        }
    }
}
