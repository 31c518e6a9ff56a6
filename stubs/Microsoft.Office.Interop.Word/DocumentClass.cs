// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the document and the objects anchored
// in it (bookmarks, fields, hyperlinks, notes, content controls, inline pictures, tables of contents and of
// authorities, sections, custom properties), kept in memory on the stories of Story.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    public sealed class DocumentClass : WordObject, Document, IPersistFile
    {
        internal readonly ApplicationClass App;
        internal readonly Story Main;
        private Story footnotes, endnotes;
        internal WindowClass WindowObj;
        internal readonly Stack<Edit> UndoStack = new Stack<Edit>();
        internal Layout Layout;
        internal readonly List<BookmarkClass> BookmarkList = new List<BookmarkClass>();
        internal readonly List<ContentControlClass> ControlList = new List<ContentControlClass>();
        internal readonly List<CategoryClass> Categories;
        internal readonly PageNumbersClass[] PageNumbersObj = { new PageNumbersClass(), new PageNumbersClass(), new PageNumbersClass() };
        internal readonly PageSetupClass PageSetupObj = new PageSetupClass();
        internal bool ShowHiddenBookmarks;
        private readonly DocumentPropertiesClass properties = new DocumentPropertiesClass();
        private string fullName;
        private int undoGroup, operationDepth;

        internal DocumentClass(ApplicationClass app, string fullName, string text)
        {
            App = app;
            this.fullName = fullName;
            Main = new Story(this, WdStoryType.wdMainTextStory);
            Categories = new[] { "Cases", "Statutes", "Other Authorities", "Rules", "Treatises", "Regulations", "Constitutional Provisions" }
                .Concat(Enumerable.Range(8, 9).Select(i => i.ToString())).Select((n, i) => new CategoryClass { Name = n, Index = i + 1 }).ToList();
            if (!string.IsNullOrEmpty(text)) Main.Replace(0, 0, text, null, false);
            UndoStack.Clear();
            Saved = true;
        }

        internal Story Notes(WdStoryType kind)
        {
            if (kind == WdStoryType.wdFootnotesStory) return footnotes ?? (footnotes = new Story(this, kind));
            return endnotes ?? (endnotes = new Story(this, kind));
        }

        internal Layout GetLayout() => Layout ?? (Layout = new Layout(Main));

        public string Name => System.IO.Path.GetFileName(fullName);
        public string FullName => fullName;
        public string Path => System.IO.Path.IsPathRooted(fullName) ? System.IO.Path.GetDirectoryName(fullName) : string.Empty;
        public bool Saved { get; set; }
        public bool TrackRevisions { get; set; }
        public Application Application => App;
        public Window ActiveWindow => WindowObj ?? throw Error("This command is not available because the document window is closed.", unchecked((int)0x800A1098));
        public Windows Windows => new WindowsClass(WindowObj == null ? new WindowClass[0] : new[] { WindowObj });
        public Range Content => new RangeClass(Main, 0, Main.Length);
        public Paragraphs Paragraphs => new ParagraphsClass(Main, Main.ParagraphSpans(0, Main.Length));
        public Bookmarks Bookmarks => new BookmarksClass(this, BookmarkList.Where(b => ShowHiddenBookmarks || !b.Name.StartsWith("_")).OrderBy(b => b.Name, StringComparer.OrdinalIgnoreCase));
        public Hyperlinks Hyperlinks => new HyperlinksClass(Main, FieldsIn(Main, 0, Main.Length).Where(f => f.Type == WdFieldType.wdFieldHyperlink));
        public Fields Fields => new FieldsClass(Main, FieldsIn(Main, 0, Main.Length));
        public Footnotes Footnotes => new NotesClass(this, WdStoryType.wdFootnotesStory, AllNotes(WdStoryType.wdFootnotesStory));
        public Endnotes Endnotes => new NotesClass(this, WdStoryType.wdEndnotesStory, AllNotes(WdStoryType.wdEndnotesStory));
        public ContentControls ContentControls => new ContentControlsClass(this, ControlList.OrderBy(c => c.Story.Type).ThenBy(c => c.S));
        public InlineShapes InlineShapes => new InlineShapesClass(Main, ShapesIn(Main, 0, Main.Length));
        public TablesOfContents TablesOfContents => new TablesOfContentsClass(FieldsIn(Main, 0, Main.Length).Where(f => f.Type == WdFieldType.wdFieldTOC));
        public TablesOfAuthorities TablesOfAuthorities => new TablesOfAuthoritiesClass(this, FieldsIn(Main, 0, Main.Length).Where(f => f.Type == WdFieldType.wdFieldTOA));
        public TablesOfAuthoritiesCategories TablesOfAuthoritiesCategories => new CategoriesClass(Categories);
        public Sections Sections => new SectionsClass(this);
        public StoryRanges StoryRanges => new StoryRangesClass(new[] { Main, footnotes, endnotes }.Where(s => s != null && s.Length > 0).Select(s => new RangeClass(s, 0, s.Length)));
        public object CustomDocumentProperties => properties;

        public Range Range(ref object Start, ref object End)
        {
            int s = Given(Start) ? Convert.ToInt32(Start) : 0;
            int e = Given(End) ? Convert.ToInt32(End) : Main.Length;
            return new RangeClass(Main, s, Math.Max(s, e));
        }

        public void Activate() => App.ActivateWindow(WindowObj);

        public void Save()
        {
            if (!System.IO.Path.IsPathRooted(fullName))
            {
                fullName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fullName + ".txt");
            }
            // Only the displayed text is written, as plain text with one paragraph a line,
            // whatever the file name's extension. Word saves in a Word format. For a document
            // never saved before, Word asks the user for a name, where this stub appends .txt and
            // saves under My Documents.
            WriteTo(fullName);
            Saved = true;
        }

        public void SaveAs2(ref object FileName)
        {
            // Only the file name is read, and the file is still written as plain text. Word's
            // SaveAs2 also takes a format and other options, and by default writes a Word file.
            if (Given(FileName)) fullName = System.IO.Path.GetFullPath((string)FileName);
            Save();
        }

        /// <summary>Writes the displayed text of the main story, one paragraph a line (the form Documents.Open reads).</summary>
        private void WriteTo(string path)
        {
            var text = Main.GetText(0, Main.Length, false, true);
            File.WriteAllText(path, text.TrimEnd('\r').Replace("\r", Environment.NewLine) + Environment.NewLine);
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            bool cancel = false;
            App.RaiseDocumentBeforeClose(this, ref cancel);
            if (cancel) throw Error("Command failed", unchecked((int)0x800A1066));
            // Only wdSaveChanges saves here, and OriginalFormat and RouteDocument are ignored.
            // With wdPromptToSaveChanges, or with the argument omitted on an unsaved document,
            // Word asks the user what to do, while this stub closes without saving.
            if (Given(SaveChanges) && Convert.ToInt32(SaveChanges) == (int)WdSaveOptions.wdSaveChanges && !Saved) Save();
            App.Remove(this);
        }

        public int ComputeStatistics(WdStatistic Statistic, ref object IncludeFootnotesAndEndnotes)
        {
            var stories = new List<Story> { Main };
            if (Given(IncludeFootnotesAndEndnotes) && Convert.ToBoolean(IncludeFootnotesAndEndnotes)) stories.AddRange(new[] { footnotes, endnotes }.Where(s => s != null));
            var text = string.Concat(stories.Select(s => s.GetText(0, s.Length, false, false)));
            switch (Statistic)
            {
                case WdStatistic.wdStatisticPages: return GetLayout().PageCount;
                case WdStatistic.wdStatisticLines: return GetLayout().LineStarts.Count;
                case WdStatistic.wdStatisticWords: return Regex.Matches(text, @"[^\s\x01\x02]+").Count;
                case WdStatistic.wdStatisticCharacters: return text.Count(c => !char.IsWhiteSpace(c));
                case WdStatistic.wdStatisticCharactersWithSpaces: return text.Count(c => c != '\r');
                default: return text.Split('\r').Count(p => p.Trim().Length > 0);
            }
        }

        /// <summary>Lays the pages out again and brings PAGE and PAGEREF results up to date.</summary>
        public void Repaginate()
        {
            Layout = null;
            foreach (var fld in FieldsIn(Main, 0, Main.Length).Where(f => f.Type == WdFieldType.wdFieldPage || f.Type == WdFieldType.wdFieldPageRef))
            {
                fld.Result.Text = ComputedResult(fld.Type, fld.Arguments(), fld.S);
            }
        }

        public bool Undo(ref object Times)
        {
            int times = Given(Times) ? Convert.ToInt32(Times) : 1;
            bool undone = false;
            lock (this)
            {
                for (int i = 0; i < times && UndoStack.Count > 0; i++)
                {
                    int group = UndoStack.Peek().Group;
                    while (UndoStack.Count > 0 && UndoStack.Peek().Group == group) UndoStack.Pop().Revert();
                    undone = true;
                }
            }
            return undone;
        }

        /// <summary>The undo group of an edit: one per call, shared by the edits made inside an Operation.</summary>
        internal int UndoGroup() => operationDepth > 0 ? undoGroup : ++undoGroup;

        /// <summary>Groups the edits of one object-model call, so that Undo takes them back together.</summary>
        internal IDisposable Operation()
        {
            lock (this)
            {
                if (operationDepth++ == 0) undoGroup++;
            }
            return new EndOperation(this);
        }

        private sealed class EndOperation : IDisposable
        {
            private DocumentClass doc;
            public EndOperation(DocumentClass doc) { this.doc = doc; }
            public void Dispose()
            {
                if (doc == null) return;
                lock (doc) doc.operationDepth--;
                doc = null;
            }
        }

        /// <summary>
        /// This gives the stub type's own GUID, not the class ID of a Word document.
        /// </summary>
        void IPersistFile.GetClassID(out Guid pClassID) => pClassID = typeof(DocumentClass).GUID;
        int IPersistFile.IsDirty() => Saved ? 1 : 0;
        void IPersistFile.Load(string pszFileName, int dwMode) => Main.Replace(0, Main.Length, ApplicationClass.ReadText(pszFileName));
        void IPersistFile.Save(string pszFileName, bool fRemember)
        {
            WriteTo(pszFileName ?? fullName);
            if (fRemember && pszFileName != null) fullName = pszFileName;
        }
        // Nothing is held open between saves, so there is nothing to release here.
        void IPersistFile.SaveCompleted(string pszFileName) { }
        void IPersistFile.GetCurFile(out string ppszFileName) => ppszFileName = fullName;

        // ---- anchored objects ----

        internal List<FieldClass> FieldsIn(Story st, int s, int e)
        {
            return st.Fields().Where(f => e > s ? f.Begin < e && f.End + 1 > s : f.Begin <= s && s <= f.End)
                .Select(f => new FieldClass(st, f.Begin, f.End + 1)).ToList();
        }

        internal List<ShapeData> ShapesIn(Story st, int s, int e)
        {
            lock (this)
            {
                return Enumerable.Range(s, Math.Max(0, Math.Min(e, st.Length) - s)).Where(i => st.Text[i] == Story.Picture && st.Fmt[i].Tag is ShapeData)
                    .Select(i => (ShapeData)st.Fmt[i].Tag).ToList();
            }
        }

        /// <summary>Notes of a kind in order of their reference marks in the main text.</summary>
        internal List<NoteData> AllNotes(WdStoryType kind)
        {
            lock (this)
            {
                return Enumerable.Range(0, Main.Length).Where(i => Main.Text[i] == Story.NoteMark && Main.Fmt[i].Tag is NoteData n && n.Story.Type == kind)
                    .Select(i => (NoteData)Main.Fmt[i].Tag).ToList();
            }
        }

        /// <summary>Notes whose reference mark (for a main-text range) or text (for a range in the notes) the range touches.</summary>
        internal List<NoteData> NotesIn(WdStoryType kind, Story st, int s, int e)
        {
            if (st == Main) return AllNotes(kind).Where(n => { int p = Main.Find(n); return p >= s && p < e; }).ToList();
            return st.Type == kind ? AllNotes(kind).Where(n => st.Touches(n.S, Math.Max(n.E, n.S + 1), s, e)).ToList() : new List<NoteData>();
        }

        /// <summary>The main-text position of a story position: itself, or the reference mark of the note that holds it.</summary>
        internal int MainPosition(Story st, int pos)
        {
            if (st == Main) return pos;
            var note = AllNotes(st.Type).FirstOrDefault(n => n.S - 1 <= pos && pos <= n.E);
            return note == null ? 0 : Math.Max(0, Main.Find(note));
        }

        internal FieldClass InsertField(Story st, int s, int e, string code, string result, bool withResult)
        {
            string text = Story.FieldBegin + code + (withResult ? Story.FieldSeparator + result : string.Empty) + Story.FieldEnd;
            st.Replace(s, e, text);
            return new FieldClass(st, s, s + text.Length);
        }

        /// <summary>The result Word computes for a field of the kinds it fills in on insertion.</summary>
        internal string ComputedResult(WdFieldType type, List<string> args, int position)
        {
            var bookmark = args.Count > 0 ? BookmarkList.FirstOrDefault(b => string.Equals(b.Name, args[0], StringComparison.OrdinalIgnoreCase)) : null;
            switch (type)
            {
                case WdFieldType.wdFieldPage: return GetLayout().PageOf(position).ToString();
                case WdFieldType.wdFieldPageRef: return bookmark == null ? "Error! Bookmark not defined." : GetLayout().PageOf(MainPosition(bookmark.Story, bookmark.S)).ToString();
                case WdFieldType.wdFieldRef: return bookmark == null ? "Error! Reference source not found." : bookmark.Story.GetText(bookmark.S, bookmark.E, false, false);
                case WdFieldType.wdFieldHyperlink: return args.Count > 0 ? args[0] : string.Empty;
                default: return string.Empty;
            }
        }
    }

    internal sealed class ShapeData
    {
        public string FileName, AlternativeText = string.Empty, Title = string.Empty;
        public bool Linked;
        public float Width = 12, Height = 12;
    }

    /// <summary>A note's text in its notes story; the reference mark in the main text carries it.</summary>
    internal sealed class NoteData : Spanned
    {
        internal NoteData(Story notes, int start, int end) : base(notes, start, end, true) { }
    }

    /// <summary>Settings Word keeps for a field outside its code (the tab leader of a table of authorities).</summary>
    internal sealed class FieldSettings
    {
        public WdTabLeader Leader = WdTabLeader.wdTabLeaderDots;
    }

    internal sealed class BookmarkClass : Spanned, Bookmark
    {
        private readonly DocumentClass doc;

        internal BookmarkClass(DocumentClass doc, string name, Story story, int start, int end) : base(story, start, end)
        {
            this.doc = doc;
            Name = name;
        }

        public string Name { get; }
        public Range Range => new RangeClass(Story, S, E);
        public int Start { get => S; set => S = Math.Min(value, E); }
        public int End { get => E; set => E = Math.Max(value, S); }
        public bool Empty => S == E;
        public WdStoryType StoryType => Story.Type;
        public void Select() => Range.Select();
        public void Delete() => doc.BookmarkList.Remove(this);
    }

    internal sealed class BookmarksClass : ListItems<BookmarkClass>, Bookmarks
    {
        private static readonly Regex ValidName = new Regex(@"^[\p{L}_][\p{L}\p{N}_]{0,39}$");
        private readonly DocumentClass doc;

        internal BookmarksClass(DocumentClass doc, IEnumerable<BookmarkClass> items) : base(items) { this.doc = doc; }

        protected override string NameOf(BookmarkClass item) => item.Name;
        public bool ShowHidden { get => doc.ShowHiddenBookmarks; set => doc.ShowHiddenBookmarks = value; }
        public Bookmark this[object Index] => (Bookmark)At(Index);
        public bool Exists(string Name) => doc.BookmarkList.Any(b => string.Equals(b.Name, Name, StringComparison.OrdinalIgnoreCase));

        public Bookmark Add(string Name, ref object Range)
        {
            if (Name == null || !ValidName.IsMatch(Name)) throw Error("Bad bookmark name.", unchecked((int)0x800A11FD));
            var r = Range as RangeClass ?? doc.WindowObj?.SelectionObj.R ?? (RangeClass)doc.Content;
            doc.BookmarkList.RemoveAll(b => string.Equals(b.Name, Name, StringComparison.OrdinalIgnoreCase));
            var bookmark = new BookmarkClass(doc, Name, r.Story, r.S, r.E);
            doc.BookmarkList.Add(bookmark);
            return bookmark;
        }
    }

    /// <summary>A field, found by its begin and end characters in the story.</summary>
    internal sealed class FieldClass : Spanned, Field
    {
        private static readonly Dictionary<string, WdFieldType> Keywords = new Dictionary<string, WdFieldType>(StringComparer.OrdinalIgnoreCase)
        {
            ["REF"] = WdFieldType.wdFieldRef, ["XE"] = WdFieldType.wdFieldIndexEntry, ["TC"] = WdFieldType.wdFieldTOCEntry,
            ["TOC"] = WdFieldType.wdFieldTOC, ["PAGE"] = WdFieldType.wdFieldPage, ["PAGEREF"] = WdFieldType.wdFieldPageRef,
            ["INCLUDEPICTURE"] = WdFieldType.wdFieldIncludePicture, ["TOA"] = WdFieldType.wdFieldTOA, ["TA"] = WdFieldType.wdFieldTOAEntry,
            ["ADVANCE"] = WdFieldType.wdFieldAdvance, ["HYPERLINK"] = WdFieldType.wdFieldHyperlink,
        };

        internal FieldClass(Story story, int start, int end) : base(story, start, end) { }

        internal static string KeywordOf(WdFieldType type) => Keywords.FirstOrDefault(k => k.Value == type).Key;

        internal FieldInfo Info => Story.Fields().FirstOrDefault(f => f.Begin == S) ?? throw Error("Object has been deleted.", unchecked((int)0x800A16AB));

        internal string CodeText => Info.Code(Story);

        public Range Code
        {
            get { var f = Info; return new RangeClass(Story, f.Begin + 1, f.Separator >= 0 ? f.Separator : f.End); }
            set => Code.Text = value.Text;
        }

        public Range Result
        {
            get { var f = Info; return new RangeClass(Story, f.Separator >= 0 ? f.Separator + 1 : f.End, f.End); }
            set => Result.Text = value.Text;
        }

        /// <summary>The words of the code: the keyword, then each argument or switch (quotes removed).</summary>
        internal List<string> Tokens()
        {
            return Regex.Matches(CodeText, @"""((?:[^""\\]|\\.)*)""|(\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value.Replace("\\\\", "\\").Replace("\\\"", "\"") : m.Groups[2].Value).ToList();
        }

        internal List<string> Arguments() => Tokens().Skip(1).ToList();

        /// <summary>The value after a switch such as \l, or null.</summary>
        internal string Switch(string name)
        {
            var tokens = Tokens();
            int i = tokens.FindIndex(t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase));
            return i < 0 ? null : i + 1 < tokens.Count && !tokens[i + 1].StartsWith("\\") ? tokens[i + 1] : string.Empty;
        }

        public WdFieldType Type
        {
            get
            {
                var tokens = Tokens();
                return tokens.Count > 0 && Keywords.TryGetValue(tokens[0], out var type) ? type : WdFieldType.wdFieldEmpty;
            }
        }

        public int Index => Story.Fields().FindIndex(f => f.Begin == S) + 1;
        public void Select() => new RangeClass(Story, S, E).Select();
        public void Delete() => Story.Replace(S, E, string.Empty);
    }

    internal sealed class FieldsClass : ListItems<FieldClass>, Fields
    {
        private readonly Story story;

        internal FieldsClass(Story story, IEnumerable<FieldClass> items) : base(items) { this.story = story; }

        public Field this[int Index] => (Field)Get(Index);

        public Field Add(Range Range, ref object Type, ref object Text, ref object PreserveFormatting)
        {
            var r = (RangeClass)Range;
            var type = Given(Type) ? (WdFieldType)Convert.ToInt32(Type) : WdFieldType.wdFieldEmpty;
            string text = Given(Text) ? Convert.ToString(Text) : string.Empty;
            // PreserveFormatting is ignored here. In Word, true keeps the formatting applied to
            // the field when the field is updated, by adding a \* MERGEFORMAT switch.
            string code = " " + (type == WdFieldType.wdFieldEmpty ? text : (FieldClass.KeywordOf(type) + " " + text).Trim()) + " ";
            var doc = r.Story.Doc;
            bool noResult = type == WdFieldType.wdFieldTOAEntry || type == WdFieldType.wdFieldIndexEntry || type == WdFieldType.wdFieldTOCEntry;
            using (doc.Operation())
            {
                var fld = doc.InsertField(r.Story, r.S, r.E, code, string.Empty, !noResult);
                if (fld.Type == WdFieldType.wdFieldTOA) new TableOfAuthoritiesClass(doc, fld).Update();
                else if (!noResult) fld.Result.Text = doc.ComputedResult(fld.Type, fld.Arguments(), fld.S);
                return fld;
            }
        }
    }

    internal sealed class HyperlinkClass : WordObject, Hyperlink
    {
        internal readonly FieldClass Field;

        internal HyperlinkClass(FieldClass fld) { Field = fld; }

        private static string Quote(string value) => "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        internal static string CodeFor(string address, string subAddress, string screenTip, string target)
        {
            var sb = new StringBuilder(" HYPERLINK ");
            if (!string.IsNullOrEmpty(address)) sb.Append(Quote(address)).Append(' ');
            if (!string.IsNullOrEmpty(subAddress)) sb.Append("\\l ").Append(Quote(subAddress)).Append(' ');
            if (!string.IsNullOrEmpty(screenTip)) sb.Append("\\o ").Append(Quote(screenTip)).Append(' ');
            if (!string.IsNullOrEmpty(target)) sb.Append("\\t ").Append(Quote(target)).Append(' ');
            return sb.ToString();
        }

        private void Rewrite(string address, string subAddress, string screenTip, string target) => Field.Code.Text = CodeFor(address, subAddress, screenTip, target);

        public string Name => Address;
        public Range Range => new RangeClass(Field.Story, Field.S, Field.E);

        public string Address
        {
            get { var args = Field.Arguments(); return args.Count > 0 && !args[0].StartsWith("\\") ? args[0] : string.Empty; }
            set => Rewrite(value, SubAddress, ScreenTip, Target);
        }

        private string SubAddress => Field.Switch("\\l") ?? string.Empty;
        public string ScreenTip { get => Field.Switch("\\o") ?? string.Empty; set => Rewrite(Address, SubAddress, value, Target); }
        public string Target { get => Field.Switch("\\t") ?? string.Empty; set => Rewrite(Address, SubAddress, ScreenTip, value); }
        public WdHyperlinkType Type => Field.Result.Text.IndexOf(Story.Picture) >= 0 ? WdHyperlinkType.wdHyperlinkInlineShape : WdHyperlinkType.wdHyperlinkRange;

        /// <summary>Removes the field around the displayed text; the text stays.</summary>
        public void Delete()
        {
            var f = Field.Info;
            using (Field.Story.Doc.Operation())
            {
                Field.Story.Replace(f.End, f.End + 1, string.Empty);
                Field.Story.Replace(f.Begin, f.Separator >= 0 ? f.Separator + 1 : f.End, string.Empty);
            }
        }
    }

    internal sealed class HyperlinksClass : ListItems<FieldClass>, Hyperlinks
    {
        private readonly Story story;

        internal HyperlinksClass(Story story, IEnumerable<FieldClass> items) : base(items) { this.story = story; }

        protected override object Make(int index) => new HyperlinkClass(List[index - 1]);
        protected override string NameOf(FieldClass item) => new HyperlinkClass(item).Name;
        public Hyperlink this[object Index] => (Hyperlink)At(Index);

        public Hyperlink Add(object Anchor, ref object Address, ref object SubAddress, ref object ScreenTip, ref object TextToDisplay, ref object Target)
        {
            var anchor = Anchor is InlineShapeClass shape ? (RangeClass)shape.Range : Anchor as RangeClass ?? throw Error("Type mismatch.", unchecked((int)0x800A000D));
            using (anchor.Story.Doc.Operation())
            {
                return AddTo(anchor, Anchor is InlineShapeClass, Address, SubAddress, ScreenTip, TextToDisplay, Target);
            }
        }

        private Hyperlink AddTo(RangeClass anchor, bool shape, object Address, object SubAddress, object ScreenTip, object TextToDisplay, object Target)
        {
            string Text(object value) => value is Bookmark b ? b.Name : Given(value) ? Convert.ToString(value) : string.Empty;
            string address = Text(Address), display = Text(TextToDisplay);
            if (display.Length > 0 && !shape) anchor.Text = display;
            else if (anchor.S == anchor.E) anchor.Text = address.Length > 0 ? address : Text(SubAddress);
            var st = anchor.Story;
            int s = anchor.S, e = anchor.E;
            string code = Story.FieldBegin + CodeForArgs(address, Text(SubAddress), Text(ScreenTip), Text(Target)) + Story.FieldSeparator;
            st.Replace(e, e, Story.FieldEnd.ToString());
            st.Replace(s, s, code);
            var fld = new FieldClass(st, s, e + code.Length + 1);
            // Word's Hyperlink character style: blue, single underline.
            var result = (RangeClass)fld.Result;
            result.Font.Color = WdColor.wdColorBlue;
            result.Font.Underline = WdUnderline.wdUnderlineSingle;
            return new HyperlinkClass(fld);
        }

        private static string CodeForArgs(string address, string subAddress, string screenTip, string target) => HyperlinkClass.CodeFor(address, subAddress, screenTip, target);
    }

    internal sealed class NoteClass : WordObject, Footnote, Endnote
    {
        private readonly DocumentClass doc;
        private readonly NoteData data;

        internal NoteClass(DocumentClass doc, NoteData data)
        {
            this.doc = doc;
            this.data = data;
        }

        public Range Range => new RangeClass(data.Story, data.S, data.E);

        public Range Reference
        {
            get
            {
                int p = doc.Main.Find(data);
                return p < 0 ? throw Error("Object has been deleted.", unchecked((int)0x800A16AB)) : new RangeClass(doc.Main, p, p + 1);
            }
        }

        public int Index => doc.AllNotes(data.Story.Type).IndexOf(data) + 1;

        public void Delete()
        {
            int p = doc.Main.Find(data);
            data.Story.Replace(Math.Max(0, data.S - 1), Math.Min(data.Story.Length, data.E + 1), string.Empty);
            if (p >= 0) doc.Main.Replace(p, p + 1, string.Empty);
        }
    }

    internal sealed class NotesClass : ListItems<NoteData>, Footnotes, Endnotes
    {
        private readonly DocumentClass doc;
        private readonly WdStoryType kind;

        internal NotesClass(DocumentClass doc, WdStoryType kind, IEnumerable<NoteData> items) : base(items)
        {
            this.doc = doc;
            this.kind = kind;
        }

        protected override object Make(int index) => new NoteClass(doc, List[index - 1]);
        Footnote Footnotes.this[int Index] => (Footnote)Get(Index);
        Endnote Endnotes.this[int Index] => (Endnote)Get(Index);
        /// <summary>
        /// The Reference argument is ignored, so every note gets the automatic mark. Word uses
        /// Reference as a custom reference mark.
        /// </summary>
        Footnote Footnotes.Add(Range Range, ref object Reference, ref object Text) => AddNote(Range, Text);
        Endnote Endnotes.Add(Range Range, ref object Reference, ref object Text) => AddNote(Range, Text);

        /// <summary>Puts a reference mark at the end of Range and the note's text, in mark order, in the notes story.</summary>
        private NoteClass AddNote(Range range, object text)
        {
            using (doc.Operation()) return AddNoteTo((RangeClass)range, text);
        }

        private NoteClass AddNoteTo(RangeClass r, object text)
        {
            if (r.Story != doc.Main) throw Error("This method or property is not available because the object refers to a footnote or endnote.", unchecked((int)0x800A11FD));
            var notes = doc.Notes(kind);
            string body = Given(text) ? Convert.ToString(text) : string.Empty;
            int mark = r.E;
            var existing = doc.AllNotes(kind);
            var next = existing.FirstOrDefault(n => doc.Main.Find(n) >= mark);
            int at = next != null ? next.S - 1 : notes.Length;
            notes.Replace(at, at, Story.NoteMark + body + "\r");
            var data = new NoteData(notes, at + 1, at + 1 + body.Length);
            doc.Main.Replace(mark, mark, Story.NoteMark.ToString());
            lock (doc)
            {
                var f = doc.Main.Fmt[mark].Clone();
                f.Tag = data;
                doc.Main.Fmt[mark] = f;
            }
            return new NoteClass(doc, data);
        }
    }

    internal sealed class ContentControlClass : Spanned, ContentControl
    {
        private static int lastId = 1000;
        private readonly DocumentClass doc;

        internal ContentControlClass(DocumentClass doc, Story story, int start, int end, WdContentControlType type) : base(story, start, end, true)
        {
            this.doc = doc;
            Type = type;
            ID = System.Threading.Interlocked.Increment(ref lastId).ToString();
            var paras = story.ParagraphSpans(start, end);
            Level = paras.Count > 0 && paras[0][0] == start && paras[paras.Count - 1][1] == end ? WdContentControlLevel.wdContentControlLevelParagraph : WdContentControlLevel.wdContentControlLevelInline;
        }

        public string ID { get; }
        public string Tag { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public Range Range => new RangeClass(Story, S, E);
        public WdContentControlType Type { get; set; }
        public WdContentControlLevel Level { get; }
        public ContentControl ParentContentControl => doc.ControlList.Where(c => c != this && c.Story == Story && c.S <= S && E <= c.E).OrderBy(c => c.E - c.S).FirstOrDefault();

        public void Delete(bool DeleteContents = false)
        {
            doc.ControlList.Remove(this);
            if (DeleteContents) Story.Replace(S, E, string.Empty);
        }
    }

    internal sealed class ContentControlsClass : ListItems<ContentControlClass>, ContentControls
    {
        private readonly DocumentClass doc;

        internal ContentControlsClass(DocumentClass doc, IEnumerable<ContentControlClass> items) : base(items) { this.doc = doc; }

        protected override string NameOf(ContentControlClass item) => item.ID;
        public ContentControl this[object Index] => (ContentControl)At(Index);

        public ContentControl Add(WdContentControlType Type, ref object Range)
        {
            var r = Range as RangeClass ?? doc.WindowObj?.SelectionObj.R ?? (RangeClass)doc.Content;
            var control = new ContentControlClass(doc, r.Story, r.S, r.E, Type);
            doc.ControlList.Add(control);
            return control;
        }
    }

    internal sealed class LinkFormatClass : WordObject, LinkFormat
    {
        private readonly ShapeData data;

        internal LinkFormatClass(ShapeData data) { this.data = data; }

        public string SourceName => System.IO.Path.GetFileName(data.FileName);
        public string SourcePath => System.IO.Path.GetDirectoryName(data.FileName);
    }

    internal sealed class InlineShapeClass : WordObject, InlineShape
    {
        private readonly Story story;
        private readonly ShapeData data;

        internal InlineShapeClass(Story story, ShapeData data)
        {
            this.story = story;
            this.data = data;
        }

        private int Position => story.Find(data) is int p && p >= 0 ? p : throw Error("Object has been deleted.", unchecked((int)0x800A16AB));

        public Range Range => new RangeClass(story, Position, Position + 1);

        public Hyperlink Hyperlink
        {
            get
            {
                int p = Position;
                var fld = story.Doc.FieldsIn(story, p, p + 1).LastOrDefault(f => f.Type == WdFieldType.wdFieldHyperlink && f.Info.Separator < p);
                return fld == null ? null : new HyperlinkClass(fld);
            }
        }

        public LinkFormat LinkFormat => data.Linked ? new LinkFormatClass(data) : null;
        public string AlternativeText { get => data.AlternativeText; set => data.AlternativeText = value ?? string.Empty; }
        public string Title { get => data.Title; set => data.Title = value ?? string.Empty; }
        public float Width { get => data.Width; set => data.Width = value; }
        public float Height { get => data.Height; set => data.Height = value; }
        public void Select() => Range.Select();
        public void Delete() { int p = Position; story.Replace(p, p + 1, string.Empty); }
    }

    internal sealed class InlineShapesClass : ListItems<ShapeData>, InlineShapes
    {
        private readonly Story story;

        internal InlineShapesClass(Story story, IEnumerable<ShapeData> items) : base(items) { this.story = story; }

        protected override object Make(int index) => new InlineShapeClass(story, List[index - 1]);
        public InlineShape this[int Index] => (InlineShape)Get(Index);

        /// <summary>Puts the picture at Range (replacing its text), or at the start of the story.</summary>
        public InlineShape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
        {
            var r = Range as RangeClass;
            var st = r?.Story ?? story;
            int s = r?.S ?? 0;
            // The picture file is never opened, so a missing or unreadable file raises no error,
            // and the size stays at the default of 12 by 12. SaveWithDocument is ignored too. Word
            // reads the picture, fails on a file it cannot open and sizes the shape from the
            // image.
            var data = new ShapeData { FileName = FileName, Linked = Given(LinkToFile) && Convert.ToBoolean(LinkToFile) };
            using (st.Doc.Operation())
            {
                st.Replace(s, r?.E ?? s, Story.Picture.ToString());
                st.Doc.UndoStack.Push(new Edit { Group = st.Doc.UndoGroup(), Story = st, Start = s, NewLength = 1, OldFmt = new List<CharFmt> { st.Fmt[s] } });
            lock (st.Doc)
            {
                var f = st.Fmt[s].Clone();
                f.Tag = data;
                st.Fmt[s] = f;
            }
            }
            return new InlineShapeClass(st, data);
        }
    }

    internal sealed class TableOfContentsClass : WordObject, TableOfContents
    {
        private readonly FieldClass fld;

        internal TableOfContentsClass(FieldClass fld) { this.fld = fld; }

        public Range Range => fld.Result;
        public void Delete() => fld.Delete();
    }

    internal sealed class TablesOfContentsClass : ListItems<FieldClass>, TablesOfContents
    {
        internal TablesOfContentsClass(IEnumerable<FieldClass> items) : base(items) { }

        protected override object Make(int index) => new TableOfContentsClass(List[index - 1]);
        public TableOfContents this[int Index] => (TableOfContents)Get(Index);
    }

    /// <summary>A TOA field: its result lists the TA entries of its category with the pages they are on.</summary>
    internal sealed class TableOfAuthoritiesClass : WordObject, TableOfAuthorities
    {
        private readonly DocumentClass doc;
        private readonly FieldClass fld;

        internal TableOfAuthoritiesClass(DocumentClass doc, FieldClass fld)
        {
            this.doc = doc;
            this.fld = fld;
        }

        public Range Range => fld.Result;

        public int Category
        {
            get => int.TryParse(fld.Switch("\\c"), out int c) ? c : 0;
            set => Rewrite(value, Passim, IncludeCategoryHeader);
        }

        public bool Passim { get => fld.Switch("\\p") != null; set => Rewrite(Category, value, IncludeCategoryHeader); }
        public bool IncludeCategoryHeader { get => fld.Switch("\\h") != null; set => Rewrite(Category, Passim, value); }

        internal static string CodeFor(int category, bool passim, bool header) => " TOA " + (header ? "\\h " : string.Empty) + "\\c \"" + category + "\" " + (passim ? "\\p " : string.Empty);

        private void Rewrite(int category, bool passim, bool header) => fld.Code.Text = CodeFor(category, passim, header);

        public WdTabLeader TabLeader
        {
            get { lock (doc) return (fld.Story.Fmt[fld.S].Tag as FieldSettings)?.Leader ?? WdTabLeader.wdTabLeaderDots; }
            set
            {
                lock (doc)
                {
                    var f = fld.Story.Fmt[fld.S].Clone();
                    f.Tag = new FieldSettings { Leader = value };
                    fld.Story.Fmt[fld.S] = f;
                }
            }
        }

        /// <summary>Rebuilds the table: one line per long citation, "citation TAB pages", in alphabetical order.</summary>
        public void Update()
        {
            int category = Category;
            var layout = doc.GetLayout();
            var entries = new List<Tuple<string, int>>();
            foreach (var story in new[] { doc.Main, doc.Notes(WdStoryType.wdFootnotesStory), doc.Notes(WdStoryType.wdEndnotesStory) })
            {
                foreach (var ta in doc.FieldsIn(story, 0, story.Length).Where(f => f.Type == WdFieldType.wdFieldTOAEntry))
                {
                    int.TryParse(ta.Switch("\\c"), out int c);
                    string text = ta.Switch("\\l") ?? ta.Switch("\\s");
                    if (!string.IsNullOrEmpty(text) && (category == 0 || c == category))
                    {
                        entries.Add(Tuple.Create(text, layout.PageOf(doc.MainPosition(story, ta.S))));
                    }
                }
            }
            var sb = new StringBuilder();
            if (IncludeCategoryHeader && category > 0 && category <= doc.Categories.Count) sb.Append(doc.Categories[category - 1].Name).Append('\r');
            foreach (var entry in entries.GroupBy(x => x.Item1).OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase))
            {
                var pages = entry.Select(x => x.Item2).Distinct().OrderBy(p => p).ToList();
                sb.Append(entry.Key).Append('\t').Append(Passim && pages.Count >= 5 ? "passim" : string.Join(", ", pages)).Append('\r');
            }
            if (entries.Count == 0) sb.Append("No table of authorities entries found.\r");
            fld.Result.Text = sb.ToString();
        }

        public void Delete() => fld.Delete();
    }

    internal sealed class TablesOfAuthoritiesClass : ListItems<FieldClass>, TablesOfAuthorities
    {
        private readonly DocumentClass doc;

        internal TablesOfAuthoritiesClass(DocumentClass doc, IEnumerable<FieldClass> items) : base(items) { this.doc = doc; }

        protected override object Make(int index) => new TableOfAuthoritiesClass(doc, List[index - 1]);
        public TableOfAuthorities this[int Index] => (TableOfAuthorities)Get(Index);

        public TableOfAuthorities Add(Range Range, ref object Category, ref object Bookmark, ref object Passim, ref object KeepEntryFormatting)
        {
            var r = (RangeClass)Range;
            int category = Given(Category) ? Convert.ToInt32(Category) : 1;
            using (doc.Operation())
            {
                // Bookmark and KeepEntryFormatting are ignored, so the table always gathers
                // entries from the main text and both notes stories. Word limits the table to the
                // bookmarked part when Bookmark is given.
                var fld = doc.InsertField(r.Story, r.S, r.E, TableOfAuthoritiesClass.CodeFor(category, !Given(Passim) || Convert.ToBoolean(Passim), true), string.Empty, true);
                var table = new TableOfAuthoritiesClass(doc, fld);
                table.Update();
                return table;
            }
        }

        public Field MarkCitation(Range Range, string ShortCitation, ref object LongCitation, ref object LongCitationAutoText, ref object Category)
        {
            var r = (RangeClass)Range;
            string longText = Given(LongCitation) ? Convert.ToString(LongCitation) : ShortCitation;
            int category = Given(Category) ? Convert.ToInt32(Category) : 1;
            string code = " TA \\l \"" + longText + "\" \\s \"" + ShortCitation + "\" \\c " + category + " ";
            // LongCitationAutoText is ignored. Word takes the long citation from that AutoText
            // entry when it is given.
            return doc.InsertField(r.Story, r.E, r.E, code, null, false);
        }
    }

    /// <summary>Public because callers read it late bound (dynamic), which needs an accessible type.</summary>
    public sealed class CategoryClass : WordObject, TablesOfAuthoritiesCategory
    {
        public string Name { get; set; }
        public int Index { get; set; }
    }

    internal sealed class CategoriesClass : ListItems<CategoryClass>, TablesOfAuthoritiesCategories
    {
        internal CategoriesClass(IEnumerable<CategoryClass> items) : base(items) { }

        protected override string NameOf(CategoryClass item) => item.Name;
        public TableOfAuthoritiesCategory this[object Index] => (TableOfAuthoritiesCategory)At(Index);
    }

    internal sealed class PageNumbersClass : WordObject, PageNumbers
    {
        public WdPageNumberStyle NumberStyle { get; set; }
        public bool RestartNumberingAtSection { get; set; }
        public int StartingNumber { get; set; } = 1;
    }

    internal sealed class PageSetupClass : WordObject, PageSetup
    {
        public WdSectionStart SectionStart { get; set; } = WdSectionStart.wdSectionNewPage;
    }

    internal sealed class HeaderFooterClass : WordObject, HeaderFooter
    {
        internal HeaderFooterClass(int index, PageNumbers numbers)
        {
            Index = index;
            PageNumbers = numbers;
        }

        public int Index { get; }
        public PageNumbers PageNumbers { get; }
    }

    internal sealed class HeadersFootersClass : ListItems<HeaderFooterClass>, HeadersFooters
    {
        internal HeadersFootersClass(DocumentClass doc) : base(doc.PageNumbersObj.Select((p, i) => new HeaderFooterClass(i + 1, p))) { }

        public HeaderFooter this[WdHeaderFooterIndex Index] => (HeaderFooter)Get((int)Index);
    }

    /// <summary>The document is one section (the stand-in keeps no section breaks).</summary>
    internal sealed class SectionClass : WordObject, Section
    {
        private readonly DocumentClass doc;

        internal SectionClass(DocumentClass doc) { this.doc = doc; }

        public Range Range => doc.Content;
        public int Index => 1;
        public HeadersFooters Headers => new HeadersFootersClass(doc);
        public PageSetup PageSetup { get => doc.PageSetupObj; set => doc.PageSetupObj.SectionStart = value.SectionStart; }
    }

    internal sealed class SectionsClass : ListItems<SectionClass>, Sections
    {
        internal SectionsClass(DocumentClass doc) : base(new[] { new SectionClass(doc) }) { }

        public Section First => (Section)Get(1);
        public Section Last => (Section)Get(Count);
        public Section this[int Index] => (Section)Get(Index);
    }

    internal sealed class StoryRangesClass : ListItems<RangeClass>, StoryRanges
    {
        internal StoryRangesClass(IEnumerable<RangeClass> items) : base(items) { }

        public Range this[WdStoryType Index] => List.FirstOrDefault(r => r.Story.Type == Index) ?? throw Error("The requested member of the collection does not exist.");
    }

    /// <summary>Office's DocumentProperties collection (custom properties), reached late bound.</summary>
    internal sealed class DocumentPropertiesClass : WordObject, IEnumerable
    {
        private readonly List<DocumentPropertyClass> items = new List<DocumentPropertyClass>();

        public int Count => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();

        public DocumentPropertyClass this[object Index] =>
            (Index is string name ? items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                : Convert.ToInt32(Index) is int i && i >= 1 && i <= items.Count ? items[i - 1] : null)
            ?? throw new ArgumentException("Invalid procedure call or argument", nameof(Index));

        public DocumentPropertyClass Add(string Name, bool LinkToContent, object Type, object Value)
        {
            var property = new DocumentPropertyClass { Name = Name, Type = Convert.ToInt32(Type), Value = Value };
            items.RemoveAll(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
            items.Add(property);
            return property;
        }
    }

    internal sealed class DocumentPropertyClass : WordObject
    {
        public string Name { get; set; }
        /// <summary>Office's MsoDocProperties: 1 number, 2 boolean, 3 date, 4 string, 5 float.</summary>
        public int Type { get; set; }
        public object Value { get; set; }
    }
}
