/*
 * Builds each licence notice from a fixed title, text, severity and button labels, and shows it
 * modally through one shared helper. The helper returns true only when the dialog closes with a
 * true result and the primary button was the one pressed.
 */
using System.Windows;
using GymManagement.App.Views;

namespace GymManagement.App.Licensing;

/// <summary>
/// The licence notices, all shown through LicenseNoticeDialogView.
/// </summary>
public static class LicenseNoticeService
{
    public static void ShowTrialStartupNotice(Window? owner)
    {
        // This notice has a single button, so the helper's result is ignored.
        Show(owner,
            "Free Trial",
            "You are using the free trial. The trial allows up to 10 members.\nBuy a plan from Settings > License to keep using the app after the trial.",
            LicenseNoticeSeverity.Info,
            "Got it");
    }

    /// <summary>
    /// True when the user chooses to open Settings.
    /// </summary>
    public static bool ShowRestrictedAccessNotice(Window? owner)
    {
        return Show(owner,
            "License Expired",
            "Your trial or license has expired. Only Dashboard, Settings and Contact Us are available.\nRenew from Settings > License to continue.",
            LicenseNoticeSeverity.Warning,
            "Open Settings",
            "Later");
    }

    /// <summary>
    /// True when the user chooses to open Settings.
    /// </summary>
    public static bool ShowTrialLimitNotice(Window? owner)
    {
        return Show(owner,
            "Trial Limit Reached",
            "The trial allows up to 10 members.\nBuy a plan from Settings > License to add more members.",
            LicenseNoticeSeverity.Warning,
            "Open Settings",
            "Cancel");
    }

    private static bool Show(Window? owner, string title, string message, LicenseNoticeSeverity severity,
        string primaryButtonText, string? secondaryButtonText = null)
    {
        var dialog = new LicenseNoticeDialogView(title, message, severity, primaryButtonText, secondaryButtonText);
        // With a null owner the dialog is shown without one.
        if (owner != null)
            dialog.Owner = owner;

        // Closing the window, pressing the secondary button or a false dialog result all give
        // false, so callers act only on an explicit primary choice.
        return dialog.ShowDialog() == true && dialog.IsPrimaryAction;
    }
}
