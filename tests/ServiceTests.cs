using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Cargo.MELMENO.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, its uploads in a temporary folder; every
    /// APIHelper call goes there through OVERSIGHT_API_URL until it is disposed.
    /// </summary>
    public sealed class OversightServerFixture : IDisposable
    {
        readonly Process server;
        readonly string previousUrl = Environment.GetEnvironmentVariable("OVERSIGHT_API_URL");
        public string ReadsFolder { get; } = Path.Combine(Path.GetTempPath(), "cargo-reads-" + Guid.NewGuid().ToString("N"));

        public OversightServerFixture() : this(null) { }

        /// <summary>With a data file of users, sites and app version other than the stand-in's own.</summary>
        internal OversightServerFixture(string dataFile)
        {
            var port = FreePort();
            var root = Path.GetDirectoryName(typeof(OversightServerFixture).Assembly.Location);
            while (!File.Exists(Path.Combine(root, "CargoMELMENO.sln")))
                root = Path.GetDirectoryName(root);
            var url = $"http://127.0.0.1:{port}/api/";
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var arg in new[] { Path.Combine(root, "stubs/OversightServer/bin/Debug/net10.0/OversightServer.dll"), "--url", url, "--reads", ReadsFolder })
                start.ArgumentList.Add(arg);
            if (dataFile != null)
            {
                start.ArgumentList.Add("--data");
                start.ArgumentList.Add(dataFile);
            }
            server = Process.Start(start);
            var ready = server.StandardOutput.ReadLineAsync();
            if (!ready.Wait(TimeSpan.FromSeconds(30)) || ready.Result?.StartsWith("OversightServer listening") != true)
                throw new InvalidOperationException("the server stand-in did not start");
            server.StandardOutput.ReadToEndAsync();
            Environment.SetEnvironmentVariable("OVERSIGHT_API_URL", url);
        }

        /// <summary>A loopback port that nothing listens on.</summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("OVERSIGHT_API_URL", previousUrl);
            server.Kill();
            server.Dispose();
        }
    }
}
