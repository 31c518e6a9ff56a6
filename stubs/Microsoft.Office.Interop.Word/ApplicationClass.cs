// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the application, its documents and
// windows (each document has one window with a distinct Hwnd), views, panes, pages, the selection and the
// application events, raised as documents open, close and windows activate. A document is opened from a
// plain-text file, one paragraph a line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public sealed class ApplicationClass : WordObject, Application
    {
        /// <summary>
        /// Hwnd values are counted up from this number, with each new window adding 0x10, and they
        /// are not handles of any window this stub creates. In Word, Window.Hwnd is the handle of
        /// an actual window.
        /// </summary>
        private static int lastHwnd = 0x20000;
        private static readonly int NoDocument = unchecked((int)0x800A1098);
        internal readonly List<DocumentClass> DocumentList = new List<DocumentClass>();
        internal WindowClass Active;
        private readonly OptionsClass options = new OptionsClass();
        private int blankDocuments;

        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;

        public Document ActiveDocument => Active?.Doc ?? throw Error("This command is not available because no document is open.", NoDocument);
        public Window ActiveWindow => Active ?? throw Error("This command is not available because no document is open.", NoDocument);
        public Documents Documents => new DocumentsClass(this);
        public Windows Windows => new WindowsClass(DocumentList.Select(d => d.WindowObj));
        public Selection Selection => Active?.SelectionObj ?? throw Error("This command is not available because no document is open.", NoDocument);
        public Options Options => options;
        public Dialogs Dialogs => new DialogsClass(this);
        public bool ScreenUpdating { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string Caption { get; set; } = "Word";
        public MsoLanguageID Language => (MsoLanguageID)CultureInfo.CurrentUICulture.LCID;
        public string Name => "Microsoft Word";
        // The Word version whose object model this stand-in follows.
        public string Version => "16.0";
        public string Build => "16.0.0";
        public float InchesToPoints(float Inches) => Inches * 72f;

        internal static string ReadText(string path) => string.Join("\r", File.ReadAllLines(path));

        internal Document Open(string fileName, bool visible)
        {
            string full = Path.GetFullPath(fileName);
            var open = DocumentList.FirstOrDefault(d => string.Equals(d.FullName, full, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                ActivateWindow(open.WindowObj);
                return open;
            }
            if (!File.Exists(full)) throw Error("Sorry, we couldn't find your file. Was it moved, renamed, or deleted?", unchecked((int)0x800A1436));
            var doc = new DocumentClass(this, full, ReadText(full));
            Add(doc, visible);
            Raise(() => DocumentOpen?.Invoke(doc));
            ActivateWindow(doc.WindowObj);
            return doc;
        }

        internal Document AddBlank(bool visible)
        {
            var doc = new DocumentClass(this, "Document" + Interlocked.Increment(ref blankDocuments), null);
            Add(doc, visible);
            ActivateWindow(doc.WindowObj);
            return doc;
        }

        private void Add(DocumentClass doc, bool visible)
        {
            doc.WindowObj = new WindowClass(doc, Interlocked.Add(ref lastHwnd, 0x10)) { Visible = visible };
            DocumentList.Add(doc);
        }

        internal void ActivateWindow(WindowClass window)
        {
            if (window == null || window == Active) return;
            Active = window;
            Raise(() => WindowActivate?.Invoke(window.Doc, window));
        }

        internal void Remove(DocumentClass doc)
        {
            var window = doc.WindowObj;
            DocumentList.Remove(doc);
            doc.WindowObj = null;
            if (Active != window) return;
            Active = null;
            if (DocumentList.Count > 0) ActivateWindow(DocumentList[DocumentList.Count - 1].WindowObj);
        }

        internal void RaiseDocumentBeforeClose(DocumentClass doc, ref bool cancel)
        {
            bool c = cancel;
            Raise(() => DocumentBeforeClose?.Invoke(doc, ref c));
            cancel = c;
        }

        /// <summary>An add-in's handler failing does not stop Word; the error is traced.</summary>
        private static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                Trace.TraceError("Word event handler failed: " + e);
            }
        }
    }

    internal sealed class DocumentsClass : ListItems<DocumentClass>, Documents
    {
        private readonly ApplicationClass app;

        internal DocumentsClass(ApplicationClass app) : base(app.DocumentList) { this.app = app; }

        protected override string NameOf(DocumentClass item) => item.Name;
        public Document this[object Index] => (Document)At(Index);

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            // A file holding a NUL character stands for a corrupted document: it opens only with OpenAndRepair.
            string path = Convert.ToString(FileName);
            if (!(Given(OpenAndRepair) && Convert.ToBoolean(OpenAndRepair)) && File.Exists(path) && File.ReadAllText(path).Contains("\0"))
                throw Error("The file appears to be corrupted.", unchecked((int)0x800A16A0));
            return app.Open(path, !Given(Visible) || Convert.ToBoolean(Visible));
        }

        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            return app.AddBlank(!Given(Visible) || Convert.ToBoolean(Visible));
        }
    }

    internal sealed class WindowsClass : ListItems<WindowClass>, Windows
    {
        internal WindowsClass(IEnumerable<WindowClass> items) : base(items) { }

        protected override string NameOf(WindowClass item) => item.Doc.Name;
        public Window this[object Index] => (Window)At(Index);
    }

    internal sealed class WindowClass : WordObject, Window
    {
        internal readonly DocumentClass Doc;
        internal readonly ViewClass ViewObj = new ViewClass();
        internal readonly SelectionClass SelectionObj;
        private readonly PaneClass pane;

        internal WindowClass(DocumentClass doc, int hwnd)
        {
            Doc = doc;
            Hwnd = hwnd;
            SelectionObj = new SelectionClass(this);
            pane = new PaneClass(this);
        }

        public Document Document => Doc;
        public Application Application => Doc.App;
        public int Hwnd { get; }
        public int Index => Doc.App.DocumentList.IndexOf(Doc) + 1;
        public View View => ViewObj;
        public Pane ActivePane => pane;
        public Selection Selection => SelectionObj;
        public bool Visible { get; set; } = true;
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; } = 1024;
        public int Height { get; set; } = 768;

        private float Zoom => ViewObj.ZoomObj.Percentage / 100f;

        /// <summary>
        /// Positions come from a fixed character grid, with CharWidth and LineHeight scaled by the
        /// zoom percentage and offset by the window's Left and Top, not from rendered text as in
        /// Word. For one line with S=4 and E=10, the width is 6 characters. A range over several
        /// lines gets column 0 and the full line width.
        /// </summary>
        public void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, object obj)
        {
            var r = obj as RangeClass ?? (obj as InlineShapeClass)?.Range as RangeClass ?? (obj as SelectionClass)?.R ?? throw Error("Type mismatch.", unchecked((int)0x800A000D));
            var layout = Doc.GetLayout();
            int s = Doc.MainPosition(r.Story, r.S), e = Doc.MainPosition(r.Story, r.E > r.S ? r.E - 1 : r.S);
            int line1 = layout.LineOf(s), line2 = layout.LineOf(e);
            int col1 = s - layout.LineStarts[line1], col2 = e - layout.LineStarts[line2];
            float cw = Layout.CharWidth * Zoom, lh = Layout.LineHeight * Zoom;
            ScreenPixelsLeft = Left + Layout.Margin + (int)((line1 == line2 ? col1 : 0) * cw);
            ScreenPixelsTop = Top + Layout.Margin + (int)(line1 * lh);
            ScreenPixelsWidth = (int)((line1 == line2 ? col2 - col1 + (r.E > r.S ? 1 : 0) : Layout.CharsPerLine) * cw);
            ScreenPixelsHeight = (int)((line2 - line1 + 1) * lh);
        }

        public void SetFocus() => Doc.App.ActivateWindow(this);
        public void Activate() => Doc.App.ActivateWindow(this);
        public void Close(ref object SaveChanges, ref object RouteDocument)
        {
            object format = Type.Missing;
            Doc.Close(ref SaveChanges, ref format, ref RouteDocument);
        }
    }

    internal sealed class ZoomClass : WordObject, Zoom
    {
        public int Percentage { get; set; } = 100;
    }

    internal sealed class ViewClass : WordObject, View
    {
        internal readonly ZoomClass ZoomObj = new ZoomClass();
        public WdViewType Type { get; set; } = WdViewType.wdPrintView;
        public Zoom Zoom => ZoomObj;
        public bool ShowAll { get; set; }
        public bool ShowHiddenText { get; set; }
        public bool ShowFieldCodes { get; set; }
        public bool ReadingLayout { get; set; }
    }

    /// <summary>The window's one pane; it shares the window's view.</summary>
    internal sealed class PaneClass : WordObject, Pane
    {
        private readonly WindowClass window;

        internal PaneClass(WindowClass window) { this.window = window; }

        public View View => window.ViewObj;
        public Pages Pages => new PagesClass(window.Doc);
        public Selection Selection => window.SelectionObj;
        public Document Document => window.Doc;
    }

    internal sealed class PagesClass : Items, Pages
    {
        private readonly DocumentClass doc;
        private readonly Layout layout;

        internal PagesClass(DocumentClass doc)
        {
            this.doc = doc;
            layout = doc.GetLayout();
        }

        protected override int Total => layout.PageCount;
        protected override object Make(int index) => new PageClass(doc, layout, index);
        public Page this[int Index] => (Page)Get(Index);
    }

    /// <summary>A page: a text rectangle for its main text and one for each note referenced on it.</summary>
    internal sealed class PageClass : WordObject, Page
    {
        private readonly DocumentClass doc;
        private readonly Layout layout;
        private readonly int number;

        internal PageClass(DocumentClass doc, Layout layout, int number)
        {
            this.doc = doc;
            this.layout = layout;
            this.number = number;
        }

        public int Left => 0;
        public int Top => (number - 1) * Height;
        public int Width => Layout.CharsPerLine * Layout.CharWidth + 2 * Layout.Margin;
        public int Height => Layout.LinesPerPage * Layout.LineHeight + 2 * Layout.Margin;

        public Rectangles Rectangles
        {
            get
            {
                var span = layout.PageSpan(number);
                var rects = new List<RectangleClass> { new RectangleClass(new RangeClass(doc.Main, span[0], span[1]), Layout.Margin, Top + Layout.Margin) };
                foreach (var kind in new[] { WdStoryType.wdFootnotesStory, WdStoryType.wdEndnotesStory })
                {
                    foreach (var note in doc.NotesIn(kind, doc.Main, span[0], span[1]))
                    {
                        rects.Add(new RectangleClass(new RangeClass(note.Story, note.S, note.E), Layout.Margin, Top + Height - Layout.Margin));
                    }
                }
                return new RectanglesClass(rects);
            }
        }
    }

    internal sealed class RectanglesClass : ListItems<RectangleClass>, Rectangles
    {
        internal RectanglesClass(IEnumerable<RectangleClass> items) : base(items) { }

        public Rectangle this[int Index] => (Rectangle)Get(Index);
    }

    internal sealed class RectangleClass : WordObject, Rectangle
    {
        internal RectangleClass(RangeClass range, int left, int top)
        {
            Range = range;
            Left = left;
            Top = top;
            Width = Layout.CharsPerLine * Layout.CharWidth;
            // The height is the number of paragraph spans in the range times LineHeight, not the
            // measured height of laid-out text as in Word.
            Height = range.Story.ParagraphSpans(range.S, range.E).Count * Layout.LineHeight;
        }

        public WdRectangleType RectangleType => WdRectangleType.wdTextRectangle;
        public Range Range { get; }
        public int Left { get; }
        public int Top { get; }
        public int Width { get; }
        public int Height { get; }
    }

    internal sealed class OptionsClass : WordObject, Options
    {
        public bool PrintHiddenText { get; set; }
    }

    internal sealed class DialogsClass : Items, Dialogs
    {
        private readonly ApplicationClass app;

        internal DialogsClass(ApplicationClass app) { this.app = app; }

        /// <summary>
        /// The stub has only two dialogs: index 1 is file-open and every other index is save-as.
        /// The named indexer accepts any WdWordDialog, but Show opens a file-open dialog for
        /// anything but save-as. Word's collection holds all of its built-in dialogs.
        /// </summary>
        protected override int Total => 2;
        protected override object Make(int index) => new DialogClass(app, index == 1 ? WdWordDialog.wdDialogFileOpen : WdWordDialog.wdDialogFileSaveAs);
        public Dialog this[WdWordDialog Index] => new DialogClass(app, Index);
    }

    /// <summary>Word's file dialogs, shown as WinForms file dialogs.</summary>
    internal sealed class DialogClass : WordObject, Dialog
    {
        private readonly ApplicationClass app;

        internal DialogClass(ApplicationClass app, WdWordDialog type)
        {
            this.app = app;
            Type = (int)type;
        }

        public int Type { get; }

        /// <summary>
        /// TimeOut is ignored here, while Word uses it to close the dialog. The result follows
        /// Word's values, -1 for OK and 0 for cancel.
        /// </summary>
        public int Show(ref object TimeOut)
        {
            int result = 0;
            var thread = new Thread(() =>
            {
                using (System.Windows.Forms.FileDialog dialog = Type == (int)WdWordDialog.wdDialogFileSaveAs
                    ? (System.Windows.Forms.FileDialog)new System.Windows.Forms.SaveFileDialog() : new System.Windows.Forms.OpenFileDialog())
                {
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    object file = dialog.FileName;
                    if (Type == (int)WdWordDialog.wdDialogFileSaveAs) app.ActiveDocument.SaveAs2(ref file);
                    else app.Open(dialog.FileName, true);
                    result = -1;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result;
        }
    }

    /// <summary>The selection of a window: a range that Select() and typing move.</summary>
    internal sealed class SelectionClass : WordObject, Selection
    {
        private readonly WindowClass window;
        internal RangeClass R;

        internal SelectionClass(WindowClass window)
        {
            this.window = window;
            R = new RangeClass(window.Doc.Main, 0, 0);
        }

        internal void SetTo(Story story, int start, int end)
        {
            R = new RangeClass(story, start, end);
        }

        public string Text { get => R.Text; set => R.Text = value; }
        public int Start { get => R.Start; set => R.Start = value; }
        public int End { get => R.End; set => R.End = value; }
        public Range Range => new RangeClass(R.Story, R.S, R.E);
        public WdStoryType StoryType => R.StoryType;
        public Font Font { get => R.Font; set => R.Font = value; }
        public Find Find => R.Find;
        public void SetRange(int Start, int End) => R.SetRange(Start, End);
        public bool InRange(Range Range) => R.InRange(Range);
        public void Collapse(ref object Direction) => R.Collapse(ref Direction);
        public void Select() => window.Activate();
        public int Expand(ref object Unit) => R.Expand(ref Unit);
        public int Delete(ref object Unit, ref object Count) => R.Delete(ref Unit, ref Count);

        /// <summary>Pastes the clipboard's text (the stand-in keeps no other formats).</summary>
        public void Paste()
        {
            string text = null;
            var thread = new Thread(() =>
            {
                if (System.Windows.Forms.Clipboard.ContainsText()) text = System.Windows.Forms.Clipboard.GetText();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (text != null) TypeText(text.Replace("\r\n", "\r").Replace('\n', '\r'));
        }

        public void PasteAndFormat(WdRecoveryType Type) => Paste();

        public void TypeText(string Text)
        {
            R.Text = Text;
            R.S = R.E;
        }

        public void TypeParagraph() => TypeText("\r");
        public void InsertNewPage() => TypeText("\f");
    }
}
