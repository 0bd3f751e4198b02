/*
 * Plain data holders: ArgType carries listen IP, port, CORS flag and a folder map;
 * MessageEventArgs carries a message's source and text.
 */
using System;
using System.Collections.Generic;

namespace wpfcoretest
{
    public class ArgType
    {
        public string ListenIP { get; set; }
        public int Port { get; set; }
        public bool UseCors { get; set; }
        public Dictionary<string,string> Folders { get; set; }
    }

    public class MessageEventArgs : EventArgs
    {
        public string Source { get; set; }
        public string Message { get; set; }
    }
}
