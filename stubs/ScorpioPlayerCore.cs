// Stand-in for ScorpioPlayer.Core (dalnefen.ScorpioPlayer.Core), the Scorpio player's outside library that no
// package registry serves: the types of the TCP protocol that the server speaks with the player.
using Microsoft.AspNetCore.StaticFiles;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace dalnefen.ScorpioPlayer.Core
{
    /// <summary>What the client asks for; 0 ends a session.</summary>
    public enum SocketAction
    {
        OpenFile = 1,
        SetPosition,
        GetFileLength,
        ReadBytes,
        ReadBytes2,
        EnumDirectories,
        EnumSubtitle,
        EnumFolders,
        EnumSubFolders,
        EnumFiles,
        GetPlayList,
    }

    /// <summary>Little-endian reader; a string is an Int32 byte count, then UTF-8.</summary>
    public class BinaryReader2 : BinaryReader
    {
        public BinaryReader2(Stream input) : base(input, Encoding.UTF8) { }

        public string ReadString(ref int bytesCounter)
        {
            int count = ReadInt32();
            var bytes = ReadBytes(count);
            if (bytes.Length != count) throw new EndOfStreamException();
            bytesCounter += 4 + count;
            return Encoding.UTF8.GetString(bytes);
        }
    }

    /// <summary>Little-endian, unbuffered writer; a string is an Int32 byte count, then UTF-8.</summary>
    public class BinaryWriter2 : BinaryWriter
    {
        public BinaryWriter2(Stream output) : base(output, Encoding.UTF8) { }

        public void Write(string value, ref int bytesCounter)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            Write(bytes);
            bytesCounter += 4 + bytes.Length;
        }
    }

    public class ActiveTcpListener : TcpListener
    {
        public ActiveTcpListener(IPAddress localaddr, int port) : base(localaddr, port) { }

        public bool IsActive => Active;
    }

    public class ScorpioServerFile
    {
        public string Name { get; set; }
        public string FileType { get; set; }
        public string ContentType { get; set; }
        public string Folder { get; set; }
        public string FullName { get; set; }
    }

    public class ScorpioServerFolder
    {
        public string Name { get; set; }
        public string FullName { get; set; }
    }

    public class SubtitlePackage
    {
        public string Name { get; set; }
        public string Base64 { get; set; }
    }

    public class ScorpioStreamingServerInfo
    {
        public string Platform { get; set; }
        public int Version { get; set; }
    }

    public static class Extension
    {
        static readonly FileExtensionContentTypeProvider _contentTypes = new();
        static readonly string[] _subtitleTypes = { ".srt", ".ass", ".ssa", ".vtt", ".sub", ".smi" };

        /// <summary>The MIME type of a file extension such as ".mp4".</summary>
        public static string GetContentType(string extension)
            => _contentTypes.TryGetContentType("file" + extension, out var contentType) ? contentType : "application/octet-stream";

        public static bool IsSubtitleType(string extension)
            => _subtitleTypes.Contains(extension?.ToLowerInvariant());
    }

    public static class MediaServer
    {
        public static class EX
        {
            /// <summary>The folder's name and full name; null for a folder that is hidden or cannot be read.</summary>
            public static ScorpioServerFolder GetScorpioServerFolder(string path)
            {
                try
                {
                    var folder = new DirectoryInfo(path);
                    if (folder.Attributes.HasFlag(FileAttributes.Hidden)) return null;
                    folder.EnumerateFileSystemInfos().Any();
                    return new ScorpioServerFolder { Name = folder.Name, FullName = folder.FullName };
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}

namespace dalnefen.ScorpioPlayer.Core.NewPlayback
{
    public class TypedEventArgs<T> : EventArgs
    {
        public T Value { get; set; }
    }
}
