/*
 * Declares the settings contract the app reads and writes: addresses, ports and base paths for the
 * TCP and HTTP servers, FRPC addresses and ports, user and device identifiers, and start-up and
 * log-sending switches. Every value is a string except HTTPPaths, a get-only dictionary.
 */
using System.Collections.Generic;

namespace wpfcoretest
{
    public interface IAppSettings
    {
        public string RuntimeConfigID { get; set; }
        public string TCPIPBasePath { get; set; }
        public string TCPIPPort { get; set; }
        public string TCPIPIP { get; set; }

        public string FRPCServerIP { get; set; }
        public string FRPCServerPort { get; set; }
        public string FRPCLocalIP { get; set; }
        public string FRPCRemotePort { get; set; }
        public string FRPCLocalPort { get; set; }

        public Dictionary<string, string> HTTPPaths { get; }
        public string HTTPBasePath { get; set; }
        public string HTTPPort { get; set; }
        public string HTTPIP { get; set; }
        public string UserID { get; set; }
        public string ProfileID { get; set; }
        public string DeviceCode { get; set; }
        public string UserIDTracker { get; set; }
        public string AutoStart { get; set; }
        public string SendLog { get; set; }
    }
}
