using MoviesFinder;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace wpfcoretest {
    /// <summary>
    /// Interaction logic for MessageBarControl.xaml
    /// </summary>
    public partial class MessageBarControl : UserControl {
        /// <summary>
        /// A field initializer, so VM exists before the constructor sets DataContext and before
        /// InitializeComponent evaluates bindings.
        /// </summary>
        public MessageBarControlViewModel VM = IOC.Container.GetInstance<MessageBarControlViewModel>();
        public MessageBarControl() {
            DataContext = VM;
            InitializeComponent();
            Loaded += Control_Loaded;
        }
        private async void Control_Loaded(object sender, RoutedEventArgs e) {
            await VM.LoadAsync();
        }

        /// <summary>
        /// Stored on the view model, whose message handler treats zero as ten lines.
        /// </summary>
        public int MaxLines {
            get {
                return VM.MaxLines; 
            }
            set {
                VM.MaxLines = value;
            }
        }

        public bool HideScroller {
            get {
                return sv.VerticalScrollBarVisibility == ScrollBarVisibility.Hidden;
            }
            // Turning this on also removes the border and background. Turning it off restores only
            // the scroll bar visibility.
            set {
                if (value) {
                    sv.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    sv.BorderThickness = new Thickness(0);
                    sv.Background = new SolidColorBrush(Colors.Transparent);
                } else {
                    sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                }
            }
        }
    }
}
