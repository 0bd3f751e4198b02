/*
 * Code-behind for a WPF control that binds to an FRPCControllViewModel taken from the container.
 * It sets label and button text from ex.Translate keys and loads the view model once the control
 * is loaded.
 */
using ModernWpf.Controls;
using System;
using System.Windows;
using System.Windows.Controls;


namespace wpfcoretest
{
    /// <summary>
    /// Interaction logic for FRPCControl.xaml
    /// </summary>
    public partial class FRPCControl : System.Windows.Controls.UserControl
    {
        public FRPCControllViewModel VM = IOC.Container.GetInstance<FRPCControllViewModel>();

        public FRPCControl()
        {
            // DataContext is set before InitializeComponent so markup bindings resolve against VM;
            // the named elements set below exist only after InitializeComponent.
            DataContext = VM;
            InitializeComponent();
            HomePage_Start.Text = ex.Translate("Code_HomePage_Start");
            this.FRPCControl_FRPCServerIP.Content = ex.Translate("Code_FRPCControl_ServerIP");
            this.FRPCControl_FRPCServerPort.Content = ex.Translate("Code_FRPCControl_ServerPort");
            this.FRPCControl_FRPCLocalIP.Content = ex.Translate("Code_FRPCControl_LocalIP");
            this.FRPCControl_FRPCLocalPort.Content = ex.Translate("Code_FRPCControl_LocalPort");
            this.FRPCControl_FRPCRemotePort.Content = ex.Translate("Code_FRPCControl_RemotePort");
            HomePage_STOP.Text = ex.Translate("Code_HomePage_STOP");
            HomePage_Advance.Text = ex.Translate("Code_HomePage_Advance");
            this.Loaded += FRPCControl_Loaded;
        }

        /// <summary>
        /// Loaded fires again whenever the control is re-added to a visual tree, which reruns
        /// LoadAsync.
        /// </summary>
        private async void FRPCControl_Loaded(object sender, RoutedEventArgs e)
        {
            await VM.LoadAsync();
        }

    }
}
