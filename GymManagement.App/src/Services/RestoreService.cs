using System;
using System.IO;
using GymManagement.App.Models;

namespace GymManagement.App.Services
{
    /// <summary>
    /// A restore is only queued while the app runs and is applied at the next start, before the
    /// database is opened. The pending backup path is kept in a file in the data folder.
    /// </summary>
    public class RestoreService
    {
        private readonly BackupService _backupService;
        private readonly string _pendingPath = Path.Combine(AppPaths.BaseFolder, "restore.pending");

        public RestoreService(BackupService backupService)
        {
            _backupService = backupService;
        }

        public BackupOperationResult QueueRestore(string backupPath)
        {
            if (!_backupService.IsFeatureEnabled)
                return BackupOperationResult.Fail(_backupService.GetLastStatusMessage());

            if (string.IsNullOrWhiteSpace(backupPath) || !File.Exists(backupPath))
                return BackupOperationResult.Fail("Selected backup file was not found.");

            if (!_backupService.ValidateDatabaseFile(backupPath))
                return BackupOperationResult.Fail("Selected file is not a valid SQLite database.");

            File.WriteAllText(_pendingPath, backupPath);
            return BackupOperationResult.Ok("Restore scheduled for the next start.");
        }

        /// <summary>
        /// The pending restore is cleared after one attempt, so a failed restore is reported once
        /// rather than at every start.
        /// </summary>
        public BackupOperationResult ApplyPendingRestoreIfAny()
        {
            if (!_backupService.IsFeatureEnabled)
                return BackupOperationResult.Fail(_backupService.GetLastStatusMessage());

            if (!File.Exists(_pendingPath))
                return BackupOperationResult.Fail("No pending restore.");

            try
            {
                var backupPath = File.ReadAllText(_pendingPath).Trim();
                if (!File.Exists(backupPath))
                    return BackupOperationResult.Fail("Restore skipped: backup file not found: " + backupPath);

                var copy = _backupService.CopyDatabase(backupPath, AppPaths.DatabasePath);
                return copy.Success
                    ? BackupOperationResult.Ok("Database restored from " + Path.GetFileName(backupPath) + ".")
                    : BackupOperationResult.Fail("Restore failed: " + copy.Message);
            }
            catch (Exception ex)
            {
                return BackupOperationResult.Fail("Restore failed: " + ex.Message);
            }
            finally
            {
                File.Delete(_pendingPath);
            }
        }
    }
}
