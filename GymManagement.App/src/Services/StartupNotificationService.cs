/*
 * At startup, fetches cloud notices for the current license and machine, then shows them one at a
 * time as modal dialogs, highest priority and newest first. Ordinary notices are recorded in the
 * state store once closed and skipped on later runs. Update notices are never recorded, so they
 * reappear each time until an update is applied. Accepting an update hands off to UpdaterService,
 * and a successful apply ends the loop.
 */
using System.Linq;
using System.Windows;
using System.Reflection;
using GymManagement.App.Licensing;
using GymManagement.App.Models;
using GymManagement.App.Views;

namespace GymManagement.App.Services
{
    public class StartupNotificationService
    {
        private readonly NotificationApiService _api = new NotificationApiService();
        private readonly NotificationStateStore _stateStore = new NotificationStateStore();
        private readonly UpdaterService _updaterService = new UpdaterService();

        public async System.Threading.Tasks.Task RunAsync(LicenseInfo license, Window owner = null)
        {
            // Any failure, whether network or UI, is swallowed so startup continues without
            // notices.
            try
            {
                // Without a license id there is nothing to query, so no request is made.
                if (license == null || string.IsNullOrWhiteSpace(license.LicenseId))
                    return;

                var activeMachineId = MachineIdGenerator.Generate();

                var currentVersion = GetAppVersion();
                var apiResult = await _api.GetNotificationsAsync(license.LicenseId, activeMachineId, currentVersion);
                // An unsuccessful call or an empty list ends the run silently.
                if (!apiResult.Success || apiResult.Notifications.Count == 0)
                    return;

                var orderedNotices = apiResult.Notifications
                    .OrderByDescending(x => x.Priority)
                    .ThenByDescending(x => x.UpdatedUtc);

                foreach (var notice in orderedNotices)
                {
                    var noticeType = NormalizeNoticeType(notice.NoticeType);
                    var isUpdateNotice = noticeType == "APP_UPDATE";

                    // Update notices skip the acknowledgement check, so declining one with Later
                    // shows it again at the next startup.
                    if (!isUpdateNotice && _stateStore.IsAcknowledged(notice))
                        continue;

                    var title = string.IsNullOrWhiteSpace(notice.Title) ? GetDefaultTitle(noticeType) : notice.Title.Trim();
                    var message = BuildMessage(notice, noticeType);

                    var dialog = new LicenseNoticeDialogView(
                        title,
                        message,
                        isUpdateNotice ? LicenseNoticeSeverity.Warning : LicenseNoticeSeverity.Info,
                        isUpdateNotice ? "Update Now" : "Got it",
                        isUpdateNotice ? "Later" : null)
                    {
                        Owner = owner ?? GetOwnerWindow()
                    };

                    // ShowDialog blocks until the user closes this dialog, so notices appear
                    // strictly one after another in the sorted order.
                    var result = dialog.ShowDialog();

                    if (isUpdateNotice && result == true && dialog.IsPrimaryAction)
                    {
                        var updateApplied = await _updaterService.TryApplyUpdateFromStartupAsync();
                        if (updateApplied)
                        {
                            // Once an update has been applied no further notices are shown; if it
                            // fails, the loop continues with the next notice.
                            break;
                        }
                    }

                    if (!isUpdateNotice)
                    {
                        // Marked regardless of how the dialog was closed.
                        _stateStore.MarkAcknowledged(notice);
                    }
                }
            }
            catch
            {
            }
        }

        private static string GetAppVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            if (version == null)
                return "0.0.0";

            return $"{version.Major}.{version.Minor}.{version.Build}";
        }

        private static string GetDefaultTitle(string noticeType)
        {
            return noticeType switch
            {
                "PRIVACY_POLICY" => "Privacy Policy Update",
                "APP_UPDATE" => "New Update Available",
                _ => "Notification"
            };
        }

        private static string BuildMessage(CloudNotification notice, string noticeType)
        {
            if (noticeType == "PRIVACY_POLICY" && !string.IsNullOrWhiteSpace(notice.PolicyUrl))
            {
                return notice.Message + "\n\nPolicy URL: " + notice.PolicyUrl;
            }

            return notice.Message;
        }

        private static string NormalizeNoticeType(string noticeType)
        {
            if (string.IsNullOrWhiteSpace(noticeType))
                return "GENERAL";

            // Example: " privacy_policy " becomes PRIVACY_POLICY, and an unknown type such as
            // BILLING falls back to GENERAL.
            var normalized = noticeType.Trim().ToUpperInvariant();
            return normalized is "GENERAL" or "PRIVACY_POLICY" or "APP_UPDATE"
                ? normalized
                : "GENERAL";
        }

        private static Window GetOwnerWindow()
        {
            if (Application.Current == null)
                return null;

            // Prefers the window the user is currently in, falling back to the main window, or
            // null when there is no running application.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.IsActive)
                    return window;
            }

            return Application.Current.MainWindow;
        }
    }
}
