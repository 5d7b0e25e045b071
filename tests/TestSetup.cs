using System.Runtime.CompilerServices;

namespace Galdemex.Windows.Tests;

internal static class TestSetup
{
    /// <summary>
    /// Points ConfigManager's folder at a fresh temporary one before any test touches it.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        var dir = Path.Combine(Path.GetTempPath(), "galdemex-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
    }
}
