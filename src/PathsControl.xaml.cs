using MoviesFinder;
using System;
using System.Windows;
using System.Windows.Controls;

namespace wpfcoretest
{
    /// <summary>
    /// Interaction logic for PathsControl.xaml
    /// </summary>
    public partial class PathsControl : UserControl
    {
        public PathsControlViewModel VM = IOC.Container.GetInstance<PathsControlViewModel>();
        public PathsControl()
        {
            this.DataContext = VM;
            this.InitializeComponent();
            // This label is set from a translation key after InitializeComponent has created the
            // named element.
            this.PickFolder.Text = "Code_PathsControl_PickFolder".Translate();
 
            Loaded += PathsControl_Loaded;
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
               
            if (btn is not null)
            {
                // The string form of the button's DataContext is the path passed to RemovePath,
                // and only when IsNotEmptyItems holds for it.
                var txt = btn.DataContext?.ToString(); 
                if (txt.IsNotEmptyItems())
                {
                    VM.RemovePath(txt);
                }
            }
        }

        private async void PathsControl_Loaded(object sender, RoutedEventArgs e)
        {
            await VM.LoadAsync();
        }
    }
}
