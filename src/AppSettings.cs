/*
 * Stores application settings as one small text file per key under local application data, in
 * ScorpioMediaServer\Settings. PersistSettings owns that folder: Get and Set read and overwrite
 * the file named after a key, and StartWith gathers every file sharing a name prefix. Served HTTP
 * folders are files named HTTPPaths_ plus a folder name, holding the folder path; AddPath writes
 * them, AppSettings.HTTPPaths lists them and RemovePath deletes one. AppSettings goes to disk on
 * every property get and set, with nothing cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace wpfcoretest
{
    public static class PersistSettings
    {
        /// <summary>
        /// Absolute Settings folder path, set by the static constructor before any member runs, so
        /// Get, Set and StartWith can rely on the folder existing.
        /// </summary>
        static string _appdata;
        /// <summary>
        /// Builds ScorpioMediaServer\&lt;folder&gt; beside the Settings folder, creating it and any
        /// missing parents on first use; _appdata is not touched.
        /// </summary>
        public static string GetAppDataPath(string folder)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScorpioMediaServer", folder);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        static PersistSettings()
        {
            _appdata = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScorpioMediaServer", "Settings");
            if (!Directory.Exists(_appdata))
            {
                Directory.CreateDirectory(_appdata);
            }
        }

        /// <summary>
        /// Returns the whole file text untrimmed. A missing key returns defaulValue without writing
        /// it, so the default keeps coming back until Set stores a value.
        /// </summary>
        public static string Get(string key, string defaulValue)
        {
            if (File.Exists(Path.Combine(_appdata, key)))
            {
                return File.ReadAllText(Path.Combine(_appdata, key));
            }
            else
            {
                return defaulValue;
            }
        }

        /// <summary>
        /// Maps file name to content for names beginning with keyStartWith, cutting every
        /// "HTTPPaths_" from the name: file HTTPPaths_music holding D:\Music yields ["music"] =
        /// "D:\Music".
        /// </summary>
        public static Dictionary<string, string> StartWith(string keyStartWith)
        {
            var result = new Dictionary<string, string>();
            foreach (var ff in Directory.GetFiles(_appdata).Select(c => new FileInfo(c)).Where(c => c.Name.StartsWith(keyStartWith)).ToArray())
            {
                string s = File.ReadAllText(ff.FullName);
                result[ff.Name.Replace("HTTPPaths_", string.Empty)] = s;
            }
            return result;
        }


        /// <summary>
        /// The combined path is absolute, so Set's own Path.Combine returns it unchanged; writing
        /// the same folder name twice keeps only the later path.
        /// </summary>
        public static void AddPath(string folderName, string path)
        {
            Set(Path.Combine(_appdata, "HTTPPaths_" + folderName), path);
        }

        /// <summary>
        /// Reverse lookup: entries are reread from disk and the first whose path matches exactly,
        /// case included, picks the file to delete. With no match FirstOrDefault gives a default
        /// pair whose key is null.
        /// </summary>
        public static void RemovePath(string path)
        {
            var settings = new AppSettings();
            var key = settings.HTTPPaths.FirstOrDefault(c => c.Value == path).Key;
            if (key.IsNotEmptyItems())
            {
                var file = Path.Combine(_appdata, "HTTPPaths_" + key);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }


        public static void Set(string key, string value)
        {
            File.WriteAllText(Path.Combine(_appdata, key), value);
        }
    }


    /// <summary>
    /// Each property reads and writes the PersistSettings file of the same name, so separate
    /// instances share values. Flags are text: SendLog defaults to "True" and AutoStart to "False",
    /// as bool.ToString gives them.
    /// </summary>
    public class AppSettings : IAppSettings
    {
        public string RuntimeConfigID
        {
            get
            {
                return PersistSettings.Get("RuntimeConfigID", string.Empty);
            }
            set
            {
                PersistSettings.Set("RuntimeConfigID", value);
            }
        }

        public string SendLog
        {
            get
            {
                return PersistSettings.Get("SendLog", true.ToString());
            }
            set
            {
                PersistSettings.Set("SendLog", value);
            }
        }

        public string AutoStart
        {
            get
            {
                return PersistSettings.Get("AutoStart", false.ToString());
            }
            set
            {
                PersistSettings.Set("AutoStart", value);
            }
        }

        public string FRPCServerIP
        {
            get
            {
                return PersistSettings.Get("FRPCServerIP", string.Empty);
            }
            set
            {
                PersistSettings.Set("FRPCServerIP", value);
            }
        }

        public string FRPCServerPort
        {
            get
            {
                // Ports and addresses are returned exactly as stored, with no parsing or range
                // check here.
                return PersistSettings.Get("FRPCServerPort", "7000");
            }
            set
            {
                PersistSettings.Set("FRPCServerPort", value);
            }
        }

        public string FRPCLocalIP
        {
            get
            {
                return PersistSettings.Get("FRPCLocalIP", "127.0.0.1");
            }
            set
            {
                PersistSettings.Set("FRPCLocalIP", value);
            }
        }

        public string FRPCLocalPort
        {
            get
            {
                return PersistSettings.Get("FRPCLocalPort", "9989");
            }
            set
            {
                PersistSettings.Set("FRPCLocalPort", value);
            }
        }

        public string FRPCRemotePort
        {
            get
            {
                return PersistSettings.Get("FRPCRemotePort", "80");
            }
            set
            {
                PersistSettings.Set("FRPCRemotePort", value);
            }
        }


        public string UserIDTracker
        {
            get
            {
                return PersistSettings.Get("UserIDTracker", string.Empty);
            }
            set
            {
                PersistSettings.Set("UserIDTracker", value);
            }
        }

        public string DeviceCode
        {
            get
            {
                return PersistSettings.Get("DeviceCode", string.Empty);
            }
            set
            {
                PersistSettings.Set("DeviceCode", value);
            }
        }

        public string UserID
        {
            get
            {
                return PersistSettings.Get("UserID", string.Empty);
            }
            set
            {
                PersistSettings.Set("UserID", value);
            }
        }

        public string ProfileID
        {
            get
            {
                return PersistSettings.Get("ProfileID", string.Empty);
            }
            set
            {
                PersistSettings.Set("ProfileID", value);
            }
        }

        public string TCPIPBasePath
        {
            get
            {
                return PersistSettings.Get("TCPIPBasePath", string.Empty);
            }
            set
            {
                PersistSettings.Set("TCPIPBasePath", value);
            }
        }

        public string TCPIPPort
        {
            get
            {
                return PersistSettings.Get("TCPIPPort", "3320");
            }
            set
            {
                PersistSettings.Set("TCPIPPort", value);
            }
        }

        public string TCPIPIP
        {
            get
            {
                return PersistSettings.Get("TCPIPIP", "0.0.0.0");
            }
            set
            {
                PersistSettings.Set("TCPIPIP", value);
            }
        }

        public string HTTPBasePath
        {
            get
            {
                return PersistSettings.Get("HTTPBasePath", string.Empty);
            }
            set
            {
                PersistSettings.Set("HTTPBasePath", value);
            }
        }

        public string HTTPPort
        {
            get
            {
                return PersistSettings.Get("HTTPPort", "3321");
            }
            set
            {
                PersistSettings.Set("HTTPPort", value);
            }
        }

        public string HTTPIP
        {
            get
            {
                return PersistSettings.Get("HTTPIP", "0.0.0.0");
            }
            set
            {
                PersistSettings.Set("HTTPIP", value);
            }
        }

        /// <summary>
        /// Rebuilt from the folder on each access; editing the returned dictionary changes nothing
        /// on disk, which AddPath and RemovePath do.
        /// </summary>
        public Dictionary<string, string> HTTPPaths => PersistSettings.StartWith("HTTPPaths");
    }


}
