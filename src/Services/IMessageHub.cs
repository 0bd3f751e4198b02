using System;

namespace wpfcoretest
{
    public interface IMessageHub
    {
        event EventHandler<MessageEventArgs> MessageReceived;

        /// <summary>
        /// source names the writer. TCPIP passes its full type name.
        /// </summary>
        void WriteLine(string source, string message);
    }
}
