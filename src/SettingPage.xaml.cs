using dalnefen.Toolkit14;
using MoviesFinder;
using System.Windows.Controls;

namespace wpfcoretest
{
    /// <summary>
    /// Interaction logic for SettingPage.xaml
    /// </summary>
    public partial class SettingPage : Page
    {
        /// <summary>
        /// The view model comes from the container, and whether it is shared depends on its
        /// SingletonAttribute.
        /// </summary>
        public SettingPageViewModel VM = IOC.Container.GetInstance<SettingPageViewModel>();
        public SettingPage()
        {
            this.DataContext = VM;
            this.InitializeComponent();
        }
    }
}
