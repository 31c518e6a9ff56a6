// Stands in for NuGet.PackageManagement.NetworkProtocolUtility of NuGet.PackageManagement (not served here);
// the served NuGet.Common has a class of that name without this member.
using System.Net;

namespace NuGet.PackageManagement
{
    public static class NetworkProtocolUtility
    {
        /// <summary>
        /// Lets HTTP feeds be reached over TLS 1.1 and 1.2 besides what the process already allows.
        /// </summary>
        public static void ConfigureSupportedSslProtocols()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
    }
}
