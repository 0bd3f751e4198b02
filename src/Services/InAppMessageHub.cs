/*
 * Each accepted line is sent to the custom event tracker as a trace and then to MessageReceived
 * subscribers, tagged with the caller's source.
 */
using System;

namespace wpfcoretest
{
    public class InAppMessageHub : IMessageHub
    {
        private readonly ICustomEvent customEvent;

        public event EventHandler<MessageEventArgs> MessageReceived;

        public InAppMessageHub(ICustomEvent customEvent)
        {
            this.customEvent = customEvent;
        }
        public void WriteLine(string source, string message)
        {
            // Empty messages and any containing "Content root path" are dropped before tracing or
            // notifying.
            if (message.IsEmptyItems())
            {
                return;
            }

            if (message.Contains("Content root path"))
            {
                return;
            }

            customEvent.TrackTrace(message);
            MessageReceived?.Invoke(this, new MessageEventArgs { Source = source, Message = message });
        }
    }
}
