using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using GymManagement.App.Licensing;
using GymManagement.App.Models;
using GymManagement.Core.Models;
using GymManagement.Data.Services;

namespace GymManagement.App.Services
{
    /// <summary>
    /// Sends the member WhatsApp messages through Interakt with the stored settings: the timed
    /// expiry reminders, welcome, renewal and test sends. Each message carries the member's name
    /// and expiry date as its body values.
    /// </summary>
    public sealed class WhatsAppNotificationService
    {
        public static WhatsAppNotificationService Instance { get; } = new WhatsAppNotificationService();

        private readonly WhatsAppSettingsStore _settingsStore = new WhatsAppSettingsStore();
        private readonly InteraktWhatsAppClient _client = new InteraktWhatsAppClient();
        private readonly string _sentLogPath = Path.Combine(AppPaths.BaseFolder, "whatsapp.sent-log.json");

        private WhatsAppNotificationService()
        {
        }

        /// <summary>
        /// Only when automation is on and the licence allows WhatsApp: members with 7, 3 or 0 days
        /// left get that reminder once per member, event and expiry date. Only successful sends
        /// are logged, so a failed one is tried again on the next sweep.
        /// </summary>
        public async Task RunReminderSweepAsync()
        {
            var settings = _settingsStore.Load();
            if (!settings.IsAutomationEnabled || !LicenseAccessPolicy.CanAccessWhatsApp())
                return;

            var sentLog = LoadSentLog();
            foreach (var member in new MemberService().GetAll())
            {
                WhatsAppMessageEventType? eventType = member.RemainingDays switch
                {
                    7 => WhatsAppMessageEventType.Reminder7Days,
                    3 => WhatsAppMessageEventType.Reminder3Days,
                    0 => WhatsAppMessageEventType.ExpiryDay,
                    _ => null
                };

                if (eventType == null)
                    continue;

                var logKey = $"{member.Id}|{eventType}|{member.ExpiryDate:yyyy-MM-dd}";
                if (sentLog.Contains(logKey))
                    continue;

                var result = await SendAsync(settings, member.Phone, eventType.Value, member.Name, member.ExpiryDate);
                if (result.Success)
                {
                    sentLog.Add(logKey);
                    SaveSentLog(sentLog);
                }
            }
        }

        /// <summary>
        /// Sends the event's template to the given number with sample body values.
        /// </summary>
        public async Task<InteraktSendResult> SendTestAsync(string phone, WhatsAppMessageEventType eventType)
        {
            if (!LicenseAccessPolicy.CanAccessWhatsApp())
                return Fail(LicenseAccessPolicy.GetWhatsAppRestrictionMessage());

            return await SendAsync(_settingsStore.Load(), phone, eventType, "Test Member", DateTime.Today);
        }

        public Task SendRenewalSuccessAsync(Member member)
        {
            return SendToMemberAsync(member, WhatsAppMessageEventType.RenewalSuccess);
        }

        public Task SendWelcomeAsync(Member member)
        {
            return SendToMemberAsync(member, WhatsAppMessageEventType.Welcome);
        }

        /// <summary>
        /// Callers do not await these sends, so nothing here throws; a failure is dropped.
        /// </summary>
        private async Task SendToMemberAsync(Member member, WhatsAppMessageEventType eventType)
        {
            try
            {
                if (!LicenseAccessPolicy.CanAccessWhatsApp())
                    return;

                await SendAsync(_settingsStore.Load(), member.Phone, eventType, member.Name, member.ExpiryDate);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A disabled or blank template fails without a send; network errors become a failed
        /// result instead of an exception.
        /// </summary>
        private async Task<InteraktSendResult> SendAsync(
            WhatsAppSettings settings,
            string phone,
            WhatsAppMessageEventType eventType,
            string memberName,
            DateTime expiryDate)
        {
            var template = GetTemplate(settings, eventType);
            if (!template.IsEnabled)
                return Fail($"The {eventType} template is disabled.");

            if (string.IsNullOrWhiteSpace(template.TemplateName))
                return Fail($"The {eventType} template has no name.");

            var message = new InteraktTemplateMessage
            {
                CountryCode = settings.CountryCode,
                PhoneNumber = phone.Trim(),
                CallbackData = eventType.ToString(),
                TemplateName = template.TemplateName,
                LanguageCode = template.LanguageCode,
                BodyValues = new List<string> { memberName, expiryDate.ToString("dd MMM yyyy") }
            };

            try
            {
                return await _client.SendTemplateAsync(_settingsStore.DecryptApiKeyOrEmpty(settings), message);
            }
            catch (Exception ex)
            {
                return Fail($"WhatsApp send failed: {ex.Message}");
            }
        }

        private static WhatsAppTemplateConfig GetTemplate(WhatsAppSettings settings, WhatsAppMessageEventType eventType)
        {
            return eventType switch
            {
                WhatsAppMessageEventType.Reminder7Days => settings.Reminder7DaysTemplate,
                WhatsAppMessageEventType.Reminder3Days => settings.Reminder3DaysTemplate,
                WhatsAppMessageEventType.ExpiryDay => settings.ExpiryDayTemplate,
                WhatsAppMessageEventType.RenewalSuccess => settings.RenewalSuccessTemplate,
                _ => settings.WelcomeTemplate
            };
        }

        private static InteraktSendResult Fail(string message)
        {
            return new InteraktSendResult { Success = false, Message = message };
        }

        private HashSet<string> LoadSentLog()
        {
            try
            {
                if (!File.Exists(_sentLogPath))
                    return new HashSet<string>();

                return JsonSerializer.Deserialize<HashSet<string>>(File.ReadAllText(_sentLogPath)) ?? new HashSet<string>();
            }
            catch
            {
                return new HashSet<string>();
            }
        }

        private void SaveSentLog(HashSet<string> sentLog)
        {
            File.WriteAllText(_sentLogPath, JsonSerializer.Serialize(sentLog));
        }
    }
}
