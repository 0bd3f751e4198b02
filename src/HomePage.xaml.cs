/*
 * Defines a page whose tab headers are translated at construction, and its view model, which
 * offers three commands: send the window to the tray, navigate to the settings page, and go back.
 * Each command, and LoadAsync, first records a tracking event named after the view model and the
 * member. The commands then call the tray or navigator service injected in the constructor.
 */
using dalnefen.ScorpioPlayer.Core.NewPlayback;
using dalnefen.Toolkit14;
using ModernWpf;
using ModernWpf.Controls;
using Humanizer;
using MoviesFinder;
using DeviceDetectorNET;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Console;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Timer = System.Timers.Timer;

namespace wpfcoretest
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Taken from the IOC container when the page is created, so each page uses whatever
        /// instance the container returns.
        /// </summary>
        public HomePageViewModel VM = wpfcoretest.IOC.Container.GetInstance<HomePageViewModel>();

        public HomePage()
        {
            DataContext = VM;
            // The header elements assigned below are created by InitializeComponent, so these
            // assignments must follow it.
            InitializeComponent();

            HomePage_TCPIP.Header = ex.Translate("Code_HomePage_TCPIP");
            HomePage_HTTPMode.Header = ex.Translate("Code_HomePage_HTTPMode");
            HomePage_Logs.Header = ex.Translate("Code_HomePage_Logs");
            HomePage_FRPC.Header = ex.Translate("Code_HomePage_FRPC");
        }
    }

    public class HomePageViewModel : dalnefen.Toolkit14.ViewModelBase
    {
        private readonly IHostNavigator hostNavigator;
        private readonly ISysTray sysTray;

        public HomePageViewModel(IHostNavigator hostNavigator, ISysTray sysTray, ICustomEvent customEvent)
        {
            // Commands are built before the services are stored. This is fine because their bodies
            // read sysTray and hostNavigator only when they execute.
            InitCommands();
            this.hostNavigator = hostNavigator;
            this.sysTray = sysTray;
            CustomEvent = customEvent;
        }

        public SimpleCommand GotoSettingCommand { get; set; }

        public SimpleCommand GobackCommand { get; set; }

        public SimpleCommand GoTrayCommand { get; set; }

        private void InitCommands()
        {
            GoTrayCommand = new SimpleCommand((p) =>
            {
                // TrackEvent here receives only the event name, unlike the other view models,
                // which also pass a property dictionary.
                CustomEvent.TrackEvent(nameof(HomePageViewModel) + "_" + nameof(GoTrayCommand));
                sysTray.IntoIcon();
            });

            GotoSettingCommand = new SimpleCommand((p) =>
            {
                CustomEvent.TrackEvent(nameof(HomePageViewModel) + "_" + nameof(GotoSettingCommand));
                // Passes the page type rather than a page instance.
                hostNavigator.NavigateTo(typeof(SettingPage));
            });

            GobackCommand = new SimpleCommand((p) =>
            {
                CustomEvent.TrackEvent(nameof(HomePageViewModel) + "_" + nameof(GobackCommand));
                hostNavigator.GoBack();
            });
        }


        private bool _xxx;
        /// <summary>
        /// A plain bound flag: Set stores the value and raises PropertyChanged under the name
        /// XXXXX.
        /// </summary>
        public bool XXXXX
        {
            get => _xxx;
            set => Set(nameof(XXXXX), ref _xxx, value);
        }

        public ICustomEvent CustomEvent { get; }

        public override async Task LoadAsync()
        {
            // Loading only records a tracking event; there is no state to fetch.
            CustomEvent.TrackEvent(nameof(HomePageViewModel) + "_" + nameof(LoadAsync));
        }
    }
}
