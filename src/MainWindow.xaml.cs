using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace wpfcoretest
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// ISysTray is registered as a singleton, so these callbacks attach to the same tray
        /// instance that other code resolves.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
            IOC.Container.GetInstance<ISysTray>().HideWindow = () =>
            {
                this.Visibility = Visibility.Hidden;
                this.WindowState = WindowState.Minimized;
            };
            IOC.Container.GetInstance<ISysTray>().ShowWindow = () =>
            {
                this.Visibility = Visibility.Visible;
                this.WindowState = WindowState.Normal;
            };
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The first page appears without a transition animation, and only then is the frame
            // handed to the navigator for later navigation.
            root.Navigate(typeof(HomePage), null, new ModernWpf.Media.Animation.SuppressNavigationTransitionInfo());
            IOC.Container.GetInstance<IHostNavigator>().AppFrame = root;
            IOC.Container.GetInstance<ICustomEvent>().TrackEvent("AppStarted", null);
        }
    }
}
