/*
 * Order matters in the App constructor: translations from the Strings folder load first so
 * Translate, also handed to the converters, can find them; then converters are registered, the IOC
 * container initialized and the dark theme set.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Net.Http;
using ModernWpf;
using ModernWpf.Controls;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Windows.Controls.Primitives;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace wpfcoretest
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            ToolLocal.Compile("Strings");
            FuncConverterX.InitConverter(() => Visibility.Collapsed, () => Visibility.Visible);
            IOC.Initialize();
            ThemeManager.Current.ApplicationTheme = ApplicationTheme.Dark;
        }
    }
}
