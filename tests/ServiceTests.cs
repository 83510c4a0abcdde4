using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Cargo.MELMENO.Model.Request;
using Cargo.MELMENO.Services;
using Xunit;

namespace Cargo.MELMENO.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, its uploads in a temporary folder; every
    /// APIHelper call goes there through OVERSIGHT_API_URL.
    /// </summary>
    public sealed class OversightServerFixture : IDisposable
    {
        readonly Process server;
        public string ReadsFolder { get; } = Path.Combine(Path.GetTempPath(), "cargo-reads-" + Guid.NewGuid().ToString("N"));

        public OversightServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var root = Path.GetDirectoryName(typeof(OversightServerFixture).Assembly.Location);
            while (!File.Exists(Path.Combine(root, "CargoMELMENO.sln")))
                root = Path.GetDirectoryName(root);
            var url = $"http://127.0.0.1:{port}/api/";
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var arg in new[] { Path.Combine(root, "stubs/OversightServer/bin/Debug/net10.0/OversightServer.dll"), "--url", url, "--reads", ReadsFolder })
                start.ArgumentList.Add(arg);
            server = Process.Start(start);
            var ready = server.StandardOutput.ReadLineAsync();
            if (!ready.Wait(TimeSpan.FromSeconds(30)) || ready.Result?.StartsWith("OversightServer listening") != true)
                throw new InvalidOperationException("the server stand-in did not start");
            server.StandardOutput.ReadToEndAsync();
            Environment.SetEnvironmentVariable("OVERSIGHT_API_URL", url);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("OVERSIGHT_API_URL", null);
            server.Kill();
            server.Dispose();
        }
    }

    public class ServiceTests : IClassFixture<OversightServerFixture>
    {
        readonly OversightServerFixture server;
        public ServiceTests(OversightServerFixture server) { this.server = server; }

        [Fact]
        public async Task SignInSitesAndUpdateCheck()
        {
            var auth = new AuthenticationService();
            var login = await auth.Login(new LoginRequest { userName = "driver@example.com", Password = "Cargo#2024" });
            Assert.Equal(0, login.ErrorCode);
            Assert.False(string.IsNullOrEmpty(login.apiToken));
            var refused = await auth.Login(new LoginRequest { userName = "nobody@example.com", Password = "x" });
            Assert.NotEqual(0, refused.ErrorCode);
            Assert.False(string.IsNullOrEmpty(refused.ErrorDescription));

            var sites = await auth.GetSites("driver@example.com");
            Assert.Equal(2, sites.Count);
            Assert.Equal(101, Convert.ToInt32(sites[0]["siteId"]));
            Assert.Equal("Acme Cold Chain", (string)sites[0]["companyName"]);
            Assert.Empty(await auth.GetSites("nobody@example.com"));

            Assert.False((await auth.CheckAppUpdate(new AppUpdateRequest { currentVersion = "1.0.0" })).AppUpdateRequired);
            Assert.True((await auth.CheckAppUpdate(new AppUpdateRequest { currentVersion = "0.9" })).AppUpdateRequired);
        }

        [Fact]
        public async Task AnUploadIsStoredAndAMalformedOneRefused()
        {
            var upload = new UploadLoggerService();
            var request = new UploadLoggerRequest
            {
                siteId = 101, serialNumber = "S-100", readTime = new DateTime(2021, 3, 1, 10, 0, 0, DateTimeKind.Utc),
                readerType = "NFC", reader = new ReaderDic { name = "phone", serialNumber = "S-100" }, sourceBlob = "00ff"
            };
            var stored = await upload.UploadLogger(request);
            Assert.Equal(0, stored.ErrorCode);
            Assert.Contains("S-100", File.ReadAllText(Path.Combine(server.ReadsFolder, stored.id + ".json")));

            request.serialNumber = null;
            var refused = await upload.UploadLogger(request, "token");
            Assert.NotEqual(0, refused.ErrorCode);
        }
    }
}
