/*
 * WPF command that signs the user in and then changes network settings. Execute first tries a
 * silent sign-in from a stored file whose text is XORed with the machine name. If that does not
 * sign the user in, it loops a login dialog until sign-in succeeds or the user quits. Once signed
 * in, RunResetAsync applies a tweak stage if one is pending, offering a restart, and removes
 * firewall rules and QoS policies under a progress dialog. Execute then starts the time-limit
 * monitor and the process observer. The view model supplies the dialog coordinator and serves as
 * the context for every dialog.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EzPing.Core.Networking.Firewall;
using EzPing.Core.Networking.QoS;
using Traffic;

public sealed class ResetNetworkCommand : ICommand
{
    private readonly AppViewModel mInstance;
    private readonly IDialogCoordinator mDialogCoordinator;

    public ResetNetworkCommand(AppViewModel inInstance)
    {
        this.mInstance = inInstance;
        // The coordinator is read from the view model once, at construction.
        this.mDialogCoordinator = mInstance.DialogCoordinator;
    }

    #region ICommand

    /// <summary>
    /// Always enabled; the handlers attached below are only asked to requery, and the answer never
    /// changes.
    /// </summary>
    public bool CanExecute(object inParameter) => true;

    /// <summary>
    /// async void because ICommand.Execute returns void; exceptions after the first await surface
    /// on the dispatcher's synchronization context rather than in a caller.
    /// </summary>
    public async void Execute(object inParameter)
    {
        DatabaseManager.Initialize();
        // The silent sign-in's own result is ignored; IsAuthenticated is checked next instead.
        GetCredentialsAndWrite();

        if (!DatabaseManager.IsAuthenticated())
        {
            await ShowCredentialsDialogAsync();
            // The dialog ends signed in, or with the user quitting: the reset runs only once signed in.
            if (!DatabaseManager.IsAuthenticated()) return;
        }
        await RunResetAsync();
        // The monitors start only after the reset has finished and its progress dialog has closed.
        mInstance.TimeLimiterMonitor.Start();
        mInstance.ApplicationModel.ProcessObserver.Start();
    }

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    #endregion ICommand

    private bool IsAdminUser() => GetAdminPermission() == "WIN";
    /// <summary>
    /// XORs each UTF-8 byte with the key character at index (byte value % key length), chosen by
    /// the byte itself rather than by its position, and appends the result as two uppercase hex
    /// digits, so the output is twice the byte count in length. Example: byte 65 with a
    /// 12-character key uses key index 65 % 12 = 5.
    /// </summary>
    private static string EncryptDecrypt(string inValue, string inKey)
    {
        var byteBuffer = Encoding.UTF8.GetBytes(inValue);
        var resultValue = string.Empty;

        foreach (var b in byteBuffer)
        {
            var encryptPart = (byte)(b ^ inKey[b % inKey.Length]);
            resultValue += encryptPart.ToString("X2");
        }
        return resultValue;
    }

    /// <summary>
    /// Returns the MAC text of the first interface that is Up, in the order GetAllNetworkInterfaces
    /// reports them, or null when none is Up; PhysicalAddress.ToString gives hex digits with no
    /// separators.
    /// </summary>
    private static string GetPhysicalAddress()
    {
        var address = NetworkInterface.GetAllNetworkInterfaces()
        .Where(networkItem =>
            networkItem.OperationalStatus == OperationalStatus.Up)
        .Select(networkItem =>
            networkItem.GetPhysicalAddress().ToString())
        .FirstOrDefault();
        return address;
    }

    private static string GetComputerHost() => Environment.MachineName;

    /// <summary>
    /// Machine-bound string: the host name run through EncryptDecrypt with the MAC text as key, so
    /// it changes if the machine name or the first active adapter changes.
    /// </summary>
    private static string GetAdminPermission()
    {
        var physicalAddress = GetPhysicalAddress();
        var host = GetComputerHost();

        var hash = EncryptDecrypt(host, physicalAddress).ToUpper();
        return hash;
    }
    /// <summary>
    /// Reads the stored file, decodes it with the machine name as key, splits it on
    /// ContextMenu.HeaderSeperator and passes the first two parts to Authenticate as username and
    /// password, discarding the outcome and message. A missing or empty file skips sign-in. The
    /// decoded text is expected in the form username, separator, password, as written by
    /// ShowCredentialsDialogAsync.
    /// </summary>
    private void GetCredentialsAndWrite()
    {
        var result = this.GetCredentialsFromFile();

        if (!string.IsNullOrEmpty(result))
        {
            var separator = this.Decrypt(result, Environment.MachineName);
            var rslt = separator.Split(new[] { ContextMenu.HeaderSeperator }, StringSplitOptions.None);
            _ = DatabaseManager.Authenticate(rslt[0], rslt[1], out _);
        }
    }

    /// <summary>
    /// XORs each char with key[i % key length]; applying it twice with the same key returns the
    /// input, so the same method encodes before writing and decodes after reading. Example: with an
    /// 8-character key, the char at index 10 uses key[2].
    /// </summary>
    private string Decrypt(string inValue, string inKey)
    {
        var resultValue = string.Empty;
        for (var i = 0; i < inValue.Length; i++)
        {
            resultValue += ((char)(inValue[i] ^ inKey[i % inKey.Length])).ToString();
        }
        return resultValue;
    }

    /// <summary>
    /// Writing and reading both use the same localized path key; the two must stay in step for a
    /// saved sign-in to be found.
    /// </summary>
    private void WriteCredentialsToFile(string inCredentials) => File.WriteAllText(Localization.Retrieve("b47fa4"), inCredentials);

    /// <summary>
    /// A missing file yields an empty string, which GetCredentialsAndWrite treats as no stored
    /// sign-in.
    /// </summary>
    private string GetCredentialsFromFile() => File.Exists(Localization.Retrieve("b47fa4")) ? File.ReadAllText(Localization.Retrieve("b47fa4")) : string.Empty;

    /// <summary>
    /// Shows a non-cancelable, indeterminate progress dialog, then applies at most one tweak stage:
    /// the primary set if it is not yet applied, otherwise the extended set if that is not applied.
    /// A later run therefore moves on to the next stage. Each applied stage asks whether to
    /// restart. Firewall rules and QoS policies are removed on every run, and the progress dialog
    /// closes last.
    /// </summary>
    public async Task RunResetAsync()
    {
        var progress = await this.mDialogCoordinator.ShowProgressAsync(mInstance, Localization.Retrieve("dda5cd"), Localization.Retrieve("2a3cfe"), isCancelable: false);
        progress.SetIndeterminate();
        // Appends one empty line to the file at that localized path; AppendAllLines creates the
        // file if it is missing.
        File.AppendAllLines(Localization.Retrieve("b2d4ca"), new[] { string.Empty });
        progress.SetMessage(Localization.Retrieve("b32140"));
        if (!NetworkTweaks.IsApplied())
        {
            NetworkTweaks.Apply();
            var result = await this.mDialogCoordinator.ShowMessageAsync(mInstance, string.Empty, Localization.Retrieve("reset_prompt_primary"), MessageDialogStyle.AffirmativeAndNegative);
            if (result == MessageDialogResult.Affirmative)
            {
                // On a negative answer no restart happens, and the method goes on to the removal
                // steps.
                NetworkTweaks.Restart();
            }
        }
        else if (!NetworkTweaks.IsExtendedApplied())
        {
            NetworkTweaks.ApplyExtended();
            var result = await this.mDialogCoordinator.ShowMessageAsync(mInstance, string.Empty, Localization.Retrieve("reset_prompt_extended"), MessageDialogStyle.AffirmativeAndNegative);
            if (result == MessageDialogResult.Affirmative)
            {
                NetworkTweaks.Restart();
            }
        }
        progress.SetMessage(Localization.Retrieve("286169"));
        await FirewallController.RemoveAllFirewallRulesAsync();
        progress.SetMessage(Localization.Retrieve("f5f23f"));
        await QosController.RemoveAllQosPolicyAsync();
        await progress.CloseAsync();
    }

    /// <summary>
    /// Repeats the login dialog until Authenticate returns true or the user chooses to quit. A
    /// dismissed dialog asks whether to quit; the other answer starts a process at a localized
    /// target and shows the login again. A failed sign-in shows the login again with a new message.
    /// On success with Remember checked, the credentials are saved encoded.
    /// </summary>
    private async Task ShowCredentialsDialogAsync()
    {
        var loginDialogSettings = new LoginDialogSettings
        {
            NegativeButtonVisibility = Visibility.Visible,
            RememberCheckBoxVisibility = Visibility.Visible,
            RememberCheckBoxChecked = true,
            EnablePasswordPreview = true,
            PasswordWatermark = Localization.Retrieve("bf630c"),
            UsernameWatermark = Localization.Retrieve("0ecf40"),
        };
        var message = Localization.Retrieve("ffb508");

        while (true)
        {
            var loginResult = await this.mDialogCoordinator.ShowLoginAsync(mInstance, Localization.Retrieve("fff2f5"), message, loginDialogSettings);
            // Invoked when the login dialog was left without data
            if (loginResult == null)
            {
                // Show dialog with custom Affirmative- and NegativeButtonText
                var result = await
                    this.mDialogCoordinator.ShowMessageAsync(mInstance, string.Empty, Localization.Retrieve("6037bb"), MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings { AffirmativeButtonText = Localization.Retrieve("1e7b6d"), NegativeButtonText = Localization.Retrieve("c4b973") });
                // Closes entire application by Invoking shutdown
                if (result == MessageDialogResult.Negative)
                {
                    // The loop exits after shutdown is requested; Execute then finds no sign-in
                    // and returns without resetting.
                    System.Windows.Application.Current.Shutdown();
                    break;
                }
                else Process.Start(Localization.Retrieve("3eca6d"));
            }
            // Saved LoginResult
            else
            {
                // Check Credentials
                var pwState = DatabaseManager.Authenticate(loginResult.Username, loginResult.Password, out var outMessage);
                // Test Password result
                if (!pwState.HasValue || pwState.Value == false)
                {
                    // A null result and a false result choose different messages; the chosen one
                    // replaces the dialog text for the next pass.
                    var invlMessage = pwState.HasValue ? Localization.Retrieve("b1fb35") : Localization.Retrieve("e7b341");
                    message = invlMessage;
                    continue;
                }
                //Write Credentials
                if (loginResult.ShouldRemember)
                {
                    // Decrypt acts as the encoder here; GetCredentialsAndWrite reverses it with
                    // the same machine-name key.
                    var credentials = this.Decrypt($"{loginResult.Username}{ContextMenu.HeaderSeperator}{loginResult.Password}", Environment.MachineName);
                    this.WriteCredentialsToFile(credentials);
                }
                break;
            }
        }
    }
}
