/*
 * Runs the WhatsApp reminder sweep on a timer through a shared singleton. A semaphore ensures at
 * most one sweep runs at a time, whether it was started by the timer or by RunNowAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GymManagement.App.Services
{
    public class WhatsAppAutomationService
    {
        public static WhatsAppAutomationService Instance { get; } = new WhatsAppAutomationService();

        private Timer? _timer;
        private readonly WhatsAppSettingsStore _settingsStore = new WhatsAppSettingsStore();
        private readonly WhatsAppNotificationService _notificationService = WhatsAppNotificationService.Instance;
        private readonly SemaphoreSlim _runLock = new SemaphoreSlim(1, 1);

        private WhatsAppAutomationService()
        {
        }

        public void Start()
        {
            var settings = _settingsStore.Load();
            // The interval is clamped to 5–720 minutes, so 2 becomes 5 and 1000 becomes 720; the
            // first sweep fires immediately.
            var interval = TimeSpan.FromMinutes(Math.Clamp(settings.SchedulerIntervalMinutes, 5, 720));

            // Calling Start again replaces the old timer, picking up the reloaded interval.
            _timer?.Dispose();
            _timer = new Timer(async _ => await SafeRunAsync(), null, TimeSpan.Zero, interval);
        }

        public async Task RunNowAsync()
        {
            await SafeRunAsync();
        }

        private async Task SafeRunAsync()
        {
            // A zero timeout means an overlapping request is dropped, not queued.
            if (!await _runLock.WaitAsync(0))
                return;

            try
            {
                await _notificationService.RunReminderSweepAsync();
            }
            catch
            {
            }
            finally
            {
                _runLock.Release();
            }
        }
    }
}
