/*
 * Adapts NuGet's logging interface onto a Jalsalix.Utility logger, so NuGet operations report
 * through the application's own logger. Every public overload funnels into one private method.
 * That method drops blank messages and maps each NuGet level onto the target logger's debug, info,
 * warning or error call. The async variants log synchronously and then return a completed task.
 */
using Jalsalix.Utility;

using LogLevel = NuGet.Common.LogLevel;
using NuGetLogger = NuGet.Common.ILogger;

using NuGet.Common;
using System.Threading.Tasks;

namespace Desktop.Triad.Bams {

    internal class JalsalixLoggerAdapter : NuGetLogger {

        private readonly Jalsalix.Utility.ILogger Logger;

        public JalsalixLoggerAdapter(Jalsalix.Utility.ILogger logger) {
            Logger = logger;
        }

        public void Log(LogLevel level, string data) {
            LogInternal(level, data);
        }

        public void Log(ILogMessage message) {
            LogInternal(message.Level, message.Message);
        }

        public Task LogAsync(LogLevel level, string data) {
            LogInternal(level, data);
            // Task.FromResult(0) hands back an already-completed task, because the message has
            // already been written by the time this returns.
            return Task.FromResult(0);
        }

        public Task LogAsync(ILogMessage message) {
            LogInternal(message.Level, message.Message);
            return Task.FromResult(0);
        }

        public void LogDebug(string data) {
            LogInternal(LogLevel.Debug, data);
        }

        public void LogError(string data) {
            LogInternal(LogLevel.Error, data);
        }

        public void LogInformation(string data) {
            LogInternal(LogLevel.Information, data);
        }

        public void LogInformationSummary(string data) {
            LogInternal(LogLevel.Information, data);
        }

        /// <summary>
        /// Minimal and Verbose calls are both passed in as Information, so they reach LogInfo on
        /// the target logger.
        /// </summary>
        public void LogMinimal(string data) {
            LogInternal(LogLevel.Information, data);
        }

        public void LogVerbose(string data) {
            LogInternal(LogLevel.Information, data);
        }

        public void LogWarning(string data) {
            LogInternal(LogLevel.Warning, data);
        }

        private void LogInternal(LogLevel level, string message) {
            // Null, empty and whitespace-only messages such as "   " are dropped here and never
            // reach the underlying logger.
            if (string.IsNullOrEmpty(message) || string.IsNullOrWhiteSpace(message)) { return; }
            switch (level) {
                case LogLevel.Debug:
                    // Every call passes an empty string as the first argument and the NuGet text
                    // as the second.
                    Logger.LogDebug(string.Empty, message);
                    break;
                // Verbose, Information and Minimal all go to the target logger's info level.
                case LogLevel.Verbose:
                case LogLevel.Information:
                case LogLevel.Minimal:
                    Logger.LogInfo(string.Empty, message);
                    break;
                case LogLevel.Warning:
                    Logger.LogWarn(string.Empty, message);
                    break;
                case LogLevel.Error:
                    Logger.LogError(string.Empty, message);
                    break;
            }
        }
    }
}
