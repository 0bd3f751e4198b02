/*
 * Backs a WPF panel that lets the user pick a folder, a listen IP and a port, then start or stop a
 * `TCPIP` server object with those values. The constructor builds the commands and mirrors the
 * server's `IsRunning` into its own property. It then restores any saved settings, and because
 * each property setter writes back to `appSettings`, the restored value is stored again. The IP
 * and port dialogs validate input before assigning it, while Start parses the stored strings again
 * and stops the server first. Usage events go through `CustomEvent` from every command and from
 * `LoadAsync`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using MoviesFinder;

namespace wpfcoretest
{
    public class TCPIPControlViewModel : dalnefen.Toolkit14.ViewModelBase
    {
        private readonly IHostNavigator hostNavigator;
        private readonly ISysTray sysTray;
        private readonly IAppSettings appSettings;

        private bool _IsRunnning = false;
        public TCPIPControlViewModel(IHostNavigator hostNavigator,
            ISysTray sysTray, IAppSettings appSettings,
            ICustomEvent customEvent)
        {
            // Commands are built before the dependencies are stored; this works because each
            // lambda reads `CustomEvent`, `ListenIP` and the rest only when it is executed.
            InitCommands();
            this.hostNavigator = hostNavigator;
            this.sysTray = sysTray;
            this.appSettings = appSettings;
            CustomEvent = customEvent;
            // Only `IsRunning` changes from the server are copied across, so the view can bind to
            // `IsRunnning` without knowing about `_TCPIP`.
            _TCPIP.PropertyChanged += (a, b) =>
            {
                if (b.PropertyName == nameof(_TCPIP.IsRunning))
                {
                    IsRunnning = _TCPIP.IsRunning;
                    RaisePropertyChanged(nameof(IsRunnning));
                }
            };


            // A saved folder is restored only if it is non-empty and still exists on disk;
            // otherwise `BasePath` stays null and `HasBasePath` is false.
            if (appSettings.TCPIPBasePath.IsNotEmptyItems() && Directory.Exists(appSettings.TCPIPBasePath))
            {
                BasePath = appSettings.TCPIPBasePath;
            }

            // Saved IP and port are not validated here, so a malformed stored value only surfaces
            // when `StartCommand` parses it.
            if (appSettings.TCPIPIP.IsNotEmptyItems())
            {
                ListenIP = appSettings.TCPIPIP;
            }

            if (appSettings.TCPIPPort.IsNotEmptyItems())
            {
                Port = appSettings.TCPIPPort;
            }
        }

        /// <summary>
        /// One server instance is created per view model and reused across every Start and Stop.
        /// </summary>
        TCPIP _TCPIP = new TCPIP();
        public SimpleCommand PickFolderCommand { get; set; }
        public SimpleCommand StartCommand { get; set; }
        public SimpleCommand StopCommand { get; set; }
        public SimpleCommand ChangeIPCommand { get; set; }
        public SimpleCommand ChangePortCommand { get; set; }



        void InitCommands()
        {
            PickFolderCommand = new SimpleCommand((p) =>
            {
                var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
                {
                    Title = ex.Translate("Code_PickFolderCommand"),

                    IsFolderPicker = true,

                    AddToMostRecentlyUsedList = false,
                    AllowNonFileSystemItems = false,
                    EnsureFileExists = true,
                    EnsurePathExists = true,
                    EnsureReadOnly = false,
                    EnsureValidNames = true,
                    Multiselect = false,
                    ShowPlacesList = true
                };

                // On cancel the event is still tracked, with null properties, and `BasePath` keeps
                // its old value.
                if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                    string fileName = dialog.FileName;
                    CustomEvent.TrackEvent($"{nameof(TCPIPControlViewModel)}_{nameof(PickFolderCommand)}", new Dictionary<string, string>() { ["BasePath"] = fileName });

                    BasePath = fileName;
                    RaisePropertyChanged(nameof(HasBasePath));
                }
                else
                {
                    CustomEvent.TrackEvent($"{nameof(TCPIPControlViewModel)}_{nameof(PickFolderCommand)}", null);
                }
            });

            ChangeIPCommand = new SimpleCommand(async (p) =>
            {
                CustomEvent.TrackEvent($"{nameof(TCPIPControlViewModel)}_{nameof(ChangeIPCommand)}", null);
                ModernWpf.Controls.ContentDialog dialog1 = new ModernWpf.Controls.ContentDialog
                {
                    Title = ex.Translate("Code_Input_Listen_IP"),

                };
                var tb = new System.Windows.Controls.TextBox();
                tb.Text = ListenIP;

                dialog1.Content = tb;
                dialog1.PrimaryButtonText = ex.Translate("Code_OK");
                dialog1.SecondaryButtonText = ex.Translate("Code_Cancel");

                // Validation runs only when the primary button is pressed; on empty or unparsable
                // text an alert is shown and `ListenIP` is left unchanged.
                dialog1.PrimaryButtonCommand = new SimpleCommand(async (ppp) =>
                {
                    string inputIP = tb.Text;
                    if (inputIP.IsNotEmptyItems())
                    {
                        System.Net.IPAddress address;
                        if (IPAddress.TryParse(inputIP, out address))
                        {
                            // Stores the parsed address's own string form rather than the raw text
                            // box content.
                            ListenIP = address.ToString();
                            CustomEvent.TrackEvent($"{nameof(TCPIPControlViewModel)}_{nameof(ChangeIPCommand)}", new Dictionary<string, string>() { ["IP"] = ListenIP });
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
                await dialog1.ShowAsync();
            });

            ChangePortCommand = new SimpleCommand(async (p) =>
            {
                ModernWpf.Controls.ContentDialog dialog1 = new ModernWpf.Controls.ContentDialog
                {
                    Title = ex.Translate("Code_Input_Listen_Port"),

                };

                var tb = new System.Windows.Controls.TextBox();
                tb.Text = Port;

                dialog1.Content = tb;
                dialog1.PrimaryButtonText = ex.Translate("Code_OK");
                dialog1.SecondaryButtonText = ex.Translate("Code_Cancel");

                dialog1.PrimaryButtonCommand = new SimpleCommand(async (pp) =>
                {
                    string inputPort = tb.Text;
                    if (inputPort.IsNotEmptyItems())
                    {
                        int Lport;
                        if (int.TryParse(inputPort, out Lport))
                        {
                            // The parsed number must lie between 1 and `IPEndPoint.MaxPort`
                            // (65535). For example, "0" and "70000" parse but are rejected here,
                            // and "abc" fails `TryParse`; both cases show the same alert.
                            if (Lport >= 1 && Lport <= IPEndPoint.MaxPort)
                            {
                                Port = Lport.ToString();
                                CustomEvent.TrackEvent($"{nameof(TCPIPControlViewModel)}_{nameof(ChangePortCommand)}", new Dictionary<string, string>() { ["Port"] = Port });
                            }
                            else
                            {
                                Alert(ex.Translate("Code_Invalid_Port_Format"));
                            }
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
                await dialog1.ShowAsync();
            });

            StartCommand = new SimpleCommand((p) =>
            {
                try
                {
                    CustomEvent.TrackEvent($"{nameof(TCPIPControlViewModel)}_{nameof(StartCommand)}", new Dictionary<string, string>());
                    // Stops any current run first, so the start that follows uses the current
                    // `BasePath`, IP and port.
                    _TCPIP.Stop();

                    _TCPIP.BasePath = BasePath;

                    // `IPAddress.Parse` and `int.Parse` throw on bad stored strings; the catch
                    // below turns that into a message box instead of an unhandled exception.
                    _TCPIP.Start(IPAddress.Parse(ListenIP), int.Parse(Port));
                }
                catch (Exception ex)
                {
                    ModernWpf.MessageBox.Show(ex.Message);
                }
            });

            StopCommand = new SimpleCommand((p) =>
            {
                try
                {
                    CustomEvent.TrackEvent($"{nameof(TCPIPControlViewModel)}_{nameof(StopCommand)}", new Dictionary<string, string>());

                    _TCPIP.Stop();
                }
                catch (Exception ex)
                {
                    ModernWpf.MessageBox.Show(ex.Message);
                }
            });
        }

        public void Alert(string message)
        {
            ModernWpf.MessageBox.Show(message);
        }



        /// <summary>
        /// Set from the server's `PropertyChanged` handler in the constructor; the view treats it
        /// as read-only state.
        /// </summary>
        public bool IsRunnning
        {
            get => _IsRunnning;
            set => Set(nameof(IsRunnning), ref _IsRunnning, value);
        }


        private string _basePath;
        public string BasePath
        {
            get => _basePath;
            // Every assignment, including the one in the constructor, is written to `appSettings`.
            // It also raises `HasBasePath`, because that value depends on this path.
            set
            {
                Set(nameof(BasePath), ref _basePath, value);
                appSettings.TCPIPBasePath = value;
                RaisePropertyChanged(nameof(HasBasePath));
            }
        }

        /// <summary>
        /// Default used when no saved IP exists; it is kept as a string because it is edited in a
        /// text box and stored in settings as text.
        /// </summary>
        private string _ListenIP = "0.0.0.0";
        public string ListenIP
        {
            get => _ListenIP;
            set
            {
                Set(nameof(ListenIP), ref _ListenIP, value);
                appSettings.TCPIPIP = value;
            }
        }

        /// <summary>
        /// Default port, also kept as text; it is converted to an int only in `StartCommand`.
        /// </summary>
        private string _Port = "3320";
        public string Port
        {
            get => _Port;
            set
            {
                Set(nameof(Port), ref _Port, value);
                appSettings.TCPIPPort = value;
            }
        }
        /// <summary>
        /// Checks the disk on every read, so a folder deleted after it was picked reads false once
        /// a change notification is raised again.
        /// </summary>
        public bool HasBasePath { get { return BasePath.IsNotEmptyItems() && Directory.Exists(BasePath); } }



        public ICustomEvent CustomEvent { get; }

        /// <summary>
        /// Re-raises `HasBasePath` so the view re-checks the folder each time it loads. Nothing is
        /// awaited, so the method completes synchronously.
        /// </summary>
        public override async Task LoadAsync()
        {
            CustomEvent.TrackEvent($"{nameof(TCPIPControlViewModel)}_{nameof(LoadAsync)}", new Dictionary<string, string>());

            RaisePropertyChanged(nameof(HasBasePath));
        }
    }
}
