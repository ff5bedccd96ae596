/*
 * Tests WhatsApp reminders and sends end to end against a local message server, with the license
 * and settings saved to the shared files before each call. The constructor points the service at
 * that server through GYM_INTERAKT_ENDPOINT, and Dispose clears the variable. The database is not
 * reset here, so members from earlier tests remain and each test keeps to its own phone prefix.
 * Settings go through WhatsAppSettingsStore, which stores the API key encrypted.
 */
using GymManagement.App.Licensing;
using GymManagement.App.Models;
using GymManagement.App.Services;
using GymManagement.Data.Context;
using GymManagement.Data.Seed;
using GymManagement.Data.Services;
using InteraktStandIn;
using Xunit;
using CoreMember = GymManagement.Core.Models.Member;
using CorePlan = GymManagement.Core.Models.Plan;

namespace GymManagement.Tests;

/// <summary>
/// Each test gets its own Interakt stand-in on 127.0.0.1, with GYM_INTERAKT_ENDPOINT pointed at it.
/// </summary>
public sealed class WhatsAppTests : IDisposable
{
    private readonly StandInServer _interakt = StandInServer.Start();

    public WhatsAppTests()
    {
        Environment.SetEnvironmentVariable("GYM_INTERAKT_ENDPOINT", _interakt.Endpoint);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GYM_INTERAKT_ENDPOINT", null);
        _interakt.Dispose();
    }

    private static void SaveLicense(bool paid)
    {
        // Paid means the trial ended 5 days ago and paid access runs 300 more days. Trial means
        // the trial ends in 5 days and there is no paid end.
        LicenseStorage.Save(new LicenseInfo
        {
            LicenseId = "LIC-WA",
            Status = "ACTIVE",
            PlanType = paid ? "BASIC_12M" : "TRIAL",
            TrialStartUtc = DateTime.UtcNow.AddDays(-20),
            TrialEndUtc = paid ? DateTime.UtcNow.AddDays(-5) : DateTime.UtcNow.AddDays(5),
            PaidEndUtc = paid ? DateTime.UtcNow.AddDays(300) : null
        });
    }

    /// <summary>
    /// Automation on, every template named after its event, and a key.
    /// </summary>
    private static WhatsAppSettings SaveSettings(Action<WhatsAppSettings>? change = null)
    {
        var settings = new WhatsAppSettings
        {
            IsAutomationEnabled = true,
            WelcomeTemplate = new WhatsAppTemplateConfig { TemplateName = "welcome" },
            Reminder7DaysTemplate = new WhatsAppTemplateConfig { TemplateName = "reminder_7" },
            Reminder3DaysTemplate = new WhatsAppTemplateConfig { TemplateName = "reminder_3" },
            ExpiryDayTemplate = new WhatsAppTemplateConfig { TemplateName = "expiry_day" },
            RenewalSuccessTemplate = new WhatsAppTemplateConfig { TemplateName = "renewed" }
        };
        // Changes are applied before the save, so each test stores exactly the settings it needs.
        change?.Invoke(settings);
        new WhatsAppSettingsStore().Save(settings, "interakt-secret-key");
        return settings;
    }

    /// <summary>
    /// Adds one member per days-left value, with phones made from the prefix and the days.
    /// </summary>
    private static void AddMembers(string phonePrefix, params int[] daysLeft)
    {
        // Only makes sure the schema exists, leaving other tests' rows in place.
        using (var context = new GymDbContext())
            DbInitializer.InitializeSchema(context);

        var plans = new PlanService();
        // The plan name carries the prefix so Single finds just this call's plan in a database
        // shared with earlier tests.
        plans.Add(new CorePlan { Name = "WA " + phonePrefix, DurationInDays = 30, Price = 900 });
        var planId = plans.GetAll().Single(p => p.Name == "WA " + phonePrefix).Id;

        var members = new MemberService();
        foreach (var days in daysLeft)
        {
            members.Add(new CoreMember
            {
                Name = $"Member {days}",
                Phone = $"{phonePrefix}{days + 10:00}",
                PlanId = planId,
                StartDate = DateTime.Today.AddDays(days - 30),
                ExpiryDate = DateTime.Today.AddDays(days)
            });
        }
    }

    private List<AcceptedMessage> SentTo(string phonePrefix)
        => _interakt.Messages.Where(m => m.PhoneNumber.StartsWith(phonePrefix)).ToList();

    [Fact]
    public async Task ReminderSweep_SendsEachDueReminderOnce()
    {
        SaveLicense(paid: true);
        SaveSettings();
        AddMembers("98100", 8, 7, 5, 3, 1, 0, -1);

        await WhatsAppNotificationService.Instance.RunReminderSweepAsync();

        var sent = SentTo("98100").Select(m => (m.PhoneNumber, m.TemplateName)).OrderBy(m => m.PhoneNumber).ToList();
        // Of 8, 7, 5, 3, 1, 0 and -1 days left, only 7, 3 and 0 are due, each with its own
        // template.
        Assert.Equal(new[] { ("9810010", "expiry_day"), ("9810013", "reminder_3"), ("9810017", "reminder_7") }, sent);
        var seven = SentTo("9810017").Single();
        // Messages use the default +91 country code and the en language. The Authorization header
        // is Basic followed by the key exactly as saved, and the body values are the name and the
        // expiry date.
        Assert.Equal(("+91", "en", "Basic interakt-secret-key"), (seven.CountryCode, seven.LanguageCode, seven.Authorization));
        Assert.Equal(new[] { "Member 7", DateTime.Today.AddDays(7).ToString("dd MMM yyyy") }, seven.BodyValues);

        await WhatsAppNotificationService.Instance.RunReminderSweepAsync();
        // A second sweep sends nothing new, so each due reminder goes out once.
        Assert.Equal(3, SentTo("98100").Count);
    }

