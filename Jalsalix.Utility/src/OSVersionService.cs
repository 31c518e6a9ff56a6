using System;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Reports Windows display-scaling capabilities by comparing Environment.OSVersion.Version
    /// against fixed build numbers.
    /// </summary>
    public class OSVersionService : IOSVersionService
    {
        /// <summary>
        /// Property returns true if OS version supports per monitor DPI: Windows 10 version 1703(Creators update).
        /// </summary>
        public bool SupportPerMonitorV2 => Environment.OSVersion.Version.CompareTo(new Version(10, 0, 15063, 0)) >= 0;

        /// <summary>
        /// Property returns true if OS version supports per monitor DPI: Windows 8.1.
        /// </summary>
        public bool SupportPerMonitorV1
        {
            get
            {
                // Version(6, 3) has no build part, so 6.3.9600 and every 10.0 build compare as
                // greater or equal.
                return Environment.OSVersion.Version.CompareTo(new Version(6, 3)) >= 0;
            }
        }

        /// <summary>
        /// Property returns true if OS version supports multiple scaling factors per process: Windows 10 version 1803.
        /// </summary>
        public bool SupportMixedHosting => Environment.OSVersion.Version.CompareTo(new Version(10, 0, 17134, 0)) >= 0;
    }
}
