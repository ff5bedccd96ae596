/*
 * Collects a new four-digit PIN. In reset mode it first checks an entered owner phone against the
 * expected one. After DialogResult true, the caller reads NewPin and, in reset mode,
 * EnteredOwnerPhone.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace GymManagement.App.Views;

public partial class SecurityPinSetupDialogView : Window
{
    private static readonly Regex PinRegex = new("^\\d{4}$", RegexOptions.Compiled);
    private readonly bool _requireOwnerPhone;
    private readonly string _expectedOwnerPhone;

    public string NewPin { get; private set; } = string.Empty;
    public string EnteredOwnerPhone { get; private set; } = string.Empty;

    public SecurityPinSetupDialogView(bool requireOwnerPhone, string expectedOwnerPhone)
    {
        InitializeComponent();
        _requireOwnerPhone = requireOwnerPhone;
        _expectedOwnerPhone = NormalizePhone(expectedOwnerPhone);

        if (_requireOwnerPhone)
        {
            Title = "Reset Security PIN";
            TitleText.Text = "Reset Security PIN";
            DescriptionText.Text = "Verify owner phone number, then set a new 4-digit PIN.";
            OwnerPhonePanel.Visibility = Visibility.Visible;
        }
        else
        {
            Title = "Set Security PIN";
            TitleText.Text = "Set Security PIN";
            DescriptionText.Text = "Create a 4-digit PIN for protected actions.";
        }
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        StatusText.Text = string.Empty;

        if (_requireOwnerPhone)
        {
            var ownerPhone = NormalizePhone(OwnerPhoneTextBox.Text);
            // An expected phone that normalizes to empty fails every attempt, so nothing typed can
            // match a blank stored number.
            if (string.IsNullOrWhiteSpace(_expectedOwnerPhone) || !string.Equals(ownerPhone, _expectedOwnerPhone, StringComparison.Ordinal))
            {
                StatusText.Text = "Owner phone verification failed.";
                return;
            }
            // Set as soon as the phone matches, so it stays filled even when the PIN checks below
            // then fail.
            EnteredOwnerPhone = ownerPhone;
        }

        var pin = PinBox.Password ?? string.Empty;
        var confirm = ConfirmPinBox.Password ?? string.Empty;

        // The pattern accepts exactly four digits, so 123 or 12345 fail here before the
        // confirmation is compared.
        if (!PinRegex.IsMatch(pin))
        {
            StatusText.Text = "PIN must be exactly 4 digits.";
            return;
        }

        if (!string.Equals(pin, confirm, StringComparison.Ordinal))
        {
            StatusText.Text = "PIN and confirmation do not match.";
            return;
        }

        NewPin = pin;
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    /// <summary>
    /// Keeps only digits and drops a leading 91 from 12-digit results, so formatted and prefixed
    /// forms compare equal. For example, +91 12345 67890 becomes 911234567890, then 1234567890,
    /// while a 10-digit 9112345678 is left as is.
    /// </summary>
    private static string NormalizePhone(string value)
    {
        var digits = new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
        if (digits.Length == 12 && digits.StartsWith("91", StringComparison.Ordinal))
        {
            digits = digits[2..];
        }
        return digits;
    }
}
