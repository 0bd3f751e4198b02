/*
 * Keeps the list of shared folders shown in a paths panel. PickFolderCommand lets the user choose
 * one folder with the Windows folder picker, saves it through PersistSettings under the folder's
 * own name, and reloads. LoadAsync rebuilds Items from appSettings.HTTPPaths and drops entries
 * whose directory no longer exists. RemovePath deletes an entry both from PersistSettings and from
 * the visible list. The reload after picking reads appSettings, so a newly picked folder appears
 * only if PersistSettings.AddPath is reflected there.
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
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Timer = System.Timers.Timer;
using System.Collections.Concurrent;

namespace wpfcoretest
{
    public class PathsControlViewModel : dalnefen.Toolkit14.ViewModelBase
    {
        private readonly IHostNavigator hostNavigator;
        private readonly ISysTray sysTray;
        private readonly IAppSettings appSettings;
        private readonly IMessageHub _messageHub;
        ConcurrentBag<FileMonitor> fileMonitors = new ConcurrentBag<FileMonitor>();

        public PathsControlViewModel(IHostNavigator hostNavigator, ISysTray sysTray, IAppSettings appSettings, ICustomEvent customEvent, IMessageHub messageHub)
        {
            // Commands are created before the services are stored; their bodies use those services
            // only when they execute.
            InitCommands();
            this.hostNavigator = hostNavigator;
            this.sysTray = sysTray;
            this.appSettings = appSettings;
            CustomEvent = customEvent;
            _messageHub = messageHub;
        }

        public SimpleCommand PickFolderCommand { get; set; }

        private void InitCommands()
        {
            PickFolderCommand = new SimpleCommand(async (p) =>
            {
                CustomEvent.TrackEvent(nameof(PathsControlViewModel) + "_" + nameof(PickFolderCommand), new Dictionary<string, string>());
                // The dialog is configured to return exactly one existing file-system folder.
                // ShowDialog blocks until the user closes it.
                var folder = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
                folder.Title = ex.Translate("Code_PickFolderCommand");
                folder.IsFolderPicker = true;
                folder.AddToMostRecentlyUsedList = false;
                folder.AllowNonFileSystemItems = false;
                folder.EnsureFileExists = true;
                folder.EnsurePathExists = true;
                folder.EnsureReadOnly = false;
                folder.EnsureValidNames = true;
                folder.Multiselect = false;
                folder.ShowPlacesList = true;

                // Cancelling leaves both the settings and Items unchanged.
                if (folder.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                    var folderName = folder.FileName;
                    // The key is the last path segment, so D:\Media\Movies is stored as Movies,
                    // and two folders with the same final name share a key.
                    var dirInfo = new DirectoryInfo(folderName);

                    PersistSettings.AddPath(dirInfo.Name, folderName);

                    // Reloading replaces Items with a new collection rather than adding to the
                    // current one.
                    await LoadAsync();
                }
            });
        }

        public void Alert(string message)
        {
            ModernWpf.MessageBox.Show(message);
        }

        public ICustomEvent CustomEvent { get; }

        public override async Task LoadAsync()
        {
            CustomEvent.TrackEvent(nameof(PathsControlViewModel) + "_" + nameof(LoadAsync), new Dictionary<string, string>());
            Dictionary<string, string> items = new Dictionary<string, string>();
            // Entries are copied into a local dictionary using the same keys, so a key seen twice
            // keeps its last value. Folders missing on disk are left out of the list but are not
            // removed from settings.
            foreach (var item in appSettings.HTTPPaths)
            {
                if (Directory.Exists(item.Value))
                {
                    items[item.Key] = item.Value;
                }
            }

            // Only the paths are shown, not their names. The Items setter does not raise a
            // notification, so the explicit RaisePropertyChanged is what makes bindings pick up
            // the new collection.
            Items = new ObservableCollection<string>(items.Select(c => c.Value));
            RaisePropertyChanged(nameof(Items));
        }

        public ObservableCollection<string> Items { get; set; }

        public void RemovePath(string path)
        {
            // Items is null until LoadAsync has run, so RemovePath must be called after a load. A
            // path that is not in the list is ignored, and nothing is removed from settings.
            var item = Items.FirstOrDefault(c => c == path);
            if (item != null)
            {
                PersistSettings.RemovePath(path);
                Items.Remove(item);
            }
        }
    }
}
