using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace wpfcoretest
{
    public static class IPersistSettings
    {
        static string _appdata;
        public static string GetAppDataPath(string folder)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScorpioMediaServer", folder);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        static IPersistSettings()
        {
            _appdata = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScorpioMediaServer", "Settings");
            if (!Directory.Exists(_appdata))
            {
                Directory.CreateDirectory(_appdata);
            }
        }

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


        public static void AddPath(string folderName, string path)
        {
            Set(Path.Combine(_appdata, "HTTPPaths_" + folderName), path);
        }

        public static void RemovePath(string path)
        {
            var settings = new AppSettings();
            var key = settings.HTTPPaths.Select(c => new dalnefen.Toolkit14.QueueItem { IMDbID = c.Key, Payload = c.Value }).FirstOrDefault(c => c.Payload == path)?.IMDbID;
            if (key.IsNotEmptyItems())
            {
                var skip = Path.Combine(_appdata, "HTTPPaths_" + key);
                if (File.Exists(skip))
                {
                    File.Delete(skip);
                }
            }
        }


        public static void Set(string key, string value)
        {
            File.WriteAllText(Path.Combine(_appdata, key), value);
        }
    }


    public class AppSettings : IAppSettings
    {
        public string RuntimeConfigID
        {
            get
            {
                return IPersistSettings.Get("RuntimeConfigID", string.Empty);
            }
            set
            {
                IPersistSettings.Set("RuntimeConfigID", value);
            }
        }

        public string SendLog
        {
            get
            {
                return IPersistSettings.Get("SendLog", true.ToString());
            }
            set
            {
                IPersistSettings.Set("SendLog", value);
            }
        }

        public string AutoStart
        {
            get
            {
                return IPersistSettings.Get("AutoStart", false.ToString());
            }
            set
            {
                IPersistSettings.Set("AutoStart", value);
            }
        }

        public string FRPCServerIP
        {
            get
            {
                return IPersistSettings.Get("FRPCServerIP", string.Empty);
            }
            set
            {
                IPersistSettings.Set("FRPCServerIP", value);
            }
        }

        public string FRPCServerPort
        {
            get
            {
                return IPersistSettings.Get("FRPCServerPort", "7000");
            }
            set
            {
                IPersistSettings.Set("FRPCServerPort", value);
            }
        }

        public string FRPCLocalIP
        {
            get
            {
                return IPersistSettings.Get("FRPCLocalIP", "127.0.0.1");
            }
            set
            {
                IPersistSettings.Set("FRPCLocalIP", value);
            }
        }

        public string FRPCLocalPort
        {
            get
            {
                return IPersistSettings.Get("FRPCLocalPort", "9989");
            }
            set
            {
                IPersistSettings.Set("FRPCLocalPort", value);
            }
        }

        public string FRPCRemotePort
        {
            get
            {
                return IPersistSettings.Get("FRPCRemotePort", "80");
            }
            set
            {
                IPersistSettings.Set("FRPCRemotePort", value);
            }
        }


        public string UserIDTracker
        {
            get
            {
                return IPersistSettings.Get("UserIDTracker", string.Empty);
            }
            set
            {
                IPersistSettings.Set("UserIDTracker", value);
            }
        }

        public string DeviceCode
        {
            get
            {
                return IPersistSettings.Get("DeviceCode", string.Empty);
            }
            set
            {
                IPersistSettings.Set("DeviceCode", value);
            }
        }

        public string UserID
        {
            get
            {
                return IPersistSettings.Get("UserID", string.Empty);
            }
            set
            {
                IPersistSettings.Set("UserID", value);
            }
        }

        public string ProfileID
        {
            get
            {
                return IPersistSettings.Get("ProfileID", string.Empty);
            }
            set
            {
                IPersistSettings.Set("ProfileID", value);
            }
        }

        public string TCPIPBasePath
        {
            get
            {
                return IPersistSettings.Get("TCPIPBasePath", string.Empty);
            }
            set
            {
                IPersistSettings.Set("TCPIPBasePath", value);
            }
        }

        public string TCPIPPort
        {
            get
            {
                return IPersistSettings.Get("TCPIPPort", "3320");
            }
            set
            {
                IPersistSettings.Set("TCPIPPort", value);
            }
        }

        public string TCPIPIP
        {
            get
            {
                return IPersistSettings.Get("TCPIPIP", "0.0.0.0");
            }
            set
            {
                IPersistSettings.Set("TCPIPIP", value);
            }
        }

        public string HTTPBasePath
        {
            get
            {
                return IPersistSettings.Get("HTTPBasePath", string.Empty);
            }
            set
            {
                IPersistSettings.Set("HTTPBasePath", value);
            }
        }

        public string HTTPPort
        {
            get
            {
                return IPersistSettings.Get("HTTPPort", "3321");
            }
            set
            {
                IPersistSettings.Set("HTTPPort", value);
            }
        }

        public string HTTPIP
        {
            get
            {
                return IPersistSettings.Get("HTTPIP", "0.0.0.0");
            }
            set
            {
                IPersistSettings.Set("HTTPIP", value);
            }
        }

        public Dictionary<string, string> HTTPPaths => IPersistSettings.StartWith("HTTPPaths");
    }


}
