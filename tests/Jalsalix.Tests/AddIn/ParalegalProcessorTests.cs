/*
 * Exercises the paralegal processor's session timer and its citation detector against a real Word
 * instance. NewProcessor builds the processor the way the object library does, from IUnknown
 * pointers of a new Word application and its active window, and sets a short session timeout. The
 * timer tests compare SessionExpiresAt and the session and processing flags across sleeps. The
 * detector test feeds a fixed-geometry window provider and a bag of citations to
 * FindVisibleCitations.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using Jalsalix.DocumentShim.DocumentChunk;
using Jalsalix.DocumentShim.DocumentCitations;
using Jalsalix.ParalegalProcessor.CitePositionDetector;
using Jalsalix.ParalegalProcessor.LayeredWindowManager;
using Jalsalix.ParalegalProcessor.LayeredWindowManager.Struct;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace Jalsalix.Tests.AddIn
{
    public class ParalegalProcessorTests
    {
        /// <summary>Created as the object library creates it: from IUnknown pointers of Word and the window.</summary>
        private static ParalegalProcessor.ParalegalProcessor NewProcessor(TimeSpan timeout)
        {
            Application app = new ApplicationClass();
            app.Documents.Add();
            var processor = new ParalegalProcessor.ParalegalProcessor(Marshal.GetIUnknownForObject(app), Marshal.GetIUnknownForObject(app.ActiveWindow));
            // Confirms the window pointer was resolved to the same Word window.
            Assert.Equal(app.ActiveWindow.Hwnd, processor.WindowHandle);
            processor.SessionTimeout = timeout;
            return processor;
        }

        [Fact]
        public void ProlongExtendsSessionAndTurnOffStopsProcessing()
        {
            var processor = NewProcessor(TimeSpan.FromSeconds(2));
            processor.TurnOnParalegalProcessing();
            var firstExpiry = processor.SessionExpiresAt;

            Thread.Sleep(1200);
            processor.ProlongSessionTimer();
            // With a 2 s timeout, prolonging at about 1.2 s moves the expiry to about 3.2 s after
            // the start, past firstExpiry plus 1 s.
            Assert.True(processor.SessionExpiresAt > firstExpiry.AddSeconds(1));
            Thread.Sleep(1200);
            // About 2.4 s in, past the first 2 s expiry, so only the prolonged timer can keep the
            // session alive here.
            Assert.True(processor.IsSessionActive);

            processor.TurnOffParalegalProcessing();
            Assert.False(processor.IsProcessing);
            // Turning processing off leaves the session running.
            Assert.True(processor.IsSessionActive);
        }

        [Fact]
        public void ExpiredSessionStopsProcessingAndIsNotProlonged()
        {
            var processor = NewProcessor(TimeSpan.FromMilliseconds(200));
            var expired = new ManualResetEventSlim();
            processor.SessionExpired += expired.Set;
            processor.TurnOnParalegalProcessing();

            Assert.True(expired.Wait(TimeSpan.FromSeconds(5)));
            Assert.False(processor.IsProcessing);
            var expiry = processor.SessionExpiresAt;
            processor.ProlongSessionTimer();
            // Once the session has expired, prolonging neither revives it nor changes its expiry.
            Assert.False(processor.IsSessionActive);
            Assert.Equal(expiry, processor.SessionExpiresAt);
        }

        private class WholeWindowProvider : IWindowActionProvider
        {
            /// <summary>
            /// Reports the document as an unscaled 800 by 600 area. A point with an x of 0 maps to
            /// the empty range at the start, and every other point maps to the whole content.
            /// </summary>
            public RECT GetWordDocumentRect(Window window, bool isClientRect = false) => new RECT { Left = 0, Top = 0, Right = 800, Bottom = 600 };
            public RECT GetDpiRECT(RECT rect, Window window) => rect;
            public Tuple<bool, double> GetScale(Window window) => Tuple.Create(false, 1.0);
            public Range GetRangeFromPoint(Window window, int x, int y) => x == 0 ? window.Document.Range(0, 0) : window.Document.Content;
        }

        [Fact]
        public void DetectorSkipsNoteCitationWithoutRange()
        {
            Application app = new ApplicationClass();
            var document = app.Documents.Add();
            document.Content.Text = "Brown v. Board of Education, 347 U.S. 483 (1954).";
            document.Footnotes.Add(document.Range(10, 10), Text: "See 410 U.S. 113.");
            var body = new CobaltDraftingCitation { Location = Chunk.Location.Body, Range = document.Range(0, 5) };
            // The footnote citation has no Range; the detector must skip it rather than fail on
            // it.
            var citations = new ConcurrentBag<CobaltDraftingCitation> { body, new CobaltDraftingCitation { Location = Chunk.Location.Footnote } };

            var visible = new CitationDetector(app.ActiveWindow, document, new WholeWindowProvider()).FindVisibleCitations(citations);

            Assert.Same(body, Assert.Single(visible));
        }
    }
}
