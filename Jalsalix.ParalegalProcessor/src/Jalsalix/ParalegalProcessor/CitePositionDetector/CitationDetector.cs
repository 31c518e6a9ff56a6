/*
 * Works out which citations in a Word document are on screen and where they are drawn.
 * FindVisibleCitations turns the window rectangle into one or more document ranges through
 * GetVisibleRanges and GetDocumentRanges. It then keeps body citations that overlap one of those
 * ranges, and note citations whose range lies inside a footnote or endnote referenced near the
 * visible text. When the visible range looks too short for the window and a note reference lies
 * near it, ValidateRange splits the text around note reference characters in 1000-character steps
 * until the pieces fill the window height. GetCiteCoordinates and GetCitesWithCoordinates then
 * convert citation words to window-relative pixel positions, adjusting height by paragraph line
 * spacing and by the scale the window action provider reports.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.DocumentCitations;
using Jalsalix.ParalegalProcessor.LayeredWindowManager;
using Jalsalix.ParalegalProcessor.LayeredWindowManager.Struct;
using Jalsalix.Utility;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Jalsalix.ParalegalProcessor.CitePositionDetector
{
    public class CitationDetector : ICitationDetector
    {
        /// <summary>
        /// Window whose view decides what counts as visible; all point, zoom and range lookups go
        /// through it, so it must stay open for the detector's lifetime.
        /// </summary>
        private Window activeWindow;
        /// <summary>
        /// Document used only for the footnote and endnote lookups in FindVisibleCitations; the
        /// other methods read activeWindow.Document instead.
        /// </summary>
        private Document document;
        /// <summary>
        /// Reference line spacing in points. It replaces the paragraph's LineSpacing for the
        /// multiple, 1.5, double and single rules, and is the divisor in the last-line height
        /// threshold.
        /// </summary>
        private const int defaultLineSpacing = 12;
        /// <summary>
        /// Scale from font size to expected line height in pixels, used only by isWordFromLastLine;
        /// at 12pt, 12pt spacing and 100% zoom it gives ceil(20.4) = 21.
        /// </summary>
        private const double multiplierForFont = 1.7;        
        private readonly IWindowActionProvider _windowActionProvider;

        /// <summary>
        /// Characters searched before a range's start when looking for nearby note references, so a
        /// reference just above the visible text is still found.
        /// </summary>
        private const int bufferForRangeAboveLimit = 900;
        /// <summary>
        /// Characters searched past a range's end when looking for nearby note references.
        /// </summary>
        private const int bufferForRangeBelowLimit = 100;        
        /// <summary>
        /// Size of each step ValidateRange takes through the story when splitting. It is also the
        /// length of the fallback range built when the window's end point does not come after its
        /// start point.
        /// </summary>
        private const int rangeCharLimit = 1000;
        /// <summary>
        /// ValidateRange only looks for note corruption when the range's measured height is below
        /// this fraction of the window height.
        /// </summary>
        private const double minFactorForRange = 0.5;
        private ILogger logger = LoggerFactory.GetLogger(typeof(CitationDetector));

        /// <summary>
        /// Only stores its arguments; nothing is read from Word until a method is called.
        /// </summary>
        public CitationDetector(Window activeWindow, Document document, IWindowActionProvider windowActionProvider)
        {
            this.activeWindow = activeWindow;
            this.document = document;
            _windowActionProvider = windowActionProvider;

        }

        /// <summary>
        /// Returns each citation at most once, in the bag's enumeration order, when it is visible.
        /// An empty list comes back when nothing is visible or the bag is null or empty.
        /// Cancellation is checked inside every loop and propagates as OperationCanceledException.
        /// </summary>
        public IList<CobaltDraftingCitation> FindVisibleCitations(ConcurrentBag<CobaltDraftingCitation> citations, CancellationToken cancellationToken = default)
        {   
            List<CobaltDraftingCitation> returnCitations = new List<CobaltDraftingCitation>();
            
            List<Range> visibleRanges = GetVisibleRanges();            
          
            if (visibleRanges != null && visibleRanges.Count > 0 && citations != null && citations.Count > 0)
            {                
                // Notes are gathered once for the whole span from the first visible range's start
                // to the last one's end, widened by the buffers in InitializeLimit, rather than
                // once per visible range.
                List<Footnote> footnotes = GetFootnotesToBeConsidered(visibleRanges.First().Start , visibleRanges.Last().End);
                List<Endnote> endNotes = GetEndnotesToBeConsidered(visibleRanges.First().Start, visibleRanges.Last().End);

                foreach (var item in citations)
                {
                    // Footnote and endnote matching does not depend on the current visible range,
                    // so the first pass of the inner loop already settles those citations.
                    cancellationToken.ThrowIfCancellationRequested();
                    bool success = false;
                    foreach (var visibleRange in visibleRanges)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // The overlap test is inclusive at both ends, so a body citation that
                        // merely touches a visible range's boundary counts as visible.
                        if (item.Location == Chunk.Location.Body && item.Range != null && item.Range.Start <= visibleRange.End && item.Range.End >= visibleRange.Start)
                        {
                            returnCitations.Add(item);
                            success = true;
                        }
                        else if (item.Location == Chunk.Location.Footnote && item.Range != null)
                        {
                            foreach (var footnote in footnotes)
                            {
                                cancellationToken.ThrowIfCancellationRequested();
                                // Matches against the footnote's own text range, not its reference
                                // mark; a citation counts only if it lies within the text of a
                                // footnote referenced near the visible span.
                                if (item.Range.InRange(footnote.Range))
                                {
                                    returnCitations.Add(item);
                                    success = true;
                                    break;
                                }
                            }
                        }
                        else if (item.Location == Chunk.Location.Endnote && item.Range != null)
                        {
                            foreach (var endNote in endNotes)
                            {
                                cancellationToken.ThrowIfCancellationRequested();
                                if (item.Range.InRange(endNote.Range))
                                {
                                    returnCitations.Add(item);
                                    success = true;
                                    break;
                                }
                            }
                        }
                        // Stops at the first matching visible range so the same citation is never
                        // added twice.
                        if (success)
                            break;
                    }

                }

            }
            return returnCitations;
        }


        /// <summary>
        /// Returns footnotes whose reference mark starts within the buffered window. Example: start
        /// 300 and end 2000 give limits 0 and 2700. The loop stops at the first reference past the
        /// lower limit, which relies on the collection being in document order.
        /// </summary>
        private List<Footnote> GetFootnotesToBeConsidered(int start, int end)
        {
            Footnotes objs = document.Footnotes;
            List<Footnote> items = new List<Footnote>();
            int aboveLimit;
            int belowLimit;


            // The limits are computed before the null and empty checks, so they are ready even
            // when the loop is skipped.
            InitializeLimit(start, end, out aboveLimit, out belowLimit);
            if (objs != null && objs.Count > 0)
            {
                foreach (Footnote item in objs)
                {
                    Range range = item.Reference;
                    if (range.Start >= aboveLimit && range.Start <= belowLimit)
                        items.Add(item);
                    else if (range.Start > belowLimit)
                        break;
                }
            }
            return items;
        }

        /// <summary>
        /// Same selection as GetFootnotesToBeConsidered, applied to endnote reference marks with
        /// the same buffered limits and the same early stop.
        /// </summary>
        private List<Endnote> GetEndnotesToBeConsidered(int start, int end)
        {
            Endnotes objs = document.Endnotes;
            List<Endnote> items = new List<Endnote>();
            int aboveLimit;
            int belowLimit;


            InitializeLimit(start, end, out aboveLimit, out belowLimit);
            if (objs != null && objs.Count > 0)
            {
                foreach (Endnote item in objs)
                {
                    Range range = item.Reference;
                    if (range.Start >= aboveLimit && range.Start <= belowLimit)
                        items.Add(item);
                    else if (range.Start > belowLimit)
                        break;
                }
            }
            return items;
        }

        /// <summary>
        /// Uses the full document rectangle (false) rather than the client rectangle;
        /// GetClientDocumentRange asks for the client one only on the fallback path.
        /// </summary>
        private List<Range> GetVisibleRanges()
        {
            RECT rect = _windowActionProvider.GetWordDocumentRect(activeWindow, false);
            return GetDocumentRanges(rect, activeWindow);
        }

        #region Get DocumentRanges

        /// <summary>
        /// Returns and validates the ranges from the passed RECT.
        /// </summary>
        /// <param name="windowRect">Rectangle area to get ranges</param>
        /// <param name="activeWindow">Document window</param>
        /// <returns></returns>
        public List<Range> GetDocumentRanges(RECT windowRect, Window activeWindow)
        {
            // Chooses one candidate range from the rectangle's top-left and bottom-right points
            // and hands it to ValidateRange, which may split it. If any step throws, the method
            // falls back to GetClientDocumentRange. When that also fails, ValidateRange receives
            // null and the result is an empty list.
            Range visibleRange;

            List<Range> ranges;
            try
            {                
                // Fetch the start and end points of visible ranges
                Range windowFrom = _windowActionProvider.GetRangeFromPoint(activeWindow, windowRect.Left, windowRect.Top);
                Range windowTo = _windowActionProvider.GetRangeFromPoint(activeWindow, windowRect.Right, windowRect.Bottom);
                // When the bottom-right point does not lie after the top-left one, the else branch
                // takes 1000 characters from the top point and forces splitting.
                if (windowTo.End > windowFrom.Start)
                {
                    // Zoom defaults to 100% when it cannot be read, so the limit below is then
                    // 7000 characters.
                    int zoom = 100;
                    try
                    {
                        zoom = activeWindow.View.Zoom.Percentage;
                    }
                    catch (Exception ex) 
                    {
                        logger.LogError("CitationDetector.cs -> GetDocumentRanges()", "Error occured while fecting zoom settings.", ex, null);                            
                    }
                    double factor = zoom / 100.0;
                    // Character cap scaled inversely to zoom: 200% gives 3500 characters, 50%
                    // gives 14000, since fewer characters fit on screen when zoomed in.
                    double limit = 7000 / factor;
                    if(windowTo.End - windowFrom.Start > limit)
                    {
                        try
                        {
                            // When the span is over the cap, the range keeps the last limit
                            // characters ending at the bottom point, dropping text from the top. A
                            // failure here returns an empty list without trying the fallback.
                            visibleRange = activeWindow.Document.Range((windowTo.End - (int)limit), windowTo.End);
                        }
                        catch (Exception ex) 
                        {
                            logger.LogError("CitationDetector.cs -> GetDocumentRanges()", "Error occured while creating range with the charlimit.", ex, null);
                            return new List<Range>();
                        }
                    }
                    else
                        visibleRange = activeWindow.Document.Range(windowFrom.Start, windowTo.End);                        
                    ranges = ValidateRange(visibleRange, activeWindow, windowRect, false);
                }                        
                else
                {
                    visibleRange = activeWindow.Document.Range(windowFrom.Start, windowFrom.Start + rangeCharLimit);                        
                    // Passing true skips the height check and always splits around note
                    // references, because the point lookups could not be trusted to order
                    // correctly.
                    ranges = ValidateRange(visibleRange, activeWindow, windowRect, true);
                }                        
            }
            catch (Exception)
            {
                // Reached when a point lookup or range creation throws; the returned range may be
                // null, and ValidateRange then yields an empty list.
                visibleRange = GetClientDocumentRange(windowRect, activeWindow);
                ranges = ValidateRange(visibleRange, activeWindow, windowRect, false);
            }

            return ranges;
        }

        /// <summary>
        /// Returns the range for the bounds rectangle.
        /// </summary>
        /// <param name="windowRect">Rectangle area to get ranges</param>
        /// <param name="activeWindow">Document window</param>
        /// <returns></returns>
        private Range GetClientDocumentRange(RECT windowRect, Window activeWindow)
        {
            // Takes the top-left from the window rectangle but the bottom-right from the client
            // rectangle. If the top position lies past the bottom one, the range runs to the end
            // of the document content. Returns null on any failure.
            try
            {
                RECT clientRect = _windowActionProvider.GetWordDocumentRect(activeWindow, true); // bounds rectangle of document content area                            
                Range windowFrom = _windowActionProvider.GetRangeFromPoint(activeWindow, windowRect.Left, windowRect.Top); // visible ranges top point
                Range windowTo = _windowActionProvider.GetRangeFromPoint(activeWindow, clientRect.Right, clientRect.Bottom); // visible ranges bottom point
                Document visibleDocument = activeWindow.Document;
                Range visibleRange = visibleDocument.Range(windowFrom.Start, windowFrom.Start > windowTo.End ? activeWindow.Document.Content.End : windowTo.End); // Final ranges fetched with the points                
                return visibleRange;
            }
            catch(Exception)
            {
                return null;
            }
            
        }

        /// <summary>
        /// Splits the visible ranges and validates the content if there is any corrupted part. 
        /// Ranges validate for corruption if there is text displayed on Footnotes/Endnotes section.  
        /// We are trying to revalidate ranges based on character limit which we know which will help in avoiding the corruption
        /// </summary>
        /// <param name="visibleRange">Range whose part has been corrupted</param>
        /// <param name="activeWindow">Document window</param>
        /// <param name="windowRectangle">Rectangle area to get ranges</param>
        /// <param name="isRangeCorrupted">Signal that no needs to further check the ranges</param>
        /// <returns></returns>
        public List<Range> ValidateRange(Range visibleRange, Window activeWindow, RECT windowRectangle, bool isRangeCorrupted)
        {
            // Returns the range unchanged when it looks sound. Otherwise it returns pieces that
            // avoid note reference characters, walking forward 1000 characters at a time until
            // their summed heights reach the window's bottom edge. On failure the original range
            // is returned, appended after any pieces already collected.
            List<Range> ranges = new List<Range>();
            if (visibleRange != null)
            {
                try
                {
                    int height;                    
                    try
                    {
                        //Fetching the left, top, width and height                        
                        activeWindow.GetPoint(out _, out _, out _, out height, visibleRange);
                    }
                    catch (Exception ex)
                    {
                        // If Word cannot measure the range, it is returned as a single unsplit
                        // range.
                        logger.LogWarn("CitationDetector.cs -> ValidateRange()", "Error occured while fetching points for the visible range.", ex);
                        ranges.Add(visibleRange);
                        return ranges;
                    }

                    int windowRectHeight = windowRectangle.Bottom - windowRectangle.Top;
                    // Bottom edge of the window in screen coordinates; splitting continues while
                    // window top plus the summed piece heights stays below it.
                    int limit = windowRectangle.Bottom;

                    // The non-short-circuit operator means IsRangeCorrupted is evaluated,
                    // including its note scans, even when splitting is already forced.
                    if (IsRangeCorrupted(visibleRange, activeWindow, height, windowRectHeight) | isRangeCorrupted)
                    {
                        int start = visibleRange.Start; // Start point for range to be created
                        int end = visibleRange.End; // End point for range to be created                        
                        int visibleHeight = windowRectangle.Top + height;
                        bool isVisible = visibleHeight < limit;
                        do
                        {
                            // The first pass splits the original range; later passes split each
                            // following block of up to rangeCharLimit characters.
                            List<Range> splittedRanges = CheckAndGetMultipleRanges(start, end, activeWindow);
                            if (splittedRanges != null && splittedRanges.Count > 0)
                            {
                                ranges.AddRange(splittedRanges);
                                visibleHeight = windowRectangle.Top;
                                // Heights are re-summed over every piece gathered so far, not just
                                // the new ones. Example: window top 100, bottom 900, piece heights
                                // 300 and 450 give 850, so the loop takes another step.
                                foreach (var item in ranges)
                                {
                                    activeWindow.GetPoint(out _, out _, out _, out int itemHeight, item);
                                    visibleHeight += itemHeight;
                                }
                                // Moves to the next block. Example: a first range 0–1000 becomes
                                // 1001–2000, and the end is clamped to the story length.
                                start = end + 1;
                                end += rangeCharLimit;
                                if (end > visibleRange.StoryLength)
                                    end = visibleRange.StoryLength;
                                isVisible = visibleHeight < limit;
                            }
                            else
                            {
                                // No piece could be made, for example when every Range call
                                // failed, so the walk ends instead of looping forever.
                                isVisible = false;
                            }

                        } while (isVisible);
                    }
                    else
                    {
                        ranges.Add(visibleRange);
                    }
                }
                catch (Exception ex) //if it fails to fetch the points and other information about the range throws the range directly
                {
                    // Any error while splitting or measuring pieces falls back to the whole range,
                    // added after whatever pieces already made it into the list.
                    ranges.Add(visibleRange);
                    logger.LogWarn("CitationDetector.cs -> ValidateRange()", "Error occured while running the spiliting the ranges.", ex);
                }                
            }

            return ranges;
        }

        /// <summary>
        /// Calculates the contingious start range a end range and widens them by the above and below buffer limits
        /// </summary>
        /// <param name="start">Start point of the range</param>
        /// <param name="end">End point of the range</param>
        /// <param name="aboveLimit">Contigious start range cap</param>
        /// <param name="belowLimit">Contigious end range cap</param>
        public void InitializeLimit(int start, int end, out int aboveLimit, out int belowLimit)
        {
            // Widens the span by 900 characters before and 100 after. Any part of the upper buffer
            // that would fall below position 0 is moved to the lower side. Example: start 300 and
            // end 2000 give above 0 and below 2700, because the 600 missing characters are added
            // to 2100.
            aboveLimit = start - bufferForRangeAboveLimit;
            belowLimit = end + bufferForRangeBelowLimit;
            if (aboveLimit < 0)
            {
                belowLimit = belowLimit + (-aboveLimit);
                aboveLimit = 0;
            }
        }


        /// <summary>
        /// Check if the current math if the factor of normal and the page size  with the range height.
        /// If the factor is smaller which might happen if the content is corrupted.
        /// </summary>
        /// <param name="visibleRange">Visible range be validated</param>
        /// <param name="activeWindow">Document window</param>
        /// <param name="rangeHeight">Height of the visible range</param>
        /// <param name="rectHeight">Height of the window rect</param>
        /// <returns></returns>
        public bool IsRangeCorrupted(Range visibleRange, Window activeWindow, int rangeHeight, int rectHeight)
        {
            // Example: a window 800 pixels tall gives a threshold of 400, so a range measuring 350
            // is checked while one measuring 500 is not.
            if (rangeHeight < rectHeight * minFactorForRange) // Restricting the validation to happen only if the height of range is less than 50% of the rect
            {
                Document document = activeWindow.Document;
                Footnotes footnotes = document.Footnotes;
                Endnotes endNotes = document.Endnotes;
                int aboveLimit;
                int belowLimit;


                // True as soon as any footnote or endnote reference starts inside the buffered
                // limits; each scan stops at the first reference past the lower limit, which
                // relies on document order.
                InitializeLimit(visibleRange.Start, visibleRange.End, out aboveLimit, out belowLimit);                
                foreach (Footnote footnote in footnotes)
                {
                    Range footnoteRange = footnote.Reference;
                    if (footnoteRange.Start >= aboveLimit && footnoteRange.Start <= belowLimit)
                    {
                        return true;
                    }
                    else if (footnoteRange.Start > belowLimit)
                        break;
                }
                foreach (Endnote endnote in endNotes)
                {
                    Range endnoteRange = endnote.Reference;
                    if (endnoteRange.Start >= aboveLimit && endnoteRange.Start <= belowLimit)
                    {
                        return true;
                    }
                    else if (endnoteRange.Start > belowLimit)
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits the range with the charlimit based on the footnote and endnote references
        /// </summary>
        /// <param name="aboveLimit">Start point of range</param>
        /// <param name="belowLimit">End point of range</param>
        /// <param name="activeWindow">Document window</param>
        /// <returns></returns>
        public List<Range> CheckAndGetMultipleRanges(int aboveLimit, int belowLimit, Window activeWindow)
        {
            // Splits [aboveLimit, belowLimit] at every footnote and endnote reference inside it,
            // leaving out the reference character. Example: bounds 0–1000 with references at 200
            // and 500 give 0–199, 201–499 and 501–1000. With no references the whole span is
            // returned, and pieces Word rejects are dropped.
            List<Range> ranges = new List<Range>();
            
            List<int> starts = new List<int>();
            Document document = activeWindow.Document;
            Footnotes footnotes = document.Footnotes;
            Endnotes endNotes = document.Endnotes;
            foreach (Footnote footnote in footnotes)
            {
                Range footnoteRange = footnote.Reference;
                if (footnoteRange.Start >= aboveLimit && footnoteRange.Start <= belowLimit)
                {
                    starts.Add(footnoteRange.Start);
                }
                else if (footnoteRange.Start > belowLimit)
                    break;
            }
            foreach (Endnote endnote in endNotes)
            {
                Range endnoteRange = endnote.Reference;
                if (endnoteRange.Start >= aboveLimit && endnoteRange.Start <= belowLimit)
                {
                    starts.Add(endnoteRange.Start);
                }
                else if (endnoteRange.Start > belowLimit)
                    break;
            }
            // Footnote and endnote positions are collected separately, so sorting merges them into
            // one ascending order before cutting.
            starts.Sort();
            int lastIndex = aboveLimit;
            foreach (int start in starts)
            {
                Range endRange = CreateRange(lastIndex, start - 1, activeWindow);
                if (endRange != null)
                {
                    ranges.Add(endRange);
                }

                // Next piece starts one character after the reference so the reference mark itself
                // is excluded.
                lastIndex = start + 1;
            }
            if (starts.Count == 0)
            {
                Range endRange = CreateRange(aboveLimit, belowLimit, activeWindow);
                if (endRange != null)
                {
                    ranges.Add(endRange);
                }
            }
            else
            {
                Range endRange = CreateRange(lastIndex, belowLimit, activeWindow);
                if (endRange != null)
                {
                    ranges.Add(endRange);
                }
            }

            return ranges;
        }

        /// <summary>
        /// Method to create range for the start and end point
        /// </summary>
        /// <param name="start">Start index</param>
        /// <param name="end">End index</param>
        /// <param name="activeWindow">Document window</param>
        /// <returns></returns>
        public Range CreateRange(int start, int end, Window activeWindow)
        {
            try
            {
                // Word rejects some start and end pairs, such as positions past the story end;
                // those are turned into null instead of an exception.
                return activeWindow.Document.Range(start, end);
            }
            catch
            { }
            return null;
        }

        #endregion
        

        /// <summary>
        /// Yields one CiteCoordinates entry per non-empty word of each citation, so a multi-word
        /// citation adds several entries and its own fields end up with the last word's values. Any
        /// exception, including cancellation thrown inside the try, is logged, and the entries
        /// gathered so far are returned.
        /// </summary>
        public IList<CiteCoordinates> GetCiteCoordinates(IList<CobaltDraftingCitation> citations, CancellationToken cancellationToken = default)
        {
            List<CiteCoordinates> list = new List<CiteCoordinates>();
            try
            {
                RECT windowRect = _windowActionProvider.GetWordDocumentRect(activeWindow, false);
                // Window rectangle is converted through the provider's DPI adjustment so it can be
                // subtracted from word positions, which may be scaled by GetScale below.
                windowRect = _windowActionProvider.GetDpiRECT(windowRect, activeWindow);
                foreach (CobaltDraftingCitation item in citations)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Stays 1 and is passed as the font size when a word reports more than 100;
                    // the font size cancels in GetMultiplierForHeight, so only a zero would change
                    // the result.
                    float previousHeight = 1;
                    if (item.Range != null)
                    {
                        bool success = false;
                        Range range = item.Range;
                        foreach(Range word in range.Words)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            if (!string.IsNullOrEmpty(word.Text))
                            {
                                try
                                {
                                    activeWindow.GetPoint(out int left, out int top, out int width, out int height, word);
                                    float fontSize = word.Font.Size;
                                    float multiplier = 1f;
                                    multiplier = GetMultiplierForHeight(word, fontSize, height);
                                    if(fontSize > 100)
                                    {
                                        multiplier = GetMultiplierForHeight(word, previousHeight, height);                                        
                                    }       
                                    
                                    int rangeEnd = range.End;                                    
                                    if(word.End > rangeEnd)
                                    {
                                        Range lastWord = range.Words.Last;
                                        // A word can run past the citation's end; the width is cut
                                        // to the share of the citation's last word that lies
                                        // inside the citation. Example: a 10-character last word
                                        // with the citation ending 4 characters into it gives 0.4,
                                        // so 50 pixels become 20.
                                        decimal diffFactor = decimal.Divide(rangeEnd - lastWord.Start, lastWord.End - lastWord.Start);
                                        if(diffFactor > decimal.Zero && diffFactor < decimal.One)
                                        {
                                            width = (int)((diffFactor)*width);
                                        }
                                    }

                                    // When the provider reports scaling, all four values are
                                    // multiplied by its factor before window offsets are
                                    // subtracted.
                                    Tuple<bool, double> scaleTuple = _windowActionProvider.GetScale(activeWindow);
                                    if (scaleTuple.Item1)
                                    {
                                        left = (int)(left * scaleTuple.Item2);
                                        top = (int)(top * scaleTuple.Item2);
                                        width = (int)(width* scaleTuple.Item2);
                                        height = (int)(height * scaleTuple.Item2);
                                    }

                                    // Height is stretched by the line-spacing multiplier so the
                                    // rectangle's bottom tracks the text rather than the full line
                                    // box.
                                    Rect wordRect = new Rect(left, top, width, height * multiplier);//Patch for fetching the height of word

                                    item.Left = (int)(wordRect.Left - windowRect.Left);
                                    // Height is stored without the multiplier, so it can differ
                                    // from the rectangle height used for Top.
                                    item.Height = height;
                                    // Top is taken from the rectangle's bottom edge, so it marks
                                    // where the word's text ends vertically, relative to the
                                    // window top.
                                    item.Top = (int)(wordRect.Bottom - windowRect.Top);
                                    // Right is the right edge relative to the window's left side.
                                    item.Right = (int)(wordRect.Right - windowRect.Left);
                                    list.Add(new CiteCoordinates
                                    {
                                        Left = item.Left,
                                        Top = item.Top,
                                        Width = item.Right,
                                        Height = item.Height
                                    });
                                }
                                catch(Exception ex)
                                {
                                    success = false;
                                    logger.LogWarn("CitationDetector.cs -> GetCiteCoordinates()", "Error occured while calculating coordinates.", ex);
                                }
                                if (success)
                                    break;
                            }
                        }                        
                    }

                }
            }
            catch (Exception ex)
            {
                logger.LogError("CitationDetector.cs -> GetCiteCoordinates()", "Unexptected error occured while calculating coordinates.", ex);                
            }
            return list;
        }

       
        /// <summary>
        /// True when the measured height exceeds ceil(fontSize × 1.7 × LineSpacing/12 × zoom/100).
        /// Example: 12pt text, 12pt spacing and 100% zoom give a threshold of 21, so a height of 25
        /// counts as a last line carrying paragraph space after. The word's own Font.Size is used,
        /// not a passed-in value.
        /// </summary>
        private bool isWordFromLastLine(Range word, int currentHeight)
        {
            if (word != null && word.ParagraphFormat != null)
            {
                int zoom = 100;
                try
                {
                    // A zoom that cannot be read is logged and treated as 100%.
                    zoom = activeWindow.View.Zoom.Percentage;
                }
                catch (Exception ex)
                {
                    logger.LogError("CitationDetector.cs -> isWordFromLastLine()", "Error occured while fecting zoom settings.", ex, null);                    
                }
                double factor = zoom / 100.0;

                ParagraphFormat format = word.ParagraphFormat;
                // Example: LineSpacing 24 gives a factor of 2, doubling the expected line height.
                float factorForLineSpacing = format.LineSpacing / (defaultLineSpacing);
                int finalFontHeightForLastLine = (int)Math.Ceiling((word.Font.Size * multiplierForFont * factorForLineSpacing * factor));
                if (currentHeight > finalFontHeightForLastLine)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns spacing divided by LineSpacing, or by LineSpacing plus SpaceAfter on a last
        /// line; fontSize cancels out and only keeps the formula's shape. Example: the multiple
        /// rule with LineSpacing 24 gives 12/24 = 0.5, and a last line with SpaceAfter 6 gives
        /// 12/30 = 0.4. With no paragraph format the result is 1.
        /// </summary>
        private float GetMultiplierForHeight(Range word, float fontSize, int currentHeight)
        {
            float multiplier = 1;
            if (word != null && word.ParagraphFormat != null)
            {
                ParagraphFormat format = word.ParagraphFormat;
                float spacing = format.LineSpacing;
                // For relative spacing rules, LineSpacing is scaled against 12-point lines, so the
                // 12-point reference is used. For exact or at-least rules the value itself is
                // kept, which makes the base multiplier 1.
                if (format.LineSpacingRule == WdLineSpacing.wdLineSpaceMultiple || format.LineSpacingRule == WdLineSpacing.wdLineSpace1pt5 || format.LineSpacingRule == WdLineSpacing.wdLineSpaceDouble || format.LineSpacingRule == WdLineSpacing.wdLineSpaceSingle)
                {
                    spacing = defaultLineSpacing;
                }
                if (isWordFromLastLine(word, currentHeight))
                {
                    // On a last line the extra space after the paragraph is part of the measured
                    // height, so it is added to the divisor.
                    multiplier = fontSize / ((fontSize * (format.LineSpacing + format.SpaceAfter)) / spacing);
                }
                else
                {
                    multiplier = fontSize / ((fontSize * format.LineSpacing) / spacing);
                }
            }
            return multiplier;
        }




        /// <summary>
        /// Method to get coordinate added for citations
        /// </summary>
        /// <param name="citations">Citations whose coordiantes values to get</param>
        /// <returns></returns>
        public IList<CobaltDraftingCitation> GetCitesWithCoordinates(IList<CobaltDraftingCitation> citations)
        {
            RECT windowRect = _windowActionProvider.GetWordDocumentRect(activeWindow, false);
            windowRect = _windowActionProvider.GetDpiRECT(windowRect, activeWindow);
            foreach (CobaltDraftingCitation item in citations)
            {
                if (item.Range != null)
                {
                    Range firstRangeWord = item.Range.Words.First;
                    Range lastRangeWord = item.Range.Words.Last;

                    activeWindow.GetPoint(out int left, out int top, out int width, out int height, firstRangeWord);
                    activeWindow.GetPoint(out int left2, out int top2, out int width2, out int height2, lastRangeWord);
                    float multiplier1 = 1;
                    float multiplier2 = 1;


                    // Multipliers are computed but only change the rectangles below. The stored
                    // values use unmultiplied height and the rectangle tops, so they do not affect
                    // the result.
                    multiplier1 = GetMultiplierForHeight(firstRangeWord, firstRangeWord.Font.Size, height);
                    if (firstRangeWord.Font.Size > 100)
                    {
                        // Sizes above 100 are replaced by the 12-point reference; since the font
                        // size cancels in GetMultiplierForHeight, the result matches the first
                        // call.
                        multiplier1 = GetMultiplierForHeight(firstRangeWord, defaultLineSpacing, height);
                    }

                    
                    multiplier2 = GetMultiplierForHeight(lastRangeWord, lastRangeWord.Font.Size, height2);
                    if (firstRangeWord.Font.Size > 100)
                    {
                        multiplier2 = GetMultiplierForHeight(lastRangeWord, defaultLineSpacing, height2);
                    }

                    Tuple<bool, double> scaleTuple = _windowActionProvider.GetScale(activeWindow);
                    if (scaleTuple.Item1)
                    {
                        left = (int)(left * scaleTuple.Item2);
                        top = (int)(top * scaleTuple.Item2);
                        width = (int)(width * scaleTuple.Item2);
                        height = (int)(height * scaleTuple.Item2);
                        left2 = (int)(left2 * scaleTuple.Item2);
                        top2 = (int)(top2 * scaleTuple.Item2);
                        width2 = (int)(width2 * scaleTuple.Item2);
                        height2 = (int)(height2 * scaleTuple.Item2);
                    }

                    Rect wordRectTop = new Rect(left, top, width, height*multiplier1);
                    Rect wordRectBottom = new Rect(left2, top2, width2, height2*multiplier2);
                    item.Left = (int)(wordRectTop.Left - windowRect.Left);
                    item.Height = height;
                    // Here Top is the first word's top edge, whereas GetCiteCoordinates reports
                    // the bottom edge of the adjusted rectangle.
                    item.Top = (int)(wordRectTop.Top - windowRect.Top);
                    // Right is the last word's right edge relative to the window's left side, so a
                    // citation wrapping onto a new line can have Right smaller than Left.
                    item.Right = (int)(wordRectBottom.Right - windowRect.Left);
                }
            }
            return citations;
        }
    }
    /// <summary>
    /// Window-relative position record returned by GetCiteCoordinates, one per measured word.
    /// </summary>
    public class CiteCoordinates
    {
        public int Left { get; set; }
        public int Top { get; set; }
        /// <summary>
        /// Filled from the citation's Right value, so it holds the right edge's offset from the
        /// window's left side rather than a width measured from Left.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
