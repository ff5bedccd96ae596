namespace GymManagement.App.Models;

/// <summary>
/// Stored PIN lock settings. The PIN itself is never kept: only a salted PBKDF2 hash.
/// </summary>
public class SecurityPinSettings
{
    public bool IsEnabled { get; set; }
    public int TimeoutMinutes { get; set; } = 10;
    public string PinHash { get; set; } = string.Empty;
    public string PinSalt { get; set; } = string.Empty;
    /// <summary>
    /// Wrong PINs since the last unlock or reset; kept on disk so a restart gives no new tries.
    /// </summary>
    public int FailedAttempts { get; set; }
}
