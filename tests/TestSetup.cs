/*
 * Before any test runs, points the app's data folder at a fresh temporary directory, unless
 * CARGO_TEST_DATA_HOME is already set, in which case that value is kept.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cargo.MELMENO.Tests
{
    /// <summary>
    /// Every run keeps its database and preferences under a temporary XDG_DATA_HOME.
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
                // Both variables name the same folder, so the tests' own paths and the app's XDG
                // lookup agree.
                Environment.SetEnvironmentVariable("CARGO_TEST_DATA_HOME", home);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            }
        }
    }
}
