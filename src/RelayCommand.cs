/*
 * ICommand whose behaviour comes from two replaceable delegates: CanExecute asks the predicate and
 * Execute runs the action. Either delegate may be null, or set after construction through its
 * property. Requery notifications are not raised here; they go through WPF's
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

public sealed class RelayCommand : ICommand
{
    #region private Fields

    private Func<object, bool> mCanExecute;
    private Action<object> mExecute;

    #endregion private Fields

    #region Constructors

    public RelayCommand(Func<object, bool> inCanExecute = null, Action<object> inExecute = null)
    {
        CanExecuteCallback = inCanExecute;
        ExecuteCallback = inExecute;
    }
    #endregion Constructors

    #region Properties

    public Func<object, bool> CanExecuteCallback
    {
        get => this.mCanExecute;
        set => this.mCanExecute = value;
    }

    public Action<object> ExecuteCallback
    {
        get => this.mExecute;
        set => this.mExecute = value;
    }

    public event EventHandler CanExecuteChanged
    {
        add
        {
            CommandManager.RequerySuggested += value;
        }

        remove
        {
            CommandManager.RequerySuggested -= value;
        }
    }
    #endregion Properties

    #region interface Methods

    /// <summary>
    /// A null predicate means the command is always executable; the delegate is copied to a local
    /// first, so a concurrent set to null cannot land between the check and the call.
    /// </summary>
    public bool CanExecute(object inParameter)
    {
        var localExecute = CanExecuteCallback;
        return localExecute == null || localExecute(inParameter);
    }

    /// <summary>
    /// With no action set, executing does nothing.
    /// </summary>
    public void Execute(object inParameter) => ExecuteCallback?.Invoke(inParameter);

    #endregion interface Methods
}
