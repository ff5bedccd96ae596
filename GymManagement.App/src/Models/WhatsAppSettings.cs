namespace GymManagement.App.Models;

/// <summary>
/// WhatsApp automation settings as saved by WhatsAppSettingsStore; the API key is held only in
/// encrypted form.
/// </summary>
public class WhatsAppSettings
{
    public bool IsAutomationEnabled { get; set; }

    public string CountryCode { get; set; } = "+91";

    public int SchedulerIntervalMinutes { get; set; } = 60;

    public string EncryptedApiKey { get; set; } = string.Empty;

    public WhatsAppTemplateConfig WelcomeTemplate { get; set; } = new();

    public WhatsAppTemplateConfig Reminder7DaysTemplate { get; set; } = new();

    public WhatsAppTemplateConfig Reminder3DaysTemplate { get; set; } = new();

    public WhatsAppTemplateConfig ExpiryDayTemplate { get; set; } = new();

    public WhatsAppTemplateConfig RenewalSuccessTemplate { get; set; } = new();
}
