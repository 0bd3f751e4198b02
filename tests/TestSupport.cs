/*
 * Supplies shared test plumbing. RecordingCustomEvent queues the names of tracked events and
 * traces. TestSupport creates unique temporary folders, registers the services the servers resolve
 * with a recorded message log, finds a free loopback port and polls for a condition.
 */
using dalnefen.Toolkit14;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using wpfcoretest;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScorpioMediaServer.Tests
{
    /// <summary>Records what the app tracks, instead of sending it to Application Insights.</summary>
    public class RecordingCustomEvent : ICustomEvent
    {
        /// <summary>
        /// A concurrent queue lets a test read events while other threads are still adding them.
        /// </summary>
        public ConcurrentQueue<string> Events { get; } = new();

        /// <summary>
        /// Only the event name is kept; payloads are dropped.
        /// </summary>
        public void TrackEvent(CustomEventNames name, Dictionary<string, string> payload) => Events.Enqueue(name.ToString());
        public void TrackEvent(string name, Dictionary<string, string> payload = null) => Events.Enqueue(name);
        public void TrackView(CustomPageViewNames name, Dictionary<string, string> payload) { }
        public void UpdateUser(string userId, string profileId) { }
        public void TrackError(Exception error, Dictionary<string, string> payload) { }
        public void TrackError(Exception error) { }
        /// <summary>
        /// Traces land in the same queue as events, so a test checks both through one collection.
        /// </summary>
        public void TrackTrace(string name) => Events.Enqueue(name);
        public void TrackMetrics(string name, byte[] bytes, double? min, double? max, Dictionary<string, string> payload) { }
        public IDisposable StartOp(string name) => null;
    }

    public static class TestSupport
    {
        /// <summary>Settings live under a temporary folder: LocalApplicationData follows XDG_DATA_HOME here.</summary>
        [ModuleInitializer]
        public static void UseTemporaryAppData()
            => Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder());

        /// <summary>
        /// The GUID in "N" format gives a 32-digit hex suffix, so each call creates a folder that
        /// no other test uses.
        /// </summary>
        public static string NewFolder()
            => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sms-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>Registers anew what the app's servers resolve from IOC.Container (the same object as
        /// IoCContainer.Instancce), as IOC.Initialize does; returns the hub, its recorded log and the tracked events.</summary>
        public static (IMessageHub Hub, ConcurrentQueue<string> Log, RecordingCustomEvent Events) RegisterServices()
        {
            var container = IoCContainer.Instancce;
            // Singleton lifetime makes the app and the test resolve the same instance, which is
            // how the test sees what the app tracks.
            container.Register(typeof(ICustomEvent), typeof(RecordingCustomEvent), LifetimeType.Singleton);
            container.Register(typeof(IMessageHub), typeof(InAppMessageHub), LifetimeType.Singleton);
            var hub = container.GetInstance<IMessageHub>();
            var log = new ConcurrentQueue<string>();
            // The handler is attached before any server starts, so no early message is lost from
            // the returned log.
            hub.MessageReceived += (s, e) => log.Enqueue(e.Message);
            return (hub, log, (RecordingCustomEvent)container.GetInstance<ICustomEvent>());
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused port, which is read back and
            // released for the server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Checks the condition first, so one that already holds returns at once; otherwise it
        /// polls every 50 ms and throws a TimeoutException once the deadline, 10 seconds by
        /// default, has passed.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int seconds = 10)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException("condition not met in time");
                Thread.Sleep(50);
            }
        }
    }
}
