/*
 * Saves the license as indented JSON at AppPaths.LicensePath, overwriting any earlier file. Load
 * returns null when the file is missing and on any read or parse failure, because every exception
 * is caught.
 */
using System.IO;
using System.Text.Json;
using GymManagement.App.Models;

namespace GymManagement.App.Licensing;

public static class LicenseStorage
{
    public static void Save(LicenseInfo license)
    {
        var json = JsonSerializer.Serialize(license, new JsonSerializerOptions
        {
            WriteIndented = true
        });

        File.WriteAllText(AppPaths.LicensePath, json);
    }

    public static LicenseInfo? Load()
    {
        try
        {
            if (!File.Exists(AppPaths.LicensePath))
                return null;

            var json = File.ReadAllText(AppPaths.LicensePath);
            return JsonSerializer.Deserialize<LicenseInfo>(json);
        }
        catch
        {
            return null;
        }
    }
}
