namespace GymManagement.App.Models;

/// <summary>
/// One Interakt template for a message event; a disabled or blank template is never sent.
/// </summary>
public class WhatsAppTemplateConfig
{
    public bool IsEnabled { get; set; } = true;

    public string TemplateName { get; set; } = string.Empty;

    public string LanguageCode { get; set; } = "en";
}
