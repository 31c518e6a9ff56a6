/*
 * Contract for a bookmark: a settable id paired with a settable range.
 */
using Jalsalix.DocumentShim.DocumentObjects;

namespace Jalsalix.DocumentShim.DocumentBookmark
{
    public interface IJalsalixBookmark
    {
        string Id { get; set; }
        JalsalixRange Range { get; set; }
    }
}
