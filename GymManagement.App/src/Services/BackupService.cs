/*
 * Makes dated copies of the application's SQLite database in a backup folder under the user's
 * Documents folder, imports outside database files into that folder, lists the copies for display
 * and keeps only the newest seven. The daily backup and the import both go through CopyDatabase,
 * which uses SQLite's online backup into a temporary file, and then through PruneOldBackups, which
 * reuses ListBackups' ordering to choose what to delete. Each outcome of those two operations is
 * written as a one-line message to a JSON status file, and GetLastStatusMessage reads it back. A
 * static flag gates each public method; while it is false, as set here, they return the disabled
 * message, an empty list or false before touching any file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using GymManagement.App.Models;
using Microsoft.Data.Sqlite;

namespace GymManagement.App.Services
{
    public class BackupService
    {
        private const string FeatureDisabledMessage = "Backup & Restore feature is temporarily disabled globally.";
        /// <summary>
        /// Number of newest entries, in ListBackups order, that pruning keeps; imported files count
        /// against this limit alongside the daily copies.
        /// </summary>
        private const int MaxBackups = 7;
        /// <summary>
        /// Checked at the top of each public method, while BackupFolderPath and IsFeatureEnabled
        /// still answer normally when it is false.
        /// </summary>
        private static readonly bool IsGloballyEnabled = false;
        /// <summary>
        /// Shared by status writing and reading; case-insensitive reading still loads the status
        /// file if its property names differ only in case.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, WriteIndented = true };
        /// <summary>
        /// The status file sits in the base folder and is .json, so pruning, which only looks at
        /// *.db files in the backup folder, never deletes it.
        /// </summary>
        private static readonly string StatusPath = System.IO.Path.Combine(AppPaths.BaseFolder, "backup.status.json");

        /// <summary>
        /// Shape of the status file: the last message and the local time it was written; only
        /// Message is read back.
        /// </summary>
        private sealed class BackupStatusState
        {
            public string Message { get; set; } = string.Empty;
            public DateTime UpdatedLocal { get; set; } = DateTime.Now;
        }

        /// <summary>
        /// Recomputed on each access from the current user's Documents folder; every backup, import
        /// and listing uses only the top level of this folder.
        /// </summary>
        public string BackupFolderPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RalteviaBackup", "Backup");

        public bool IsFeatureEnabled => IsGloballyEnabled;

        /// <summary>
        /// Writes or overwrites today's file, named gym-backup-yyyy-MM-dd.db from the local date,
        /// so several runs on one day leave a single file holding the latest copy. The trigger text
        /// only labels the status message. Every result, including a caught exception, is returned
        /// and also saved as the status.
        /// </summary>
        public BackupOperationResult CreateOrUpdateDailyBackup(string trigger)
        {
            if (!IsGloballyEnabled) return BackupOperationResult.Fail(FeatureDisabledMessage);
            try
            {
                EnsureBackupDirectory();
                var sourcePath = AppPaths.DatabasePath;
                // A missing database is reported and recorded as a failure, and no backup file is
                // created.
                if (!File.Exists(sourcePath))
                {
                    var skipMessage = $"[{DateTime.Now:dd MMM yyyy HH:mm}] Backup skipped ({trigger}): database not found yet.";
                    PersistStatus(skipMessage);
                    return BackupOperationResult.Fail(skipMessage);
                }

                // DateTime.Today changes the name at local midnight; TryParseBackupDate reads the
                // same pattern back for sorting.
                var filePath = Path.Combine(BackupFolderPath, $"gym-backup-{DateTime.Today:yyyy-MM-dd}.db");

                // CopyDatabase replaces an existing file of the same name, so repeated runs in a
                // day update today's file instead of adding another.
                var copyResult = CopyDatabase(sourcePath, filePath);
                if (!copyResult.Success)
                {
                    PersistStatus(copyResult.Message);
                    return copyResult;
                }

                // Pruning runs only after a successful copy, so a failed copy never costs an older
                // backup.
                PruneOldBackups();
                var message = $"[{DateTime.Now:dd MMM yyyy HH:mm}] Backup updated ({trigger}): {Path.GetFileName(filePath)}";
                PersistStatus(message);
                return BackupOperationResult.Ok(message);
            }
            catch (Exception ex)
            {
                var message = $"[{DateTime.Now:dd MMM yyyy HH:mm}] Backup failed ({trigger}): {ex.Message}";
                PersistStatus(message);
                return BackupOperationResult.Fail(message);
            }
        }

        /// <summary>
        /// Checks that the chosen file exists and opens as SQLite, then copies it in under a
        /// timestamped imported- name. It then appears in ListBackups next to the daily copies and
        /// is pruned by the same rule.
        /// </summary>
        public BackupOperationResult ImportBackupFile(string sourcePath)
        {
            if (!IsGloballyEnabled) return BackupOperationResult.Fail(FeatureDisabledMessage);
            try
            {
                if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
                    return BackupOperationResult.Fail("Selected backup file was not found.");

                if (!ValidateDatabaseFile(sourcePath))
                    return BackupOperationResult.Fail("Selected file is not a valid SQLite database.");

                EnsureBackupDirectory();
                // The time in the name keeps two imports on the same day apart; TryParseBackupDate
                // reads only the date part.
                var importName = $"imported-{DateTime.Now:yyyy-MM-dd-HHmmss}.db";
                var destination = Path.Combine(BackupFolderPath, importName);

                var copyResult = CopyDatabase(sourcePath, destination);
                if (!copyResult.Success)
                {
                    PersistStatus(copyResult.Message);
                    return copyResult;
                }

                PruneOldBackups();
                var message = $"[{DateTime.Now:dd MMM yyyy HH:mm}] Backup file imported: {Path.GetFileName(destination)}";
                PersistStatus(message);
                return BackupOperationResult.Ok(message);
            }
            catch (Exception ex)
            {
                var message = $"[{DateTime.Now:dd MMM yyyy HH:mm}] Backup import failed: {ex.Message}";
                PersistStatus(message);
                return BackupOperationResult.Fail(message);
            }
        }

        /// <summary>
        /// Every top-level .db file gets a date from its name, or from its last write time when the
        /// name does not parse. The list is sorted newest date first, then newest write time, and
        /// PruneOldBackups depends on this order.
        /// </summary>
        public IReadOnlyList<BackupFileInfo> ListBackups()
        {
            if (!IsGloballyEnabled) return Array.Empty<BackupFileInfo>();
            EnsureBackupDirectory();
            var files = Directory.GetFiles(BackupFolderPath, "*.db", SearchOption.TopDirectoryOnly)
                .Select(path =>
                {
                    var fileInfo = new FileInfo(path);
                    var fileName = fileInfo.Name;
                    var parsed = TryParseBackupDate(fileName);
                    // Files placed here by hand under other names are still listed, dated by when
                    // they were last written.
                    var backupDate = parsed ?? fileInfo.LastWriteTime.Date;
                    return new BackupFileInfo
                    {
                        BackupDate = backupDate,
                        DisplayDate = string.Empty,
                        LastModified = fileInfo.LastWriteTime,
                        SizeBytes = fileInfo.Length,
                        Path = path,
                        IsImported = fileName.StartsWith("imported-", StringComparison.OrdinalIgnoreCase)
                    };
                })
                .OrderByDescending(x => x.BackupDate)
                .ThenByDescending(x => x.LastModified)
                .ToList();

            // Dates shared by more than one file; only entries on those dates get a time suffix,
            // so same-day rows can be told apart.
            var multiDates = files
                .GroupBy(x => x.BackupDate.Date)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToHashSet();

            foreach (var file in files)
            {
                // Example: a lone daily file shows only its dd MMM yyyy date. An import on a day
                // that also has a daily copy shows the date, then " - " and a 12-hour time such as
                // 09:30 PM, then " (Imported)".
                var displayDate = file.BackupDate.ToString("dd MMM yyyy");
                if (multiDates.Contains(file.BackupDate.Date))
                    displayDate = $"{displayDate} - {file.LastModified:hh:mm tt}";

                if (file.IsImported)
                    displayDate += " (Imported)";

                file.DisplayDate = displayDate;
            }

            return files;
        }

        /// <summary>
        /// A file counts as a database when it opens read-only and a query on sqlite_master runs.
        /// Any exception, such as a missing file or a non-database file, gives false instead of
        /// propagating.
        /// </summary>
        public bool ValidateDatabaseFile(string path)
        {
            if (!IsGloballyEnabled) return false;
            try
            {
                var builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly };
                using var connection = new SqliteConnection(builder.ToString());
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT name FROM sqlite_master LIMIT 1;";
                command.ExecuteScalar();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads back what PersistStatus last wrote. A missing file, a null result or a blank
        /// message gives the no-operations text, and an unreadable file gives a fixed error text
        /// instead of throwing.
        /// </summary>
        public string GetLastStatusMessage()
        {
            if (!IsGloballyEnabled) return FeatureDisabledMessage;
            try
            {
                if (!File.Exists(StatusPath))
                    return "No backup operations recorded yet.";

                var state = JsonSerializer.Deserialize<BackupStatusState>(File.ReadAllText(StatusPath), JsonOptions);
                return state == null || string.IsNullOrWhiteSpace(state.Message)
                    ? "No backup operations recorded yet."
                    : state.Message;
            }
            catch
            {
                return "Could not read backup status.";
            }
        }

        /// <summary>
        /// Copies with SQLite's online backup from a read-only source into the destination plus
        /// .tmp, then moves the temp file into place. An interrupted copy leaves only the temp
        /// file, which the next call deletes first. Errors come back as a failed result, not as an
        /// exception.
        /// </summary>
        public BackupOperationResult CopyDatabase(string sourcePath, string destinationPath)
        {
            if (!IsGloballyEnabled) return BackupOperationResult.Fail(FeatureDisabledMessage);
            try
            {
                var destinationDirectory = Path.GetDirectoryName(destinationPath);
                // A bare file name has no directory part and is rejected here.
                if (string.IsNullOrWhiteSpace(destinationDirectory))
                    return BackupOperationResult.Fail("Backup destination path is invalid.");

                Directory.CreateDirectory(destinationDirectory);
                var tempPath = destinationPath + ".tmp";
                if (File.Exists(tempPath))
                    File.Delete(tempPath);

                var sourceBuilder = new SqliteConnectionStringBuilder { DataSource = sourcePath, Mode = SqliteOpenMode.ReadOnly };
                // No pooling, so closing the connection releases the temp file before it is moved.
                var destinationBuilder = new SqliteConnectionStringBuilder { DataSource = tempPath, Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false };

                using (var source = new SqliteConnection(sourceBuilder.ToString()))
                using (var destination = new SqliteConnection(destinationBuilder.ToString()))
                {
                    source.Open();
                    destination.Open();
                    source.BackupDatabase(destination);
                }

                // File.Move without the overwrite flag throws when the target exists, so an older
                // file of the same name is deleted first.
                if (File.Exists(destinationPath))
                    File.Delete(destinationPath);

                File.Move(tempPath, destinationPath);
                // ListBackups orders same-day entries by this write time and shows it in their
                // time label.
                File.SetLastWriteTime(destinationPath, DateTime.Now);

                return BackupOperationResult.Ok("Database copied successfully.");
            }
            catch (Exception ex)
            {
                return BackupOperationResult.Fail($"Database copy failed: {ex.Message}");
            }
        }

        private void EnsureBackupDirectory()
        {
            Directory.CreateDirectory(BackupFolderPath);
        }

        /// <summary>
        /// Deletes every entry after the first MaxBackups in ListBackups' newest-first order. A
        /// file that cannot be deleted is skipped silently and is tried again on the next prune.
        /// </summary>
        private void PruneOldBackups()
        {
            var stale = ListBackups().Skip(MaxBackups).ToList();
            foreach (var item in stale)
            {
                try
                {
                    if (File.Exists(item.Path))
                        File.Delete(item.Path);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the date in a gym-backup- or imported- file name. Any other name, or a date part
        /// that does not match yyyy-MM-dd exactly, gives null.
        /// </summary>
        private static DateTime? TryParseBackupDate(string fileName)
        {
            if (fileName.StartsWith("gym-backup-", StringComparison.OrdinalIgnoreCase) &&
                DateTime.TryParseExact(fileName.Replace("gym-backup-", string.Empty).Replace(".db", string.Empty), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed))
                return parsed.Date;

            // Import names carry a time after the date, so only the first ten characters are
            // parsed; a shorter remainder gives null.
            if (fileName.StartsWith("imported-", StringComparison.OrdinalIgnoreCase))
            {
                var raw = fileName.Replace("imported-", string.Empty);
                if (raw.Length >= 10 &&
                    DateTime.TryParseExact(raw.Substring(0, 10), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsedImported))
                    return parsedImported.Date;
            }

            return null;
        }

        /// <summary>
        /// Overwrites the single status file with the latest message. Write failures are swallowed,
        /// so recording the status never turns a result into an exception.
        /// </summary>
        private void PersistStatus(string message)
        {
            try
            {
                var payload = new BackupStatusState
                {
                    Message = message,
                    UpdatedLocal = DateTime.Now
                };

                var json = JsonSerializer.Serialize(payload, JsonOptions);
                File.WriteAllText(StatusPath, json);
            }
            catch
            {
            }
        }
    }
}
