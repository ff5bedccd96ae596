using System.Windows;
using GymManagement.App.Views;

namespace GymManagement.App.Services;

/// <summary>
/// Puts the PIN prompt in front of a protected action.
/// </summary>
public static class SecurityPinGuard
{
    /// <summary>
    /// True when the PIN lock is off or already unlocked; otherwise the answer of the PIN dialog.
    /// </summary>
    public static bool EnsureAccess(string actionName, Window? owner)
    {
        var pinService = SecurityPinService.Instance;
        pinService.Initialize();
        if (!pinService.IsProtectionEnabled || pinService.IsUnlocked)
            return true;

        var dialog = new SecurityPinDialogView(actionName);
        if (owner != null)
            dialog.Owner = owner;

        return dialog.ShowDialog() == true;
    }
}
