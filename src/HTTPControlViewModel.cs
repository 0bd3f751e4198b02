/*
 * Drives a WPF page that hosts a local HTTP file server. The user picks a base folder, listen IP
 * and port through dialogs. The Start command builds an ASP.NET Core WebApplication that serves
 * that folder, plus any extra folders from settings that exist on disk, each under its own request
 * path with directory browsing. For every served folder it creates a FileMonitor, whose change
 * event logs to the message hub and, when a runtime config ID is set, calls a remote API. The
 * server runs on a thread-pool thread until the Stop command awaits StopAsync, and the IP, port
 * and base path setters write straight through to app settings.
 */
using dalnefen.ScorpioPlayer.Core;
using Humanizer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.WindowsAPICodePack.Dialogs;
using ModernWpf;
using ModernWpf.Controls;
using MoviesFinder;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace wpfcoretest
{
   public class HTTPControlViewModel : dalnefen.Toolkit14.ViewModelBase
   {
      readonly IHostNavigator hostNavigator;
      readonly ISysTray sysTray;
      readonly IAppSettings appSettings;
      readonly IMessageHub _messageHub;
      /// <summary>
      /// Filled with one monitor per served folder on Start, then disposed and emptied by
      /// DisposeMonitors at the next Start, when setup throws, and on a successful Stop.
      /// </summary>
      ConcurrentBag<FileMonitor> fileMonitors = new();
      public HTTPControlViewModel(IHostNavigator hostNavigator, ISysTray sysTray, IAppSettings appSettings, ICustomEvent customEvent, IMessageHub messageHub)
      {
         // The commands are created before the dependencies are stored; their lambdas read the
         // fields only when executed, not when built.
         InitCommands();

         this.hostNavigator = hostNavigator;
         this.sysTray = sysTray;
         this.appSettings = appSettings;
         CustomEvent = customEvent;
         _messageHub = messageHub;

         // Saved settings are restored only when non-empty, and the base path also has to still
         // exist on disk, otherwise BasePath stays null and HasBasePath reports false; because the
         // setters write back to appSettings, these assignments store the same values again.
         if (appSettings.HTTPBasePath.IsNotEmptyItems() && Directory.Exists(appSettings.HTTPBasePath)) BasePath = appSettings.HTTPBasePath;
         if (appSettings.HTTPIP.IsNotEmptyItems()) ListenIP = appSettings.HTTPIP;
         if (appSettings.HTTPPort.IsNotEmptyItems()) Port = appSettings.HTTPPort;
      }

      public SimpleCommand PickFolderCommand { get; set; }
      public SimpleCommand StartCommand { get; set; }
      public SimpleCommand StopCommand { get; set; }
      public SimpleCommand ChangeIPCommand { get; set; }
      public SimpleCommand MorePathsCommand { get; set; }
      public SimpleCommand ChangePortCommand { get; set; }

      void InitCommands()
      {
         // Shows a folder-only picker; on Cancel nothing changes, and on OK the chosen folder
         // becomes BasePath, which the setter also persists to settings.
         PickFolderCommand = new(p =>
         {
            this.CustomEvent.TrackEvent("HTTPControlViewModel_PickFolderCommand");
            CommonOpenFileDialog dialog = new();
            dialog.Title = "请选择文件路径".Translate("Code_PickFolderCommand");
            dialog.IsFolderPicker = true;
            dialog.AddToMostRecentlyUsedList = false;
            dialog.AllowNonFileSystemItems = false;
            dialog.EnsureFileExists = true;
            dialog.EnsurePathExists = true;
            dialog.EnsureReadOnly = false;
            dialog.EnsureValidNames = true;
            dialog.Multiselect = false;
            dialog.ShowPlacesList = true;

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
               var path = dialog.FileName;
               this.BasePath = path;
               RaisePropertyChanged(nameof(HasBasePath));
            }
         });

         // Opens a dialog hosting PathsControl; the primary button command attached here has an
         // empty body.
         MorePathsCommand = new(async p =>
         {
            this.CustomEvent.TrackEvent("HTTPControlViewModel_MorePathsCommand");
            ContentDialog dialog = new ContentDialog
            {
               Title = "请设定文件路径".Translate("Code_ManageFolders"),
               Content = new PathsControl(),
               PrimaryButtonText = "确定".Translate("Code_OK"),
               SecondaryButtonText = "放弃".Translate("Code_Cancel"),
               PrimaryButtonCommand = new SimpleCommand(async pp =>
               {
               })
            };
            await dialog.ShowAsync();
         });

         ChangeIPCommand = new(async p =>
         {
            this.CustomEvent.TrackEvent("HTTPControlViewModel_ChangeIPCommand");
            ContentDialog dialog = new ContentDialog
            {
               Title = "请输入监听IP".Translate("Code_Input_Listen_IP")
            };

            TextBox tb = new TextBox();
            tb.Text = this.ListenIP;

            dialog.Content = tb;
            dialog.PrimaryButtonText = "确定".Translate("Code_OK");
            dialog.SecondaryButtonText = "放弃".Translate("Code_Cancel");
            dialog.PrimaryButtonCommand = new SimpleCommand(async pp =>
            {
               var ipaddress = tb.Text;

               if (ipaddress.IsNotEmptyItems())
               {
                  if (IPAddress.TryParse(ipaddress, out var netip))
                  {
                     ListenIP = netip.ToString();
                  }
                  else
                     Alert("Invalid IP Format!".Translate("Code_Invalid_IP_Format"));
               }
               else
               {
                  Alert($"IP cannot be null!".Translate("Code_IP_Address_CannotBe_Null"));
               }
            });
            await dialog.ShowAsync();
         });

         ChangePortCommand = new(async p =>
         {
            this.CustomEvent.TrackEvent("HTTPControlViewModel_ChangePortCommand");
            ContentDialog dialog = new ContentDialog
            {
               Title = "请输入监听端口".Translate("Code_Input_Listen_Port")
            };

            TextBox tb = new TextBox();
            tb.Text = this.Port;

            dialog.Content = tb;
            dialog.PrimaryButtonText = "确定".Translate("Code_OK");
            dialog.SecondaryButtonText = "放弃".Translate("Code_Cancel");
            dialog.PrimaryButtonCommand = new SimpleCommand(async ppp =>
            {
               var port = tb.Text;

               if (port.IsNotEmptyItems())
               {
                  // The port must parse as an int within 1..IPEndPoint.MaxPort (65535): 8080 is
                  // accepted and stored as "8080", while 0, 70000 or "80a" reach the alert and
                  // leave Port as it was.
                  if (int.TryParse(port, out var nport) && nport >= 1 && nport <= IPEndPoint.MaxPort)
                  {
                     Port = nport.ToString();
                     CustomEvent.TrackEvent("HTTPControlViewModel_ChangePortCommand", new Dictionary<string, string>() { ["Port"] = Port });
                  }
                  else
                     Alert("Invalid Port Format!".Translate("Code_Invalid_Port_Format"));
               }
               else
               {
                  Alert($"Port cannot be null!".Translate("Code_Port_CannotBe_Null"));
               }
            });
            await dialog.ShowAsync();
         });

         StartCommand = new(p =>
         {
            try
            {
               CustomEvent.TrackEvent("HTTPControlViewModel_StartCommand");
               // A fresh WebApplication is built on every start, with logging reset to only the
               // colored console logger.
               var builder = WebApplication.CreateBuilder();
               builder.Logging.ClearProviders().AddColorConsoleLogger(configuration =>
               {
                  // Replace the default color of console output.
                  configuration.LogLevels.Add(LogLevel.Warning, ConsoleColor.DarkMagenta);
                  configuration.LogLevels.Add(LogLevel.Error, ConsoleColor.Red);
               });

               // CORS services have to be registered before Build; the policy allows any origin,
               // method and header.
               if (UseCors)
               {
                  //注入服务
                  builder.Services.AddCors(o => o.AddPolicy("MyPolicy", builder =>
                  {
                     // 不带任何条件
                     builder.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader();
                  }));
               }

               _app = builder.Build();

               // UseCors is added before the file servers below so the CORS middleware runs ahead
               // of them in the pipeline.
               if (UseCors)
               {
                  //使用
                  _app.UseCors("MyPolicy");
               }

               // The base folder is published under the key Shared; extra folders from settings
               // are added only if their directory exists, and an entry with an existing key,
               // Shared included, overwrites the earlier path.
               Dictionary<string, string> Folders = new()
               {
                  ["Shared"] = BasePath
               };

               foreach (var pathEntry in appSettings.HTTPPaths)
               {
                  if (Directory.Exists(pathEntry.Value))
                  {
                     Folders[pathEntry.Key] = pathEntry.Value;
                  }
               }

               _app.MapGet("/api/ping", () => "i am ok!");
               _app.MapGet("/api/version", () => "2.0.0.0");
               // The first two endpoints return fixed text; /api/folders returns the key-to-path
               // map built above, serialized as JSON.
               _app.MapGet("/api/folders", () => Folders);

               // Monitors left from a previous start are disposed before new ones are created.
               DisposeMonitors();
               var src = CustomEventNames.DirectoryContentChanged.ToString();
               foreach (var item in Folders)
               {
                  // Each folder gets its own PhysicalFileProvider mounted at /key, so with key
                  // Shared a file a.mp4 in the base folder is served at /Shared/a.mp4; the
                  // provider throws for a null or non-absolute path, which lands in the outer
                  // catch.
                  FileServerOptions option = new()
                  {
                     FileProvider = new PhysicalFileProvider(item.Value),
                     RequestPath = $"/{item.Key}",
                     EnableDirectoryBrowsing = true,
                  };
                  _messageHub.WriteLine(src, $"Monitoring Path: {option.RequestPath} => {item.Value}");
                  // Without this, files whose extension has no known content type would not be
                  // served; with it, any file in the folder can be downloaded.
                  option.StaticFileOptions.ServeUnknownFileTypes = true;
                  _app.UseFileServer(option);

                  FileMonitor fileMonitor = new FileMonitor(item.Value, 30);
                  // The handler captures this iteration's item and option, since a C# foreach
                  // variable is fresh per iteration; errors are caught inside it and sent to error
                  // tracking and the message hub rather than escaping to the monitor.
                  fileMonitor.FileChanged += async (a, b) =>
                  {
                     try
                     {
                        var d = new Dictionary<string, string>
                        {
                           ["RequestPath"] = option.RequestPath,
                           ["FileProvider"] = $"{item.Value}",
                           ["EnableDirectoryBrowsing"] = $"{option.EnableDirectoryBrowsing}"
                        };

                        CustomEvent.TrackEvent(CustomEventNames.DirectoryContentChanged, d);
                        _messageHub.WriteLine(src, $"{src}:");
                        _messageHub.WriteLine(src, d.ToJSONString(true, true));

                        // The remote indexing call is made only when a runtime config ID is
                        // configured; the ID is appended as a query parameter and the response
                        // text is echoed to the message hub.
                        if (appSettings.RuntimeConfigID.IsNotEmptyItems())
                        {
                           _messageHub.WriteLine(src, $"=========================================={DateTime.Now} - {DateTime.UtcNow.Humanize()}");
                           var url = $"https://api.example/api/APIFunction?name=AnyTask&tname=MediaIndexByRuntimeConfigIdTask&p1={appSettings.RuntimeConfigID}";
                           _messageHub.WriteLine(src, $"calling: {url}");
                           var rtn = await url.GetUrlStringAsync();
                           _messageHub.WriteLine(src, $"called: {rtn}");
                        }
                        else
                           _messageHub.WriteLine(src, "RuntimeConfigID: Is Empty");
                     }
                     catch (Exception ex)
                     {
                        CustomEvent.TrackError(ex);
                        _messageHub.WriteLine(src, ex.Message);
                     }
                  };
                  fileMonitors.Add(fileMonitor);
               } //foreach

               // Run blocks until the host shuts down, so it is started on a thread-pool thread to
               // keep the UI responsive; StopAsync from StopCommand is what makes it return.
               ThreadPool.QueueUserWorkItem(c =>
               {
                  // The flag is set before Run starts listening; if Run throws, for example when
                  // the port is in use, the flag is reset and the message is shown through
                  // IOC.RunAtUI on the UI thread.
                  IsRunnning = true;
                  try
                  {
                     _app.Run("http://" + ListenIP + ":" + Port);
                  }
                  catch (Exception ex)
                  {
                     CustomEvent.TrackError(ex);

                     this.IsRunnning = false;
                     IOC.RunAtUI(() =>
                     {
                        MessageBox.Show(ex.Message);
                     });
                  }
               });
            }
            catch (Exception ex)
            {
               // Setup failed before the server started, so the new watchers and the partly built
               // app are released.
               DisposeMonitors();
               (_app as IDisposable)?.Dispose();
               MessageBox.Show(ex.Message);
            }
         });

         StopCommand = new(async p =>
         {
            try
            {
               this.CustomEvent.TrackEvent("HTTPControlViewModel_StopCommand");
               // Stopping the host ends the blocking Run on the worker thread; monitors are
               // disposed only after the stop completes, and an exception skips both the disposal
               // and the flag reset.
               await _app.StopAsync();
               DisposeMonitors();
               IsRunnning = false;
            }
            catch (Exception ex)
            {
               MessageBox.Show(ex.Message);
            }
         });
      }

      /// <summary>
      /// Shared by Start and Stop; disposing and then clearing means the next Start begins with an
      /// empty bag.
      /// </summary>
      void DisposeMonitors()
      {
         fileMonitors.ForEach(c => c.Dispose());
         fileMonitors.Clear();
      }

      public void Alert(string message)
      {
         MessageBox.Show(message);
      }

      WebApplication _app;
      bool _useCors;
      public bool UseCors
      {
         get => _useCors;
         set => Set(nameof(UseCors), ref _useCors, value);
      }
      bool _IsRunnning;
      public bool IsRunnning
      {
         get => _IsRunnning;
         set => Set(nameof(IsRunnning), ref _IsRunnning, value);
      }
      string _basePath;
      public string BasePath
      {
         get => _basePath;
         // Setting BasePath also persists it and refreshes HasBasePath, which is derived from it.
         set
         {
            Set(nameof(BasePath), ref _basePath, value);
            appSettings.HTTPBasePath = value;
            RaisePropertyChanged(nameof(HasBasePath));
         }
      }
      string _ListenIP;
      public string ListenIP
      {
         get => _ListenIP;
         set
         {
            Set(nameof(ListenIP), ref _ListenIP, value);
            appSettings.HTTPIP = value;
         }
      }
      string _Port;
      public string Port
      {
         get => _Port;
         set
         {
            Set(nameof(Port), ref  _Port, value);
            appSettings.HTTPPort = value;
         }
      }

      /// <summary>
      /// Computed on each read, so it changes when the folder is deleted or created outside the
      /// app; LoadAsync raises a change notification for it so bindings see the current state.
      /// </summary>
      public bool HasBasePath => BasePath.IsNotEmptyItems() && Directory.Exists(BasePath);

      public ICustomEvent CustomEvent { get; }

      #region ========LoadingTasks=========

      /// <summary>
      /// Called when the page loads; it only records the visit and refreshes HasBasePath bindings.
      /// </summary>
      public override async Task LoadAsync()
      {
         CustomEvent.TrackEvent("HTTPControlViewModel_LoadAsync");

         RaisePropertyChanged(nameof(HasBasePath));
      }
      #endregion
   }
}
