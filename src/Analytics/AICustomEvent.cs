/*
 * Sends application telemetry through Application Insights using one static TelemetryClient that
 * the static constructor builds once per process. That constructor wires dependency tracking, a
 * Live Metrics processor, and fixed user, session, device and global properties into the client
 * context. Each Track method then calls EnsureUser to refresh the user identity properties, adds
 * device details to the payload with TrySetDeviceInfo, and sends an event, trace, exception, page
 * view or metric. Calling UpdateUser first makes later tracking on that instance use the given ids
 * instead of those read from IAppSettings. Failures are caught and dropped, so a failing call
 * sends nothing and raises nothing.
 */
using DeviceDetectorNET;

using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.DependencyCollector;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.PerfCounterCollector.QuickPulse;
using Microsoft.ApplicationInsights.Metrics;

using System;
using System.Collections.Generic;
using System.Linq;

namespace wpfcoretest
{
    public class AICustomEvent : ICustomEvent
    {
        /// <summary>
        /// Starts a request operation on the shared client; disposing the returned holder ends the
        /// operation and sends its RequestTelemetry. If the client could not be built, the call
        /// fails inside the try and null is returned, which a using statement accepts without
        /// disposing anything.
        /// </summary>
        public IDisposable StartOp(string name)
        {
            try
            {
                return _client.StartOperation<RequestTelemetry>(name);
            }
            catch (Exception e)
            {

            }

            return null;
        }

        static TelemetryClient _client = null;
        static string _platform = null;
        static string _appVersion = null;
        static string _packageName = null;
        static string SessionId = null;

