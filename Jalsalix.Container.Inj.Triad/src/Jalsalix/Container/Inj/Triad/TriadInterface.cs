namespace Jalsalix.Container.Inj.Triad
{
    /// <summary>
    /// COM friendly class for JavaScript functions
    /// </summary>
    public class TriadInterface
    {
        /// <summary>
        /// This is used by Javascript to see if the Host is Sidepane or WebView 
        /// </summary>
        // Adding explicit return type for WebView Only
        public int TriadHostDescriptor()
        {
            // This class always reports 2; hosts that report any other value must use a different
            // interface object.
            return 2;
        }
    }
}
