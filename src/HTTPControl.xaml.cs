/*
 * Code-behind for a user control. It takes its HTTPControlViewModel from the IOC container, uses
 * it as the data context, fills its labels with translated text, and asks the view model to load
 * whenever the control is loaded.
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
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Sockets;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Timer = System.Timers.Timer;

namespace wpfcoretest
{
    /// <summary>
    /// Interaction logic for HTTPControl.xaml
    /// </summary>
    public partial class HTTPControl : UserControl
    {
        /// <summary>
        /// Resolved in the field initializer, so the view model exists before the constructor body
        /// assigns DataContext.
        /// </summary>
        public HTTPControlViewModel VM = wpfcoretest.IOC.Container.GetInstance<HTTPControlViewModel>();

        public HTTPControl()
        {
            // DataContext is set before InitializeComponent so bindings resolve against the view
            // model from the start. The named elements translated below exist only after
            // InitializeComponent.
            DataContext = VM;
            InitializeComponent();
            HomePage_Share.Text = ex.Translate("Code_HomePage_Share");
            HomePage_Start.Text = ex.Translate("Code_HomePage_Start");
            HomePage_Advance.Text = ex.Translate("Code_HomePage_Advance");
            HomePage_MorePath.Text = ex.Translate("HomePage_MorePath");
            HomePage_ListenAt.Content = ex.Translate("Code_HomePage_ListenAt");
            HomePage_Port.Content = ex.Translate("Code_HomePage_Port");
            HomePage_STOP.Text = ex.Translate("Code_HomePage_STOP");

            this.Loaded += HTTPControl_Loaded;
        }

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is re-added to the
        /// visual tree, so LoadAsync may run repeatedly. An exception from LoadAsync is not caught
        /// here.
        /// </summary>
        private async void HTTPControl_Loaded(object sender, RoutedEventArgs e)
        {
            await VM.LoadAsync();
        }
    }
}
