/*
 * Contract for managing bookmarks by id: add, get, update, remove and select them, and list or
 * clear every bookmark that shares a prefix.
 */
using System.Collections.Generic;
using Jalsalix.DocumentShim.DocumentBookmark;
using Jalsalix.DocumentShim.DocumentChunk;

namespace Jalsalix.DocumentShim
{
    public interface IBookmarkManager
    {
        void ClearBookmarksWithPrefix(string bookmarkPrefix);
        /// <summary>
        /// Builds a bookmark from start and end positions inside a document location and index;
        /// text is optional and defaults to null.
        /// </summary>
        void AddBookmark(string bookmarkId, int startPos, int endPos, Chunk.Location location, int index, string text = null);
        /// <summary>
        /// updateText defaults to false.
        /// </summary>
        void AddBookmark(JalsalixBookmark bookmark, bool updateText = false);
        void RemoveBookmark(string bookmarkId);
        JalsalixBookmark GetBookmark(string bookmarkId);
        void SelectBookmark(string bookmarkId);
        void SelectBookmarks(string bm1, string bm2);
        void ClearBookmarkSelection();
        void UpdateBookmark(JalsalixBookmark bookmark);
        IEnumerable<JalsalixBookmark> GetBookmarksByPrefix(string bookmarkPrefix);
    }
}
