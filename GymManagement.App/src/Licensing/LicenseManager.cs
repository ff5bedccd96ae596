using System;
using GymManagement.App.Models;

namespace GymManagement.App.Licensing;

public static class LicenseManager
{
    /// <summary>
    /// Refuses a licence with no id, one issued to another installation, or one bound to another
    /// machine. MACHINE_MISMATCH passes here because start-up warns about it and offers a transfer.
    /// </summary>
    public static bool IsTrusted(LicenseInfo info, out string error)
    {
        if (info == null || string.IsNullOrWhiteSpace(info.LicenseId))
        {
            error = "License is missing its license ID.";
            return false;
        }

        if (!string.IsNullOrWhiteSpace(info.InstallId) &&
            !string.Equals(info.InstallId.Trim(), InstallIdStorage.GetOrCreate(), StringComparison.OrdinalIgnoreCase))
        {
            error = "License was issued to another installation.";
            return false;
        }

        if (!string.IsNullOrWhiteSpace(info.MachineId) &&
            !string.Equals(info.MachineId.Trim(), MachineIdGenerator.Generate(), StringComparison.OrdinalIgnoreCase) &&
            info.Status != "MACHINE_MISMATCH")
        {
            error = "License is bound to another machine.";
            return false;
        }

        error = string.Empty;
        return true;
    }
}
