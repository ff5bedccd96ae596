/*
 * Asks for the security PIN before a named action. It closes with DialogResult true once the
 * shared SecurityPinService reports protection off or the PIN accepted, or false on cancel. While
 * open, the window listens to the service's StateChanged event and redraws attempt counts, block
 * countdowns and input state on each change. It drops that subscription when closed.
 */
using GymManagement.App.Services;
using GymManagement.App.ViewModels;
using System;
using System.Windows;

namespace GymManagement.App.Views;

public partial class SecurityPinDialogView : Window
{
    private readonly SecurityPinService _pinService = SecurityPinService.Instance;

    public SecurityPinDialogView(string actionName)
    {
        InitializeComponent();
        _pinService.Initialize();
        ActionText.Text = $"Enter your security PIN to continue: {actionName}.";

        Loaded += SecurityPinDialogView_Loaded;
        Closed += SecurityPinDialogView_Closed;
        // The service is a shared instance, so this handler keeps the window referenced until
        // Closed removes it.
        _pinService.StateChanged += PinService_StateChanged;
    }

    private void SecurityPinDialogView_Loaded(object sender, RoutedEventArgs e)
    {
        // Run once shown, since DialogResult can only be set on a window shown as a dialog.
        RefreshUi();
        PinBox.Focus();
    }

    private void SecurityPinDialogView_Closed(object? sender, EventArgs e)
    {
        _pinService.StateChanged -= PinService_StateChanged;
    }

    private void PinService_StateChanged()
    {
        // BeginInvoke queues the refresh on the window's own dispatcher, so controls are touched
        // on the UI thread whichever thread raised the event.
        Dispatcher.BeginInvoke(new Action(RefreshUi));
    }

    private void RefreshUi()
    {
        if (!_pinService.IsProtectionEnabled)
        {
            DialogResult = true;
            Close();
            return;
        }

        if (_pinService.IsUnlocked)
        {
            DialogResult = true;
            Close();
            return;
        }

        var remainingAttempts = _pinService.RemainingAttempts;
        var blockSeconds = _pinService.RemainingBlockSeconds;
        var maxedOut = remainingAttempts == 0;
        // Captured before the controls are re-enabled below, so it records whether input was off
        // in the previous state.
        var inputWasDisabled = !PinBox.IsEnabled;
        // Example: 2 attempts left with a 15 second block disables input and shows Try again in
        // 15s. At 0 attempts, input stays off whatever the block.
        UnlockButton.IsEnabled = blockSeconds == 0 && !maxedOut;
        PinBox.IsEnabled = blockSeconds == 0 && !maxedOut;

        if (maxedOut)
        {
            StatusText.Text = "Maximum incorrect attempts reached. Reset your PIN from Settings.";
        }
        else if (blockSeconds > 0)
        {
            StatusText.Text = $"Too many failed attempts. Try again in {blockSeconds}s.";
        }
        else if (inputWasDisabled)
        {
            // Only a block's countdown text is cleared; a wrong PIN's message stays shown.
            StatusText.Text = string.Empty;
        }

        AttemptsText.Text = $"Remaining attempts: {remainingAttempts} / {SecurityPinService.MaxAttempts}";
    }

    private void UnlockButton_Click(object sender, RoutedEventArgs e)
    {
        var result = _pinService.TryUnlock(PinBox.Password);
        if (result.Success)
        {
            DialogResult = true;
            Close();
            return;
        }

        // The failure message is set before RefreshUi, which overwrites it if this attempt started
        // a block or used the last attempt.
        StatusText.Text = result.Message;
        PinBox.Clear();
        PinBox.Focus();
        RefreshUi();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void ForgotButton_Click(object sender, RoutedEventArgs e)
    {
        if (Application.Current?.MainWindow?.DataContext is MainLayoutViewModel vm)
        {
            vm.ShowSettingsCommand.Execute(null);
        }

        MessageBox.Show(
            "Use Settings -> Security PIN Lock -> Forgot / Reset PIN.\nOwner phone verification is required.",
            "Reset PIN",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }
}
