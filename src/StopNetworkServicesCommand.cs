/*
 * Always-enabled command that stops the time-limit monitor, the process observer and the BITS
 * controller synchronously, then awaits the removal of all firewall rules and after that all QoS
 * policies. It stops the same monitors that ResetNetworkCommand.Execute starts, reaching them
 * through the shared view model. CanExecuteChanged is routed to CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;
using EzPing.Core.Networking.Firewall;
using EzPing.Core.Networking.QoS;
using EzPing.Core.Networking.Services;
using Traffic;

public sealed class StopNetworkServicesCommand : ICommand
{
    private readonly AppViewModel _instance;

    public StopNetworkServicesCommand(AppViewModel inInstance) => _instance = inInstance;

    #region ICommand

    public bool CanExecute(object inParameter) => true;

    public async void Execute(object inParameter)
    {
        _instance.TimeLimiterMonitor.Stop();
        _instance.ApplicationModel.ProcessObserver.Stop();
        BitsController.Stop();

        // Firewall removal finishes before QoS removal begins, because each call is awaited in
        // turn.
        await FirewallController.RemoveAllFirewallRulesAsync();

        await QosController.RemoveAllQosPolicyAsync();
    }

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    #endregion ICommand
}
