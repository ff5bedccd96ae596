/*
 * Wraps the Velopack update manager with two flows. One is an interactive check that reports each
 * step in message boxes. The other is a silent startup variant that reports only whether it got as
 * far as applying an update.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Velopack;

namespace GymManagement.App.Services
{
    public class UpdaterService
    {
        private readonly UpdateManager _updateManager;

        public UpdaterService()
        {
            _updateManager = new UpdateManager(
                "https://updates.example/updates"
            );
        }

        public async Task CheckForUpdatesAsync()
        {
            try
            {
                var newVersion = await _updateManager.CheckForUpdatesAsync();

                // A null result means no newer release is available on the feed.
                if (newVersion == null)
                {
                    MessageBox.Show("You are running the latest version.");
                    return;
                }

                MessageBox.Show(
                    $"New version found: {newVersion.TargetFullRelease.Version}"
                );

                await _updateManager.DownloadUpdatesAsync(newVersion);

                MessageBox.Show(
                    "Update downloaded. Restarting application."
                );

                _updateManager.ApplyUpdatesAndRestart(newVersion);
            }
            catch (Exception ex)
            {
                // The full exception text is shown to the user instead of being rethrown.
                MessageBox.Show(ex.ToString());
            }
        }

        public async Task<bool> TryApplyUpdateFromStartupAsync()
        {
            try
            {
                var newVersion = await _updateManager.CheckForUpdatesAsync();
                // Returns false when there is nothing newer or when any check, download or apply
                // step throws.
                if (newVersion == null)
                    return false;

                await _updateManager.DownloadUpdatesAsync(newVersion);
                _updateManager.ApplyUpdatesAndRestart(newVersion);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
