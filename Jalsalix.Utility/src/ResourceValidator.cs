/*
 * Decides whether a URI's authority is on a fixed allow list built once in the static constructor.
 * Entries starting with a dot match any authority ending in that suffix, other entries must equal
 * it exactly, and a miss is logged as a warning before false is returned.
 */
namespace Jalsalix.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Validates the requested resource location against a whitelist of trusted domains
    /// </summary>
    public static class ResourceValidator
    {
        private static ICollection<string> validAuthorities;

        static ResourceValidator()
        {
            validAuthorities = new Collection<string>();
            validAuthorities.Add("localhost:8081");
            validAuthorities.Add("localhost:8089");
            validAuthorities.Add("localhost:58267");
            validAuthorities.Add(".caldarel.com");
            validAuthorities.Add(".cyvavio.com");
        }

        public static bool ValidateUri(Uri uri)
        {
            string uriAuthority = uri.Authority;

            foreach (var domainId in validAuthorities)
            {
                // Uri.Authority includes the port only when it is not the scheme's default, so a
                // host on a custom port fails the dot-suffix entries, and localhost matches only
                // with one of the listed ports.
                bool matches = domainId.StartsWith(".")
                    ? uriAuthority.EndsWith(domainId, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(uriAuthority, domainId, StringComparison.OrdinalIgnoreCase);

                if(matches)
                {
                    return true;
                }
            }

            LoggerFactory.GetLogger().LogWarn("Invalid Domain access.",
                "Invalid Domain authority requested. Update Jalsalix.Utility.ResourceValidator to include domain: " + uriAuthority);
            return false; 
        } 
    }
}
