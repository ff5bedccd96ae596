namespace GymManagement.App.Models;

/// <summary>
/// The business profile sent to the cloud from onboarding; Gstin is null when not included.
/// </summary>
public class CompleteProfileRequest
{
    public string LicenseId { get; set; } = string.Empty;
    public string MachineIdHash { get; set; } = string.Empty;
    public string GymName { get; set; } = string.Empty;
    public string OwnerName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string GymAddress { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string PinCode { get; set; } = string.Empty;
    public string? Gstin { get; set; }
    public bool AcceptTos { get; set; }
    public bool AcceptPrivacy { get; set; }
}
