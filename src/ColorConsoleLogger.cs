/*
 * Formats each enabled log entry as two lines and hands them to the message hub; settings are read
 * through the provider's delegate on every call, so configuration changes apply at once.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;

namespace wpfcoretest
{
    /// <summary>
    /// 日志输出到<see cref="IMessageHub"/>
    /// </summary>
    public class ColorConsoleLogger : ILogger
    {
        private readonly string _name;
        private readonly Func<ColorConsoleLoggerConfiguration> _getCurrentConfig;

        public ColorConsoleLogger(
            string name,
            Func<ColorConsoleLoggerConfiguration> getCurrentConfig) =>
            (_name, _getCurrentConfig) = (name, getCurrentConfig);

        public IDisposable BeginScope<TState>(TState state) => null;

        /// <summary>
        /// Only the keys of LogLevels matter; the colors stored as values are not used here.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) =>
            _getCurrentConfig().LogLevels.ContainsKey(logLevel);

        public void Log<TState>(LogLevel logLevel,
            Microsoft.Extensions.Logging.EventId eventId,
            TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            var config = _getCurrentConfig();
            // EventId 0 passes every event; otherwise only that id is written, as a header like "[
            // 5: Warning     ]" followed by the indented category name and formatted message.
            if (config.EventId == 0 || config.EventId == eventId.Id)
            {
                WriteLine($"[{eventId.Id,2}: {logLevel,-12}]");
                WriteLine("     " + _name + " - " + formatter(state, exception));
            }
        }

        private void WriteLine(string v)
        {
            IOC.Container.GetInstance<IMessageHub>().WriteLine(GetType().FullName, v);
        }
    }
}
