/*
 * Creates a new Word application and document from a text string, optionally adds one footnote,
 * and builds a DocumentShimWord for the document's window from raw IUnknown pointers to the
 * application and window. Tests drive the document through Shim, inspect Word directly through App
 * and Doc, find body offsets with At, and check host requests recorded by HostOps.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Jalsalix.DocumentShim.Word;
using Jalsalix.Interop;
using Word = Microsoft.Office.Interop.Word;

namespace Jalsalix.Tests.DocumentShim
{
    /// <summary>
    /// A stand-in Word document made from the given paragraphs, and the DocumentShimWord built for
    /// its window the way the object library builds it: by reflection, from IUnknown pointers.
    /// </summary>
    internal sealed class ShimDocument
    {
        public const string Brown = "Brown v. Board of Education, 347 U.S. 483 (1954)";
        public const string Plessy = "Plessy v. Ferguson, 163 U.S. 537 (1896)";
        public const string Roe = "Roe v. Wade, 410 U.S. 113 (1973)";
        /// <summary>
        /// The default footnote goes in at the index of " segregation", right after "held".
        /// </summary>
        public static readonly string First = "The court in " + Brown + " held segregation unconstitutional.";
        public static readonly string Second = "Later cases followed " + Roe + ".";

        /// <summary>
        /// Each instance starts its own Word application.
        /// </summary>
        public readonly Word.Application App = new Word.Application();
        public readonly Word.Document Doc;
        public readonly Jalsalix.DocumentShim.DocumentShim Shim;
        public readonly HostOps Host = new HostOps();

        /// <summary>The two paragraphs above, with a footnote citing Plessy after "held".</summary>
        public ShimDocument() : this(First + "\r" + Second, First.IndexOf(" segregation"), "See also " + Plessy + ".")
        {
        }

        /// <summary>
        /// Paragraphs in text are separated by "\r". A negative footnoteAt means no footnote is
        /// added.
        /// </summary>
        public ShimDocument(string text, int footnoteAt = -1, string footnote = null)
        {
            Doc = App.Documents.Add();
            Doc.Range(0, 0).InsertBefore(text);
            if (footnoteAt >= 0)
            {
                // The reference mark is inserted into the body at footnoteAt, which moves every
                // later body offset up by one.
                Doc.Footnotes.Add(Doc.Range(footnoteAt, footnoteAt), Text: footnote);
            }
            // Each GetIUnknownForObject call adds a reference that must be released once.
            IntPtr app = Marshal.GetIUnknownForObject(App), wnd = Marshal.GetIUnknownForObject(Doc.ActiveWindow);
            try
            {
                // CreateInstance picks the constructor by the runtime types of the three
                // arguments: application pointer, host and window pointer.
                Shim = (Jalsalix.DocumentShim.DocumentShim)Activator.CreateInstance(typeof(DocumentShimWord), app, (object)Host, wnd);
            }
            finally
            {
                // The finally block releases both pointers whether or not construction throws.
                Marshal.Release(app);
                Marshal.Release(wnd);
            }
        }

        /// <summary>
        /// Content covers only the main story, so footnote text is absent but the reference mark
        /// counts.
        /// </summary>
        public string Text => Doc.Content.Text;

        /// <summary>Start of the text in the document body.</summary>
        public int At(string text) => Text.IndexOf(text, StringComparison.Ordinal);

        public sealed class HostOps : IHostOperations
        {
            /// <summary>
            /// Each host request is recorded in call order as a single line.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public object ShowBrowserDialog(object docShim, string title, string url, bool isModal, bool topMost, string openArguments)
            {
                Calls.Add($"dialog {title} {url} {isModal} {topMost} {openArguments}");
                // Handing back the shim it was given lets a test confirm that the dialog result is
                // the caller's own shim.
                return docShim;
            }

            public void OpenBrowserWindow(string url) => Calls.Add("window " + url);
        }
    }
}
