/*
 * Runs an frpc executable as a hidden child process. Start writes a two-section INI config from
 * the given values, launches the program with -c pointing at that file, and streams each stdout
 * and stderr line to MessageReceived while accumulating them in Message. At most one launched
 * process is tracked in _process. Stop kills just that one, while ForceStop and IsRunning look at
 * every process named frpc on the machine. Failures to kill are swallowed.
 */
using dalnefen.ScorpioPlayer.Core.NewPlayback;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace wpfcoretest
{
    public class FRPProcessRunner
    {
        Process _process;
        public event EventHandler<TypedEventArgs<string>> MessageReceived;

        public string Message { get; private set; }

        public void Stop()
        {
            TryKill();
            _process = null;
        }

        public void ForceStop()
        {
            TryKill();
            _process = null;

            // Kills and disposes every process named frpc, including ones this runner did not
            // start. An exception from Kill is ignored and the loop continues.
            foreach (var item in Process.GetProcessesByName("frpc"))
            {
                try
                {
                    item.Kill();
                }
                catch (Exception)
                {
                }
                item.Dispose();
            }
        }

        public bool IsRunning()
        {
            try
            {
                // This is a machine-wide check by process name, unrelated to _process; if
                // enumeration throws, the method reports false.
                var ps = Process.GetProcessesByName("frpc");
                return ps.Length > 0;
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

        public void Start(string serverAddr, string serverPort, string localIP, string localPort, string remotePort,
            string exe, string iniConfigPath)
        {
            // A held handle makes Start a no-op, so callers must call Stop or ForceStop before
            // launching again.
            if (_process != null)
            {
                return;
            }

            // The path actually launched is whatever ProcessRunner.EnsureZip returns.
            exe = ProcessRunner.EnsureZip(exe);

            // The values are inserted verbatim, with no escaping or validation in this method.
            var configText =
$@"[common]
server_addr = {serverAddr}
server_port = {serverPort}

[http] 
local_ip = {localIP}
local_port = {localPort}
remote_port = {remotePort}";
            File.WriteAllText(iniConfigPath, configText);

            var args = "-c \"" + iniConfigPath + "\"";

            var psi = new ProcessStartInfo(exe, args);

            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            // Redirecting output requires UseShellExecute to be false.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            var p = Process.Start(psi);
            _process = p;
            p.EnableRaisingEvents = true;
            bool completed = false;

            StringBuilder sbError = new StringBuilder();
            StringBuilder sbOut = new StringBuilder();
            StringBuilder sbAll = new StringBuilder();
            // The handlers are attached before the asynchronous reads start in the task below, so
            // no early line is missed. Lines are appended without separators, so Message holds all
            // output run together. At end of stream e.Data is null, and that null is also passed
            // on as a MessageReceived value.
            p.OutputDataReceived += (_, e) =>
            {
                sbOut.Append(e.Data);
                // The stdout and stderr callbacks can run on different threads at the same time,
                // so the shared builder and Message are updated under a lock.
                lock (sbAll)
                {
                    sbAll.Append(e.Data);
                    Message = sbAll.ToString();
                }
                MessageReceived?.Invoke(this, new TypedEventArgs<string>() { Value = e.Data });
                Console.WriteLine(e.Data);
            };

            p.ErrorDataReceived += (_, e) =>
            {
                sbError.Append(e.Data);
                lock (sbAll)
                {
                    sbAll.Append(e.Data);
                    Message = sbAll.ToString();
                }
                MessageReceived?.Invoke(this, new TypedEventArgs<string>() { Value = e.Data });
                Console.WriteLine(e.Data);
            };

            p.Exited += (_, e) =>
            {
                p.Dispose();
                completed = true;
            };

            // Starts the asynchronous reads, then polls every 100 ms until Exited sets completed.
            // Start itself returns without waiting for any of this.
            Task.Run(async () =>
            {
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();

                do
                {
                    await Task.Delay(100);
                } while (!completed);
            });
        }
    }
}
