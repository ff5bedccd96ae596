/*
 * Re-exposes the global AppPaths properties in this namespace by forwarding each getter, so both
 * share one cached folder.
 */
namespace GymManagement.Core.Infrastructure;

public static class AppPaths
{
    public static string BaseFolder => global::AppPaths.BaseFolder;
    public static string DatabasePath => global::AppPaths.DatabasePath;
    public static string LicensePath => global::AppPaths.LicensePath;
    public static string ConfigPath => global::AppPaths.ConfigPath;
}
