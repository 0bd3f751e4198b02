using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;

namespace wpfcoretest
{
    /// <summary>
    /// Interaction logic for TCPIPControl.xaml
    /// </summary>
    public partial class TCPIPControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public TCPIPControlViewModel VM = IOC.Container.GetInstance<TCPIPControlViewModel>();
        public TCPIPControl()
        {
            this.DataContext = VM;
            this.InitializeComponent(); 
            // Labels are filled from translation keys after InitializeComponent, because the named
            // elements exist only from then on.
            this.HomePage_Share.Text = "Code_HomePage_Share".Translate();
            this.HomePage_Start.Text = "Code_HomePage_Start".Translate();
            this.HomePage_Advance.Text = "Code_HomePage_Advance".Translate();
            this.HomePage_ListenAt.Content = "Code_HomePage_ListenAt".Translate();
            this.HomePage_Port.Content = "Code_HomePage_Port".Translate();
            this.HomePage_STOP.Text = "Code_HomePage_STOP".Translate();
            Loaded += TCPIPControl_Loaded;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// async void because this is an event handler, so exceptions from LoadAsync surface on the
        /// dispatcher rather than to a caller.
        /// </summary>
        private async void TCPIPControl_Loaded(object sender, RoutedEventArgs e)
        {
            await VM.LoadAsync();
        }

    }
}