        static String getCurrentVersion()
        {
            try
            {
                var version = new Version(6, 0, 0, 0);
                return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            }
            catch (Exception e)
            {

            }
            return "0.0.0.0";
        }
        /// <summary>
        /// Runs once, before the type is first used. The session id is created before the try so it
        /// is set even when later setup fails. If the settings lookup or any step before the client
        /// is constructed throws, _client stays null and every later call fails silently inside its
        /// own catch.
        /// </summary>
        static AICustomEvent()
        {
            SessionId = Guid.NewGuid().ToString();
            try
            {
                var AppInsightsInstrumentationKey = "<instrumentation-key>";
                var AppQuickPulseKey = "<quick-pulse-api-key>";
                _platform = "Windows";
                _appVersion = getCurrentVersion();


                var config = Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration.CreateDefault();
                config.TelemetryInitializers.Add(new HttpDependenciesParsingTelemetryInitializer());
                InitializeDependencyTracking(config);
                _packageName = "ScorpioMediaServer_Desktop";
                config.InstrumentationKey = AppInsightsInstrumentationKey;
                QuickPulseTelemetryProcessor quickPulseProcessor = null;
                // The factory passed to Use runs during Build, and that is what assigns
                // quickPulseProcessor. Build must therefore come before
                // RegisterTelemetryProcessor, which would otherwise receive null.
                config.DefaultTelemetrySink.TelemetryProcessorChainBuilder
                        .Use((next) =>
                        {
                            quickPulseProcessor = new QuickPulseTelemetryProcessor(next);
                            return quickPulseProcessor;
                        })
                        .Build();

                // Initialize followed by RegisterTelemetryProcessor connects the module to the
                // processor created in the chain above; the API key authenticates the Live Metrics
                // channel.
                var quickPulseModule = new QuickPulseTelemetryModule();

                quickPulseModule.AuthenticationApiKey = AppQuickPulseKey;

                quickPulseModule.Initialize(config);
                quickPulseModule.RegisterTelemetryProcessor(quickPulseProcessor);

                IAppSettings appsettings = IOC.Container.GetInstance<IAppSettings>();
                _client = new TelemetryClient(config);

                if (appsettings.UserID.IsNotEmptyItems())
                {
                    TryRun(() =>
                    {
                        _client.Context.User.AuthenticatedUserId = appsettings.UserID;
                    });
                }
                // The tracking id is filled only when empty: DeviceCode is used if set, otherwise
                // a new GUID. For example, a DeviceCode of "A1" becomes both UserIDTracker and
                // Context.User.Id. The chosen value is written back to appsettings.
                TryRun(() =>
                {
                    if (!appsettings.UserIDTracker.IsNotEmptyItems())
                    {
                        if (appsettings.DeviceCode.IsNotEmptyItems())
                        {
                            appsettings.UserIDTracker = appsettings.DeviceCode;
                        }
                        else
                        {
                            appsettings.UserIDTracker = Guid.NewGuid().ToString();
                        }
                    }
                    TryRun(() =>
                    {
                        _client.Context.User.Id = appsettings.UserIDTracker;
                    });
                });

                // Device type, model and brand come from one detector; each assignment is wrapped
                // separately so a detector error leaves only that one field unset.
                DeviceDetector DeviceInfo = new DeviceDetector("");
                TryRun(() =>
                {
                    _client.Context.Session.Id = SessionId;
                });
                TryRun(() =>
                {
                    _client.Context.Device.Type = DeviceInfo.IsDesktop() ? "Desktop" : "Unknown";
                });
                TryRun(() =>
                {
                    _client.Context.Device.Model = DeviceInfo.GetModel();
                });
                TryRun(() =>
                {
                    _client.Context.Device.OemName = DeviceInfo.GetBrand();
                });

                // The client attaches global properties to every item it sends; Add on this new
                // client's dictionary succeeds once per key.
                TryRun(() =>
                {
                    _client.Context.GlobalProperties.Add("Language", System.Globalization.CultureInfo.CurrentCulture.Name);
                });
                TryRun(() =>
                {
                    _client.Context.GlobalProperties.Add("LanguageUI", System.Globalization.CultureInfo.CurrentUICulture.Name);
                });


                TryRun(() =>
                {
                    _client.Context.GlobalProperties.Add("Platfom", _platform);
                });
                TryRun(() =>
                {
                    _client.Context.GlobalProperties.Add("AppVersion", _appVersion);
                });
                TryRun(() =>
                {
                    _client.Context.GlobalProperties.Add("SessionId", SessionId);
                });
                TryRun(() =>
                {
                    _client.Context.GlobalProperties.Add("AppPackage", _packageName);
                });
            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Creates and initializes a dependency collector on the config. The listed domains receive
        /// no correlation headers on outgoing HTTP calls, and activities from the two listed
        /// diagnostic sources are collected as dependencies.
        /// </summary>
        private static DependencyTrackingTelemetryModule InitializeDependencyTracking(TelemetryConfiguration configuration)
        {
            var module = new DependencyTrackingTelemetryModule();
            {
                module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("core.windows.net");
                module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("core.chinacloudapi.cn");
                module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("core.cloudapi.de");
                module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("core.usgovcloudapi.net");
                module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("localhost");
                module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("127.0.0.1");
                module.IncludeDiagnosticSourceActivities.Add("Microsoft.Azure.ServiceBus");
                module.IncludeDiagnosticSourceActivities.Add("Microsoft.Azure.EventHubs");
            }
            module.Initialize(configuration);
            return module;
        }
        /// <summary>
        /// Runs an action and discards any exception, so one failing context assignment does not
        /// stop the ones after it; a null action does nothing.
        /// </summary>
        public static void TryRun(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Stores ids for this instance and sets the flag that stops EnsureUser from reloading them
        /// from settings; nothing is sent until the next Track call.
        /// </summary>
        public void UpdateUser(string userId, string profileId)
        {
            _userId = userId;
            _profileId = profileId;
            _userUpdated = true;
        }
        string _userId = null;
        string _profileId = null;
        bool _userUpdated = false;
        /// <summary>
        /// Called at the start of each Track method. The context is shared while the ids are per
        /// instance, so the last instance to track sets the user for all. If _profileId is null,
        /// its ToString throws inside TryRun and the previous ProfileId value stays in place.
        /// </summary>
        void EnsureUser()
        {
            try
            {
                IAppSettings appsettings = IOC.Container.GetInstance<IAppSettings>();
                if (!_userUpdated)
                {
                    _userId = appsettings.UserID;
                    _profileId = appsettings.ProfileID;
                }
                TryRun(() =>
                {
                    _client.Context.User.AuthenticatedUserId = _userId;
                });

                TryRun(() =>
                {
                    _client.Context.GlobalProperties["UserId"] = _userId;
                });
                TryRun(() =>
                {
                    _client.Context.GlobalProperties["ProfileId"] = _profileId.ToString();
                });
                TryRun(() =>
                {
                    _client.Context.GlobalProperties["DeviceCode"] = appsettings.DeviceCode;
                });
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Uses the enum member's name as the event name and then follows the string overload's
        /// path.
        /// </summary>
        public void TrackEvent(CustomEventNames name, Dictionary<string, string> payload)
        {
            try
            {
                TrackEvent(name.ToString(), payload);
            }
            catch (Exception e)
            {
            }
        }
        public void TrackEvent(string name, Dictionary<string, string> payload)
        {
            try
            {
                EnsureUser();
                if (payload == null)
                {
                    payload = new Dictionary<string, string>();
                }
                // Device keys are written into the caller's own dictionary when one is passed, so
                // the caller sees those keys added afterward.
                TrySetDeviceInfo(payload);
                _client.TrackEvent(name, payload);
            }
            catch (Exception e)
            {

            }

        }

        public void TrackTrace(string name)
        {
            try
            {
                TrackTrace(name, null);

            }
            catch (Exception e)
            {

            }

        }
        public void TrackTrace(string name, Dictionary<string, string> payload)
        {
            try
            {
                EnsureUser();
                if (payload == null)
                {
                    payload = new Dictionary<string, string>();
                }
                TrySetDeviceInfo(payload);
                _client.TrackTrace(name, payload);

            }
            catch (Exception e)
            {

            }

        }
        public void TrackError(Exception error)
        {
            TrackError(error, null);
        }
        public void TrackError(Exception error, Dictionary<string, string> payload)
        {
            try
            {
                EnsureUser();
                if (payload == null)
                {
                    payload = new Dictionary<string, string>();
                }
                TrySetDeviceInfo(payload);
                // Payload entries, including the added device keys, are copied into the
                // exception's own Properties because TrackException here takes only the telemetry
                // object.
                var ex = new ExceptionTelemetry();
                ex.Exception = error;
                foreach(var temp in payload)
                {
                    ex.Properties.Add(temp.Key, temp.Value);
                }
                _client.TrackException(ex);
            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// A key is overwritten only when its reader returns a value passing IsNotEmptyItems, so a
        /// caller's existing entry survives an empty reading. A reader that throws skips just its
        /// own key. A new detector is created on every call.
        /// </summary>
        void TrySetDeviceInfo(Dictionary<string, string> dic)
        {
            DeviceDetector DeviceInfo = new DeviceDetector("");
            TrySetValue("DeviceInfoModel", () => DeviceInfo.GetModel());
            TrySetValue("DeviceInfoManufacturer", () => DeviceInfo.GetBrand());
            TrySetValue("DeviceInfoName", () => DeviceInfo.GetDeviceName());
            TrySetValue("DeviceInfoPlatform", () => DeviceInfo.IsDesktop() ? "Desktop" : "Unknown");
            TrySetValue("DeviceInfoMachineName", () => System.Environment.MachineName);

            void TrySetValue(string key, Func<string> reader)
            {
                try
                {
                    var value = reader?.Invoke();
                    if (value.IsNotEmptyItems())
                    {
                        dic[key] = value;
                    }
                }
                catch (Exception e)
                {

                }
            }
        }
        public void TrackView(CustomPageViewNames name, Dictionary<string,string> payload)
        {
            try
            {
                EnsureUser();
                if (payload == null)
                {
                    payload = new Dictionary<string, string>();
                }
                TrySetDeviceInfo(payload);
                var page = new PageViewTelemetry();
                page.Name = name.ToString();
                foreach (var temp in payload)
                {
                    page.Properties.Add(temp.Key, temp.Value);
                }
                _client.TrackPageView(page);
            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Treats each byte as one tick slot: Sum is the number of nonzero bytes and Count is the
        /// array length. For bytes {0,5,0,1} this gives Sum 2, Count 4, Bits "0101", Bytes
        /// "0,5,0,1" and Ticks "2". Null bytes give Sum 0, Count 0 and empty strings. Min and Max
        /// are set only when given.
        /// </summary>
        public void TrackMetrics(string name, byte[] bytes, double? min, double? max, Dictionary<string,string> payload)
        {

            try
            {
                EnsureUser();
                if (payload == null)
                {
                    payload = new Dictionary<string, string>();
                }
                TrySetDeviceInfo(payload);
                bytes ??= new byte[0];
                var metric = new MetricTelemetry();
                metric.Name = name;
                int totalTicks = bytes.Count((c) => c != 0);
                metric.Sum = totalTicks;
                metric.Count = bytes.Length;
                if (min != null)
                {
                    metric.Min = min;
                }
                if (max != null)
                {
                    metric.Max = max;
                }
                foreach (var temp in payload)
                {
                    metric.Properties.Add(temp.Key, temp.Value);
                }
                // These three keys are added after the payload, so a payload that already holds
                // Bits, Bytes or Ticks makes Add throw, and the catch drops the metric.
                metric.Properties.Add("Bits", string.Join("", bytes.Select((c) => c == 0 ? 0 : 1)));
                metric.Properties.Add("Bytes", string.Join(",", bytes));
                metric.Properties.Add("Ticks", totalTicks.ToString());
                _client.TrackMetric(metric);
            }
            catch (Exception e)
            {

            }

        }
    }
}
