using System;
using System.IO;
using System.Runtime.CompilerServices;
using Cargo.MELMENO.Setting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cargo.MELMENO.Tests
{
    /// <summary>
    /// Every run keeps its database and preferences under a temporary XDG_DATA_HOME. Run with
    /// "--print-setting NAME" the assembly is a new process that prints one stored setting.
    /// </summary>
    public static class TestSetup
    {
        [ModuleInitializer]
        internal static void UseTemporaryDataHome()
        {
            if (Environment.GetEnvironmentVariable("CARGO_TEST_DATA_HOME") == null)
            {
                var home = Path.Combine(Path.GetTempPath(), "cargo-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(home);
                Environment.SetEnvironmentVariable("CARGO_TEST_DATA_HOME", home);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            }
        }

        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--print-setting")
                Console.WriteLine(typeof(SettingsPreference).GetProperty(args[1]).GetValue(null));
            return 0;
        }
    }
}