    [Fact]
    public async Task ReminderSweep_SendsNothingUnderTrialOrWithAutomationOff()
    {
        SaveLicense(paid: false);
        SaveSettings();
        AddMembers("98200", 7, 3, 0);

        await WhatsAppNotificationService.Instance.RunReminderSweepAsync();
        // A trial license stops the sweep entirely, and below, a paid license with automation off
        // does too.
        Assert.Empty(_interakt.Messages);

        SaveLicense(paid: true);
        SaveSettings(s => s.IsAutomationEnabled = false);
        await WhatsAppNotificationService.Instance.RunReminderSweepAsync();
        Assert.Empty(_interakt.Messages);
    }

    [Fact]
    public async Task Sends_RefuseDisabledOrBlankTemplateWithoutSending()
    {
        SaveLicense(paid: true);
        SaveSettings(s =>
        {
            s.WelcomeTemplate.IsEnabled = false;
            s.Reminder7DaysTemplate.TemplateName = " ";
        });

        var disabled = await WhatsAppNotificationService.Instance.SendTestAsync("9830000001", WhatsAppMessageEventType.Welcome);
        var blank = await WhatsAppNotificationService.Instance.SendTestAsync("9830000001", WhatsAppMessageEventType.Reminder7Days);
        // The welcome send with its template disabled returns no result, so only the empty message
        // list shows it was refused.
        await WhatsAppNotificationService.Instance.SendWelcomeAsync(new CoreMember { Name = "New", Phone = "9830000002" });

        Assert.False(disabled.Success);
        Assert.Contains("disabled", disabled.Message);
        Assert.False(blank.Success);
        Assert.Contains("no name", blank.Message);
        Assert.Empty(_interakt.Messages);
    }

    [Fact]
    public async Task MemberSends_UseTheEventTemplateAndNeverThrow()
    {
        SaveLicense(paid: true);
        SaveSettings();
        var member = new CoreMember { Name = "Asha", Phone = "9840000001", ExpiryDate = DateTime.Today.AddDays(30) };

        var test = await WhatsAppNotificationService.Instance.SendTestAsync("9840000009", WhatsAppMessageEventType.ExpiryDay);
        await WhatsAppNotificationService.Instance.SendWelcomeAsync(member);
        await WhatsAppNotificationService.Instance.SendRenewalSuccessAsync(member);

        Assert.True(test.Success, test.Message);
        // Messages arrive in send order, and each event uses its own template name.
        Assert.Equal(
            new[] { ("9840000009", "expiry_day"), ("9840000001", "welcome"), ("9840000001", "renewed") },
            _interakt.Messages.Select(m => (m.PhoneNumber, m.TemplateName)));

        // No server: the send fails quietly and the test send reports it.
        Environment.SetEnvironmentVariable("GYM_INTERAKT_ENDPOINT", "http://127.0.0.1:1/v1/public/message/");
        await WhatsAppNotificationService.Instance.SendRenewalSuccessAsync(member);
        Assert.False((await WhatsAppNotificationService.Instance.SendTestAsync("9840000009", WhatsAppMessageEventType.Welcome)).Success);
    }

    [Fact]
    public void SettingsStore_KeepsKeyEncryptedAndFallsBackToDefaults()
    {
        var store = new WhatsAppSettingsStore();
        var path = Path.Combine(AppPaths.BaseFolder, "whatsapp.settings.json");
        SaveSettings(s => s.CountryCode = "+44");

        // The key appears nowhere in the file as plain text, yet DecryptApiKeyOrEmpty recovers it.
        Assert.DoesNotContain("interakt-secret-key", File.ReadAllText(path));
        var loaded = store.Load();
        Assert.Equal(("+44", "reminder_3"), (loaded.CountryCode, loaded.Reminder3DaysTemplate.TemplateName));
        Assert.Equal("interakt-secret-key", store.DecryptApiKeyOrEmpty(loaded));

        // An unreadable file makes Load fall back to defaults rather than throw: automation off,
        // +91, a 60-minute interval, no key, and templates enabled in en.
        File.WriteAllText(path, "{ not json");
        var defaults = store.Load();
        Assert.Equal((false, "+91", 60, ""), (defaults.IsAutomationEnabled, defaults.CountryCode, defaults.SchedulerIntervalMinutes, store.DecryptApiKeyOrEmpty(defaults)));
        Assert.True(defaults.RenewalSuccessTemplate.IsEnabled);
        Assert.Equal("en", defaults.WelcomeTemplate.LanguageCode);
    }
}
