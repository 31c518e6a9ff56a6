/*
 * Holds the relative API path used to request the full product list.
 */
namespace Jalsalix.Container.Inj.Triad
{
    public static class TriadUrls
    {
        public static string AllTriadProducts = "api/product";
    }
}
