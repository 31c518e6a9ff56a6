/*
 * Prepares log4net once per process and hands out Logger wrappers. The static constructor runs
 * before the first member is used: it fills log4net global context properties with runtime and
 * host details, scans log4net.config beside the assembly to decide LogDebugEnabled, and only then
 * configures log4net from that same file. GetLogger creates a new Logger each call, so
 * per-instance state such as the warn-once history is not shared between callers.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Logs messages to the Logging Framework.
    /// </summary>
    public static class LoggerFactory
    {
        /// <summary>
        /// Stays false unless the config scan below finds a DEBUG or ALL level.
        /// </summary>
        private static bool bLogDebugEnabled = false;

        static LoggerFactory()
        {
            // The config is looked up in the folder of this assembly's CodeBase; LocalPath turns
            // the file URI into a normal path.
            var configFileLocation = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + "\\log4net.config";

            GlobalContext.Properties["ApplicationName"] = "Minerex Calleria Desktop Framework";
            GlobalContext.Properties["ApplicationVersion"] = Assembly.GetExecutingAssembly().GetName().Version;

            // Run-Time Information
            GlobalContext.Properties[".NETVersion"] = ".NET CLR: " + System.Environment.Version;
            GlobalContext.Properties["WindowsVersion"] = System.Environment.OSVersion;
            GlobalContext.Properties["Is64BitOS"] = System.Environment.Is64BitOperatingSystem;
            GlobalContext.Properties["Is64BitHost"] = System.Environment.Is64BitProcess;

            // Application Information
            ProcessModule mainMod = Process.GetCurrentProcess().MainModule;

            string modName = mainMod.ModuleName;
            string proName = mainMod.FileVersionInfo.ProductName;
            string proVer = mainMod.FileVersionInfo.ProductVersion;

            string applicationHost = modName + " (" + proName + " " + proVer + " " + (System.Environment.Is64BitProcess ? "64-bit)" : "32-bit)");
            string applicationOS = System.Environment.OSVersion + " " + (System.Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");

            GlobalContext.Properties["ApplicationHost"] = applicationHost;
            GlobalContext.Properties["ApplicationOS"] = applicationOS;

            // XDocument.Load throws if the file is missing or malformed; in a static constructor
            // that surfaces as a TypeInitializationException and LoggerFactory stays unusable for
            // the rest of the process.
            foreach (XElement DebugNode in XDocument.Load(configFileLocation).Descendants("level"))
            {
                // Only the first level element that has a value attribute decides, since both
                // branches break; e.g. a root level of INFO followed by a logger level of DEBUG
                // leaves debug disabled.
                if (DebugNode.HasAttributes)
                {
                    XAttribute values = DebugNode.Attribute("value");
                    if (values != null)
                    {
                        if (values.Value == "DEBUG" || values.Value == "ALL")
                        {
                            LogDebugEnabled = true;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            // Configuring happens after the scan, so the global context properties set above are
            // in place before any appender is built.
            log4net.Config.XmlConfigurator.Configure(new Uri(configFileLocation));
        }

        public static bool LogDebugEnabled
        {
            get { return bLogDebugEnabled; }
            set
            {
                if (bLogDebugEnabled != value)
                {
                    bLogDebugEnabled = value;
                }
            }
        }

        public static ILogger GetLogger()
        {
            // Without a type, the log4net logger is named after the Logger class itself.
            return new Logger(LogManager.GetLogger(typeof(Logger)));
        }

        public static ILogger GetLogger(Type type)
        {
            // The log4net logger is named after the given type, so log output can be filtered per
            // caller class.
            return new Logger(LogManager.GetLogger(type));
        }
    }
}
