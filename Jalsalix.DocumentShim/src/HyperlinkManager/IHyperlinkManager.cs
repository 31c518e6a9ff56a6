/*
 * Contract for adding and removing hyperlinks and flag images in a document. Links can be found or
 * deleted by regular expression or by range, and each deletion can keep the underline. The two
 * flag-insertion methods are awaitable Tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalsalix.DocumentShim.DocumentObjects;

namespace Jalsalix.DocumentShim.HyperlinkManager
{
    public interface IHyperlinkManager
    {
        void InsertLinks(IEnumerable<JalsalixLink> links);
        Task InsertMultipleFlagsAndALink(IEnumerable<FlagsLinkData> flagsLinkData,
            bool insertSpaceAfterFlag, bool keepUnderline, bool useNewUKFlags = false);
        /// <summary>
        /// Unlike InsertMultipleFlagsAndALink, keepUnderline is optional here and defaults to true.
        /// </summary>
        Task InsertFlagsAndLinks(IEnumerable<FlagLinkPair> flagLinkPairs, bool insertSpaceAfterFlag, bool keepUnderline = true, 
            bool useNewUKFlags = false);
        IEnumerable<JalsalixLink> GetTextHyperLinksByRegEx(string regEx, bool useFormattedText);
        /// <summary>
        /// keepUnderline defaults to false here, the reverse of the insertion default.
        /// </summary>
        IEnumerable<JalsalixRange> DeleteTextHyperLinksByRegEx(string regEx, bool keepUnderline = false);
        JalsalixRange DeleteTextHyperLinksByRange(JalsalixRange range);
        void DeleteLegacyLinks(string regEx, bool keepUnderline = false);
    }
}
