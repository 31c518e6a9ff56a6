using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Logs messages to the Logging Framework.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly ILog log;

        /// <summary>
        /// Messages already logged by LogWarnOnce; this grows for the life of the logger instance
        /// and is not shared between instances.
        /// </summary>
        private List<string> ExceptionHistory { get; set; }

        /// <summary>
        /// Builds output string from method name and text passed in
        /// </summary>
        /// <param name="methodName">Name of the method for the log entry</param>
        /// <param name="msgText">Message text for the log entry</param>
        /// <returns>Returns a formatted message string</returns>
        protected virtual string BuildMessageString(string methodName, string msgText, object additionalDetailObject = null)
        {
            StringBuilder sb = new StringBuilder("Method:\t" + methodName + Environment.NewLine);
            sb.Append("Text: " + msgText + Environment.NewLine);

            if (additionalDetailObject != null)
            {
                Type tp = additionalDetailObject.GetType();
                sb.Append("Object Type:\t" + tp.Name + Environment.NewLine);
                foreach (var info in tp.GetProperties())
                {
                    try
                    {
                        object value = info.GetValue(additionalDetailObject, null);
                        sb.Append("Property Name:\t" + info.Name + " -\t Property Value: " + (value != null ? value.ToString() : null) + Environment.NewLine);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return sb.ToString();
        }

        public Logger(ILog startupLogger)
        {
            log = startupLogger;
            ExceptionHistory = new List<string>();
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Debug log level only when log4net &lt;level value /&gt;
        /// is set to DEBUG or ALL.
        /// The message passed in is a combination of methodName and message detailed in description.
        /// </summary>
        /// <param name="methodName">The name of the method generating the Debug message.</param>
        /// <param name="msgText">The Debug message to pass to the Logging Framework.</param>
        public void LogDebug(string methodName, string msgText, object additionalDetailObject = null, Exception ex = null)
        {
            LogDebug(BuildMessageString(methodName, msgText, additionalDetailObject), ex);
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Debug log level only when log4net &lt;level value /&gt;
        /// is set to DEBUG or ALL.
        /// </summary>
        /// <param name="message">The Debug message to pass to the Logging Framework.</param>
        /// <param name="ex">The Debug exception to pass to the Logging Framework.</param>
        public void LogDebug(string message, Exception ex)
        {
            log.Debug(message, ex);
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Error log level.
        /// The message passed in is a combination of methodName and message detailed in description.
        /// </summary>
        /// <param name="methodName">The name of the method generating the Error message.</param>
        /// <param name="msgText">The Error message to pass to the Logging Framework.</param>
        public void LogError(string methodName, string msgText, object additionalDetailObject = null, Exception ex = null)
        {
            LogError(BuildMessageString(methodName, msgText, additionalDetailObject), ex);
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Error log level.
        /// </summary>
        /// <param name="message">The Error message to pass to the Logging Framework.</param>
        /// <param name="ex">The Error exception to pass to the Logging Framework.</param>
        public void LogError(string message, Exception ex)
        {
            log.Error(message, ex);
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Fatal log level.
        /// The message passed in is a combination of methodName and message detailed in description.
        /// </summary>
        /// <param name="methodName">The name of the method generating the Fatal message.</param>
        /// <param name="msgText">The Fatal message to pass to the Logging Framework.</param>
        public void LogFatal(string methodName, string msgText, object additionalDetailObject = null, Exception ex = null)
        {
            LogFatal(BuildMessageString(methodName, msgText, additionalDetailObject), ex);
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Fatal log level.
        /// </summary>
        /// <param name="message">The Fatal message to pass to the Logging Framework.</param>
        /// <param name="ex">The Fatal exception to pass to the Logging Framework.</param>
        public void LogFatal(string message, Exception ex)
        {
            log.Fatal(message, ex);
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Info log level.
        /// The message passed in is a combination of methodName and message detailed in description.
        /// </summary>
        /// <param name="methodName">The name of the method generating the Info message.</param>
        /// <param name="msgText">The Info message to pass to the Logging Framework.</param>
        public void LogInfo(string methodName, string msgText, object additionalDetailObject = null, Exception ex = null)
        {
            LogInfo(BuildMessageString(methodName, msgText, additionalDetailObject), ex);
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Info log level.
        /// </summary>
        /// <param name="message">The Info message to pass to the Logging Framework.</param>
        /// <param name="ex">The Info exception to pass to the Logging Framework.</param>
        public void LogInfo(string message, Exception ex)
        {
            log.Info(message, ex);
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Warn log level.
        /// The message passed in is a combination of methodName and message detailed in description.
        /// </summary>
        /// <param name="methodName">The name of the method generating the Warn message.</param>
        /// <param name="msgText">The Warn message to pass to the Logging Framework.</param>
        public void LogWarn(string methodName, string msgText, object additionalDetailObject = null, Exception ex = null)
        {
            LogWarn(BuildMessageString(methodName, msgText, additionalDetailObject), ex);
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Warn log level.
        /// </summary>
        /// <param name="message">The Warn message to pass to the Logging Framework.</param>
        /// <param name="ex">The Warn exception to pass to the Logging Framework.</param>
        public void LogWarn(string message, Exception ex)
        {
            log.Warn(message, ex);
        }

        /// <summary>
        /// Logs a message to the Logging Framework at the Warn log level only once.
        /// </summary>
        /// <param name="message">The Warn message to pass to the Logging Framework.</param>
        /// <param name="ex">The Warn exception to pass to the Logging Framework.</param>
        public void LogWarnOnce(string message, Exception ex)
        {
            // Deduplication is by exact message text, per logger instance; the exception is not
            // compared.
            if (!ExceptionHistory.Contains(message))
            {
                ExceptionHistory.Add(message);
                log.Warn(message, ex);
            }
        }
    }
}
