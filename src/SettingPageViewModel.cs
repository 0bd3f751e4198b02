using dalnefen.Toolkit14;
using System;
using System.Threading.Tasks;
using System.Diagnostics;

using MoviesFinder;
namespace wpfcoretest
{
    public class SettingPageViewModel : ViewModelBase
    {

        public Func<string> GetIMDbIDAction;
        readonly IHostNavigator hostNavigator;
        readonly IAppSettings appSettings;
        public SettingPageViewModel(IHostNavigator hostNavigator, IAppSettings appSettings)
        {
            InitCommands();
            this.hostNavigator = hostNavigator;
            this.appSettings = appSettings;
        }
        public SimpleCommand GobackCommand { get; set; }
        public SimpleCommand FeedbackCommand { get; set; }
        public SimpleCommand PrivacyCommand { get; set; }
        public SimpleCommand HelpCommand { get; set; }
        public SimpleCommand WebSiteCommand { get; set; }
        private void InitCommands()
        {
            GobackCommand = new SimpleCommand(p =>
            {
                hostNavigator.GoBack();
            });

            FeedbackCommand = new SimpleCommand(p =>
            {
                // The tracking ID is escaped into the subject so that spaces and reserved
                // characters survive the mailto URI. UseShellExecute hands the URI to the default
                // mail handler.
                string address = $"mailto:support@vendor.example?subject={System.Uri.EscapeDataString("Scorpio Media Server v6 - REF: " + appSettings.UserIDTracker)}&body=";
                Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });
                return;
            });
            PrivacyCommand = new SimpleCommand(p =>
            {
                string address = "https://vendor.example/documents/pp.html";
                // The page opens through cmd's start command, which passes the address to the
                // default browser.
                Process.Start(new ProcessStartInfo("cmd.exe", "/c start " + address));
                return;
            });

            HelpCommand = new SimpleCommand(p =>
            {
                string address = "https://blog.vendor.example";
                Process.Start(new ProcessStartInfo("cmd.exe", "/c start " + address));
                return;
            });
            WebSiteCommand = new SimpleCommand(p =>
            {
                string address = "https://vendor.example";
                Process.Start(new ProcessStartInfo("cmd.exe", "/c start " + address));
                return;
            });
        }
        string _dropUrl;
        public string BackdropUrl
        {
            get { return _dropUrl; }
            set
            {
                Set(nameof(BackdropUrl), ref _dropUrl, value);
            }
        }
        bool _AutoStart;
        public bool AutoStart
        {
            // The getter reads the stored text, so the shown value always comes from settings
            // rather than from the backing field.
            get { return bool.Parse(appSettings.AutoStart); }
            set
            {
                // Saving the setting and adding to or removing from startup happen on every set,
                // even when the value is unchanged.
                Set(nameof(AutoStart), ref _AutoStart, value);
                appSettings.AutoStart = value.ToString();
                if (value)
                {
                    StartUpManager.AddInStartUp();
                }
                else
                {
                    StartUpManager.RemoveFromStartUp();
                }
            }
        }

        bool _SendLog;
        public bool SendLog
        {
            // Stored as text, and bool.Parse accepts only "True" or "False", ignoring case.
            get { return bool.Parse(appSettings.SendLog); }
            set
            {
                Set(nameof(SendLog), ref _SendLog, value);
                appSettings.SendLog = value.ToString();
            }
        }

        public override async Task LoadAsync()
        {
        }


    }
}
