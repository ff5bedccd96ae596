using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GymManagement.Tests;

internal static class TestSetup
{
    /// <summary>
    /// Points AppPaths at a fresh temp folder once for the run, before any test touches it.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTempDataFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "gym-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        typeof(AppPaths).GetField("_baseFolder", BindingFlags.NonPublic | BindingFlags.Static)!
            .SetValue(null, folder);
    }
}
