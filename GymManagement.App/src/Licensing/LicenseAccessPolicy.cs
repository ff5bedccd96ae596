using System;
using GymManagement.App.Models;

namespace GymManagement.App.Licensing;

/// <summary>
/// What the licence allows: trial limits, the restricted state after expiry, and WhatsApp
/// automation, which needs a paid licence that has not expired.
/// </summary>
public static class LicenseAccessPolicy
{
    public static bool IsTrialActive(LicenseInfo info)
    {
        var isTrialPlan = string.IsNullOrWhiteSpace(info.PlanType) ||
                          string.Equals(info.PlanType.Trim(), "TRIAL", StringComparison.OrdinalIgnoreCase);
        return isTrialPlan && info.TrialEndUtc > DateTime.UtcNow;
    }

    /// <summary>
    /// Reads the stored licence; false when there is none.
    /// </summary>
    public static bool IsTrialActive()
    {
        var license = LicenseStorage.Load();
        return license != null && IsTrialActive(license);
    }

    public static bool IsRestricted(LicenseInfo info)
    {
        var expiry = info.EffectiveExpiryUtc;
        return expiry == default || expiry <= DateTime.UtcNow;
    }

    public static bool CanAccessWhatsApp()
    {
        var license = LicenseStorage.Load();
        return license != null && !IsTrialActive(license) && !IsRestricted(license);
    }

    /// <summary>
    /// Why WhatsApp automation is unavailable; empty when it is available.
    /// </summary>
    public static string GetWhatsAppRestrictionMessage()
    {
        var license = LicenseStorage.Load();
        if (license == null)
            return "No license found. Restart the app with internet to set up your license.";

        if (IsTrialActive(license))
            return "WhatsApp automation is not available during the trial. Buy a plan in Settings > License.";

        if (IsRestricted(license))
            return "Your license has expired. Renew it in Settings > License to use WhatsApp automation.";

        return string.Empty;
    }
}
