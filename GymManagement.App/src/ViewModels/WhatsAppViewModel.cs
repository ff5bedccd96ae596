/*
 * Backs the WhatsApp settings screen: it loads the saved automation settings into bindable
 * properties, writes them back in normalized form, and lets the user run the reminder sweep or
 * send one test message. Each of the five message events has an enabled flag, a template name and
 * a language code, and these map one-to-one to a WhatsAppTemplateConfig in the saved model.
 * LoadSettings runs once from the constructor and again on Reload; saving hands the model and the
 * plain API key to the settings store, then starts the automation service. Run and test check the
 * license policy first, and every outcome is reported through StatusMessage.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GymManagement.App.Commands;
using GymManagement.App.Licensing;
using GymManagement.App.Models;
using GymManagement.App.Services;

namespace GymManagement.App.ViewModels
{
    public class WhatsAppViewModel : BaseViewModel
    {
        /// <summary>
        /// This view model creates its own store, while the notification and automation services
        /// are shared singleton instances.
        /// </summary>
        private readonly WhatsAppSettingsStore _settingsStore = new WhatsAppSettingsStore();
        private readonly WhatsAppNotificationService _notificationService = WhatsAppNotificationService.Instance;

        private bool _isAutomationEnabled;
        private string _apiKey = string.Empty;
        /// <summary>
        /// These initial values show only until LoadSettings, called by the constructor, replaces
        /// them with stored ones.
        /// </summary>
        private string _countryCode = "+91";
        /// <summary>
        /// Minutes between automatic sweeps; a loaded value of zero or less becomes 60, and saving
        /// clamps the value to 5 through 720.
        /// </summary>
        private int _schedulerIntervalMinutes = 60;
        private string _statusMessage = string.Empty;

        private string _testPhoneNumber = string.Empty;
        /// <summary>
        /// Must be one of the TestEventOptions strings, because ParseEventType maps it to the event
        /// that the test sends.
        /// </summary>
        private string _selectedTestEvent = "Welcome";

        private bool _welcomeEnabled = true;
        private string _welcomeTemplateName = string.Empty;
        private string _welcomeLanguageCode = "en";

        private bool _reminder7Enabled = true;
        private string _reminder7TemplateName = string.Empty;
        private string _reminder7LanguageCode = "en";

        private bool _reminder3Enabled = true;
        private string _reminder3TemplateName = string.Empty;
        private string _reminder3LanguageCode = "en";

        private bool _expiryDayEnabled = true;
        private string _expiryDayTemplateName = string.Empty;
        private string _expiryDayLanguageCode = "en";

        private bool _renewalSuccessEnabled = true;
        private string _renewalSuccessTemplateName = string.Empty;
        private string _renewalSuccessLanguageCode = "en";

        public bool IsAutomationEnabled
        {
            get => _isAutomationEnabled;
            set => SetProperty(ref _isAutomationEnabled, value);
        }

        /// <summary>
        /// Held here in plain text after the store decrypts it, and passed back in plain text to
        /// the store on save.
        /// </summary>
        public string ApiKey
        {
            get => _apiKey;
            set => SetProperty(ref _apiKey, value);
        }

        public string CountryCode
        {
            get => _countryCode;
            set => SetProperty(ref _countryCode, value);
        }

        /// <summary>
        /// The clamp applied on save is not written back here, so entering 2 saves 5 while the
        /// field still shows 2 until Reload.
        /// </summary>
        public int SchedulerIntervalMinutes
        {
            get => _schedulerIntervalMinutes;
            set => SetProperty(ref _schedulerIntervalMinutes, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public string TestPhoneNumber
        {
            get => _testPhoneNumber;
            set => SetProperty(ref _testPhoneNumber, value);
        }

        public string SelectedTestEvent
        {
            get => _selectedTestEvent;
            set => SetProperty(ref _selectedTestEvent, value);
        }

        public bool WelcomeEnabled
        {
            get => _welcomeEnabled;
            set => SetProperty(ref _welcomeEnabled, value);
        }

        public string WelcomeTemplateName
        {
            get => _welcomeTemplateName;
            set => SetProperty(ref _welcomeTemplateName, value);
        }

        public string WelcomeLanguageCode
        {
            get => _welcomeLanguageCode;
            set => SetProperty(ref _welcomeLanguageCode, value);
        }

        public bool Reminder7Enabled
        {
            get => _reminder7Enabled;
            set => SetProperty(ref _reminder7Enabled, value);
        }

        public string Reminder7TemplateName
        {
            get => _reminder7TemplateName;
            set => SetProperty(ref _reminder7TemplateName, value);
        }

        public string Reminder7LanguageCode
        {
            get => _reminder7LanguageCode;
            set => SetProperty(ref _reminder7LanguageCode, value);
        }

        public bool Reminder3Enabled
        {
            get => _reminder3Enabled;
            set => SetProperty(ref _reminder3Enabled, value);
        }

        public string Reminder3TemplateName
        {
            get => _reminder3TemplateName;
            set => SetProperty(ref _reminder3TemplateName, value);
        }

        public string Reminder3LanguageCode
        {
            get => _reminder3LanguageCode;
            set => SetProperty(ref _reminder3LanguageCode, value);
        }

        public bool ExpiryDayEnabled
        {
            get => _expiryDayEnabled;
            set => SetProperty(ref _expiryDayEnabled, value);
        }

        public string ExpiryDayTemplateName
        {
            get => _expiryDayTemplateName;
            set => SetProperty(ref _expiryDayTemplateName, value);
        }

        public string ExpiryDayLanguageCode
        {
            get => _expiryDayLanguageCode;
            set => SetProperty(ref _expiryDayLanguageCode, value);
        }

        public bool RenewalSuccessEnabled
        {
            get => _renewalSuccessEnabled;
            set => SetProperty(ref _renewalSuccessEnabled, value);
        }

        public string RenewalSuccessTemplateName
        {
            get => _renewalSuccessTemplateName;
            set => SetProperty(ref _renewalSuccessTemplateName, value);
        }

        public string RenewalSuccessLanguageCode
        {
            get => _renewalSuccessLanguageCode;
            set => SetProperty(ref _renewalSuccessLanguageCode, value);
        }

        /// <summary>
        /// Asked of the license policy on every read; the answer is not cached.
        /// </summary>
        public bool CanUseWhatsApp => LicenseAccessPolicy.CanAccessWhatsApp();

        /// <summary>
        /// Shown in StatusMessage when a run or test is refused, and after loading when access is
        /// denied.
        /// </summary>
        public string AccessMessage
        {
            get
            {
                if (!CanUseWhatsApp)
                {
                    return LicenseAccessPolicy.GetWhatsAppRestrictionMessage();
                }

                return "Your license can use WhatsApp automation.";
            }
        }

        /// <summary>
        /// Each entry must match a case in ParseEventType, because an unmatched string makes the
        /// test send the Welcome event.
        /// </summary>
        public ObservableCollection<string> TestEventOptions { get; } = new ObservableCollection<string>
        {
            "Welcome",
            "Reminder7Days",
            "Reminder3Days",
            "ExpiryDay",
            "RenewalSuccess"
        };

        public RelayCommand SaveSettingsCommand { get; }
        public RelayCommand RunNowCommand { get; }
        public RelayCommand TestSendCommand { get; }
        public RelayCommand ReloadCommand { get; }

        /// <summary>
        /// The commands are assigned before LoadSettings runs, so both the commands and the loaded
        /// values are in place once construction ends.
        /// </summary>
        public WhatsAppViewModel()
        {
            SaveSettingsCommand = new RelayCommand(_ => SaveSettings());
            RunNowCommand = new RelayCommand(async _ => await RunNowAsync());
            TestSendCommand = new RelayCommand(async _ => await TestSendAsync());
            ReloadCommand = new RelayCommand(_ => LoadSettings());

            LoadSettings();
        }

        /// <summary>
        /// Copies each saved value into its property, and each setter raises its own change
        /// notification. Country code and interval fall back to +91 and 60 when blank or not
        /// positive, and template names and language codes are copied as stored. The status line
        /// ends up showing either the loaded message or the license restriction.
        /// </summary>
        private void LoadSettings()
        {
            var saved = _settingsStore.Load();
            IsAutomationEnabled = saved.IsAutomationEnabled;
            // The store turns the saved key back into plain text so it can be edited.
            ApiKey = _settingsStore.DecryptApiKeyOrEmpty(saved);
            CountryCode = string.IsNullOrWhiteSpace(saved.CountryCode) ? "+91" : saved.CountryCode;
            SchedulerIntervalMinutes = saved.SchedulerIntervalMinutes <= 0 ? 60 : saved.SchedulerIntervalMinutes;

            WelcomeEnabled = saved.WelcomeTemplate.IsEnabled;
            WelcomeTemplateName = saved.WelcomeTemplate.TemplateName;
            WelcomeLanguageCode = saved.WelcomeTemplate.LanguageCode;

            Reminder7Enabled = saved.Reminder7DaysTemplate.IsEnabled;
            Reminder7TemplateName = saved.Reminder7DaysTemplate.TemplateName;
            Reminder7LanguageCode = saved.Reminder7DaysTemplate.LanguageCode;

            Reminder3Enabled = saved.Reminder3DaysTemplate.IsEnabled;
            Reminder3TemplateName = saved.Reminder3DaysTemplate.TemplateName;
            Reminder3LanguageCode = saved.Reminder3DaysTemplate.LanguageCode;

            ExpiryDayEnabled = saved.ExpiryDayTemplate.IsEnabled;
            ExpiryDayTemplateName = saved.ExpiryDayTemplate.TemplateName;
            ExpiryDayLanguageCode = saved.ExpiryDayTemplate.LanguageCode;

            RenewalSuccessEnabled = saved.RenewalSuccessTemplate.IsEnabled;
            RenewalSuccessTemplateName = saved.RenewalSuccessTemplate.TemplateName;
            RenewalSuccessLanguageCode = saved.RenewalSuccessTemplate.LanguageCode;

            StatusMessage = CanUseWhatsApp
                ? "WhatsApp settings loaded."
                : AccessMessage;
        }

        /// <summary>
        /// Builds a new settings model from the properties. The interval is clamped to 5–720
        /// minutes, template names are trimmed with null becoming empty, and language codes are
        /// normalized. The country code is saved as typed.
        /// </summary>
        private void SaveSettings()
        {
            var model = new WhatsAppSettings
            {
                IsAutomationEnabled = IsAutomationEnabled,
                CountryCode = CountryCode,
                SchedulerIntervalMinutes = Math.Clamp(SchedulerIntervalMinutes, 5, 720),
                WelcomeTemplate = new WhatsAppTemplateConfig
                {
                    IsEnabled = WelcomeEnabled,
                    TemplateName = WelcomeTemplateName?.Trim() ?? string.Empty,
                    LanguageCode = NormalizeLanguage(WelcomeLanguageCode)
                },
                Reminder7DaysTemplate = new WhatsAppTemplateConfig
                {
                    IsEnabled = Reminder7Enabled,
                    TemplateName = Reminder7TemplateName?.Trim() ?? string.Empty,
                    LanguageCode = NormalizeLanguage(Reminder7LanguageCode)
                },
                Reminder3DaysTemplate = new WhatsAppTemplateConfig
                {
                    IsEnabled = Reminder3Enabled,
                    TemplateName = Reminder3TemplateName?.Trim() ?? string.Empty,
                    LanguageCode = NormalizeLanguage(Reminder3LanguageCode)
                },
                ExpiryDayTemplate = new WhatsAppTemplateConfig
                {
                    IsEnabled = ExpiryDayEnabled,
                    TemplateName = ExpiryDayTemplateName?.Trim() ?? string.Empty,
                    LanguageCode = NormalizeLanguage(ExpiryDayLanguageCode)
                },
                RenewalSuccessTemplate = new WhatsAppTemplateConfig
                {
                    IsEnabled = RenewalSuccessEnabled,
                    TemplateName = RenewalSuccessTemplateName?.Trim() ?? string.Empty,
                    LanguageCode = NormalizeLanguage(RenewalSuccessLanguageCode)
                }
            };

            // Start is called after every save, whatever IsAutomationEnabled is set to.
            _settingsStore.Save(model, ApiKey);
            WhatsAppAutomationService.Instance.Start();
            StatusMessage = "WhatsApp settings saved.";
        }

        /// <summary>
        /// Waits for a full sweep by the shared automation service; the completion message is set
        /// whatever the sweep did, because the sweep returns no result here.
        /// </summary>
        private async Task RunNowAsync()
        {
            if (!CanUseWhatsApp)
            {
                StatusMessage = AccessMessage;
                return;
            }

            await WhatsAppAutomationService.Instance.RunNowAsync();
            StatusMessage = "Reminder sweep completed.";
        }

        /// <summary>
        /// Sends the selected event's template to the typed number through the shared notification
        /// service, once the license and a non-blank number have been checked. On failure the
        /// service's message is shown.
        /// </summary>
        private async Task TestSendAsync()
        {
            if (!CanUseWhatsApp)
            {
                StatusMessage = AccessMessage;
                return;
            }

            if (string.IsNullOrWhiteSpace(TestPhoneNumber))
            {
                StatusMessage = "Enter a phone number for test send.";
                return;
            }

            var type = ParseEventType(SelectedTestEvent);
            var result = await _notificationService.SendTestAsync(TestPhoneNumber, type);
            StatusMessage = result.Success
                ? "Test message sent."
                : $"Test send failed: {result.Message}";
        }

        /// <summary>
        /// Example: " EN " becomes "en", and null, empty or spaces also become "en".
        /// </summary>
        private static string NormalizeLanguage(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? "en" : value.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Any text that is not listed, including null, maps to Welcome.
        /// </summary>
        private static WhatsAppMessageEventType ParseEventType(string text)
        {
            return text switch
            {
                "Reminder7Days" => WhatsAppMessageEventType.Reminder7Days,
                "Reminder3Days" => WhatsAppMessageEventType.Reminder3Days,
                "ExpiryDay" => WhatsAppMessageEventType.ExpiryDay,
                "RenewalSuccess" => WhatsAppMessageEventType.RenewalSuccess,
                _ => WhatsAppMessageEventType.Welcome
            };
        }
    }
}
