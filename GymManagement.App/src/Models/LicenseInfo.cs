namespace GymManagement.App.Models;

/// <summary>
/// The licence as the vendor cloud issues it, also cached in license.json.
/// </summary>
public class LicenseInfo
{
    public string LicenseId { get; set; } = string.Empty;
    public string InstallId { get; set; } = string.Empty;
    public string MachineId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Blank or TRIAL on a trial; paid plans look like BASIC_1M or PREMIUM_12M.
    /// </summary>
    public string PlanType { get; set; } = string.Empty;
    public bool IsProfileComplete { get; set; }

    public string? GymName { get; set; }
    public string? OwnerName { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Email { get; set; }
    public string? GymAddress { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? PinCode { get; set; }
    public string? Gstin { get; set; }

    public DateTime TrialStartUtc { get; set; }
    public DateTime TrialEndUtc { get; set; }
    public DateTime? PaidEndUtc { get; set; }

    /// <summary>
    /// The paid end when there is one, else the trial end.
    /// </summary>
    public DateTime EffectiveExpiryUtc => PaidEndUtc ?? TrialEndUtc;
}
