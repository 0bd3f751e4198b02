using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using wpfcoretest;
using Xunit;

namespace ScorpioMediaServer.Tests
{
    public class HttpSharingTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folders.
        /// </summary>
        readonly string basePath = TestSupport.NewFolder();
        readonly string extraPath = TestSupport.NewFolder();
        readonly string extraName;
        readonly AppSettings settings = new AppSettings();
        readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public HttpSharingTests()
        {
            File.WriteAllText(Path.Combine(basePath, "shared.txt"), "shared bytes");
            File.WriteAllText(Path.Combine(extraPath, "extra-file.mp4"), "extra");
            extraName = new DirectoryInfo(extraPath).Name;
            // The extra folder is persisted under its directory name, in the temporary app data
            // set by TestSupport.
            PersistSettings.AddPath(extraName, extraPath);
        }

        (HTTPControlViewModel, ConcurrentQueue<string>) Start(bool useCors = false)
        {
            var (hub, log, events) = TestSupport.RegisterServices();
            var vm = new HTTPControlViewModel(new HostNavigator(), null, settings, events, hub);
            vm.BasePath = basePath;
            vm.ListenIP = "127.0.0.1";
            vm.Port = TestSupport.FreePort().ToString();
            vm.UseCors = useCors;
            vm.StartCommand.Execute(null);
            // StartCommand returns before the server listens, so this polls; Get gives null while
            // nothing accepts.
            TestSupport.WaitUntil(() => Get("/api/ping")?.IsSuccessStatusCode == true);
            return (vm, log);
        }

        HttpResponseMessage Get(string path, string origin = null)
        {
            // Requests go to settings.HTTPPort, not vm.Port, so they rely on starting having
            // stored the port there.
            var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{settings.HTTPPort}{path}");
            if (origin != null) request.Headers.Add("Origin", origin);
            // A refused connection yields null, so callers can wait for the server to come up or
            // confirm it has gone.
            try { return http.Send(request); } catch (HttpRequestException) { return null; }
        }

        string Text(string path) => Get(path).Content.ReadAsStringAsync().Result;

        static void Stop(HTTPControlViewModel vm)
        {
            vm.StopCommand.Execute(null);
            // The server stops asynchronously.
            TestSupport.WaitUntil(() => !vm.IsRunnning);
        }

        [Fact]
        public void ServesTheSharedAndExtraFoldersUntilStopped()
        {
            var (vm, log) = Start();
            Assert.True(vm.IsRunnning);
            Assert.Equal("i am ok!", Text("/api/ping"));
            var folders = JsonConvert.DeserializeObject<Dictionary<string, string>>(Text("/api/folders"));
            Assert.Equal(basePath, folders["Shared"]);
            Assert.Equal(extraPath, folders[extraName]);
            Assert.Equal("shared bytes", Text("/Shared/shared.txt"));
            Assert.Contains("extra-file.mp4", Text($"/{extraName}/"));
            Assert.Contains($"Monitoring Path: /Shared => {basePath}", log);
            Assert.Contains(log, m => m.Contains($"Now listening on: http://127.0.0.1:{settings.HTTPPort}"));
            // The server's "Content root path" line must never reach the log.
            Assert.DoesNotContain(log, m => m.Contains("Content root path"));

            Stop(vm);
            // Null means the connection was refused, so nothing listens after stopping.
            Assert.Null(Get("/api/ping"));
        }

        [Fact]
        public void AllowsAnyOriginOnlyWithUseCors()
        {
            foreach (var useCors in new[] { true, false })
            {
                var (vm, _) = Start(useCors);
                var response = Get("/api/ping", "http://player.example");
                // The header is sent only when UseCors is set, and then it is the wildcard.
                Assert.Equal(useCors, response.Headers.TryGetValues("Access-Control-Allow-Origin", out var origins));
                if (useCors) Assert.Equal("*", Assert.Single(origins));
                Stop(vm);
            }
        }

        [Fact]
        public void AnExtraFolderThatIsGoneIsNeitherServedNorListed()
        {
            // The folder is deleted while still listed in the persisted settings.
            Directory.Delete(extraPath, true);
            var (hub, _, events) = TestSupport.RegisterServices();
            var paths = new PathsControlViewModel(new HostNavigator(), null, settings, events, hub);
            paths.LoadAsync().Wait();
            Assert.DoesNotContain(extraPath, paths.Items);

            var (vm, _) = Start();
            Assert.DoesNotContain(extraName, JsonConvert.DeserializeObject<Dictionary<string, string>>(Text("/api/folders")).Keys);
            Assert.Equal(404, (int)Get($"/{extraName}/").StatusCode);
            Stop(vm);
        }

        [Fact]
        public void RemovePathForgetsTheFolder()
        {
            var (hub, _, events) = TestSupport.RegisterServices();
            var paths = new PathsControlViewModel(new HostNavigator(), null, settings, events, hub);
            paths.LoadAsync().Wait();
            Assert.Contains(extraPath, paths.Items);

            paths.RemovePath(extraPath);
            Assert.DoesNotContain(extraPath, paths.Items);
            // Removing the path drops it from the saved settings too, not just from the list.
            Assert.DoesNotContain(extraPath, settings.HTTPPaths.Values);
        }

        [Fact]
        public void FileMonitorReportsAChangeAfterItsFirstScanOnly()
        {
            int changes = 0;
            using var monitor = new FileMonitor(basePath, 1);
            monitor.FileChanged += (s, e) => Interlocked.Increment(ref changes);
            // This wait spans the monitor's first scan, which must take in the existing shared.txt
            // without raising FileChanged.
            Thread.Sleep(4000);
            Assert.Equal(0, changes);

            File.WriteAllText(Path.Combine(basePath, "new.mp4"), "new");
            TestSupport.WaitUntil(() => changes > 0);
            // The extra wait would catch a second report; one new file must give exactly one
            // change.
            Thread.Sleep(1500);
            Assert.Equal(1, changes);
        }
    }
}
