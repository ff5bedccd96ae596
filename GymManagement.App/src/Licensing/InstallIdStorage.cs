using System;
using System.IO;

namespace GymManagement.App.Licensing;

public static class InstallIdStorage
{
    private static string FilePath => Path.Combine(AppPaths.BaseFolder, "install.id");

    /// <summary>
    /// Returns the GUID kept in the data folder, creating it on first use or when the file no
    /// longer holds a GUID.
    /// </summary>
    public static string GetOrCreate()
    {
        if (File.Exists(FilePath) && Guid.TryParse(File.ReadAllText(FilePath).Trim(), out var existing))
            return existing.ToString();

        var created = Guid.NewGuid().ToString();
        File.WriteAllText(FilePath, created);
        return created;
    }
}
