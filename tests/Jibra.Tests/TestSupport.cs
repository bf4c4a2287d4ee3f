[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jibra.Tests;

internal static class TestSupport
{
    // %AppData% is $XDG_CONFIG_HOME on Linux; each test gets a folder of its own.
    public static string UseNewAppDataFolder()
    {
        var folder = Directory.CreateTempSubdirectory("jibra-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        return Path.Combine(folder, "Jibra");
    }
}
