// Stand-in for Word's object model (Microsoft.Office.Interop.Word): ranges and what hangs off a range
// (font, paragraph format, text retrieval mode, characters, words, paragraphs, find), working on the
// in-memory stories of Story.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>A lazily filled, 1-based collection, as Word's collections are.</summary>
    internal abstract class Items : WordObject, IEnumerable
    {
        protected abstract int Total { get; }
        protected abstract object Make(int index);

        public int Count => Total;

        public IEnumerator GetEnumerator()
        {
            int n = Total;
            for (int i = 1; i <= n; i++) yield return Make(i);
        }

        protected object Get(int index)
        {
            if (index < 1 || index > Total) throw Error("The requested member of the collection does not exist.");
            return Make(index);
        }
    }

    /// <summary>Items built once from a list.</summary>
    internal class ListItems<T> : Items
    {
        protected readonly List<T> List;
        internal ListItems(IEnumerable<T> items) { List = items.ToList(); }
        protected override int Total => List.Count;
        protected override object Make(int index) => List[index - 1];
        protected object At(object index)
        {
            if (index is string name)
            {
                int i = List.FindIndex(x => string.Equals(NameOf(x), name, StringComparison.OrdinalIgnoreCase));
                if (i < 0) throw Error("The requested member of the collection does not exist.");
                return Make(i + 1);
            }
            return Get(Convert.ToInt32(index));
        }
        protected virtual string NameOf(T item) => null;
    }

    internal sealed class RangeClass : Spanned, Range
    {
        internal readonly TextRetrievalModeClass Mode;
        private FindClass find;

        internal RangeClass(Story story, int start, int end) : base(story, start, end)
        {
            var view = story.Doc.WindowObj?.ViewObj;
            Mode = new TextRetrievalModeClass { IncludeFieldCodes = view?.ShowFieldCodes ?? false, IncludeHiddenText = view != null && (view.ShowHiddenText || view.ShowAll) };
        }

        private DocumentClass Doc => Story.Doc;

        public string Text
        {
            get => Story.GetText(S, E, Mode.IncludeFieldCodes, Mode.IncludeHiddenText);
            set
            {
                int s = S, e = E;
                Story.TakeWholeFields(ref s, ref e);
                Story.Replace(s, e, value);
                S = s;
                E = Math.Min(s + (value ?? string.Empty).Length, Story.Length);
            }
        }

        public int Start
        {
            get => S;
            set { S = Math.Max(0, Math.Min(value, Story.Length)); if (E < S) E = S; }
        }

        public int End
        {
            get => E;
            set { E = Math.Max(0, Math.Min(value, Story.Length)); if (S > E) S = E; }
        }

        public Range Duplicate => new RangeClass(Story, S, E) { Mode = { IncludeFieldCodes = Mode.IncludeFieldCodes, IncludeHiddenText = Mode.IncludeHiddenText } };
        public Document Document => Doc;
        public WdStoryType StoryType => Story.Type;
        public int StoryLength => Story.Length;

        public TextRetrievalMode TextRetrievalMode
        {
            get => Mode;
            set { Mode.IncludeFieldCodes = value.IncludeFieldCodes; Mode.IncludeHiddenText = value.IncludeHiddenText; }
        }

        public Font Font
        {
            get => new FontClass(this);
            set => new FontClass(this).CopyFrom(value);
        }

        public int Bold { get => Font.Bold; set => Font.Bold = value; }
        public int Italic { get => Font.Italic; set => Font.Italic = value; }
        public WdUnderline Underline { get => Font.Underline; set => Font.Underline = value; }

        public ParagraphFormat ParagraphFormat
        {
            get => new ParagraphFormatClass(this);
            set
            {
                var target = new ParagraphFormatClass(this);
                target.LeftIndent = value.LeftIndent;
                target.RightIndent = value.RightIndent;
                target.LineSpacingRule = value.LineSpacingRule;
                target.LineSpacing = value.LineSpacing;
                target.SpaceAfter = value.SpaceAfter;
            }
        }

        public Characters Characters => new CharactersClass(Story, Enumerable.Range(S, Math.Max(E - S, 1)).Where(i => i < Story.Length).Select(i => new[] { i, i + 1 }));
        public Words Words => new CharactersClass(Story, Story.WordSpans(S, E));
        public Paragraphs Paragraphs => new ParagraphsClass(Story, Story.ParagraphSpans(S, E));
        public Fields Fields => new FieldsClass(Story, Doc.FieldsIn(Story, S, E));
        public Bookmarks Bookmarks => new BookmarksClass(Doc, Doc.BookmarkList.Where(b => b.Story == Story && (Doc.ShowHiddenBookmarks || !b.Name.StartsWith("_")) && Story.Touches(b.S, Math.Max(b.E, b.S + 1), S, E)).OrderBy(b => b.S));
        public Hyperlinks Hyperlinks => new HyperlinksClass(Story, Doc.FieldsIn(Story, S, E).Where(f => f.Type == WdFieldType.wdFieldHyperlink));
        public InlineShapes InlineShapes => new InlineShapesClass(Story, Doc.ShapesIn(Story, S, E));
        public ContentControls ContentControls => new ContentControlsClass(Doc, Doc.ControlList.Where(c => c.Story == Story && Story.Touches(c.S, Math.Max(c.E, c.S + 1), S, E)).OrderBy(c => c.S));
        public ContentControl ParentContentControl => Doc.ControlList.Where(c => c.Story == Story && c.S <= S && E <= c.E).OrderBy(c => c.E - c.S).FirstOrDefault();
        public Footnotes Footnotes => new NotesClass(Doc, WdStoryType.wdFootnotesStory, Doc.NotesIn(WdStoryType.wdFootnotesStory, Story, S, E));
        public Endnotes Endnotes => new NotesClass(Doc, WdStoryType.wdEndnotesStory, Doc.NotesIn(WdStoryType.wdEndnotesStory, Story, S, E));
        public Find Find => find ?? (find = new FindClass(this));

        public dynamic get_Information(WdInformation Type)
        {
            var layout = Doc.GetLayout();
            int end = Doc.MainPosition(Story, E > S ? E - 1 : E), start = Doc.MainPosition(Story, S);
            int line = layout.LineOf(start), col = start - layout.LineStarts[line];
            int lineOnPage = line - layout.PageFirstLine[layout.PageOfLine(line) - 1];
            switch (Type)
            {
                case WdInformation.wdActiveEndPageNumber:
                // The adjusted page number is the same as the plain one in this stub; in Word it
                // takes into account the starting number set for page numbering.
                case WdInformation.wdActiveEndAdjustedPageNumber:
                    return layout.PageOf(end);
                // Always section 1 in this stub, whereas Word reports the number of the section
                // that holds the range's end.
                case WdInformation.wdActiveEndSectionNumber:
                    return 1;
                case WdInformation.wdNumberOfPagesInDocument:
                    return layout.PageCount;
                case WdInformation.wdFirstCharacterLineNumber:
                    return lineOnPage + 1;
                case WdInformation.wdFirstCharacterColumnNumber:
                    return col + 1;
                case WdInformation.wdHorizontalPositionRelativeToPage:
                    return 72f + col * 6f;
                case WdInformation.wdVerticalPositionRelativeToPage:
                    return 72f + lineOnPage * 12f;
                // Always false in this stub, which keeps no tables; Word returns true for a range
                // inside a table.
                case WdInformation.wdWithInTable:
                    return false;
                case WdInformation.wdZoomPercentage:
                    return Doc.WindowObj?.ViewObj.ZoomObj.Percentage ?? 100;
                case WdInformation.wdInFootnote:
                    return Story.Type == WdStoryType.wdFootnotesStory;
                case WdInformation.wdInEndnote:
                    return Story.Type == WdStoryType.wdEndnotesStory;
                // Every other information kind throws here, though Word answers many more of them.
                default:
                    throw Error("Value out of range", unchecked((int)0x800A16AD));
            }
        }

        public void SetRange(int Start, int End)
        {
            S = Math.Max(0, Math.Min(Start, Story.Length));
            E = Math.Max(S, Math.Min(End, Story.Length));
        }

        public void Collapse(ref object Direction)
        {
            if (Given(Direction) && Convert.ToInt32(Direction) == (int)WdCollapseDirection.wdCollapseEnd) S = E;
            else E = S;
        }

        private WdUnits UnitOf(object unit, WdUnits otherwise) => Given(unit) ? (WdUnits)Convert.ToInt32(unit) : otherwise;
        private static int CountOf(object count) => Given(count) ? Convert.ToInt32(count) : 1;

        /// <summary>Spans of the given unit around [s, e).</summary>
        private List<int[]> Units(WdUnits unit, int s, int e)
        {
            switch (unit)
            {
                case WdUnits.wdWord: return Story.WordSpans(s, e);
                case WdUnits.wdParagraph: return Story.ParagraphSpans(s, e);
                case WdUnits.wdStory: return new List<int[]> { new[] { 0, Story.Length } };
                // Any unit not listed, such as sentences or lines, falls back to single characters
                // in this stub, whereas Word measures it in that unit.
                default: return Enumerable.Range(s, Math.Max(e - s, 1)).Where(i => i < Story.Length).Select(i => new[] { i, i + 1 }).ToList();
            }
        }

        /// <summary>Position count units after (or, when negative, before) pos.</summary>
        private int Step(WdUnits unit, int pos, int count)
        {
            if (unit == WdUnits.wdCharacter) return Math.Max(0, Math.Min(Story.Length, pos + count));
            var bounds = Units(unit, 0, Story.Length).Select(u => u[0]).Concat(new[] { Story.Length }).Distinct().ToList();
            var after = count > 0 ? bounds.Where(b => b > pos).ToList() : bounds.Where(b => b < pos).Reverse().ToList();
            int n = Math.Abs(count);
            return after.Count == 0 ? pos : after[Math.Min(n, after.Count) - 1];
        }

        public int Expand(ref object Unit)
        {
            int before = E - S;
            var units = Units(UnitOf(Unit, WdUnits.wdWord), S, E);
            if (units.Count > 0)
            {
                S = Math.Min(S, units[0][0]);
                E = Math.Max(E, units[units.Count - 1][1]);
            }
            return E - S - before;
        }

        public int MoveEnd(ref object Unit, ref object Count)
        {
            int old = E;
            E = Step(UnitOf(Unit, WdUnits.wdCharacter), E, Given(Count) ? Convert.ToInt32(Count) : 1);
            if (S > E) S = E;
            return E - old;
        }

        public Range Next(ref object Unit, ref object Count)
        {
            var unit = UnitOf(Unit, WdUnits.wdCharacter);
            var units = Units(unit, E, Story.Length).Where(u => u[0] >= E).ToList();
            int n = CountOf(Count);
            return n >= 1 && n <= units.Count ? new RangeClass(Story, units[n - 1][0], units[n - 1][1]) : null;
        }

        public Range Previous(ref object Unit, ref object Count)
        {
            var unit = UnitOf(Unit, WdUnits.wdCharacter);
            var units = S == 0 ? new List<int[]>() : Units(unit, 0, S).Where(u => u[1] <= S).ToList();
            int n = CountOf(Count);
            return n >= 1 && n <= units.Count ? new RangeClass(Story, units[units.Count - n][0], units[units.Count - n][1]) : null;
        }

        public int Delete(ref object Unit, ref object Count)
        {
            if (E > S)
            {
                int s = S, e = E;
                Story.TakeWholeFields(ref s, ref e);
                Story.Replace(s, e, string.Empty);
                return 1;
            }
            int count = CountOf(Count);
            int other = Step(UnitOf(Unit, WdUnits.wdCharacter), S, count);
            if (Story.Type == WdStoryType.wdMainTextStory) other = Math.Min(other, Story.Length - 1);
            int from = Math.Min(S, other), to = Math.Max(S, other);
            Story.Replace(from, to, string.Empty);
            return to - from;
        }

        public void InsertBefore(string Text)
        {
            int s = S;
            Story.Replace(S, S, Text);
            S = s;
        }

        public void InsertAfter(string Text)
        {
            int s = S, e = E;
            Story.Replace(E, E, Text);
            S = s;
            E = e + (Text ?? string.Empty).Length;
        }

        public void Select() => Doc.WindowObj?.SelectionObj.SetTo(Story, S, E);

        public bool InRange(Range Range) => Range is RangeClass r && r.Story == Story && S >= r.S && E <= r.E;
        public bool IsEqual(Range Range) => Range is RangeClass r && r.Story == Story && S == r.S && E == r.E;

        /// <summary>Moves the paragraphs of the range above the paragraph before them (or below the one after).</summary>
        public void Relocate(int Direction)
        {
            var paras = Story.ParagraphSpans(S, E);
            if (paras.Count == 0) return;
            int ps = paras[0][0], pe = paras[paras.Count - 1][1], offset = S - ps, length = E - S;
            var others = Direction == (int)WdRelocate.wdRelocateUp ? Story.ParagraphSpans(ps - 1, ps - 1) : Story.ParagraphSpans(pe, pe);
            var other = others.FirstOrDefault(p => Direction == (int)WdRelocate.wdRelocateUp ? p[1] == ps : p[0] == pe);
            if (other == null) return;
            int from = Math.Min(ps, other[0]), to = Math.Max(pe, other[1]);
            var block = Piece(ps, pe);
            var neighbour = Piece(other[0], other[1]);
            var moved = Direction == (int)WdRelocate.wdRelocateUp ? block.Concat(neighbour).ToList() : neighbour.Concat(block).ToList();
            Story.Replace(from, to, new string(moved.Select(m => m.Item1).ToArray()), moved.Select(m => m.Item2).ToList());
            S = (Direction == (int)WdRelocate.wdRelocateUp ? from : from + neighbour.Count) + offset;
            E = S + length;
        }

        private List<Tuple<char, CharFmt>> Piece(int s, int e)
        {
            lock (Doc) return Enumerable.Range(s, e - s).Select(i => Tuple.Create(Story.Text[i], Story.Fmt[i])).ToList();
        }
    }

    internal sealed class TextRetrievalModeClass : WordObject, TextRetrievalMode
    {
        public bool IncludeFieldCodes { get; set; }
        public bool IncludeHiddenText { get; set; }
    }

    internal sealed class FontClass : WordObject, Font
    {
        private const int Undefined = 9999999;
        private readonly Spanned range;
        /// <summary>The values of a font that belongs to no range (Find's formatting); 9999999 means not set.</summary>
        internal readonly CharFmt Own;

        internal FontClass(Spanned range)
        {
            this.range = range;
            if (range == null)
            {
                Own = Blank();
            }
        }

        internal static CharFmt Blank() => new CharFmt
        {
            Name = string.Empty, Size = Undefined, Bold = Undefined, Italic = Undefined, SmallCaps = Undefined, Hidden = Undefined,
            Underline = (WdUnderline)Undefined, Color = (WdColor)Undefined,
        };

        private IEnumerable<CharFmt> Chars()
        {
            if (range == null)
            {
                yield return Own;
                yield break;
            }
            var st = range.Story;
            lock (st.Doc)
            {
                if (range.E > range.S)
                {
                    // Like Word, a range's font is that of its displayed text (a field's result, not its code).
                    var shown = st.Shown(range.S, range.E, (range as RangeClass)?.Mode.IncludeFieldCodes ?? true);
                    bool any = shown.Any(x => x);
                    for (int i = range.S; i < range.E; i++)
                    {
                        if (!any || shown[i - range.S]) yield return st.Fmt[i];
                    }
                }
                else if (st.Length > 0)
                {
                    yield return st.Fmt[range.S > 0 ? range.S - 1 : 0];
                }
            }
        }

        private T Get<T>(Func<CharFmt, T> read, T mixed)
        {
            bool first = true;
            T value = default(T);
            foreach (var c in Chars())
            {
                var v = read(c);
                if (first) { value = v; first = false; }
                else if (!Equals(v, value)) return mixed;
            }
            return value;
        }

        private int Flag(Func<CharFmt, int> read) => range == null ? read(Own) : Get(c => read(c) != 0 ? -1 : 0, Undefined);

        private void Set(Action<CharFmt> write)
        {
            if (range == null)
            {
                write(Own);
                return;
            }
            var st = range.Story;
            lock (st.Doc)
            {
                st.Doc.UndoStack.Push(new Edit { Group = st.Doc.UndoGroup(), Story = st, Start = range.S, NewLength = range.E - range.S, OldFmt = st.Fmt.GetRange(range.S, range.E - range.S) });
                for (int i = range.S; i < range.E; i++)
                {
                    var c = st.Fmt[i].Clone();
                    write(c);
                    st.Fmt[i] = c;
                }
                st.Doc.Saved = false;
            }
        }

        private static int Toggle(int value, int old) => value == (int)WdConstants.wdToggle ? (old != 0 ? 0 : -1) : value;

        public string Name { get => Get(c => c.Name, string.Empty); set => Set(c => c.Name = value); }
        public float Size { get => Get(c => c.Size, Undefined); set => Set(c => c.Size = value); }
        public int Bold { get => Flag(c => c.Bold); set => Set(c => c.Bold = Toggle(value, c.Bold)); }
        public int Italic { get => Flag(c => c.Italic); set => Set(c => c.Italic = Toggle(value, c.Italic)); }
        public int SmallCaps { get => Flag(c => c.SmallCaps); set => Set(c => c.SmallCaps = Toggle(value, c.SmallCaps)); }
        public int Hidden { get => Flag(c => c.Hidden); set => Set(c => c.Hidden = Toggle(value, c.Hidden)); }
        public WdUnderline Underline { get => Get(c => c.Underline, (WdUnderline)Undefined); set => Set(c => c.Underline = value); }
        public WdColor Color { get => Get(c => c.Color, (WdColor)Undefined); set => Set(c => c.Color = value); }

        /// <summary>Applies the set values of another font.</summary>
        internal void CopyFrom(Font other)
        {
            if (!string.IsNullOrEmpty(other.Name)) Name = other.Name;
            if (other.Size != Undefined) Size = other.Size;
            if (other.Bold != Undefined) Bold = other.Bold;
            if (other.Italic != Undefined) Italic = other.Italic;
            if (other.SmallCaps != Undefined) SmallCaps = other.SmallCaps;
            if (other.Hidden != Undefined) Hidden = other.Hidden;
            if ((int)other.Underline != Undefined) Underline = other.Underline;
            if ((int)other.Color != Undefined) Color = other.Color;
        }

        /// <summary>Whether a character has every formatting value set on this (Find's) font.</summary>
        internal bool Matches(CharFmt c)
        {
            return (Own.Name.Length == 0 || Own.Name == c.Name)
                && (Own.Size == Undefined || Own.Size == c.Size)
                && (Own.Bold == Undefined || (Own.Bold != 0) == (c.Bold != 0))
                && (Own.Italic == Undefined || (Own.Italic != 0) == (c.Italic != 0))
                && (Own.SmallCaps == Undefined || (Own.SmallCaps != 0) == (c.SmallCaps != 0))
                && (Own.Hidden == Undefined || (Own.Hidden != 0) == (c.Hidden != 0))
                && ((int)Own.Underline == Undefined || Own.Underline == c.Underline)
                && ((int)Own.Color == Undefined || Own.Color == c.Color);
        }

        internal bool AnySet => !Matches(new CharFmt { Name = "\0", Size = -1, Bold = 0, Italic = 0, SmallCaps = 0, Hidden = 0, Underline = (WdUnderline)(-1), Color = (WdColor)(-1) })
            || !Matches(new CharFmt { Name = "\0", Size = -1, Bold = -1, Italic = -1, SmallCaps = -1, Hidden = -1, Underline = (WdUnderline)(-1), Color = (WdColor)(-1) });
    }

    /// <summary>Paragraph properties of the paragraphs a range touches (kept on their paragraph marks).</summary>
    internal sealed class ParagraphFormatClass : WordObject, ParagraphFormat
    {
        private readonly Spanned range;

        internal ParagraphFormatClass(Spanned range) { this.range = range; }

        private IEnumerable<int> Marks() => range.Story.ParagraphSpans(range.S, range.E).Select(p => p[1] - 1);

        private T Get<T>(Func<CharFmt, T> read, T mixed)
        {
            var values = Marks().Select(i => read(range.Story.Fmt[i])).Distinct().ToList();
            return values.Count == 1 ? values[0] : mixed;
        }

        private void Set(Action<CharFmt> write)
        {
            lock (range.Story.Doc)
            {
                foreach (int i in Marks())
                {
                    var c = range.Story.Fmt[i].Clone();
                    write(c);
                    range.Story.Fmt[i] = c;
                }
                range.Story.Doc.Saved = false;
            }
        }

        public float LeftIndent { get => Get(c => c.LeftIndent, 9999999f); set => Set(c => c.LeftIndent = value); }
        public float RightIndent { get => Get(c => c.RightIndent, 9999999f); set => Set(c => c.RightIndent = value); }
        public WdLineSpacing LineSpacingRule { get => Get(c => c.LineSpacingRule, (WdLineSpacing)9999999); set => Set(c => c.LineSpacingRule = value); }
        public float LineSpacing { get => Get(c => c.LineSpacing, 9999999f); set => Set(c => c.LineSpacing = value); }
        public float SpaceAfter { get => Get(c => c.SpaceAfter, 9999999f); set => Set(c => c.SpaceAfter = value); }
    }

    /// <summary>Characters or words of a range: each item a range.</summary>
    internal sealed class CharactersClass : ListItems<int[]>, Characters, Words
    {
        private readonly Story story;

        internal CharactersClass(Story story, IEnumerable<int[]> spans) : base(spans) { this.story = story; }

        protected override object Make(int index) => new RangeClass(story, List[index - 1][0], List[index - 1][1]);
        public Range First => (Range)Get(1);
        public Range Last => (Range)Get(Count);
        public Range this[int Index] => (Range)Get(Index);
    }

    internal sealed class ParagraphsClass : ListItems<int[]>, Paragraphs
    {
        private readonly Story story;

        internal ParagraphsClass(Story story, IEnumerable<int[]> spans) : base(spans) { this.story = story; }

        protected override object Make(int index) => new ParagraphClass(story, List[index - 1][0], List[index - 1][1]);
        public Paragraph First => (Paragraph)Get(1);
        public Paragraph Last => (Paragraph)Get(Count);
        public Paragraph this[int Index] => (Paragraph)Get(Index);

        public Paragraph Add(ref object Range)
        {
            int at = Range is RangeClass r && r.Story == story ? r.S : story.Length - (story.Type == WdStoryType.wdMainTextStory ? 1 : 0);
            story.Replace(at, at, "\r");
            return new ParagraphClass(story, at, at + 1);
        }
    }

    internal sealed class ParagraphClass : Spanned, Paragraph
    {
        internal ParagraphClass(Story story, int start, int end) : base(story, start, end) { }

        public Range Range => new RangeClass(Story, S, E);
        private ParagraphFormatClass FormatOf => new ParagraphFormatClass(this);
        public ParagraphFormat Format { get => FormatOf; set => Range.ParagraphFormat = value; }
        public float LeftIndent { get => FormatOf.LeftIndent; set => FormatOf.LeftIndent = value; }
        public float RightIndent { get => FormatOf.RightIndent; set => FormatOf.RightIndent = value; }
        public WdLineSpacing LineSpacingRule { get => FormatOf.LineSpacingRule; set => FormatOf.LineSpacingRule = value; }
        public float LineSpacing { get => FormatOf.LineSpacing; set => FormatOf.LineSpacing = value; }
        public float SpaceAfter { get => FormatOf.SpaceAfter; set => FormatOf.SpaceAfter = value; }

        public Paragraph Next(ref object Count)
        {
            int n = Given(Count) ? Convert.ToInt32(Count) : 1;
            var after = Story.ParagraphSpans(E, Story.Length).Where(p => p[0] >= E).ToList();
            return n >= 1 && n <= after.Count ? new ParagraphClass(Story, after[n - 1][0], after[n - 1][1]) : null;
        }

        public Paragraph Previous(ref object Count)
        {
            int n = Given(Count) ? Convert.ToInt32(Count) : 1;
            var before = S == 0 ? new List<int[]>() : Story.ParagraphSpans(0, S).Where(p => p[1] <= S).ToList();
            return n >= 1 && n <= before.Count ? new ParagraphClass(Story, before[before.Count - n][0], before[before.Count - n][1]) : null;
        }
    }

    internal sealed class ReplacementClass : WordObject, Replacement
    {
        public string Text { get; set; } = string.Empty;
    }

    /// <summary>
    /// Word's Find on a range: searches the range (or, from a collapsed range or after a match, the rest of the
    /// story in the search direction), moves the range onto the match and can replace matches.
    /// </summary>
    internal sealed class FindClass : WordObject, Find
    {
        private readonly Spanned range;
        private int[] lastMatch;
        private FontClass font = new FontClass(null);

        internal FindClass(Spanned range) { this.range = range; }

        public string Text { get; set; } = string.Empty;
        public bool Forward { get; set; } = true;
        public WdFindWrap Wrap { get; set; } = WdFindWrap.wdFindStop;
        public bool Format { get; set; }
        public bool MatchCase { get; set; }
        public bool Found { get; private set; }
        public Font Font { get => font; set { font = new FontClass(null); font.CopyFrom(value); } }
        public Replacement Replacement { get; } = new ReplacementClass();

        public void ClearFormatting() => font = new FontClass(null);

        private static T Arg<T>(object value, T otherwise) => Given(value) ? (T)Convert.ChangeType(value, typeof(T)) : otherwise;

        /// <summary>Word's special find characters: ^p paragraph mark, ^t tab, ^~ non-breaking hyphen, ^s non-breaking space.</summary>
        private static string Pattern(string text) => (text ?? string.Empty).Replace("^p", "\r").Replace("^t", "\t").Replace("^~", "\u001E").Replace("^s", "\u00A0").Replace("^^", "^");

        /// <summary>
        /// Only FindText, MatchCase, MatchWholeWord, Forward, Wrap, Format, ReplaceWith and Replace
        /// are read. The other arguments, wildcards and sounds-like among them, are ignored here,
        /// though Word honours them. The pattern knows only ^p, ^t, ^~, ^s and ^^, not Word's other
        /// special codes such as ^l or ^?.
        /// </summary>
        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards, ref object MatchSoundsLike,
            ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format, ref object ReplaceWith, ref object Replace,
            ref object MatchKashida, ref object MatchDiacritics, ref object MatchAlefHamza, ref object MatchControl)
        {
            string pattern = Pattern(Arg(FindText, Text));
            bool matchCase = Arg(MatchCase, this.MatchCase), wholeWord = Arg(MatchWholeWord, false);
            bool forward = Arg(Forward, this.Forward), format = Arg(Format, this.Format) && font.AnySet;
            var wrap = Given(Wrap) ? (WdFindWrap)Convert.ToInt32(Wrap) : this.Wrap;
            var replace = Given(Replace) ? (WdReplace)Convert.ToInt32(Replace) : WdReplace.wdReplaceNone;
            string replaceWith = Pattern(Arg(ReplaceWith, Replacement.Text));
            var st = range.Story;
            if (pattern.Length == 0 && !format) return Found = false;

            int from, to;
            if ((lastMatch != null && lastMatch[0] == range.S && lastMatch[1] == range.E) || range.S == range.E)
            {
                from = forward ? range.E : 0;
                to = forward ? st.Length : range.S;
            }
            else
            {
                from = range.S;
                to = range.E;
            }

            // Replace-all here searches forward from 'from' to 'to' only, ignoring Forward and
            // Wrap; in Word, wdFindContinue carries a replace-all on past the end and through the
            // rest of the story.
            if (replace == WdReplace.wdReplaceAll)
            {
                int count = 0;
                for (var m = Search(st, pattern, from, to, true, matchCase, wholeWord, format); m != null; m = Search(st, pattern, from, to, true, matchCase, wholeWord, format))
                {
                    st.Replace(m[0], m[1], replaceWith);
                    to += replaceWith.Length - (m[1] - m[0]);
                    from = m[0] + replaceWith.Length;
                    count++;
                }
                return Found = count > 0;
            }

            var match = Search(st, pattern, from, to, forward, matchCase, wholeWord, format);
            // Only wdFindContinue wraps here; wdFindAsk behaves as wdFindStop, where Word would
            // ask the user whether to continue.
            if (match == null && wrap == WdFindWrap.wdFindContinue)
            {
                match = Search(st, pattern, 0, st.Length, forward, matchCase, wholeWord, format);
            }
            if (match == null) return Found = false;
            if (replace == WdReplace.wdReplaceOne)
            {
                st.Replace(match[0], match[1], replaceWith);
                match[1] = match[0] + replaceWith.Length;
            }
            range.S = match[0];
            range.E = match[1];
            lastMatch = match;
            return Found = true;
        }

        private int[] Search(Story st, string pattern, int from, int to, bool forward, bool matchCase, bool wholeWord, bool format)
        {
            lock (st.Doc)
            {
                to = Math.Min(to, st.Length);
                if (pattern.Length == 0)
                {
                    // A formatting-only search finds a whole run of characters with the formatting.
                    if (forward)
                    {
                        for (int i = from; i < to; i++)
                        {
                            if (!font.Matches(st.Fmt[i])) continue;
                            int e = i;
                            while (e < st.Length && font.Matches(st.Fmt[e])) e++;
                            return new[] { i, e };
                        }
                    }
                    else
                    {
                        for (int i = to - 1; i >= from; i--)
                        {
                            if (!font.Matches(st.Fmt[i])) continue;
                            int s = i;
                            while (s > 0 && font.Matches(st.Fmt[s - 1])) s--;
                            return new[] { s, i + 1 };
                        }
                    }
                    return null;
                }
                var text = st.Text.ToString();
                var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                for (int at = forward ? from : to - pattern.Length; forward ? at + pattern.Length <= to : at >= from; at += forward ? 1 : -1)
                {
                    at = forward ? text.IndexOf(pattern, at, to - at, comparison) : text.LastIndexOf(pattern, at + pattern.Length - 1, at + pattern.Length - from, comparison);
                    if (at < 0) return null;
                    bool word = !wholeWord || ((at == 0 || !char.IsLetterOrDigit(text[at - 1])) && (at + pattern.Length >= text.Length || !char.IsLetterOrDigit(text[at + pattern.Length])));
                    bool formatted = !format || Enumerable.Range(at, pattern.Length).All(i => font.Matches(st.Fmt[i]));
                    if (word && formatted) return new[] { at, at + pattern.Length };
                }
                return null;
            }
        }
    }
}
