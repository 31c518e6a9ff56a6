/*
 * Every log level has two call shapes: a method name with message text, an optional detail object
 * and an optional exception, or a message with an exception. The extension methods add shorter
 * call forms on top of these.
 */
using System;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Logs messages to the Logging Framework (implemented by Logger).
    /// </summary>
    public interface ILogger
    {
        void LogDebug(string methodName, string msgText, object additionalDetailObject = null, Exception ex = null);

        void LogDebug(string message, Exception ex);

        void LogError(string methodName, string msgText, object additionalDetailObject = null, Exception ex = null);

        void LogError(string message, Exception ex);

        void LogFatal(string methodName, string msgText, object additionalDetailObject = null, Exception ex = null);

        void LogFatal(string message, Exception ex);

        void LogInfo(string methodName, string msgText, object additionalDetailObject = null, Exception ex = null);

        void LogInfo(string message, Exception ex);

        void LogWarn(string methodName, string msgText, object additionalDetailObject = null, Exception ex = null);

        void LogWarn(string message, Exception ex);

    }

    /// <summary>
    /// The call forms some callers use: a message alone, or the exception passed as <c>exception:</c>.
    /// </summary>
    public static class LoggerExtensions
    {
        public static void LogInfo(this ILogger logger, string message)
        {
            // The null is cast to Exception so the call binds to the (message, exception)
            // overload. A bare null would also fit the (methodName, msgText, ...) overload, and
            // the call would be ambiguous.
            logger.LogInfo(message, (Exception)null);
        }

        /// <summary>
        /// Instance methods win overload resolution, so calls that name the exception argument ex
        /// reach the interface directly. Only calls that name it exception: fall through to this
        /// forwarder.
        /// </summary>
        public static void LogError(this ILogger logger, string methodName, string msgText, object additionalDetailObject = null, Exception exception = null)
        {
            logger.LogError(methodName, msgText, additionalDetailObject, exception);
        }

        public static void LogFatal(this ILogger logger, string methodName, string msgText, object additionalDetailObject = null, Exception exception = null)
        {
            logger.LogFatal(methodName, msgText, additionalDetailObject, exception);
        }

        public static void LogWarn(this ILogger logger, string methodName, string msgText, object additionalDetailObject = null, Exception exception = null)
        {
            logger.LogWarn(methodName, msgText, additionalDetailObject, exception);
        }
    }
}
