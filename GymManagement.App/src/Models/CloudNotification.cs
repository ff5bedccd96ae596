namespace GymManagement.App.Models;

/// <summary>
/// A notice from the vendor cloud; NoticeType is GENERAL, PRIVACY_POLICY or APP_UPDATE.
/// </summary>
public class CloudNotification
{
    public string Id { get; set; } = string.Empty;
    public string NoticeType { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string PolicyUrl { get; set; } = string.Empty;
    public int Priority { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
