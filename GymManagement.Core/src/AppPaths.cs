/*
 * Resolves a writable folder for application data once per process and derives the database,
 * license and config file paths from it. The folder is computed on first access to any path
 * property and cached in a static field, so later reads reuse it. The machine-wide shared folder
 * is tried first, then the per-user one.
 */
using System;
using System.IO;

public static class AppPaths
{
    private static string? _baseFolder;

    public static string BaseFolder =>
        _baseFolder ??= ResolveWritableBaseFolder();

    public static string DatabasePath =>
        Path.Combine(BaseFolder, "gym.db");

    public static string LicensePath =>
        Path.Combine(BaseFolder, "license.json");

    public static string ConfigPath =>
        Path.Combine(BaseFolder, "config.json");

    private static string ResolveWritableBaseFolder()
    {
        var primaryFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "GymManagement");

        var fallbackFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "GymManagement");

        Exception? lastError = null;

        foreach (var folder in new[] { primaryFolder, fallbackFolder })
        {
            if (string.IsNullOrWhiteSpace(folder))
                continue;

            try
            {
                Directory.CreateDirectory(folder);

                // Verify the directory is actually writable.
                var testFile = Path.Combine(folder, ".write-test.tmp");

                // A folder counts as writable only if it can be created and a probe file opened
                // read-write and deleted; any exception moves on to the next candidate.
                using (File.Open(testFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    // Successfully opened for writing.
                }

                File.Delete(testFile);

                return folder;
            }
            catch (Exception ex)
            {
                lastError = ex;
            }
        }

        // Reached only when both candidates fail; the last failure becomes the inner exception.
        throw new InvalidOperationException("Unable to create a writable application data folder.", lastError);
    }
}
