/*
 * Runs the WPF application's startup in a fixed order: it applies any pending restore, gets a
 * license from the cloud bootstrap or the local cache, requires business onboarding, then opens
 * the main window and starts backups, automation and license notices. Until the main window
 * exists, every failed check shows a message and calls Shutdown itself. When the backup feature is
 * enabled, a daily backup is written both on open and on exit.
 */
using System.Windows;
using GymManagement.App.Licensing;
using GymManagement.App.Models;
using GymManagement.App.Services;
using GymManagement.App.Views;
using Velopack;

namespace GymManagement.App;

public partial class App : Application
{
    /// <summary>
    /// Startup and exit share this instance, so the "open" and "close" backups go through the same
    /// service.
    /// </summary>
    private readonly BackupService _backupService = new();

    protected override async void OnStartup(StartupEventArgs e)
    {
        // Velopack's hook runs first, before any window is shown or the database is touched.
        VelopackApp.Build().Run();
        base.OnStartup(e);
        // With explicit shutdown, closing the restore, license or onboarding dialogs does not end
        // the process before the main window exists.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // 1. Apply pending restore BEFORE the DB is touched
        if (_backupService.IsFeatureEnabled)
        {
            var restoreService = new RestoreService(_backupService);
            var restoreResult = restoreService.ApplyPendingRestoreIfAny();
            // "No pending restore." is a normal outcome and is matched by exact text, so any
            // change to that message would surface it as a warning.
            if (!restoreResult.Success && 
                !restoreResult.Message.Equals("No pending restore.", StringComparison.Ordinal))
            {
                MessageBox.Show(restoreResult.Message, "Restore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // 2. License bootstrap
        var machineId = MachineIdGenerator.Generate();
        var installId = InstallIdStorage.GetOrCreate();
        var cached = LicenseStorage.Load();
        // Writes the install id into a cached license that has none, so later saves carry it.
        if (cached != null && string.IsNullOrWhiteSpace(cached.InstallId))
        {
            cached.InstallId = installId;
            LicenseStorage.Save(cached);
        }

        var api = new LicenseApiService();
        // The cached id, gym name and email go along when a cache exists; otherwise they are null.
        var bootstrap = await api.BootstrapAsync(installId, machineId, cached?.LicenseId, cached?.GymName, cached?.Email);
        LicenseInfo? info = null;

        if (bootstrap.Success && bootstrap.License != null)
        {
            info = bootstrap.License;
            LicenseStorage.Save(info);
        }
        else
        {
            // If the cloud call fails, the cached license is used; with neither, the app cannot
            // start.
            info = cached;
            if (info == null)
            {
                MessageBox.Show("Could not initialize trial/license from cloud.\nConnect to internet and retry.",
                    "License Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }
        }

        // The trust check applies whether the license came from the cloud or from the cache.
        if (!LicenseManager.IsTrusted(info, out var err))
        {
            MessageBox.Show($"{err}\nConnect to internet and relaunch to refresh license.",
                "License Error", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
            return;
        }

        // A MACHINE_MISMATCH license skips onboarding and gets a warning after the main window
        // opens.
        if (!info.IsProfileComplete && info.Status != "MACHINE_MISMATCH")
        {
            var boarding = new BusinessOnboardingWindow(info, false);
            // Closing the dialog, or ending it without a completed license, stops the app.
            if (boarding.ShowDialog() != true || boarding.CompletedLicense == null)
            {
                MessageBox.Show("Business setup is required before using the app.", "Setup Required",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                Shutdown();
                return;
            }

            info = boarding.CompletedLicense;
            LicenseStorage.Save(info);
        }

        // 3. Open Shell
        var mainWindow = new MainWindow();
        MainWindow = mainWindow;
        // From here on, closing the main window ends the app.
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        mainWindow.Show();
        // Runs after Show so the alert has a visible owner.
        ShowExpiryAlertOnAppOpen(mainWindow);
        SecurityPinService.Instance.Initialize();

        // 4. Backup
        if (_backupService.IsFeatureEnabled)
        {
            _backupService.CreateOrUpdateDailyBackup("open");
        }
        WhatsAppAutomationService.Instance.Start();

        // 5. License Notices
        if (LicenseAccessPolicy.IsTrialActive(info))
        {
            LicenseNoticeService.ShowTrialStartupNotice(mainWindow);
        }

        if (LicenseAccessPolicy.IsRestricted(info))
        {
            // A restricted license forces the dashboard, and settings opens only when the notice
            // returns true.
            if (mainWindow.DataContext is ViewModels.MainLayoutViewModel mainVm)
                mainVm.EnsureDashboardActive();

            if (LicenseNoticeService.ShowRestrictedAccessNotice(mainWindow))
            {
                if (mainWindow.DataContext is ViewModels.MainLayoutViewModel layoutVm)
                    layoutVm.ShowSettingsCommand.Execute(null);
            }
        }

        if (info.Status == "MACHINE_MISMATCH")
        {
            MessageBox.Show("This machine is not bound to the license. Use Settings > License > Transfer to this device.",
                "Machine Mismatch", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // 6. Deferred startup notifications
        await new StartupNotificationService().RunAsync(info, mainWindow);
    }

    private static void ShowExpiryAlertOnAppOpen(Window owner)
    {
        try
        {
            // Members with 0 to 5 remaining days count, so 0 counts and -1 does not; any
            // exception, including from loading members, is swallowed.
            var members = new GymManagement.Data.Services.MemberService().GetAll();
            var expiring = members.Count(member => member.RemainingDays >= 0 && member.RemainingDays <= 5);
            if (expiring <= 0)
            {
                return;
            }

            MessageBox.Show(
                owner,
                $"{expiring} member(s) are expiring within 5 days.",
                "Expiry Alert",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        catch
        {
            // Startup alert should never block app launch.
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Pairs with the "open" backup taken at startup.
        if (_backupService.IsFeatureEnabled)
        {
            _backupService.CreateOrUpdateDailyBackup("close");
        }

        base.OnExit(e);
    }
}
