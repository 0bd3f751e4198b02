/*
 * Serves files from a shared folder to clients over a binary TCP protocol and reports traffic
 * rates as properties. Start opens the listener and starts a one-second timer that turns shared
 * byte counters into BytesInPerSecText and BytesOutPerSecText. It then accepts clients in a loop
 * and runs each session on its own task. A session reads Int32 action codes until it receives 0,
 * answering each from the file it holds open or by listing folders and files beneath BasePath,
 * with client-given paths checked by InBasePath. Stop closes the listener and timer, which ends
 * the accept loop and makes open sessions quit before their next command.
 */
using dalnefen.ScorpioPlayer.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using ModernWpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace wpfcoretest
{
    internal class TCPIP : dalnefen.Toolkit14.ViewModelBase
    {
        /// <summary>
        /// Fires once a second while the server runs; it is created in Start and is disposed and
        /// cleared by Stop.
        /// </summary>
        Timer timer;
        private bool _running;
        /// <summary>
        /// Listener shared by Start, Stop and every session, each of which checks it before
        /// handling a command.
        /// </summary>
        ActiveTcpListener server;

        /// <summary>
        /// Stops the listener and closes its socket, so the pending accept in Start throws and is
        /// handled there; then it drops the rate timer and clears IsRunning. Sessions already
        /// connected keep their client and end only at their next command, when the activity check
        /// throws.
        /// </summary>
        public void Stop()
        {
            server?.Stop();
            server?.Server.Close();
            server?.Server.Dispose();

            timer?.Dispose();
            timer = null;
            IsRunning = false;
        }

        /// <summary>
        /// Root of the shared folder, which must be set before Start, since sessions resolve every
        /// listing and lookup against it.
        /// </summary>
        public string BasePath { get; set; }
        string _bytesOutPerSecText, _bytesInPerSecText;
        /// <summary>
        /// Both texts are set from the timer callback, which runs on a thread-pool thread rather
        /// than the caller's thread.
        /// </summary>
        public string BytesOutPerSecText { get { return _bytesOutPerSecText; } set { this.Set(ref _bytesOutPerSecText, value); } }
        public string BytesInPerSecText { get { return _bytesInPerSecText; } set { this.Set(ref _bytesInPerSecText, value); } }

        /// <summary>
        /// Returns the instance itself, so ViewModel.BasePath inside the session lambdas is this
        /// object's BasePath.
        /// </summary>
        public TCPIP ViewModel => this;

        public bool IsRunning { get { return _running; } set { this.Set(ref _running, value); } }

        /// <summary>
        /// Because the method is async void, the caller regains control when it first waits for a
        /// client, after the listener is up, the timer is running and IsRunning is true; errors
        /// never reach the caller and are handled by the catch blocks below.
        /// </summary>
        public async void Start(System.Net.IPAddress localAddr, Int32 port)
        {
            try
            {
                server = new ActiveTcpListener(localAddr, port);
                server.Start();

                // Byte counters shared by the timer and all sessions; the timer reads and zeroes
                // them each second, so each value holds the traffic of the last second. Strings
                // read, file data and strings written, and the file length reply are counted, but
                // action codes and numeric arguments read from the client are not.
                int bytesIn = 0;
                int bytesOut = 0;

                timer = new Timer(async (a) =>
                {
                    // Above 1024 kB the rate is shown in MB: 3,145,728 bytes is 3072 kB, so the
                    // text reads 3.0 MB/s, while 512,000 bytes stays below and reads 500.0 kB/s.
                    // Each branch resets its counter for the next second.
                    if (bytesOut / 1024.0 > 1024.0)
                    {
                        BytesOutPerSecText = $"{(bytesOut / 1024.0 / 1024.0).ToString("0.0")} MB/s";
                        bytesOut = 0;
                    }
                    else
                    {
                        BytesOutPerSecText = $"{(bytesOut / 1024.0).ToString("0.0")} kB/s";
                        bytesOut = 0;
                    }
                    if (bytesIn / 1024.0 > 1024.0)
                    {
                        BytesInPerSecText = $"{(bytesIn / 1024.0 / 1024.0).ToString("0.0")} MB/s";
                        bytesIn = 0;
                    }
                    else
                    {
                        BytesInPerSecText = $"{(bytesIn / 1024.0).ToString("0.0")} kB/s";
                        bytesIn = 0;
                    }
                }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));

                WriteLine("waiting for connection...");

                IsRunning = true;

                // Loops until the accept throws once Stop has closed the listener; each client is
                // handed to its own task without awaiting it, so many sessions run at once.
                while (true)
                {
                    TcpClient client = await server.AcceptTcpClientAsync();
                    // Per-client open file, declared outside the task so the continuation can
                    // dispose it however the session ends.
                    FileStream fileStream = null;
                    _ = Task.Run(() =>
                    {
                        WriteLine($"session #{Task.CurrentId} connected.");

                        using var stream = client.GetStream();

                        var reader = new BinaryReader2(stream);
                        var writer = new BinaryWriter2(stream);

                        BinaryReader fileStreamReader = null;

                        // Each pass reads one Int32 action code; 0 ends the session normally, and
                        // a code with no matching case is ignored before the next code is read.
                        int i = 0;
                        while ((i = reader.ReadInt32()) != 0)
                        {
                            // Checked before each command so that a session ends, faulted, soon
                            // after Stop; this exception is raised inside the task, so the outer
                            // catch never sees it.
                            if (!server.IsActive)
                            {
                                throw new ObjectDisposedException("server stopped.");
                            }
                            switch ((SocketAction)i)
                            {
                                case SocketAction.OpenFile:
                                    {
                                        // Closes the file from any earlier OpenFile, so a session
                                        // holds at most one open file.
                                        if (fileStream != null)
                                        {
                                            fileStream.Dispose();
                                            fileStream = null;
                                        }
                                        // The request is a JSON file description. FullName is
                                        // taken as a path and must pass InBasePath; failing that,
                                        // Folder names a direct subfolder of BasePath that holds
                                        // Name, and with neither the file lies directly in
                                        // BasePath. A missing folder or file makes First throw and
                                        // ends the session, and no reply is sent.
                                        string fileServerFileJson = reader.ReadString(ref bytesIn);
                                        var sm = JsonConvert.DeserializeObject<ScorpioServerFile>(fileServerFileJson);

                                        if (sm.FullName != null)
                                        {
                                            fileStream = new FileInfo(InBasePath(sm.FullName)).OpenRead();
                                        }
                                        else if (!string.IsNullOrEmpty(sm.Folder))
                                        {
                                            fileStream = Directory.GetDirectories(ViewModel.BasePath)
                                                .Select(c => new DirectoryInfo(c))
                                                .First(d => d.Name == sm.Folder)
                                                .GetFiles()
                                                .First(d => d.Name == sm.Name)
                                                .OpenRead();
                                        }
                                        else
                                        {
                                            fileStream = Directory.GetFiles(ViewModel.BasePath)
                                                .Select(c => new FileInfo(c))
                                                .First(d => d.Name == sm.Name)
                                                .OpenRead();
                                        }

                                        break;
                                    }
                                case SocketAction.SetPosition:
                                    {
                                        // Moves the read position of the open file without a
                                        // reply; OpenFile must come first, because fileStream is
                                        // null until then.
                                        UInt64 position = reader.ReadUInt64();
                                        fileStream.Position = (long)position;
                                        break;
                                    }
                                case SocketAction.GetFileLength:
                                    // Replies with the file length as an 8-byte unsigned integer.
                                    writer.Write((UInt64)fileStream.Length);
                                    bytesOut += 8;
                                    writer.Flush();
                                    break;
                                case SocketAction.ReadBytes:
                                    {
                                        // Reads the next lengthToRead bytes from the current
                                        // position and replies with exactly that many bytes.
                                        UInt32 lengthToRead = reader.ReadUInt32();
                                        // A new reader over the same file is made for each
                                        // request; disposing it would also close fileStream.
                                        fileStreamReader = new BinaryReader(fileStream);
                                        // Bytes actually available: for a 1000-byte file at
                                        // position 900 and a request of 256, this is 100.
                                        var readBytesCount = (UInt32)Math.Min(fileStream.Length - fileStream.Position, lengthToRead);
                                        if (lengthToRead == readBytesCount)
                                        {
                                            var buffer = fileStreamReader.ReadBytes((int)lengthToRead);
                                            writer.Write(buffer);
                                            bytesOut += buffer.Length;
                                        }
                                        else
                                        {
                                            // Near the end of the file the reply is zero-padded:
                                            // in the example, 100 file bytes go into a 256-byte
                                            // zeroed buffer and 256 bytes are sent, yet bytesOut
                                            // grows by only 100. The client must therefore use the
                                            // file length to tell data from padding.
                                            var buffer = fileStreamReader.ReadBytes((int)readBytesCount);
                                            var newBuffer = new byte[lengthToRead];
                                            buffer.CopyTo(newBuffer, 0);
                                            writer.Write(newBuffer);
                                            bytesOut += buffer.Length;
                                        }
                                        writer.Flush();
                                        break;
                                    }
                                case SocketAction.ReadBytes2:
                                    {
                                        // Like ReadBytes, but the request also carries a position,
                                        // with the UInt32 length first and then the UInt64 offset;
                                        // the file moves there before reading, and the reply is
                                        // padded the same way.
                                        UInt32 lengthToRead = reader.ReadUInt32();
                                        UInt64 positionToRead = reader.ReadUInt64();
                                        fileStream.Position = (long)positionToRead;

                                        fileStreamReader = new BinaryReader(fileStream);
                                        var readBytesCount = (UInt32)Math.Min(fileStream.Length - fileStream.Position, lengthToRead);
                                        if (lengthToRead == readBytesCount)
                                        {
                                            var buffer = fileStreamReader.ReadBytes((int)lengthToRead);
                                            writer.Write(buffer);
                                            bytesOut += buffer.Length;
                                        }
                                        else
                                        {
                                            var buffer = fileStreamReader.ReadBytes((int)readBytesCount);
                                            var newBuffer = new byte[lengthToRead];
                                            buffer.CopyTo(newBuffer, 0);
                                            writer.Write(newBuffer);
                                            bytesOut += buffer.Length;
                                        }
                                        writer.Flush();
                                        break;
                                    }
                                case SocketAction.EnumDirectories:
                                    // Lists only the files lying directly in BasePath, not its
                                    // folders, as JSON with name, extension and content type,
                                    // leaving FullName and Folder unset.
                                    var json = JsonConvert
                                        .SerializeObject(
                                            Directory.GetFiles(ViewModel.BasePath)
                                            .Select(c => new FileInfo(c))
                                            .Select(c => new ScorpioServerFile()
                                            {
                                                Name = c.Name,
                                                FileType = c.Extension,
                                                ContentType = Extension.GetContentType(c.Extension)
                                            })
                                        );
                                    writer.Write(json, ref bytesOut);
                                    writer.Flush();
                                    break;
                                case SocketAction.EnumSubtitle:
                                    {
                                        // Finds subtitles for a media file described as in
                                        // OpenFile, looking in the folder that holds that file.
                                        string fileServerFileJson2 = reader.ReadString(ref bytesIn);
                                        var sm = JsonConvert.DeserializeObject<ScorpioServerFile>(fileServerFileJson2);
                                        IEnumerable<FileInfo> subtitleFiles;
                                        // Candidates are files whose names contain the media name
                                        // with its extension removed and whose extension counts as
                                        // a subtitle type: for Name Film.mkv and FileType .mkv the
                                        // stem is Film, so Film.en.srt matches. Replace removes
                                        // every occurrence of the extension, not only the trailing
                                        // one.
                                        if (sm.FullName != null)
                                        {
                                            subtitleFiles = new FileInfo(InBasePath(sm.FullName))
                                                .Directory.GetFiles()
                                                .Where(c => c.Name.Contains(sm.Name.Replace(sm.FileType, string.Empty)))
                                                .Where(c => Extension.IsSubtitleType(c.Extension));
                                        }
                                        else if (!string.IsNullOrEmpty(sm.Folder))
                                        {
                                            subtitleFiles = Directory.GetDirectories(ViewModel.BasePath)
                                                .Select(c => new DirectoryInfo(c))
                                                .First(d => d.Name == sm.Folder)
                                                .GetFiles()
                                                .Where(c => c.Name.Contains(sm.Name.Replace(sm.FileType, string.Empty)))
                                                .Where(c => Extension.IsSubtitleType(c.Extension));
                                        }
                                        else
                                        {
                                            subtitleFiles = Directory.GetFiles(ViewModel.BasePath)
                                                .Select(c => new FileInfo(c))
                                                .Where(c => c.Name.Contains(sm.Name.Replace(sm.FileType, string.Empty)))
                                                .Where(c => Extension.IsSubtitleType(c.Extension));
                                        }
                                        // The query runs only when enumerated here; each match is
                                        // sent whole, base64-encoded with its name, in one JSON
                                        // array, and no match gives an empty array.
                                        var spList = new List<SubtitlePackage>();
                                        foreach (var subtitleFile in subtitleFiles)
                                        {
                                            var subtitlePackage = new SubtitlePackage()
                                            {
                                                Base64 = Convert.ToBase64String(File.ReadAllBytes(subtitleFile.FullName)),
                                                Name = subtitleFile.Name
                                            };
                                            spList.Add(subtitlePackage);
                                        }
                                        var json2 = JsonConvert.SerializeObject(spList);
                                        writer.Write(json2, ref bytesOut);
                                        writer.Flush();
                                        break;
                                    }
                                case SocketAction.EnumFolders:
                                    {
                                        // Lists the direct subfolders of BasePath, dropping any
                                        // for which GetScorpioServerFolder returns null.
                                        var json2 = JsonConvert.SerializeObject(Directory.GetDirectories(ViewModel.BasePath)
                                                .Select(c => MediaServer.EX.GetScorpioServerFolder(c))
                                                .Where(c => c != null));
                                        writer.Write(json2, ref bytesOut);
                                        writer.Flush();
                                        break;
                                    }
                                case SocketAction.EnumSubFolders:
                                    {
                                        // Gives the same listing for the subfolders of a
                                        // client-given path, which must pass InBasePath.
                                        var json2 = JsonConvert.SerializeObject(Directory.GetDirectories(InBasePath(reader.ReadString(ref bytesIn)))
                                                .Select(c => MediaServer.EX.GetScorpioServerFolder(c))
                                                .Where(c => c != null));
                                        writer.Write(json2, ref bytesOut);
                                        writer.Flush();
                                        break;
                                    }
                                case SocketAction.EnumFiles:
                                    {
                                        // The argument is either a folder path or the name of a
                                        // direct subfolder of BasePath. Directory.Exists resolves
                                        // a relative path against the process working directory,
                                        // and only an existing path takes the first branch, where
                                        // it must then pass InBasePath. Every returned entry
                                        // carries its full path and folder name.
                                        string folderName2 = reader.ReadString(ref bytesIn);
                                        if (Directory.Exists(folderName2))
                                        {
                                            folderName2 = InBasePath(folderName2);
                                            DirectoryInfo folderName = new DirectoryInfo(folderName2);
                                            var json2 = JsonConvert.SerializeObject(Directory.GetFiles(folderName2).Select(c => new FileInfo(c)).Select(c => new ScorpioServerFile()
                                            {
                                                Name = c.Name,
                                                ContentType = Extension.GetContentType(c.Extension),
                                                FileType = c.Extension,
                                                Folder = folderName.Name,
                                                FullName = c.FullName
                                            }));
                                            writer.Write(json2, ref bytesOut);
                                        }
                                        else
                                        {
                                            // Treated as a subfolder name; First throws and ends
                                            // the session when no direct subfolder of BasePath has
                                            // that name.
                                            DirectoryInfo folder = Directory
                                                .GetDirectories(ViewModel.BasePath)
                                                .Select(c => new DirectoryInfo(c))
                                                .First(c => c.Name == folderName2);
                                            var json2 = JsonConvert.SerializeObject(folder.GetFiles().Select(c => new ScorpioServerFile()
                                            {
                                                Name = c.Name,
                                                ContentType = Extension.GetContentType(c.Extension),
                                                FileType = c.Extension,
                                                Folder = folder.Name,
                                                FullName = c.FullName
                                            }));
                                            writer.Write(json2, ref bytesOut);
                                        }
                                        break;
                                    }
                                case SocketAction.GetPlayList:
                                    // Replies with fixed server details: a platform string and a
                                    // version number.
                                    writer.Write(JsonConvert.SerializeObject(new ScorpioStreamingServerInfo() { Platform = "Windows_Desktop", Version = 3 }), ref bytesOut);
                                    writer.Flush();
                                    break;
                            }
                        }
                        WriteLine($"session #{Task.CurrentId} disconnected.");
                    }).ContinueWith(t =>
                    {
                        // Runs after the session however it ended, so the open file is released
                        // even on a fault. A faulted session logs the message of the first inner
                        // exception under the task id, which matches the id logged on connect.
                        fileStream?.Dispose();
                        if (t.IsFaulted) WriteLine($"session #{t.Id} ended: {t.Exception.InnerException.Message}");
                    });
                }
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
                // Raised by server.Start when the port is taken, which happens before the timer
                // starts and before IsRunning is set, so only a message is shown.
                MessageBox.Show(e.Message);
            }
            catch (SocketException e)
            {
                // Other socket errors end the server through Stop, except OperationAborted, which
                // is only logged.
                WriteLine("SocketException: " + e.Message);
                if (e.SocketErrorCode != SocketError.OperationAborted) Stop();
            }
            catch (ObjectDisposedException)
            {
                // Reached when the accept loop meets a disposed listener, as after Stop; this
                // handler repeats the listener shutdown and clears IsRunning without touching the
                // timer.
                server?.Stop();
                server?.Server.Close();
                server?.Server.Dispose();
                WriteLine($"server #{Task.CurrentId} stopped.");
                IsRunning = false;
            }
            catch (Exception e)
            {
                // Any other error is shown to the user, and the listener is shut down the same
                // way.
                MessageBox.Show(e.Message);
                server?.Stop();
                server?.Server.Close();
                server?.Server.Dispose();
                WriteLine($"server #{Task.CurrentId} stopped.");
                IsRunning = false;
            }
        }

        /// <summary>The full path of a path that the client names, only if it lies in the shared folder.</summary>
        private string InBasePath(string path)
        {
            // Makes the path absolute, resolving a relative one against the working directory,
            // then takes it relative to the absolute BasePath. With BasePath D:\Media,
            // D:\Media\a.mkv gives a.mkv and passes, D:\Other\a.mkv gives ..\Other\a.mkv and
            // throws, and a path on another drive stays rooted and throws. The exception faults
            // the session like any other.
            var fullPath = Path.GetFullPath(path);
            var relative = Path.GetRelativePath(Path.GetFullPath(ViewModel.BasePath), fullPath);
            if (relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar) || Path.IsPathRooted(relative))
                throw new UnauthorizedAccessException($"{path} is not in the shared folder.");
            return fullPath;
        }

        private void WriteLine(string v)
        {
            // Resolves the message hub from the container on every call and tags each line with
            // this class's full type name.
            var messageHub = IOC.Container.GetInstance<IMessageHub>();
            messageHub.WriteLine(GetType().FullName, v);
        }
    }
}
