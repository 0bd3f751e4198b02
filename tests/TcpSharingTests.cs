/*
 * Exercises the TCP file-sharing server end to end. Each test starts a TCPIPControlViewModel on a
 * free loopback port, serving a fresh temporary folder that holds a 100-byte movie.mp4, a
 * movie.srt and season1/ep1.avi. The nested Client speaks the binary protocol directly: it writes
 * an int action code, then any arguments, and reads back either a JSON string or raw values. The
 * tests check listings, seeking and padded reads, and subtitle lookup. They also check that a
 * missing file or a path outside the shared folder ends only that session while the listener keeps
 * accepting, and that saved settings are restored on construction.
 */
using dalnefen.ScorpioPlayer.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using wpfcoretest;
using Xunit;

namespace ScorpioMediaServer.Tests
{
    public class TcpSharingTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty folder to
        /// share.
        /// </summary>
        readonly string basePath = TestSupport.NewFolder();
        /// <summary>
        /// The bytes run from 1 to 100 and none is zero, so the zero padding expected from
        /// ReadBytes2 cannot be mistaken for file content.
        /// </summary>
        readonly byte[] video = Enumerable.Range(0, 100).Select(i => (byte)(i + 1)).ToArray();
        /// <summary>
        /// The same settings object is handed to every view model this instance builds, so values
        /// set in one test case are visible to the next view model it constructs.
        /// </summary>
        readonly AppSettings settings = new AppSettings();

        /// <summary>
        /// Lays out the shared tree: a video with a matching subtitle at the top level, and one
        /// episode one folder down.
        /// </summary>
        public TcpSharingTests()
        {
            File.WriteAllBytes(Path.Combine(basePath, "movie.mp4"), video);
            File.WriteAllText(Path.Combine(basePath, "movie.srt"), "1\n00:00:01,000 --> 00:00:02,000\nhello\n");
            Directory.CreateDirectory(Path.Combine(basePath, "season1"));
            File.WriteAllBytes(Path.Combine(basePath, "season1", "ep1.avi"), new byte[] { 9, 8, 7 });
        }

        /// <summary>
        /// Each call binds a newly found free port, so servers from earlier tests never collide
        /// with this one.
        /// </summary>
        TCPIPControlViewModel StartServer(RecordingCustomEvent events)
        {
            var vm = new TCPIPControlViewModel(new HostNavigator(), null, settings, events);
            vm.BasePath = basePath;
            vm.ListenIP = "127.0.0.1";
            vm.Port = TestSupport.FreePort().ToString();
            vm.StartCommand.Execute(null);
            return vm;
        }

        class Client : IDisposable
        {
            readonly TcpClient tcp = new TcpClient();
            public readonly BinaryWriter2 Writer;
            public readonly BinaryReader2 Reader;
            int bytes;

            public Client(string port)
            {
                tcp.Connect("127.0.0.1", int.Parse(port));
                // A 10-second receive timeout makes a silent server fail the read with an
                // IOException instead of hanging the test.
                tcp.ReceiveTimeout = 10000;
                Writer = new BinaryWriter2(tcp.GetStream());
                Reader = new BinaryReader2(tcp.GetStream());
            }

            /// <summary>
            /// Writes the action code and, when given, a string argument, then reads one string
            /// reply and deserializes it as JSON into T.
            /// </summary>
            public T Ask<T>(SocketAction action, string argument = null)
            {
                Writer.Write((int)action);
                if (argument != null) Writer.Write(argument, ref bytes);
                return JsonConvert.DeserializeObject<T>(Reader.ReadString(ref bytes));
            }

            /// <summary>
            /// Sends no reply read: the server opens the file for later GetFileLength, SetPosition
            /// and ReadBytes calls on the same connection.
            /// </summary>
            public void Open(ScorpioServerFile file)
            {
                Writer.Write((int)SocketAction.OpenFile);
                Writer.Write(JsonConvert.SerializeObject(file), ref bytes);
            }

