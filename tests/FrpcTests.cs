using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using wpfcoretest;
using Xunit;

namespace ScorpioMediaServer.Tests
{
    public class FrpcTests
    {
        static string StandInFrpc()
        {
            // Single throws unless the test assembly carries exactly one FrpcOutputPath metadata
            // entry.
            var folder = typeof(FrpcTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "FrpcOutputPath").Value;
            // Only Windows gives the executable an .exe suffix.
            return Path.Combine(folder, OperatingSystem.IsWindows() ? "frpc.exe" : "frpc");
        }

        [Fact]
        public void RunsFrpcWithTheIniItWrites()
        {
            // Port 0 lets the system pick a free port; this listener plays the frp server that
            // frpc must reach.
            var frpServer = new TcpListener(IPAddress.Loopback, 0);
            frpServer.Start();
            var serverPort = ((IPEndPoint)frpServer.LocalEndpoint).Port.ToString();
            var ini = Path.Combine(TestSupport.NewFolder(), "frpc.ini");
            var lines = new ConcurrentQueue<string>();
            var runner = new FRPProcessRunner();
            runner.MessageReceived += (s, e) => lines.Enqueue(e.Value);
            try
            {
                runner.Start("127.0.0.1", serverPort, "127.0.0.3", "3321", "8080", StandInFrpc(), ini);

                var text = File.ReadAllText(ini);
                foreach (var value in new[] { "server_addr = 127.0.0.1", $"server_port = {serverPort}", "local_ip = 127.0.0.3", "local_port = 3321", "remote_port = 8080" })
                    Assert.Contains(value, text);
                // The accept proves the runner launched frpc with the ini it wrote, since frpc
                // connects only after reading server_addr and server_port.
                Assert.True(frpServer.AcceptTcpClientAsync().Wait(TimeSpan.FromSeconds(20)));
                // frpc prints "success" only after its connect, so the lines below are already
                // queued by then.
                TestSupport.WaitUntil(() => lines.Any(l => l?.Contains("success") == true));
                Assert.Contains($"[common] server_addr = 127.0.0.1, server_port = {serverPort}", lines);
                Assert.Contains("[http] local_ip = 127.0.0.3, local_port = 3321, remote_port = 8080", lines);
                Assert.True(runner.IsRunning());
            }
            finally
            {
                runner.ForceStop();
                frpServer.Stop();
            }
            // The process exits asynchronously after ForceStop, so the check polls.
            TestSupport.WaitUntil(() => !runner.IsRunning());
        }

        [Fact]
        public void ReportsWhatFrpcWritesToStandardError()
        {
            // FreePort releases its listener, so nothing listens here and frpc's connect fails,
            // writing to standard error.
            var closedPort = TestSupport.FreePort().ToString();
            var lines = new ConcurrentQueue<string>();
            var runner = new FRPProcessRunner();
            runner.MessageReceived += (s, e) => lines.Enqueue(e.Value);
            try
            {
                runner.Start("127.0.0.1", closedPort, "127.0.0.1", "3321", "8080", StandInFrpc(), Path.Combine(TestSupport.NewFolder(), "frpc.ini"));
                TestSupport.WaitUntil(() => lines.Any(l => l?.Contains($"127.0.0.1:{closedPort} failed") == true));
            }
            finally
            {
                runner.ForceStop();
            }
        }

        [Fact]
        public void HttpRunnerStartsAgainAfterTheServerExitsOnItsOwn()
        {
            var lines = new ConcurrentQueue<string>();
            var runner = new HTTPProcessRunner();
            runner.MessageReceived += (s, e) => lines.Enqueue(e.Value);
            // Without "-c <ini>" the stand-in frpc prints its usage and exits at once.
            TestSupport.WaitUntil(() =>
            {
                // Start is retried until two usage lines arrive, which shows the runner launched
                // frpc again after the first one exited.
                runner.Start(new ArgType { ListenIP = "127.0.0.1", Port = 8080 }, StandInFrpc());
                return lines.Count(l => l?.StartsWith("usage:") == true) >= 2;
            });
        }

        [Fact]
        public void EnsureZipUnpacksTheExeOnlyWhenItIsMissing()
        {
            var folder = TestSupport.NewFolder();
            var present = Path.Combine(folder, "present.exe");
            File.WriteAllText(present, "exe");
            Assert.Equal(present, ProcessRunner.EnsureZip(present));

            // A fresh name ensures no file unpacked by an earlier run already sits in the app data
            // folder.
            var name = Guid.NewGuid().ToString("N") + ".exe";
            var zipped = Path.Combine(TestSupport.NewFolder(), name);
            File.WriteAllText(zipped, "zipped exe");
            // The zip holds only the exe and sits beside the requested path as bin.zip; EnsureZip
            // unpacks it into the "5.0" app data folder.
            ZipFile.CreateFromDirectory(Path.GetDirectoryName(zipped), Path.Combine(folder, "bin.zip"));

            var unpacked = ProcessRunner.EnsureZip(Path.Combine(folder, name));
            Assert.Equal(Path.Combine(PersistSettings.GetAppDataPath("5.0"), name), unpacked);
            Assert.Equal("zipped exe", File.ReadAllText(unpacked));
        }
    }
}
