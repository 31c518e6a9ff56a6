/*
 * Cuts a document into numbered chunks and then finds citations inside those chunks, turning each
 * citation into a smaller sub-chunk. GetChunks collects body paragraphs and table-of-contents
 * ranges through IDomOperations, trims them to an optional bookmark span, and slots footnote and
 * endnote ranges in at their reference positions. GetLocalCiteChunks joins the chunk texts, runs a
 * CiteCandidateFinder over them, and has CreateRelativeChunksTo build sub-chunks numbered from
 * their parent's sequence number. The WordChunk variants follow the same path on a lowest-priority
 * thread that the caller joins before returning. CurrentChunkId and sequenceNumbers live on the
 * instance, so numbering keeps rising across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.DocumentObjects;
using Jalsalix.LocalCiteFinder;
using Jalsalix.Utility;

namespace Jalsalix.DocumentShim
{
    /// <summary>
    /// Chunk ids come from one running counter, and sub-chunk numbers from a counter kept per
    /// parent id, both held for the life of the instance.
    /// </summary>
    public class DocumentChunker : IDocumentChunker
    {
        /// <summary>
        /// Maps a parent chunk's sequence number to the next relative number to hand out beneath
        /// it.
        /// </summary>
        private readonly Dictionary<int, int> sequenceNumbers;
        private readonly IDomOperations domOperations;

        private const int RelativeSequenceIncrement = 1;

        /// <summary>
        /// Gap between consecutive chunk ids; with ids 950 and 1950, up to 999 sub-chunk numbers
        /// (951 to 1949) of the first parent sort before the next id.
        /// </summary>
        private const int SequenceIncrement = 1000;
        /// <summary>
        /// The first GetNextId call gives -50 + 1000 = 950, then 1950, 2950 and so on.
        /// </summary>
        protected int CurrentChunkId = -50;
        
        public DocumentChunker(IDomOperations domOperations)
        {
            this.domOperations = domOperations;
            sequenceNumbers = new Dictionary<int, int>();
        }

        protected virtual int GetNextId()
        {
            CurrentChunkId += SequenceIncrement;
            return CurrentChunkId;
        }

        /// <summary>
        /// The first call for parent 950 returns 951 and stores 952; the second returns 952 and
        /// stores 953; another parent starts its own count at its own number plus one.
        /// </summary>
        protected int GetNextRelativeSequenceNumber(int sequenceNumber)
        {
            int retVal = sequenceNumber + RelativeSequenceIncrement;

            if (sequenceNumbers.ContainsKey(sequenceNumber))
            {
                retVal = sequenceNumbers[sequenceNumber];
                sequenceNumbers[sequenceNumber] = retVal + RelativeSequenceIncrement;
            }
            else
            {
                sequenceNumbers.Add(sequenceNumber, retVal + RelativeSequenceIncrement);
            }

            return retVal;
        }

        /// <summary>
        /// Null bookmarks chunk the whole document. TOC chunks are removed only after chunking, so
        /// they have already used ids and the remaining ids can skip values.
        /// </summary>
        public Chunks GetChunks(string startBkmk = null, string endBkmk = null)
        {
            IEnumerable<Chunk> chunkRanges = ChunkDocument(startBkmk, endBkmk);
            chunkRanges = chunkRanges.Where(c => c.TextLocation != Chunk.Location.TOC);

            // Copies the filtered sequence into a Chunks collection, which also enumerates the
            // deferred Where once, here.
            return this.createChunks(chunkRanges);
        }

        /// <summary>
        /// Chunking runs on a separate lowest-priority thread, but Join blocks the caller until it
        /// finishes. The result is returned synchronously, so the caller sees no concurrency. The
        /// token is checked once, before chunking starts. An exception on that thread, cancellation
        /// included, is thrown again to the caller after Join.
        /// </summary>
        public IEnumerable<WordChunk> GetChunksAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Captured by the worker lambda, assigned on that thread and read here only after Join
            // returns.
            IEnumerable<WordChunk> wordChunks = null;
            Func<CancellationToken, IEnumerable<WordChunk>> chunksDelegate = (cancelToken) =>
            {
                cancelToken.ThrowIfCancellationRequested();
                // ChunkDocumentAsync returns a built list, but this Where stays deferred, so the
                // TOC filter runs when the caller enumerates the result, on the caller's thread.
                return this.ChunkDocumentAsync().Where(c => c.Location != Chunk.Location.TOC);
            };
            Exception chunkingException = null;
            var newThread = new Thread(() =>
            {
                try
                {
                    wordChunks = chunksDelegate(cancellationToken);
                }
                catch (Exception exp)
                {
                    chunkingException = exp;
                }
            })
            {
                Priority = ThreadPriority.Lowest
            };
            newThread.Start();
            newThread.Join();

            if (chunkingException != null)
            {
                // Rethrows the worker's exception on this thread with its original stack trace
                // kept.
                ExceptionDispatchInfo.Capture(chunkingException).Throw();
            }

            return wordChunks;
        }

        /// <summary>
        /// The first part comes from the DOM for range.Start up to the split offset. The second
        /// part is built here: its text is whatever follows the first part's text, and it keeps the
        /// original end, page, location, reference position and content controls. For example,
        /// 100..160 split at 130 gives 100..130 and 130..160.
        /// </summary>
        private List<JalsalixRange> SplitRange(JalsalixRange range, int splitMarkerOffset)
        {
            JalsalixRange firstPart = this.domOperations.GetRange(range.Start, splitMarkerOffset, range.Location, range.LocationIndex);
            firstPart.PlainTextContentControls = range.PlainTextContentControls;
            JalsalixRange secondPart = new JalsalixRange()
            {
                Start = splitMarkerOffset,
                Text = range.Text.Substring(firstPart.Text.Length), 
                End = range.End,
                ReferencePosition = range.ReferencePosition, 
                LocationIndex = range.LocationIndex, 
                Location = range.Location, 
                Page = range.Page,
                PlainTextContentControls = range.PlainTextContentControls
            };

            return new List<JalsalixRange> { firstPart, secondPart };
        }

        /// <summary>
        /// Returns chunks in document order, each with a fresh id. Body and TOC ranges are merged
        /// by start. Each note is then placed right after the body text that comes before its
        /// reference position, which splits a body range when needed.
        /// </summary>
        protected virtual IEnumerable<Chunk> ChunkDocument(string startBkmkText = null, string endBkmkText = null)
        {
            List<Chunk> chunkRanges = new List<Chunk>();

            List<JalsalixRange> bodyRanges = domOperations.GetParagraphsForDocument(false, startBkmkText, endBkmkText)
                .Select(bp => bp.Range).ToList();

            // TOC ranges are chunked like body text and sorted in among the paragraphs; GetChunks
            // drops them afterwards by location.
            bodyRanges.AddRange(domOperations.GetTableOfContents());
            bodyRanges = bodyRanges.OrderBy(r => r.Start).ToList();

            try
            {
                // Trimming works on the sorted list, so the first and last entries are the ranges
                // at the span's edges.
                bodyRanges = this.trimBoundaries(bodyRanges, startBkmkText, endBkmkText);
            }
            catch (Exception exp)
            {
                // A failure in trimming, such as an empty list, is logged, and chunking goes on
                // with the list as it stands.
                LoggerFactory.GetLogger().LogError("Jalsalix.DocumentShim.DocumentChunker.ChunkDocument", exp);
            }

            List<JalsalixRange> footNotesAndEndNotes = new List<JalsalixRange>();
            footNotesAndEndNotes.AddRange(domOperations.GetFootnotes(startBkmkText, endBkmkText));
            footNotesAndEndNotes.AddRange(domOperations.GetEndnotes(startBkmkText, endBkmkText));

            // Notes are ordered by ReferencePosition because the loop below compares that value
            // with body range ends as it walks forward.
            List<JalsalixRange> ranges = footNotesAndEndNotes.OrderBy(r => r.ReferencePosition).ToList();

            // This index is not reset between notes. Since both lists are sorted, each note's scan
            // starts where the last one stopped, as in a merge of two sorted lists.
            int bodyRangeIndex = 0;
            foreach (JalsalixRange r in ranges)
            {
                // Emits every body range that ends at or before the note's reference. With bodies
                // ending at 50 and 120 and a note at 80, the first body is emitted whole and the
                // scan stops at the second.
                for (; bodyRangeIndex < bodyRanges.Count; bodyRangeIndex++)
                {
                    if (bodyRanges[bodyRangeIndex].End > r.ReferencePosition)
                    {
                        // new note range starts in middle of this body range
                        break;
                    }

                    // no overlap, chunk whole body range
                    chunkRanges.Add(mapChunkFromRange(GetNextId(), bodyRanges[bodyRangeIndex]));
                }

                // The range being split straddles the reference. For body 100..160 and a note at
                // 130, the output is body 100..130, then the note, and 130..160 goes back into the
                // list.
                if (bodyRangeIndex >= 0 && bodyRangeIndex < bodyRanges.Count)
                {
                    List<JalsalixRange> splitRange =
                        SplitRange(bodyRanges[bodyRangeIndex], r.ReferencePosition);

                    //1st portion of body text, up to note
                    chunkRanges.Add(mapChunkFromRange(GetNextId(), splitRange[0]));

                    //note chunk
                    chunkRanges.Add(mapChunkFromRange(GetNextId(), r));

                    //continuation of body text after note
                    bodyRangeIndex++;
                    // The remainder is inserted at the advanced index, so a later note that refers
                    // inside it splits it again. Otherwise the tail loop emits it.
                    bodyRanges.Insert(bodyRangeIndex, splitRange[1]);
                }
                else//add the note chunk if it does not overlap any ranges
                {
                    // A note whose reference lies beyond every body range end is emitted as it is,
                    // after all the body text.
                    chunkRanges.Add(mapChunkFromRange(GetNextId(), r));
                }
            }

            //add all remaining non overlaping ranges
            for (; bodyRangeIndex < bodyRanges.Count; bodyRangeIndex++)
            {
                // Body ranges after the last note's reference, including any inserted remainder,
                // are emitted in order.
                chunkRanges.Add(mapChunkFromRange(GetNextId(), bodyRanges[bodyRangeIndex]));
            }

            return chunkRanges;
        }

        /// <summary>
        /// One WordChunk per paragraph, with no note interleaving or bookmark trimming. ToList
        /// fetches every paragraph before mapping, and the token is checked again between
        /// paragraphs.
        /// </summary>
        protected virtual IEnumerable<WordChunk> ChunkDocumentAsync(CancellationToken token = default(CancellationToken))
        {
            var wordChunks = new List<WordChunk>();
            IEnumerable<WordParagraph> wordParagraphs = domOperations.GetWordParagraphsForDocument(token).ToList();
            foreach (var paragraph in wordParagraphs)
            {
                token.ThrowIfCancellationRequested();
                wordChunks.Add(mapChunkFromParagraph(GetNextId(), paragraph));
            }
            return wordChunks;
        }   

        /// <summary>
        /// Runs only when both bookmark texts are non-empty. The first range is cut at the start
        /// bookmark and the last range at the end bookmark. If the end bookmark also falls inside
        /// the first range's remainder, that range alone is cut on both sides and returned at once.
        /// </summary>
        List<JalsalixRange> trimBoundaries(List<JalsalixRange> bodyRanges, string startBkmkText, string endBkmkText)
        {
            if (string.IsNullOrEmpty(startBkmkText) || string.IsNullOrEmpty(endBkmkText))
            {
                return bodyRanges;
            }

            var startBkmk = domOperations.GetBookmark(startBkmkText);
            var endBkmk = domOperations.GetBookmark(endBkmkText);
            // First and Last throw on an empty list; ChunkDocument catches and logs that.
            var firstRange = bodyRanges.First();
            var lastRange = bodyRanges.Last();

            // Applies when the start bookmark lies inside the first range, from its Start up to
            // but not including its End; the text before the bookmark is dropped.
            if ((firstRange.End > startBkmk.Range.Start) && (firstRange.Start <= startBkmk.Range.Start))
            {
                List<JalsalixRange> splitRange = SplitRange(firstRange, startBkmk.Range.Start);

                // For a first range 0..200 with bookmarks at 50 and 120, the split at 50 leaves
                // 50..200. Since 120 < 200, a second split leaves 50..120 as the first entry.
                if (endBkmk.Range.Start < splitRange[1].End)
                {
                    //second range contains end of document
                    var splitRange2 = SplitRange(splitRange[1], endBkmk.Range.Start);
                    bodyRanges[0] = splitRange2[0];

                    return bodyRanges;
                } 

                bodyRanges[0] = splitRange[1];
            }

            // Keeps only the text before the end bookmark when the last range reaches it.
            if (lastRange.End >= endBkmk.Range.Start)
            {
                List<JalsalixRange> splitRange = SplitRange(lastRange, endBkmk.Range.Start);

                bodyRanges[bodyRanges.Count - 1] = splitRange[0];
                return bodyRanges;
            }

            return bodyRanges;
        }

        /// <summary>
        /// Length is set from the full text before the truncation below, so it can exceed the final
        /// Text length.
        /// </summary>
        private Chunk mapChunkFromRange(int sequenceNumber, JalsalixRange range)
        {
            Chunk chunk = new Chunk()
            {
                SequenceNumber = sequenceNumber,
                PositionStart = range.Start,
                PositionEnd = range.End,
                Text = range.Text,
                Length = range.Text.Length,
                TextLocation = range.Location,
                Index = range.LocationIndex,
                Page = range.Page,
                ReferencePosition = range.ReferencePosition,
                PlainTextContentControls = range.PlainTextContentControls
            };
            if (range.BookmarkIds != null && range.BookmarkIds.Count > 0)
            {
                // When any bookmark id contains either constant, the text is cut just after its
                // first tab, keeping the tab: "Name\t12" becomes "Name\t". Text without a tab is
                // left as it is.
                if (range.BookmarkIds.Exists((b) => b.IndexOf(Constants.ToaCommonBookmarkIdPrefix) > -1) || range.BookmarkIds.Exists((b) => b.IndexOf(Constants.ToaBABookmarkId) > -1))
                {
                    var tabIndex = chunk.Text.IndexOf("\t");
                    if (tabIndex > -1)
                        chunk.Text = chunk.Text.Substring(0, tabIndex+1);
                }
            }
            return chunk;
        }

        /// <summary>
        /// The text is read from the paragraph's Range when the mapping runs.
        /// </summary>
        private WordChunk mapChunkFromParagraph(int sequenceNumber, WordParagraph paragraph)
        {
            return new WordChunk()
            {
                Location = paragraph.Location,
                LocationIndex = paragraph.LocationIndex,
                ReferencePosition = paragraph.ReferencePosition,
                SequenceNumber = sequenceNumber,
                Range = paragraph.Range,
                Text = paragraph.Range.Text,
            };
        }


        /// <summary>
        /// Reverses mapChunkFromRange for the fields the DOM needs; bookmark ids and Length are not
        /// carried back. CreateRelativeChunksTo uses it to hand a parent chunk to the DOM as a
        /// range.
        /// </summary>
        private JalsalixRange mapRangeFromChunk(Chunk chunk)
        {
            return new JalsalixRange()
            {
                Start = chunk.PositionStart,
                End = chunk.PositionEnd,
                Text = chunk.Text,
                Location = chunk.TextLocation,
                LocationIndex = chunk.Index,
                Page = chunk.Page,
                ReferencePosition = chunk.ReferencePosition,
                PlainTextContentControls = chunk.PlainTextContentControls
            };
        }

        private Chunks createChunks(IEnumerable<Chunk> chunkRanges)
        {
            Chunks chunks = new Chunks();
            chunks.AddRange(chunkRanges);

            return chunks;
        }


        /// <summary>
        /// Finds candidates twice: once over all chunk texts joined together, and once over each
        /// chunk alone. Joined-text candidates that fall within a chunk are kept unless they
        /// intersect a candidate from that chunk's own pass, and both sets become sub-chunks. Any
        /// exception is logged and an empty Chunks is returned.
        /// </summary>
        public Chunks GetLocalCiteChunks(Chunks chunks, string jurisdiction, string productViewId)
        {
            try
            {
                CiteCandidateFinder citeCandidateFinder = new CiteCandidateFinder(true, true, jurisdiction,
                    productViewId, true);
                Chunks localCiteChunks = new Chunks();

                var documentText = new StringBuilder();
            
                CiteCandidates candidates = new CiteCandidates();
                // Starts at -1 and is raised at the top of each foreach pass, so it indexes
                // tempChunks in step with chunks.
                int chunksCounter = -1;
                // Holds each chunk's span in the joined text. Text lengths 10, 0 (null) and 5 give
                // spans 0..10, 10..10 and 10..15.
                var tempChunks = new Chunks();

                for (int i = 0; i < chunks.Count; i++)
                {
                    var correctedChunk = new Chunk();

                    correctedChunk.PositionStart = i > 0 ? tempChunks[i - 1].PositionEnd : 0;

                    int tempLength = 0;

                    if (!string.IsNullOrEmpty(chunks[i].Text))
                        tempLength = chunks[i].Text.Length;

                    correctedChunk.PositionEnd = correctedChunk.PositionStart + tempLength;

                    tempChunks.Add(correctedChunk);
                    documentText.Append(chunks[i].Text);
                }

                citeCandidateFinder.GetCitationCandidates(documentText.ToString(), 0, false);

                // Copied out before ClearCiteCandidates, because the same finder is reused for
                // each chunk's own pass.
                var tempCandidates = citeCandidateFinder.CiteCandidates.Items.ToList();

                citeCandidateFinder.ClearCiteCandidates();
                foreach (Chunk chunk in chunks)
                {
                    chunksCounter++;
                    citeCandidateFinder.GetCitationCandidates(chunk.Text, chunk.SequenceNumber, false);
                    var foundCandidates = citeCandidateFinder.CiteCandidates;

                    foreach (var c in tempCandidates)
                    {
                        // Only candidates lying wholly inside this chunk's span are taken; one
                        // that crosses a chunk border belongs to no chunk and is dropped.
                        if (c.StartCharCount >= tempChunks[chunksCounter].PositionStart && c.EndCharCount <= tempChunks[chunksCounter].PositionEnd)
                        {
                            candidates.Add(c);
                        }
                    }

                    // The own-pass candidate is compared unshifted, and the joined-text one is
                    // shifted back by the chunk's start. Both are then in chunk-relative
                    // positions, and any joined-text candidate that overlaps is removed.
                    foreach (var fCandidate in foundCandidates.Items)
                    {
                        for (int i = 0; i < candidates.Count; i++)
                        {
                            if (IsIntersection(fCandidate, candidates.Items.ElementAt(i), null, tempChunks[chunksCounter]))
                            {
                                candidates.Items.Remove(candidates.Items.ElementAt(i));
                                // Steps back so that the element moved into the removed slot is
                                // checked too.
                                i--;
                            }
                        }
                    }

                    // A chunk with no candidates from either pass produces no sub-chunks.
                    if (foundCandidates.Count >= 1 || candidates.Count >= 1)
                    {
                        IEnumerable<Chunk> relativeCiteChunks = null;
                        IEnumerable<Chunk> relativeCiteChunksTemp = null;
                        if (chunk.TextLocation == Chunk.Location.Body)
                        {
                            if (candidates.Count > 0)
                            {
                                // Joined-text candidates are passed with the chunk's span so their
                                // positions are shifted into the chunk. Own-pass candidates need
                                // no shift; both calls pass 5 as windowSize.
                                relativeCiteChunksTemp = this.CreateRelativeChunksTo(chunk, candidates, 0, 0, 5, tempChunks[chunksCounter]);
                            }

                            if (foundCandidates.Count > 0)
                            {
                                relativeCiteChunks = this.CreateRelativeChunksTo(chunk, foundCandidates, 0, 0, 5);
                            }
                        }
                        else
                        {
                            if (candidates.Count > 0)
                            {
                                relativeCiteChunksTemp = this.CreateRelativeChunksTo(chunk, candidates, 0, 0, 5, tempChunks[chunksCounter]);
                            }

                            if (foundCandidates.Count > 0)
                            {
                                relativeCiteChunks = this.CreateRelativeChunksTo(chunk, foundCandidates, 0, 0, 5);
                            }
                        }

                        if (relativeCiteChunksTemp != null && relativeCiteChunksTemp.Any())
                        {
                            // Sub-chunks from the joined-text pass come before those from the
                            // chunk's own pass.
                            localCiteChunks.AddRange(relativeCiteChunksTemp);
                        }

                        if (relativeCiteChunks != null && relativeCiteChunks.Any())
                        {
                            localCiteChunks.AddRange(relativeCiteChunks);
                        }

                        // Both sets are emptied so that no candidate carries over to the next
                        // chunk.
                        citeCandidateFinder.ClearCiteCandidates();
                        candidates.ClearAll();
                    }
                }

                citeCandidateFinder.Dispose();
                return localCiteChunks;
            }
            catch (Exception exp)
            {
                Jalsalix.Utility.LoggerFactory.GetLogger().LogError("Jalsalix.DocumentShim.DocumentChunker.GetLocalCiteChunks",
                    "An error occurred while try to interact with Local Cite Finder COM server.", null, exp);
                return new Chunks();
            }
        }

        /// <summary>
        /// Uses only the joined-text pass, run over a cleaned copy of the text whose
        /// removed-character positions are used to map candidates back to raw offsets. The work
        /// runs on a lowest-priority thread joined before returning. An exception inside,
        /// cancellation included, ends in an empty list rather than being thrown.
        /// </summary>
        public List<WordChunk> GetLocalCiteChunksAsync(IList<WordChunk> chunks, string jurisdiction, string productViewId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var retVal = new List<WordChunk>();
            Func<CancellationToken, List<WordChunk>> localCitesDelegate = (cancelToken) =>
            {
                try
                {
                    {
                        var citeCandidateFinder =
                            new CiteCandidateFinder(true, true, jurisdiction, productViewId, false);
                        try
                        {

                            List<WordChunk> localCiteChunks = new List<WordChunk>();

                            var documentText = new StringBuilder();

                            CiteCandidates candidates = new CiteCandidates();
                            int chunksCounter = -1;
                            var tempChunks = new Chunks();

                            // Builds each chunk's span in the raw joined text, as in
                            // GetLocalCiteChunks; the token is checked once for each chunk.
                            for (int i = 0; i < chunks.Count; i++)
                            {
                                cancelToken.ThrowIfCancellationRequested();
                                var correctedChunk = new Chunk();

                                correctedChunk.PositionStart = i > 0 ? tempChunks[i - 1].PositionEnd : 0;

                                int tempLength = 0;

                                if (!string.IsNullOrEmpty(chunks[i].Range.Text))
                                    tempLength = chunks[i].Range.Text.Length;

                                correctedChunk.PositionEnd = correctedChunk.PositionStart + tempLength;

                                tempChunks.Add(correctedChunk);
                                documentText.Append(chunks[i].Range.Text);
                            }

                            List<int> removedCharacters;
                            // Candidate positions found here are in the cleaned text, and
                            // removedCharacters lists the raw positions that cleaning took out;
                            // all later offset maths converts between the two.
                            citeCandidateFinder.GetCitationCandidates(TextProcessing.GetCleanTextWithMissingCharactersIndex(documentText.ToString(),
                                    out removedCharacters, true), 0, true);

                            // Copied out before clearing, since the finder's collection is cleared
                            // again after each chunk.
                            var tempCandidates = citeCandidateFinder.CiteCandidates.Items.ToList();

                            citeCandidateFinder.ClearCiteCandidates();
                            foreach (WordChunk chunk in chunks)
                            {
                                chunksCounter++;
                                cancelToken.ThrowIfCancellationRequested();

                                // Only the document-wide pass is used here, so each chunk gets the
                                // candidates that lie wholly inside its span, taken in the cleaned
                                // text by leaving out the characters removed before its start and end.
                                int cleanedStart = tempChunks[chunksCounter].PositionStart - removedCharacters.Count(x => x < tempChunks[chunksCounter].PositionStart);
                                // For removals at raw 3 and 12 and a chunk spanning 10..20, the
                                // cleaned span is 9..18.
                                int cleanedEnd = tempChunks[chunksCounter].PositionEnd - removedCharacters.Count(x => x < tempChunks[chunksCounter].PositionEnd);
                                foreach (var c in tempCandidates)
                                {
                                    cancelToken.ThrowIfCancellationRequested();
                                    if (c.StartCharCount >= cleanedStart &&
                                        c.EndCharCount <= cleanedEnd)
                                    {
                                        candidates.Add(c);
                                    }
                                }

                                // Stays null when no candidate fell inside this chunk.
                                IList<WordChunk> relativeCiteChunks = null;
                                if (chunk.Location == Chunk.Location.Body)
                                {
                                    if (candidates.Count > 0)
                                    {
                                        relativeCiteChunks = this.CreateRelativeChunksToAsync(chunk, candidates, 0, 0, 5, cancelToken,
                                                tempChunks[chunksCounter],
                                                removedCharacters);
                                    }


                                }
                                else
                                {
                                    if (candidates.Count > 0)
                                    {
                                        relativeCiteChunks = this.CreateRelativeChunksToAsync(chunk, candidates, 0, 0, 5, cancelToken,
                                                tempChunks[chunksCounter],
                                                removedCharacters);
                                    }
                                }

                                if (relativeCiteChunks != null && relativeCiteChunks.Any())
                                {
                                    localCiteChunks.AddRange(relativeCiteChunks);
                                }

                                // Cleared on every pass, so each chunk starts with an empty
                                // candidate set.
                                citeCandidateFinder.ClearCiteCandidates();
                                candidates.ClearAll();
                            }

                            citeCandidateFinder.Dispose();
                            return localCiteChunks;
                        }
                        catch (Exception)
                        {
                            // A failure after the finder is built, cancellation included, lands
                            // here. The finder is disposed and an empty list is returned without
                            // logging; only a failure while building the finder reaches the
                            // logging catch below.
                            citeCandidateFinder.Dispose();
                            return new List<WordChunk>();
                        }
                    }
                }
                catch (Exception exp)
                {
                    Jalsalix.Utility.LoggerFactory.GetLogger().LogError("Jalsalix.DocumentShim.DocumentChunker.GetLocalCiteChunksAsync",
                        "An error occurred while try to interact with Local Cite Finder COM server.", null, exp);
                    return new List<WordChunk>();
                }
            };
            // retVal is written on the worker and read only after Join. The delegate catches every
            // exception itself, so nothing needs rethrowing here.
            var newThread = new Thread(() => retVal = localCitesDelegate(cancellationToken))
            {
                Priority = ThreadPriority.Lowest
            };
            newThread.Start();
            newThread.Join();

            return retVal;
        }

        /// <summary>
        /// Two candidates intersect if they share a start, share an end, touch end to start, or
        /// either one starts inside the other. Each side's start and end are first shifted by its
        /// chunk's start. When a chunk is null, no shift is applied.
        /// </summary>
        private bool IsIntersection(CiteCandidate candidateFirst, CiteCandidate candidateSecond, Chunk chunkCorrectedFirst = null, Chunk chunkCorrectedSecond = null)
        {
            int firstCorrection = 0;
            int secondCorrection = 0;
            
            int firstCorrectionEnd = 0;
            int secondCorrectionEnd = 0;

            if (chunkCorrectedFirst != null)
            {
                firstCorrection = chunkCorrectedFirst.PositionStart;
                firstCorrectionEnd = chunkCorrectedFirst.PositionStart;
            }

            if (chunkCorrectedSecond != null)
            {
                secondCorrection = chunkCorrectedSecond.PositionStart;
                secondCorrectionEnd = chunkCorrectedSecond.PositionStart;
            }

           
            // A candidate at 5..10 with no chunk, and one at 105..112 in a chunk starting at 100,
            // both start at 5 after shifting, so they intersect.
            if (candidateFirst.StartPosition - firstCorrection == candidateSecond.StartPosition - secondCorrection)
            {
                return true; 
            }

            if (candidateFirst.StartPosition - firstCorrection == candidateSecond.EndPosition - secondCorrectionEnd)
            {
                return true;
            }

            if (candidateFirst.EndPosition - firstCorrectionEnd == candidateSecond.EndPosition - secondCorrectionEnd)
            {
                return true;
            }

            if (candidateFirst.EndPosition - firstCorrectionEnd == candidateSecond.StartPosition - secondCorrection)
            {
                return true;
            }

            // A first candidate at 7..9 and a second at 5..12 intersect here, since 7 lies after 5
            // and before 12.
            if (candidateFirst.StartPosition - firstCorrection > candidateSecond.StartPosition - secondCorrection && candidateFirst.StartPosition - firstCorrection < candidateSecond.EndPosition - secondCorrectionEnd)
            {
                return true;
            }

            if (candidateSecond.StartPosition - secondCorrection > candidateFirst.StartPosition - firstCorrection && candidateSecond.StartPosition - secondCorrection < candidateFirst.EndPosition - firstCorrectionEnd)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns each candidate into a sub-chunk of the parent. The offset in the chunk text and
        /// the length are computed, the DOM is asked for a subrange, and the result is numbered
        /// under the parent's sequence number. chunkOffset and docOffset pass the previous
        /// candidate's offset and resulting document start to the next DOM call.
        /// </summary>
        private Chunks CreateRelativeChunksTo(Chunk chunk, CiteCandidates candidates, int jumpstartPosition, int prevCandidateOffset, int windowSize, Chunk chunkCorrected = null)
        {
            Chunks relativeChunks = new Chunks();

            int chunkOffset = prevCandidateOffset;
            int docOffset = jumpstartPosition;
            JalsalixRange range = mapRangeFromChunk(chunk);
            
            for (int i = 0; i < candidates.Count; i++)
            {
                CiteCandidate candidate = candidates.Items.ElementAt(i);

                int correction = 0;
                if (chunkCorrected != null)
                {
                    correction = chunkCorrected.PositionStart;
                }

                // A joined-text candidate at 130 in a chunk whose span starts at 120 sits at
                // offset 10; with no chunkCorrected the position is used as is.
                int chunkOffsetJumpstart = candidate.StartPosition - correction;
                
                int textLength = candidate.Length;

                // A candidate with a history phrase is extended to the end of the following
                // candidate, and that candidate is skipped. The run goes on while the candidate
                // taken in has a history phrase of its own, and stops at the last candidate.
                if (candidate.HistoryPhrase != "")
                {
                    if (candidates.Items.Count > i + 1)
                    {
                        bool historyLoop = true;
                        do
                        {
                            // For a candidate starting at 10 whose next candidate has EndCharCount
                            // 40, the length becomes 40 - 10 + 1 = 31. i moves on, so that next
                            // candidate gets no sub-chunk of its own.
                            textLength = candidates.Items.ElementAt(i + 1).EndCharCount - candidate.StartPosition + 1;
                            i++;
                            if (candidates.Items.ElementAt(i).HistoryPhrase == "" || candidates.Items.Count <= i + 1)
                            {
                                historyLoop = false;
                            }
                        }
                        while (historyLoop);

                    }
                }
    

                // A candidate that starts before the chunk is moved to offset 0.
                if (chunkOffsetJumpstart < 0)
                {
                    chunkOffsetJumpstart = 0;
                }
            

            // normalize length for any overrunning candidates
            if (textLength > chunk.Text.Length)
            {
                // A length of 80 on a 60-character chunk becomes 60.
                textLength = chunk.Text.Length;
            }

            string citeText = chunk.Text.Substring(chunkOffsetJumpstart, textLength);

            // Drawn before the DOM call, so a candidate whose subrange text turns out empty still
            // uses up a relative number.
            int sequenceNumber = GetNextRelativeSequenceNumber(chunk.SequenceNumber);

            // The DOM gets the offset and length in the parent, the distance from the previous
            // candidate's offset, the previous subrange's document start, the cite text and the
            // window size.
            JalsalixRange newRange = domOperations.newGetSubrangeByOffsetAndLength(range,
                    chunkOffsetJumpstart, textLength, true, chunkOffsetJumpstart-chunkOffset, docOffset, citeText, windowSize, false, "");

            if (!string.IsNullOrEmpty(newRange.Text))
            {
                
                Chunk newChunk = mapChunkFromRange(sequenceNumber, newRange);
                // The parent's content controls replace whatever the new range carried.
                newChunk.PlainTextContentControls = chunk.PlainTextContentControls;
                relativeChunks.Add(newChunk);
            }
                // Carried forward even when the subrange was empty, so the next distance is
                // measured from this candidate.
                chunkOffset = chunkOffsetJumpstart;
            docOffset = newRange.Start;
            }

            return relativeChunks;
        }

        /// <summary>
        /// Works like CreateRelativeChunksTo on WordChunks, with two differences. Candidate
        /// positions are moved from cleaned text back to raw chunk offsets using removedCharacters,
        /// and the DOM returns a WordChunk directly. A relative number is drawn only when the
        /// returned text is non-empty.
        /// </summary>
        private IList<WordChunk> CreateRelativeChunksToAsync(WordChunk chunk, CiteCandidates candidates, int jumpstartPosition, int prevCandidateOffset, int windowSize, CancellationToken cancellationToken, Chunk chunkCorrected = null, List<int> removedCharacters = null)
        {
            IList<WordChunk> relativeChunks = new List<WordChunk>();

            int chunkOffset = prevCandidateOffset;
            int docOffset = jumpstartPosition;

            for (int i = 0; i < candidates.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                CiteCandidate candidate = candidates.Items.ElementAt(i);

                int correction = 0;
                int documentCorrectionValue = 0;
                if (chunkCorrected != null)
                {
                    correction = chunkCorrected.PositionStart;
                    // Counts the characters removed before the candidate: the k-th removal (from 0)
                    // at x lies before it when x - k, its place in the cleaned text, is at or
                    // before the candidate's start. The cleaned offset is shifted back by that
                    // amount. For removals at {3, 7} and a candidate at 10, the candidate is moved
                    // 2 characters later.
                    documentCorrectionValue = removedCharacters?.Where((x, k) => x - k <= candidate.StartPosition).Count() ?? 0;
                }

                // With removals at 3 and 12, a cleaned candidate at 25 has 2 removals before it.
                // With a chunk span starting at 20, the raw offset is 25 - 20 + 2 = 7.
                int chunkOffsetJumpstart = candidate.StartPosition - correction + documentCorrectionValue;

                int textLength = candidate.Length;

                if (candidate.HistoryPhrase != "")
                {
                    if (candidates.Items.Count > i + 1)
                    {

                        bool historyLoop = true;
                        do
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // For a candidate starting at 10 whose next candidate has EndCharCount
                            // 40, the length becomes 31, and the next candidate is skipped.
                            textLength = candidates.Items.ElementAt(i + 1).EndCharCount - candidate.StartPosition + 1;
                            i++;
                            if (candidates.Items.ElementAt(i).HistoryPhrase == "" || candidates.Items.Count <= i + 1)
                            {
                                historyLoop = false;
                            }
                        }
                        while (historyLoop);

                    }
                }

                // normalize offset
                if (chunkOffsetJumpstart < 0)
                {
                    chunkOffsetJumpstart = 0;
                }

                // normalize length for any overrunning candidates
                if (textLength > chunk.Range.Text.Length)
                {
                    textLength = chunk.Range.Text.Length;
                }
                
                string citeText = chunk.Range.Text.Substring(chunkOffsetJumpstart, textLength);
                
                WordChunk newChunk = this.domOperations.GetSubrangeByOffsetAndLength(chunk,
                        chunkOffsetJumpstart, textLength, true, chunkOffsetJumpstart - chunkOffset, docOffset,
                        citeText, windowSize, cancellationToken);

                // A sub-chunk with empty text is dropped and gets no relative number.
                if (!string.IsNullOrEmpty(newChunk.Range.Text))
                {
                    newChunk.SequenceNumber = GetNextRelativeSequenceNumber(chunk.SequenceNumber);
                    relativeChunks.Add(newChunk);
                }

                // The stored offset drops the removal correction. With an offset of 7 and a
                // correction of 2, the next candidate's distance is measured from 5.
                chunkOffsetJumpstart -= documentCorrectionValue;

                chunkOffset = chunkOffsetJumpstart;

                // Taken from the returned chunk even when its text was empty.
                docOffset = newChunk.Range.Start;
            }

            return relativeChunks;
        }

    }
}
