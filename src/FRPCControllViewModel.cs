/*
 * Backs a panel that edits the five values an frpc client needs (server address and port, local
 * address and port, remote port) and starts or stops that client. Values are read from
 * IAppSettings at construction, and every property setter writes straight back, so an edit is
 * persisted as soon as it is accepted. Each Change command opens a text dialog, validates the text
 * and assigns the property. Start passes the current values to FRPProcessRunner, whose output
 * lines are relayed to the message hub. Commands and LoadAsync record tracking events through
 * ICustomEvent; the Change commands do so only when a value is accepted.
 */
using dalnefen.Toolkit14;
using dalnefen.ScorpioPlayer.Core.NewPlayback;
using ModernWpf.Controls;
using MoviesFinder;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace wpfcoretest
{
    public class FRPCControllViewModel : dalnefen.Toolkit14.ViewModelBase
    {
        private readonly IHostNavigator hostNavigator;
        private readonly ISysTray sysTray;
        private readonly IAppSettings appSettings;
        private readonly IMessageHub _messageHub;

        public FRPCControllViewModel(IHostNavigator hostNavigator, ISysTray sysTray, IAppSettings appSettings, ICustomEvent customEvent, IMessageHub messageHub)
        {
            // InitCommands runs before the fields are assigned. This works because the command
            // bodies read the fields only when they execute, never during construction.
            InitCommands();
            this.hostNavigator = hostNavigator;
            this.sysTray = sysTray;
            // appSettings must be assigned before the property assignments below, because every
            // FRPC setter writes back into it; moving this line later would throw a
            // NullReferenceException.
            this.appSettings = appSettings;
            CustomEvent = customEvent;
            _messageHub = messageHub;
            _runner = new FRPProcessRunner();
            // The handler runs on whatever thread raises MessageReceived, which is the process
            // output reader and not necessarily the UI thread.
            _runner.MessageReceived += (a, b) =>
            {
                WriteLine(b.Value);
            };
            // Stored values that IsNotEmptyItems rejects are skipped, so that property keeps a
            // null backing field.
            if (appSettings.FRPCServerIP.IsNotEmptyItems())
            {
                FRPCServerIP = appSettings.FRPCServerIP;
            }
            if (appSettings.FRPCServerPort.IsNotEmptyItems())
            {
                FRPCServerPort = appSettings.FRPCServerPort;
            }
            if (appSettings.FRPCLocalIP.IsNotEmptyItems())
            {
                FRPCLocalIP = appSettings.FRPCLocalIP;
            }
            if (appSettings.FRPCLocalPort.IsNotEmptyItems())
            {
                FRPCLocalPort = appSettings.FRPCLocalPort;
            }
            if (appSettings.FRPCRemotePort.IsNotEmptyItems())
            {
                FRPCRemotePort = appSettings.FRPCRemotePort;
            }
        }

        public SimpleCommand StartCommand { get; set; }

        public SimpleCommand StopCommand { get; set; }

        public SimpleCommand ChangeServerIPCommand { get; set; }

        public SimpleCommand ChangeServerPortCommand { get; set; }

        public SimpleCommand ChangeLocalIPCommand { get; set; }

        public SimpleCommand ChangeLocalPortCommand { get; set; }

        public SimpleCommand ChangeRemotePortCommand { get; set; }

        /// <summary>
        /// Recomputed on every read. It has no setter, so the FRPCServerIP setter raises its change
        /// notification instead.
        /// </summary>
        public bool HasFRPCServerIP => FRPCServerIP.IsNotEmptyItems();

        private void InitCommands()
        {
            // All five Change commands follow one pattern: open the edit dialog with the current
            // value, then in the OK callback reject empty text, parse it, and store the normalized
            // form.
            ChangeRemotePortCommand = new SimpleCommand(async (p) =>
            {
                await ShowEditTextDialog(ex.Translate("Code_FRPCControl_RemotePort"), FRPCRemotePort, (newText) =>
                {
                    if (newText.IsNotEmptyItems())
                    {
                        // Accepts 1 through IPEndPoint.MaxPort (65535), so port 0 is excluded. The
                        // parsed number is stored, so "080" is saved as "80", while "70000" or
                        // "abc" keeps the old value and shows an alert.
                        if (int.TryParse(newText, out var port) && port >= 1 && port <= IPEndPoint.MaxPort)
                        {
                            FRPCRemotePort = port.ToString();
                            // The tracked payload carries the stored string, not the raw text that
                            // was typed.
                            CustomEvent.TrackEvent(nameof(FRPCControllViewModel) + "_" + nameof(ChangeRemotePortCommand), new Dictionary<string, string>() { { "Port", FRPCRemotePort } });
                        }
                        else
                        {
                            Alert(ex.Translate("Code_Invalid_Port_Format"));
                        }
                    }
                    else
                    {
                        Alert(ex.Translate("Code_Port_CannotBe_Null"));
                    }
                });
            });

            ChangeServerPortCommand = new SimpleCommand(async (p) =>
            {
                await ShowEditTextDialog(ex.Translate("Code_FRPCControl_ServerPort"), FRPCServerPort, (newText) =>
                {
                    if (newText.IsNotEmptyItems())
                    {
                        if (int.TryParse(newText, out var port) && port >= 1 && port <= IPEndPoint.MaxPort)
                        {
                            FRPCServerPort = port.ToString();
                            CustomEvent.TrackEvent(nameof(FRPCControllViewModel) + "_" + nameof(ChangeServerPortCommand), new Dictionary<string, string>() { { "Port", FRPCServerPort } });
                        }
                        else
                        {
                            Alert(ex.Translate("Code_Invalid_Port_Format"));
                        }
                    }
                    else
                    {
                        Alert(ex.Translate("Code_Port_CannotBe_Null"));
                    }
                });
            });

            ChangeServerIPCommand = new SimpleCommand(async (p) =>
            {
                await ShowEditTextDialog(ex.Translate("Code_FRPCControl_ServerIP"), FRPCServerIP, (newText) =>
                {
                    if (newText.IsNotEmptyItems())
                    {
                        if (IPAddress.TryParse(newText, out var ipaddr))
                        {
                            FRPCServerIP = ipaddr.ToString();
                            CustomEvent.TrackEvent(nameof(FRPCControllViewModel) + "_" + nameof(ChangeServerIPCommand), new Dictionary<string, string>() { { "IP", FRPCServerIP } });
                        }
                        else
                        {
                            Alert(ex.Translate("Code_Invalid_IP_Format"));
                        }
                    }
                    else
                    {
                        Alert(ex.Translate("Code_IP_Address_CannotBe_Null"));
                    }
                });
            });

            // Same validation as the server port; only the target property and the event name
            // differ.
            ChangeLocalPortCommand = new SimpleCommand(async (p) =>
            {
                await ShowEditTextDialog(ex.Translate("Code_FRPCControl_LocalPort"), FRPCLocalPort, (newText) =>
                {
                    if (newText.IsNotEmptyItems())
                    {
                        if (int.TryParse(newText, out var port) && port >= 1 && port <= IPEndPoint.MaxPort)
                        {
                            FRPCLocalPort = port.ToString();
                            CustomEvent.TrackEvent(nameof(FRPCControllViewModel) + "_" + nameof(ChangeLocalPortCommand), new Dictionary<string, string>() { { "Port", FRPCLocalPort } });
                        }
                        else
                        {
                            Alert(ex.Translate("Code_Invalid_Port_Format"));
                        }
                    }
                    else
                    {
                        Alert(ex.Translate("Code_Port_CannotBe_Null"));
                    }
                });
            });

            ChangeLocalIPCommand = new SimpleCommand(async (p) =>
            {
                await ShowEditTextDialog(ex.Translate("Code_FRPCControl_LocalIP"), FRPCLocalIP, (newText) =>
                {
                    if (newText.IsNotEmptyItems())
                    {
                        if (IPAddress.TryParse(newText, out var ipaddr))
                        {
                            FRPCLocalIP = ipaddr.ToString();
                            CustomEvent.TrackEvent(nameof(FRPCControllViewModel) + "_" + nameof(ChangeLocalIPCommand), new Dictionary<string, string>() { { "IP", FRPCLocalIP } });
                        }
                        else
                        {
                            Alert(ex.Translate("Code_Invalid_IP_Format"));
                        }
                    }
                    else
                    {
                        Alert(ex.Translate("Code_IP_Address_CannotBe_Null"));
                    }
                });
            });

            // Start runs synchronously. An exception from writing the config or launching the
            // executable is shown in a message box, and IsRunnning is left unchanged.
            StartCommand = new SimpleCommand((p) =>
            {
                try
                {
                    CustomEvent.TrackEvent(nameof(FRPCControllViewModel) + "_" + nameof(StartCommand), new Dictionary<string, string>());
                    // The config is rewritten to the same temp path on every start, so only the
                    // latest configuration exists on disk.
                    var tempFile = Path.Combine(Path.GetTempPath(), "frpc.ini");
                    // ForceStop clears the runner's own handle and kills every process named frpc
                    // on the machine. Without this step, Start would return early while a previous
                    // handle is still held.
                    _runner.ForceStop(); // stop any previous frpc process instances.
                    string frpcExePath = wpfcoretest.ex.GetAppPath("win32/frpc.exe");
                    _runner.Start(FRPCServerIP, FRPCServerPort, FRPCLocalIP, FRPCLocalPort, FRPCRemotePort,
                        frpcExePath, // exe path
                        tempFile); // ini file path
                    // Set once Start returns, so it means a launch was issued. It is not updated
                    // when the process later exits.
                    IsRunnning = true;
                }
                catch (Exception ex)
                {
                    // Inside this catch, ex is the caught exception, which hides the ex helper
                    // class used elsewhere for Translate.
                    ModernWpf.MessageBox.Show(ex.Message);
                }
            });

            StopCommand = new SimpleCommand((p) =>
            {
                try
                {
                    CustomEvent.TrackEvent(nameof(FRPCControllViewModel) + "_" + nameof(StopCommand), new Dictionary<string, string>());
                    // Like Start, this kills every frpc process by name, not only the one this
                    // runner launched.
                    _runner.ForceStop();
                    IsRunnning = false;
                }
                catch (Exception ex)
                {
                    ModernWpf.MessageBox.Show(ex.Message);
                }
            });
        }

        void WriteLine(string v)
        {
            // Each line is tagged with this type's full name as its source key.
            _messageHub.WriteLine(this.GetType().FullName, v);
        }

        /// <summary>
        /// Builds a ModernWpf ContentDialog holding one TextBox prefilled with initValue, then
        /// awaits it. newValue is called only from the OK button's command, with the box's text at
        /// that moment. Cancelling or closing the dialog returns without calling it.
        /// </summary>
        static async Task ShowEditTextDialog(string title, string initValue, Action<string> newValue)
        {
            var dialog = new ContentDialog()
            {
                Title = title,
            };

            var textbox = new TextBox();
            textbox.Text = initValue;
            dialog.Content = textbox;

            dialog.PrimaryButtonText = ex.Translate("Code_OK");
            dialog.SecondaryButtonText = ex.Translate("Code_Cancel");
            // The lambda is marked async but awaits nothing, so the callback runs synchronously
            // when OK is pressed.
            dialog.PrimaryButtonCommand = new SimpleCommand(async (p) =>
            {
                var newText = textbox.Text;
                newValue?.Invoke(newText);
            });

            await dialog.ShowAsync();
        }

        /// <summary>
        /// Shows a modal message box. The Change commands use it to report validation failures.
        /// </summary>
        public void Alert(string message)
        {
            ModernWpf.MessageBox.Show(message);
        }

        private bool _IsRunnning;
        public bool IsRunnning
        {
            get => _IsRunnning;
            // Changes only through StartCommand and StopCommand.
            set => Set(nameof(IsRunnning), ref _IsRunnning, value);
        }

        private string _serverIP;
        public string FRPCServerIP
        {
            get => _serverIP;
            set
            {
                // Set updates the field and raises the notification. The write to appSettings
                // happens on every assignment, including the constructor's, which rewrites the
                // value just loaded.
                Set(nameof(FRPCServerIP), ref _serverIP, value);
                appSettings.FRPCServerIP = value;
                RaisePropertyChanged(nameof(HasFRPCServerIP));
            }
        }

        private string _serverPort;
        public string FRPCServerPort
        {
            get => _serverPort;
            set
            {
                Set(nameof(FRPCServerPort), ref _serverPort, value);
                // Same persist-on-set pattern as FRPCServerIP. Values are stored as strings and
                // are validated only by the Change commands, not here.
                appSettings.FRPCServerPort = value;
            }
        }

        private string _localIP;
        public string FRPCLocalIP
        {
            get => _localIP;
            set
            {
                Set(nameof(FRPCLocalIP), ref _localIP, value);
                appSettings.FRPCLocalIP = value;
            }
        }

        private string _localPort;
        public string FRPCLocalPort
        {
            get => _localPort;
            set
            {
                Set(nameof(FRPCLocalPort), ref _localPort, value);
                appSettings.FRPCLocalPort = value;
            }
        }

        private string _remotePort;
        public string FRPCRemotePort
        {
            get => _remotePort;
            set
            {
                Set(nameof(FRPCRemotePort), ref _remotePort, value);
                appSettings.FRPCRemotePort = value;
            }
        }

        public ICustomEvent CustomEvent { get; }
        /// <summary>
        /// Created once in the constructor and reused across every start and stop.
        /// </summary>
        private FRPProcessRunner _runner;

        public override async Task LoadAsync()
        {
            // Loading only records a tracking event; the values were already filled in by the
            // constructor.
            CustomEvent.TrackEvent(nameof(FRPCControllViewModel) + "_" + nameof(LoadAsync), new Dictionary<string, string>());
        }
    }
}
