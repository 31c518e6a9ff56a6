using System;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Hidden developer options (implemented by CommonUtil).
    /// </summary>
    public interface ICommonUtil
    {
        void ConfigureEnvironmentSetter();

        void ConfigureBackgroundSetter();

        bool BuildRoutingNavigationUrl(Uri routeUrl, out Uri newUrl);
    }
}
