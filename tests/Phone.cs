using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Cargo.MELMENO.Tests
{
    /// <summary>
    /// Runs the program as the README starts it: the host plays Android, creates MainActivity and
    /// takes the script's commands; each phone keeps its data under its own XDG_DATA_HOME.
    /// </summary>
    public sealed class Phone
    {
        public string DataHome { get; } = Path.Combine(Path.GetTempPath(), "cargo-phone-" + Guid.NewGuid().ToString("N"));
        public int ExitCode { get; private set; }
        /// <summary>A tag file: the app is started by a tap with that tag instead of from the launcher.</summary>
        public string StartTag { get; set; }

        public static string Root
        {
            get
            {
                var root = Path.GetDirectoryName(typeof(Phone).Assembly.Location);
                while (!File.Exists(Path.Combine(root, "CargoMELMENO.sln")))
                    root = Path.GetDirectoryName(root);
                return root;
            }
        }

        public string Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(Root, "stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll"));
            start.Environment["XDG_DATA_HOME"] = DataHome;
            if (StartTag != null)
            {
                start.ArgumentList.Add("--nfc");
                start.ArgumentList.Add(StartTag);
            }
            using var host = Process.Start(start);
            host.StandardInput.Write(string.Join("\n", commands) + "\n");
            host.StandardInput.Close();
            var output = host.StandardOutput.ReadToEndAsync();
            if (!host.WaitForExit(120_000))
                host.Kill();
            host.WaitForExit();
            ExitCode = host.ExitCode;
            return output.Result;
        }

        public JObject Preferences => JObject.Parse(File.ReadAllText(Path.Combine(DataHome, "preferences.json")));
    }
}
