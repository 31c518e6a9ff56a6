using Jalsalix.DocumentShim.DocumentObjects;

namespace Jalsalix.DocumentShim.Word
{
    /// <summary>
    /// Puts a hyperlink on a document range through the DOM operations object.
    /// </summary>
    public class WordHyperLink : IHyperLink
    {
        private readonly IDomOperations domOperations;

        public WordHyperLink(IDomOperations domOperations)
        {
            this.domOperations = domOperations;
        }

        /// <summary>
        /// Any link already on the range is replaced, and the text keeps its own underline.
        /// </summary>
        public void AddHyperLink(JalsalixRange range, string url)
        {
            domOperations.InsertLink(range, url);
        }
    }
}
