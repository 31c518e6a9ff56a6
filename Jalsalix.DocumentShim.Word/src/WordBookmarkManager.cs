/*
 * Manages bookmarks in Word by delegating to an IDomOperations, adding range lookup, optional text
 * replacement and logging around it. Adding a bookmark first resolves the position into a range,
 * may rewrite the range's text, and then registers the bookmark. Updating an existing bookmark
 * reuses that path with the bookmark's own text and then selects it.
 */
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using Jalsalix.DocumentShim.DocumentBookmark;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.Utility;

namespace Jalsalix.DocumentShim.Word
{
    public class WordBookmarkManager : IBookmarkManager
    {
        private readonly Application wordInstance;
        private readonly IDomOperations wordDomOperations;

        public WordBookmarkManager(Application wordInstance, IDomOperations wordDomOperations)
        {
            this.wordInstance = wordInstance;
            this.wordDomOperations = wordDomOperations;
        }

        public void AddBookmark(JalsalixBookmark bookmark, bool updateText = false)
        {
            // The range text is passed only when updateText is set; otherwise null leaves the
            // document text as it is.
            AddBookmark(bookmark.Id, bookmark.Range.Start, bookmark.Range.End, bookmark.Range.Location, bookmark.Range.LocationIndex,
                updateText ? bookmark.Range.Text : null);
        }

        public void AddBookmark(string bookmarkId, int startPos, int endPos, Chunk.Location location, int index, string text = null)
        {
            LoggerFactory.GetLogger().LogInfo("WordDomOperations.AddBookmark_Start", $"bookmarkId: {bookmarkId}", $", text: {text}");

            // Get Required Range
            JalsalixRange rngRequired = wordDomOperations.GetRange(startPos, endPos, location, index);

            // The range text is written only when new text is given and differs, so an unchanged
            // bookmark does not rewrite the document.
            if ((text != null) && !text.Equals(rngRequired.Text))
            {
                rngRequired.Text = text;
            }

            // The bookmark is added after the text change, so it is placed on the range once its
            // text has been set.
            wordDomOperations.AddBookmark(bookmarkId, rngRequired, location, index);
            LoggerFactory.GetLogger().LogInfo("WordDomOperations.AddBookmark_End", "Completed");
        }

        public void SelectBookmark(string bookmarkId)
        {
            wordDomOperations.SelectBookmark(bookmarkId);
        }
        public void SelectBookmarks(string bm1, string bm2)
        {
            wordDomOperations.SelectBookmarks(bm1, bm2);
        }

        public void ClearBookmarkSelection()
        {
            wordDomOperations.ClearBookmarkSelection();
        }

        public void RemoveBookmark(string bookmarkId)
        {
            wordDomOperations.RemoveBookmark(bookmarkId);
        }

        public void ClearBookmarksWithPrefix(string bookmarkPrefix)
        {
            wordDomOperations.DeleteBookmarksByPrefix(bookmarkPrefix);
        }

        public IEnumerable<JalsalixBookmark> GetBookmarksByPrefix(string bookmarkPrefix)
        {
            return wordDomOperations.GetBookmarksByPrefix(bookmarkPrefix, false);
        }

        public JalsalixBookmark GetBookmark(string bookmarkName)
        {
            return wordDomOperations.GetBookmark(bookmarkName);
        }

        public void UpdateBookmark(JalsalixBookmark bookmark)
        {
            LoggerFactory.GetLogger().LogInfo("WordBookmarkManager.UpdateBookmark_Start", "");
            // A bookmark that does not exist is left alone rather than created. Only existing ones
            // are re-added with their text and then selected.
            if (wordDomOperations.BookmarkExists(bookmark.Id))
            {
                LoggerFactory.GetLogger().LogDebug("WordBookmarkManager.UpdateBookmark", "Bookmark exists");
                AddBookmark(bookmark, updateText: true);
                SelectBookmark(bookmark.Id);
            }
            LoggerFactory.GetLogger().LogInfo("WordBookmarkManager.UpdateBookmark_End", "Completed");
        }
    }
}