            /// <summary>
            /// Unlike Ask, the reply is a raw unsigned 64-bit length, not JSON.
            /// </summary>
            public ulong Length()
            {
                Writer.Write((int)SocketAction.GetFileLength);
                return Reader.ReadUInt64();
            }

            public void Dispose() => tcp.Dispose();
        }

        [Fact]
        public void SharesTheFolderOverThePlayersProtocol()
        {
            // Registration happens before the server starts, so the log captures the session
            // messages checked at the end.
            var (_, log, events) = TestSupport.RegisterServices();
            var vm = StartServer(events);
            Assert.True(vm.IsRunnning);
            string season = Path.Combine(basePath, "season1");

            using (var client = new Client(vm.Port))
            {
                var info = client.Ask<ScorpioStreamingServerInfo>(SocketAction.GetPlayList);
                Assert.Equal(("Windows_Desktop", 3), (info.Platform, info.Version));

                var files = client.Ask<List<ScorpioServerFile>>(SocketAction.EnumDirectories);
                // EnumDirectories lists only top-level files, so ep1.avi in season1 is absent; the
                // names are sorted because their order is not asserted.
                Assert.Equal(new[] { "movie.mp4", "movie.srt" }, files.Select(f => f.Name).OrderBy(n => n));
                Assert.Equal(("video/mp4", ".mp4"), files.Where(f => f.Name == "movie.mp4").Select(f => (f.ContentType, f.FileType)).Single());

                client.Open(new ScorpioServerFile { Name = "movie.mp4" });
                Assert.Equal(100UL, client.Length());
                client.Writer.Write((int)SocketAction.SetPosition);
                client.Writer.Write(10UL);
                client.Writer.Write((int)SocketAction.ReadBytes);
                client.Writer.Write(5U);
                // Position 10 and count 5 select indices 10 to 14, which hold the values 11 to 15.
                Assert.Equal(video.Skip(10).Take(5), client.Reader.ReadBytes(5));
                client.Writer.Write((int)SocketAction.ReadBytes2);
                client.Writer.Write(8U);
                client.Writer.Write(97UL);
                // Reading 8 bytes at offset 97 of a 100-byte file yields only 3 real bytes (98,
                // 99, 100), so the test expects 5 zero bytes padding the reply to the requested 8.
                Assert.Equal(video.Skip(97).Concat(new byte[5]), client.Reader.ReadBytes(8));

                var subtitles = client.Ask<List<SubtitlePackage>>(SocketAction.EnumSubtitle,
                    JsonConvert.SerializeObject(new ScorpioServerFile { Name = "movie.mp4", FileType = ".mp4" }));
                Assert.Equal("movie.srt", Assert.Single(subtitles).Name);
                Assert.Equal(File.ReadAllBytes(Path.Combine(basePath, "movie.srt")), Convert.FromBase64String(subtitles[0].Base64));

                var folders = client.Ask<List<ScorpioServerFolder>>(SocketAction.EnumFolders);
                Assert.Equal(("season1", season), (Assert.Single(folders).Name, folders[0].FullName));
                var subFolders = client.Ask<List<ScorpioServerFolder>>(SocketAction.EnumSubFolders, basePath);
                Assert.Equal("season1", Assert.Single(subFolders).Name);

                // EnumFiles must accept both a folder name relative to the base path and its full
                // path, and report the same episode for each.
                foreach (var folder in new[] { "season1", season })
                {
                    var episode = Assert.Single(client.Ask<List<ScorpioServerFile>>(SocketAction.EnumFiles, folder));
                    Assert.Equal(("ep1.avi", "season1", Path.Combine(season, "ep1.avi"), "video/x-msvideo"),
                        (episode.Name, episode.Folder, episode.FullName, episode.ContentType));
                }

                // Open must also resolve a file through its Folder name; the length of 3 shows
                // ep1.avi, not movie.mp4, was opened.
                client.Open(new ScorpioServerFile { Name = "ep1.avi", Folder = "season1" });
                Assert.Equal(3UL, client.Length());
                client.Open(new ScorpioServerFile { Name = "ep1.avi", FullName = Path.Combine(season, "ep1.avi") });
                client.Writer.Write((int)SocketAction.ReadBytes);
                client.Writer.Write(3U);
                Assert.Equal(new byte[] { 9, 8, 7 }, client.Reader.ReadBytes(3));
                // Sends an action code of 0 before the using block closes the connection; the wait
                // below then looks for the session to report it disconnected.
                client.Writer.Write(0);
            }

            // The session ends on the server side after the client closes, so the log is polled
            // rather than checked at once.
            TestSupport.WaitUntil(() => log.Any(m => m.EndsWith("disconnected.")));
            Assert.Contains("waiting for connection...", log);
            Assert.Contains(log, m => m.StartsWith("session #") && m.EndsWith(" connected."));
            vm.StopCommand.Execute(null);
            Assert.False(vm.IsRunnning);
            Assert.Contains("TCPIPControlViewModel_StartCommand", events.Events);
        }

