/*
 * Contract for attaching a hyperlink url to a range.
 */
using Jalsalix.DocumentShim.DocumentObjects;

namespace Jalsalix.DocumentShim
{
    public interface IHyperLink
    {
        void AddHyperLink(JalsalixRange range, string url);
    }
}
