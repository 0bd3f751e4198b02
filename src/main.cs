using dalnefen.Toolkit14;
using MoviesFinder;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace wpfcoretest
{
    /// <summary>
    /// Resolves an executable path. When the file is missing, it unpacks a bin.zip lying beside
    /// that path into an app data folder that depends on _version.
    /// </summary>
    public static class ProcessRunner
    {
        static string _version = "5.0";
        public static string EnsureZip(string exeFile)
        {
            var fileInfo = new FileInfo(exeFile);
            if (fileInfo.Exists == false)
            {
                var zipFile = Path.Combine(fileInfo.Directory.FullName, "bin.zip");
                if (File.Exists(zipFile))
                {
                    var folder = PersistSettings.GetAppDataPath(_version);
                    var extracted = Path.Combine(folder, fileInfo.Name);
                    // Extract only when the target is absent, because ExtractToDirectory throws if
                    // entries already exist in the folder.
                    if (File.Exists(extracted) == false)
                    {
                        ZipFile.ExtractToDirectory(zipFile, folder);
                    }
                    if (File.Exists(extracted))
                    {
                        return extracted;
                    }
                }
            }

            // Falls back to the given path even if that file does not exist.
            return exeFile;
        }
    }

    /// <summary>
    /// Runs one child process at a time and forwards each output and error line through
    /// MessageReceived.
    /// </summary>
    public class HTTPProcessRunner
    {
        public event EventHandler<dalnefen.ScorpioPlayer.Core.NewPlayback.TypedEventArgs<string>> MessageReceived;
        Process _process;
        public string Message { get; private set; }
        public void Stop()
        {
            TryKill();
            _process = null;
        }
        /// <summary>
        /// Also kills every process with that name, including ones this instance did not start.
        /// Kill failures are ignored.
        /// </summary>
        public void ForceStop()
        {
            TryKill();
            _process = null;
            var processes = System.Diagnostics.Process.GetProcessesByName("ScorpioMediaServer.HTTP");
            foreach (var process in processes)
            {
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {
                }
                process.Dispose();
            }
        }

        public bool IsRunning()
        {
            try
            {
                var processes = System.Diagnostics.Process.GetProcessesByName("ScorpioMediaServer.HTTP");
                return processes.Length > 0;
            }
            catch (Exception)
            {
            }
            return false;
        }


        private void TryKill()
        {
            try
            {
                _process?.Kill();
            }
            catch (Exception)
            {
            }
        }
        public void Start(ArgType argType, string exe)
        {
            // Start is ignored while a process is tracked. Exited clears _process so that a later
            // Start can launch again.
            if (_process != null) return;
            exe = ProcessRunner.EnsureZip(exe);
            // Arguments go as one base64 string of the JSON, so no command-line quoting is needed.
            var info = new System.Diagnostics.ProcessStartInfo(exe, argType.ToJSONString().ToBase64());
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            var process = System.Diagnostics.Process.Start(info);
            _process = process;
            process.EnableRaisingEvents = true;
            var completed = false;
            var sbError = new StringBuilder();
            var sbOut = new StringBuilder();
            var sbAll = new StringBuilder();


            process.OutputDataReceived += (a, b) =>
             {
                 sbOut.Append(b.Data);
                 // Both handlers may run concurrently, so the shared log is appended under a lock.
                 // Message holds the whole log with lines joined without separators, and a null
                 // line at end of stream appends nothing.
                 lock (sbAll)
                 {
                     sbAll.Append(b.Data);
                     Message = sbAll.ToString();
                 }
                 MessageReceived?.Invoke(this, new dalnefen.ScorpioPlayer.Core.NewPlayback.TypedEventArgs<string>() { Value = b.Data });
                 Console.WriteLine(b.Data);
             };

            process.ErrorDataReceived += (a, b) =>
            {
                sbError.Append(b.Data);
                lock (sbAll)
                {
                    sbAll.Append(b.Data);
                    Message = sbAll.ToString();
                }
                MessageReceived?.Invoke(this, new dalnefen.ScorpioPlayer.Core.NewPlayback.TypedEventArgs<string>() { Value = b.Data });
                Console.WriteLine(b.Data);
            };

            process.Exited += (a, b) =>
            {
                process.Dispose();
                // Clears _process only if it still refers to this process, so a newer process
                // started in the meantime stays tracked.
                Interlocked.CompareExchange(ref _process, null, process);
                completed = true;
            };

            // Reading begins only after all handlers are attached, so no line is missed. The loop
            // then polls every 100 ms until Exited sets completed.
            Task.Run(async () =>
            {
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                do
                {
                    await Task.Delay(100);

                } while (!completed);
            });


        }
    }
    internal static class IOC
    {
        public static IIoCContainer Container
        {
            get
            {
                return IoCContainer.Instancce;
            }
        }
        public static void Initialize()
        {
            Initializer.RunAtUI = x => RunAtUI(x);
            Initializer.IsInterface = x => x.IsInterface;
            Initializer.GetAttributes = x => x.GetCustomAttributes(true).OfType<System.Attribute>().ToArray();


            Container.Register(typeof(IIMDbIItemStore<IMovieBasic>), typeof(InMemoryIMDbMovieBasicStore), LifetimeType.Singleton);
            Container.Register(typeof(ISysTray), typeof(SysTray), LifetimeType.Singleton);
            Container.Register(typeof(IAppSettings), typeof(AppSettings), LifetimeType.Singleton);
            Container.Register(typeof(ICustomEvent), typeof(AICustomEvent), LifetimeType.Singleton);
            Container.Register(typeof(IMessageHub), typeof(InAppMessageHub), LifetimeType.Singleton);
            Container.Register(typeof(IHostNavigator), typeof(HostNavigator), LifetimeType.Singleton);
            Container.Register(typeof(IUserNotificationCenter), typeof(UserNotificationCenter), LifetimeType.Singleton);
            Container.Register(typeof(IMemCacheIDGroup), typeof(MemCacheIDGroup), LifetimeType.Singleton);
            Container.Register(typeof(IProfileIconUpdater), typeof(ProfileIconUpdater), LifetimeType.Singleton);
            Container.Register(typeof(IConsoleTaskService), typeof(ConsoleTaskSerivce), LifetimeType.Singleton);
            Container.Register(typeof(ITheFileItemService), typeof(TheFileItemService), LifetimeType.Singleton);
            Container.Register(typeof(ITypeChecker), typeof(TypeChecker), LifetimeType.Singleton);
            Container.Register(typeof(IMessageCenter), typeof(UIMessageCenter), LifetimeType.Singleton);
            Container.Register(typeof(ISPIMDbService), typeof(SPIMDbService), LifetimeType.Singleton);
            Container.Register(typeof(ISPIMDbService2), typeof(SPIMDbService2), LifetimeType.Singleton);
            Container.Register(typeof(IIMDbIItemStore<IMovieDetail>), typeof(InMemoryIMDbMovieDetailStore), LifetimeType.Singleton);
            Container.Register(typeof(IWatchProvider), typeof(WatchProvider), LifetimeType.Singleton);

            // Only types deriving directly from ViewModelBase are registered. SingletonAttribute
            // makes one shared instance; otherwise each resolve creates a new one.
            foreach (var item in typeof(IOC).Assembly.DefinedTypes.Where(x => x.BaseType == typeof(dalnefen.Toolkit14.ViewModelBase)).Select(x => new { Type = x, IsSingleton = x.GetCustomAttribute<SingletonAttribute>() != null }).ToList())
                Container.Register(item.Type, item.IsSingleton ? LifetimeType.Singleton : LifetimeType.Transient);
        }

        /// <summary>
        /// Runs the callback synchronously on the UI thread. Exceptions are swallowed, after
        /// breaking into the debugger when one is attached.
        /// </summary>
        public static void RunAtUI(this System.Action callback)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => { callback(); });
            }
            catch (Exception)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
            }
        }
    }
}
