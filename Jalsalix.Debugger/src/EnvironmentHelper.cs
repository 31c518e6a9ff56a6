namespace Jalsalix.Debugger
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Describes the machine, the runtime and running processes for the summary log.
    /// </summary>
    internal static class EnvironmentHelper
    {
        /// <summary>
        /// Gets the OS version, platform and bitness.
        /// </summary>
        public static string GetOSInformation()
        {
            return "  Version: " + Environment.OSVersion.VersionString + Environment.NewLine +
                   "  Platform: " + Environment.OSVersion.Platform + Environment.NewLine +
                   "  64-bit: " + Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Gets the .NET runtime version, the machine and the user.
        /// </summary>
        public static string GetEnvironmentInformation()
        {
            return "  .NET runtime version: " + Environment.Version + Environment.NewLine +
                   "  64-bit process: " + Environment.Is64BitProcess + Environment.NewLine +
                   "  Machine name: " + Environment.MachineName + Environment.NewLine +
                   "  User: " + Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>
        /// Gets the file version of the named running process, or a line saying that none runs.
        /// </summary>
        /// <param name="processName">The process name, without ".exe".</param>
        public static string GetProcessVersion(string processName)
        {
            var process = Process.GetProcessesByName(processName).FirstOrDefault();
            if (process == null)
            {
                return "  No " + processName + " process is running";
            }

            var versionInfo = process.MainModule.FileVersionInfo;
            return "  " + versionInfo.FileName + ": " + versionInfo.FileVersion;
        }
    }
}