        [Fact]
        public void AMissingFileEndsOnlyThatSession()
        {
            var (_, _, events) = TestSupport.RegisterServices();
            var vm = StartServer(events);
            try
            {
                using (var client = new Client(vm.Port))
                {
                    client.Open(new ScorpioServerFile { Name = "missing.mp4" });
                    // The server ends the session instead of answering, so reading the length
                    // fails with an IOException.
                    Assert.ThrowsAny<IOException>(() => client.Length());
                }
                // A second connection still gets version 3, showing the listener survived the
                // failed session.
                using (var next = new Client(vm.Port))
                    Assert.Equal(3, next.Ask<ScorpioStreamingServerInfo>(SocketAction.GetPlayList).Version);
            }
            finally
            {
                vm.StopCommand.Execute(null);
            }
        }

        [Fact]
        public void PathsOutsideTheSharedFolderEndTheSession()
        {
            var (_, log, events) = TestSupport.RegisterServices();
            string outside = TestSupport.NewFolder(), otherFile = Path.Combine(outside, "other.mp4");
            File.WriteAllBytes(otherFile, video);
            File.WriteAllText(Path.Combine(outside, "other.srt"), "subtitle");
            Directory.CreateDirectory(Path.Combine(outside, "private"));
            var otherJson = JsonConvert.SerializeObject(new ScorpioServerFile { Name = "other.mp4", FileType = ".mp4", FullName = otherFile });
            var vm = StartServer(events);
            try
            {
                // Each request points outside the shared folder and ends its session, so every one
                // needs a new Client.
                foreach (var ask in new Action<Client>[] {
                    c => { c.Open(new ScorpioServerFile { Name = "other.mp4", FullName = otherFile }); c.Length(); },
                    c => c.Ask<List<SubtitlePackage>>(SocketAction.EnumSubtitle, otherJson),
                    c => c.Ask<List<ScorpioServerFolder>>(SocketAction.EnumSubFolders, outside),
                    c => c.Ask<List<ScorpioServerFile>>(SocketAction.EnumFiles, outside) })
                    using (var client = new Client(vm.Port))
                        Assert.ThrowsAny<IOException>(() => ask(client));
                // One "is not in the shared folder." entry is expected per request, four in all.
                TestSupport.WaitUntil(() => log.Count(m => m.EndsWith("is not in the shared folder.")) == 4);
            }
            finally
            {
                vm.StopCommand.Execute(null);
            }
        }

        [Fact]
        public void RestoresSavedSettingsButNotAFolderThatIsGone()
        {
            // The constructor reads these saved values, so they must be set before the view model
            // is built.
            settings.TCPIPBasePath = basePath;
            settings.TCPIPIP = "127.0.0.2";
            settings.TCPIPPort = "4455";
            var vm = new TCPIPControlViewModel(new HostNavigator(), null, settings, new RecordingCustomEvent());
            Assert.Equal((basePath, "127.0.0.2", "4455"), (vm.BasePath, vm.ListenIP, vm.Port));

            Directory.Delete(basePath, true);
            // After the folder is deleted, a new view model restores no base path even though the
            // setting still names it.
            Assert.Null(new TCPIPControlViewModel(new HostNavigator(), null, settings, new RecordingCustomEvent()).BasePath);
        }
    }
}
