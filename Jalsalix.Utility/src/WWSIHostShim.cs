/*
 * Attribute for classes that keeps a domain name and a shadow-copy flag and logs entry, arguments
 * and exit through LoggerFactory. Its constructor runs when the attribute is read by reflection,
 * not when a class is declared.
 */
using System;

namespace Jalsalix.Utility
{
    [AttributeUsage(AttributeTargets.Class)]
    public class WWSIHostShim : System.Attribute
    {
        /// <summary>
        /// Creates a new instance of the attribute.
        /// </summary>
        public WWSIHostShim(string domain_name, bool shadow_copy)
        {
            // Each GetLogger call builds a new Logger, so these three lines use three separate
            // instances.
            LoggerFactory.GetLogger().LogInfo("WSI Configuration", "HostAttribute.WWSIHostShim", null);
            LoggerFactory.GetLogger().LogDebug("WSI Configuration - HostAttribute.WWSIHostShim", "domain_name - " + domain_name, "shadow_copy - " + shadow_copy);
            this.domain_name = domain_name;
            this.shadow_copy = shadow_copy;
            LoggerFactory.GetLogger().LogInfo("WSI Configuration", "HostAttribute.WWSIHostShim-Exit", null);
        }

        public string DomainName { get { return domain_name; } }

        private string domain_name;

        public bool ShadowCopy { get { return shadow_copy; } }

        private bool shadow_copy;
    }
}
