namespace Jalsalix.DocumentShim
{

    /// <summary>
    /// Flags for cite links to determine whether to replace cite field or put hyperlink over citation.
    /// CiteId and DocumentLink shouldn't be used together.
    /// </summary>
    public class LinksFlags
    {
        public LinksFlags()
        {
            
        }
        /// <summary>
        /// Only one of CiteId and DocumentLink is meant to be set per link.
        /// </summary>
        public string CiteId { get; set; }
        public string DocumentLink { get; set; }
    }
}
