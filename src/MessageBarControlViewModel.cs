using dalnefen.Toolkit14;
using MoviesFinder;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace wpfcoretest {
    public class MessageBarControlViewModel : ViewModelBase {
        readonly IHostNavigator hostNavigator;
        readonly ISysTray sysTray;
        readonly IAppSettings appSettings;
        readonly IMessageHub _messageHub;

        public MessageBarControlViewModel(IHostNavigator hostNavigator, ISysTray sysTray, IAppSettings appSettings, ICustomEvent customEvent, IMessageHub message) {

            // InitCommands runs before the fields are assigned. This order works because the stop
            // command reads CustomEvent only when it executes.
            InitCommands();
            this.hostNavigator = hostNavigator;
            this.sysTray = sysTray;
            this.appSettings = appSettings;
            this.CustomEvent = customEvent;
            this._messageHub = message;
            // The handler below captures this queue and shares it across all messages, so it keeps
            // only the newest lines.
            ConcurrentQueue<string> q = new ConcurrentQueue<string>();
            _messageHub.MessageReceived += (a, b) => {
                q.Enqueue(b.Message);
                // Zero, the default for an unset MaxLines, means ten lines. One item is dropped
                // per message: with MaxLines 3 and four queued lines, the oldest goes and three
                // are joined.
                var max = this.MaxLines == 0 ? 10 : this.MaxLines;
                if (q.Count > max) {
                    q.TryDequeue(out _);
                }
                this.Message= string.Join(Environment.NewLine, q);
            };
            IsRunnning = true;
        }
        bool _IsRunnning;
        string _message;
        public SimpleCommand StopCommand { get; set; }
        public int MaxLines {
            get; set;
        }

        private void InitCommands() {
            StopCommand = new SimpleCommand(async p => {
                try {
                    this.CustomEvent.TrackEvent("MessageBarControlViewModel_StopCommand", new Dictionary<string, string>());
                }
                catch (Exception e) {
                    ModernWpf.MessageBox.Show(e.Message);
                }
            });
        }

        public void Alert(string message) {
            ModernWpf.MessageBox.Show(message);
        }

        public bool IsRunnning {
            get { return _IsRunnning; }
            set { Set(nameof(IsRunnning), ref _IsRunnning, value); }
        }
        public string Message {
            get { return _message; }
            set { Set(nameof(Message), ref _message, value); }
        }

        public ICustomEvent CustomEvent { get; }

        public override async Task LoadAsync() {
            CustomEvent.TrackEvent("MessageBarControlViewModel_LoadAsync", new Dictionary<string, string>());
        }



    }
}
