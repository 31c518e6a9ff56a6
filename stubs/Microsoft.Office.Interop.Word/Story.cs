// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the in-memory document model behind it.
// A story is text with paragraph marks ('\r') and one formatting record per character. Fields are kept in the
// text as Word keeps them (begin '\x13', code, separator '\x14', result, end '\x15'); an inline picture is the
// character '\x01' and a note reference mark the character '\x02', each carrying its data in the formatting
// record. Ranges and anchored objects are spans that every edit moves, as Word's ranges move.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Base of the stand-in's objects. Like a COM object's wrapper it is a MarshalByRefObject (it can be
    /// handed to other AppDomains) and shows serializers no members ([DataContract] with no data members).
    /// </summary>
    [DataContract]
    public abstract class WordObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService() => null;

        internal static bool Given(object value) => value != null && !(value is System.Reflection.Missing);

        internal static COMException Error(string message, int hresult = unchecked((int)0x800A1745)) => new COMException(message, hresult);
    }

    /// <summary>Character formatting of one character; the paragraph properties are read from paragraph marks.</summary>
    internal sealed class CharFmt
    {
        public string Name = "Times New Roman";
        public float Size = 12;
        public int Bold, Italic, SmallCaps, Hidden;
        public WdUnderline Underline;
        public WdColor Color = WdColor.wdColorAutomatic;
        /// <summary>Data of the object the character stands for (picture, note reference, field settings).</summary>
        public object Tag;
        public float LeftIndent, RightIndent, SpaceAfter, LineSpacing = 12;
        public WdLineSpacing LineSpacingRule;

        public CharFmt Clone() => (CharFmt)MemberwiseClone();
    }

    /// <summary>A start/end pair in a story that edits of the story move.</summary>
    internal abstract class Spanned : WordObject
    {
        internal Story Story;
        internal int S, E;
        /// <summary>Text inserted at either edge joins the span (notes, content controls).</summary>
        internal bool Grows;

        protected Spanned(Story story, int start, int end, bool grows = false)
        {
            Story = story;
            Grows = grows;
            S = Math.Max(0, Math.Min(start, story.Length));
            E = Math.Max(S, Math.Min(end, story.Length));
            story.Track(this);
        }

        internal void Shift(int s, int e, int n)
        {
            int delta = n - (e - s);
            if (s == e)
            {
                // Pure insertion: a range that starts there moves after the new text, one that ends there keeps
                // it out; a growing span takes it in.
                if (S > s || (S == s && !Grows)) S += n;
                if (E > s || (E == s && Grows && S <= s)) E += n;
                if (E < S) E = S;
                return;
            }
            S = S <= s ? S : S >= e ? S + delta : s;
            E = E <= s ? E : E >= e ? E + delta : s + n;
        }
    }

    internal sealed class FieldInfo
    {
        public int Begin, Separator = -1, End;
        public string Code(Story st) => st.Text.ToString(Begin + 1, (Separator >= 0 ? Separator : End) - Begin - 1);
    }

    internal sealed class Story
    {
        public const char FieldBegin = '\x13', FieldSeparator = '\x14', FieldEnd = '\x15', Picture = '\x01', NoteMark = '\x02';

        public readonly DocumentClass Doc;
        public readonly WdStoryType Type;
        public readonly StringBuilder Text = new StringBuilder();
        public readonly List<CharFmt> Fmt = new List<CharFmt>();
        public int Version;
        private readonly List<WeakReference<Spanned>> spans = new List<WeakReference<Spanned>>();
        private List<FieldInfo> fields;
        private int fieldsVersion = -1;

        public Story(DocumentClass doc, WdStoryType type)
        {
            Doc = doc;
            Type = type;
            if (type == WdStoryType.wdMainTextStory)
            {
                Text.Append('\r');
                Fmt.Add(new CharFmt());
            }
        }

        public int Length => Text.Length;

        public void Track(Spanned span)
        {
            lock (spans)
            {
                if (spans.Count > 0 && spans.Count % 512 == 0)
                {
                    spans.RemoveAll(w => !w.TryGetTarget(out _));
                }
                spans.Add(new WeakReference<Spanned>(span));
            }
        }

        /// <summary>Replaces [s, e) with text; new characters take the formatting of their neighbour unless fmts are given.</summary>
        public void Replace(int s, int e, string text, IList<CharFmt> fmts = null, bool undoable = true)
        {
            lock (Doc)
            {
                s = Math.Max(0, Math.Min(s, Length));
                e = Math.Max(s, Math.Min(e, Length));
                text = text ?? string.Empty;
                Edit edit = null;
                if (undoable)
                {
                    edit = new Edit { Group = Doc.UndoGroup(), Story = this, Start = s, OldText = Text.ToString(s, e - s), OldFmt = Fmt.GetRange(s, e - s), NewLength = text.Length };
                    Doc.UndoStack.Push(edit);
                }
                CharFmt basis = e > s ? Fmt[s] : s > 0 && Text[s - 1] != '\r' ? Fmt[s - 1] : s < Length ? Fmt[s] : s > 0 ? Fmt[s - 1] : new CharFmt();
                Text.Remove(s, e - s).Insert(s, text);
                Fmt.RemoveRange(s, e - s);
                var added = new List<CharFmt>(text.Length);
                for (int i = 0; i < text.Length; i++)
                {
                    if (fmts != null && i < fmts.Count)
                    {
                        added.Add(fmts[i]);
                    }
                    else
                    {
                        var f = basis.Clone();
                        f.Tag = null;
                        added.Add(f);
                    }
                }
                Fmt.InsertRange(s, added);
                Version++;
                Doc.Saved = false;
                Doc.Layout = null;
                lock (spans)
                {
                    foreach (var w in spans)
                    {
                        if (w.TryGetTarget(out var span))
                        {
                            span.Shift(s, e, text.Length);
                        }
                    }
                }
                // The main story always ends with a paragraph mark, as Word's does.
                if (Type == WdStoryType.wdMainTextStory && (Length == 0 || Text[Length - 1] != '\r'))
                {
                    Replace(Length, Length, "\r", null, false);
                    if (edit != null && s + text.Length == Length - 1) edit.NewLength++;
                }
            }
        }

        /// <summary>The fields of the story in order of their begin characters (nested ones after their parent).</summary>
        public List<FieldInfo> Fields()
        {
            lock (Doc)
            {
                if (fieldsVersion == Version) return fields;
                var list = new List<FieldInfo>();
                var open = new Stack<FieldInfo>();
                for (int i = 0; i < Text.Length; i++)
                {
                    char c = Text[i];
                    if (c == FieldBegin)
                    {
                        var f = new FieldInfo { Begin = i };
                        list.Add(f);
                        open.Push(f);
                    }
                    else if (c == FieldSeparator && open.Count > 0 && open.Peek().Separator < 0)
                    {
                        open.Peek().Separator = i;
                    }
                    else if (c == FieldEnd && open.Count > 0)
                    {
                        open.Pop().End = i;
                    }
                }
                while (open.Count > 0)
                {
                    list.Remove(open.Pop());
                }
                fields = list;
                fieldsVersion = Version;
                return list;
            }
        }

        /// <summary>Widens [s, e) to the whole of each field it holds one end mark of, as Word deletes a field whole.</summary>
        public void TakeWholeFields(ref int s, ref int e)
        {
            for (bool widened = true; widened;)
            {
                widened = false;
                foreach (var f in Fields())
                {
                    if ((f.Begin >= s && f.Begin < e) != (f.End >= s && f.End < e))
                    {
                        s = Math.Min(s, f.Begin);
                        e = Math.Max(e, f.End + 1);
                        widened = true;
                    }
                }
            }
        }

        /// <summary>
        /// The text of [s, e) as Word returns it: a field wholly inside the span shows its result, or with
        /// field codes its code between the begin and end characters; hidden text is left out unless asked for.
        /// </summary>
        public string GetText(int s, int e, bool fieldCodes, bool hiddenText)
        {
            lock (Doc)
            {
                s = Math.Max(0, Math.Min(s, Length));
                e = Math.Max(s, Math.Min(e, Length));
                var shown = Shown(s, e, fieldCodes);
                var sb = new StringBuilder(e - s);
                for (int i = s; i < e; i++)
                {
                    if (shown[i - s] && (hiddenText || Fmt[i].Hidden == 0)) sb.Append(Text[i]);
                }
                return sb.ToString();
            }
        }

        /// <summary>Which characters of [s, e) are displayed as far as fields go (see GetText).</summary>
        public bool[] Shown(int s, int e, bool fieldCodes)
        {
            var shown = new bool[e - s];
            for (int i = 0; i < shown.Length; i++) shown[i] = true;
            foreach (var f in Fields())
            {
                if (f.Begin < s || f.End >= e) continue;
                int codeEnd = f.Separator >= 0 ? f.Separator : f.End;
                if (!fieldCodes)
                {
                    for (int i = f.Begin; i <= codeEnd; i++) shown[i - s] = false;
                    shown[f.End - s] = false;
                }
                else if (f.Separator >= 0)
                {
                    for (int i = f.Separator; i < f.End; i++) shown[i - s] = false;
                }
            }
            return shown;
        }

        /// <summary>Whether [a, b) overlaps [s, e), or holds s when [s, e) is collapsed.</summary>
        public bool Touches(int a, int b, int s, int e) => e > s ? a < e && b > s : a <= s && (s < b || b == Length);

        /// <summary>Spans of the paragraphs (each with its mark) that [s, e) touches.</summary>
        public List<int[]> ParagraphSpans(int s, int e)
        {
            var result = new List<int[]>();
            lock (Doc)
            {
                int start = 0;
                for (int i = 0; i < Length; i++)
                {
                    if (Text[i] == '\r' || i == Length - 1)
                    {
                        int end = i + 1;
                        if (Touches(start, end, s, e)) result.Add(new[] { start, end });
                        if (start > s && start >= e) break;
                        start = end;
                    }
                }
            }
            return result;
        }

        /// <summary>Spans of the words [s, e) touches: a run of letters or digits, or one other character, with the spaces after it.</summary>
        public List<int[]> WordSpans(int s, int e)
        {
            var result = new List<int[]>();
            lock (Doc)
            {
                int i = 0;
                while (i < Length)
                {
                    int start = i;
                    if (char.IsLetterOrDigit(Text[i]) || Text[i] == '\'')
                    {
                        while (i < Length && (char.IsLetterOrDigit(Text[i]) || Text[i] == '\'')) i++;
                    }
                    else
                    {
                        i++;
                    }
                    if (Text[start] != '\r')
                    {
                        while (i < Length && (Text[i] == ' ' || Text[i] == '\u00A0')) i++;
                    }
                    if (Touches(start, i, s, e)) result.Add(new[] { start, i });
                    if (start > s && start >= e) break;
                }
            }
            return result;
        }

        /// <summary>Position of the character whose formatting record carries tag, or -1.</summary>
        public int Find(object tag)
        {
            lock (Doc)
            {
                for (int i = 0; i < Fmt.Count; i++)
                {
                    if (ReferenceEquals(Fmt[i].Tag, tag)) return i;
                }
                return -1;
            }
        }
    }

    /// <summary>One undoable edit.</summary>
    internal sealed class Edit
    {
        public Story Story;
        /// <summary>Edits made by one call share a group and are undone together.</summary>
        public int Group;
        public int Start, NewLength;
        public string OldText;
        public List<CharFmt> OldFmt;

        /// <summary>A formatting change has no OldText: its old formatting records are put back.</summary>
        public void Revert()
        {
            if (OldText != null)
            {
                Story.Replace(Start, Start + NewLength, OldText, OldFmt, false);
                return;
            }
            lock (Story.Doc)
            {
                for (int i = 0; i < OldFmt.Count && Start + i < Story.Length; i++) Story.Fmt[Start + i] = OldFmt[i];
            }
        }
    }

    /// <summary>
    /// Page layout of the main story: 80 characters a line, 46 lines a page, a new line at each paragraph mark
    /// and a new page at each page break ('\f'). Screen positions follow from the window's place and zoom.
    /// </summary>
    internal sealed class Layout
    {
        public const int CharsPerLine = 80, LinesPerPage = 46, CharWidth = 8, LineHeight = 18, Margin = 40;
        public readonly List<int> LineStarts = new List<int> { 0 };
        public readonly List<int> PageFirstLine = new List<int> { 0 };
        public readonly int Length;

        public Layout(Story main)
        {
            lock (main.Doc)
            {
                Length = main.Length;
                int col = 0;
                for (int i = 0; i < Length; i++)
                {
                    char c = main.Text[i];
                    col++;
                    if ((c == '\r' || c == '\f' || col >= CharsPerLine) && i + 1 < Length)
                    {
                        LineStarts.Add(i + 1);
                        col = 0;
                        if (c == '\f' || LineStarts.Count - 1 - PageFirstLine[PageFirstLine.Count - 1] >= LinesPerPage)
                        {
                            PageFirstLine.Add(LineStarts.Count - 1);
                        }
                    }
                }
            }
        }

        public int PageCount => PageFirstLine.Count;

        public int LineOf(int pos)
        {
            int i = LineStarts.BinarySearch(pos);
            return i >= 0 ? i : Math.Max(0, ~i - 1);
        }

        /// <summary>1-based page of a line.</summary>
        public int PageOfLine(int line)
        {
            int i = PageFirstLine.BinarySearch(line);
            return (i >= 0 ? i : ~i - 1) + 1;
        }

        public int PageOf(int pos) => PageOfLine(LineOf(pos));

        /// <summary>Character span of a 1-based page.</summary>
        public int[] PageSpan(int page)
        {
            int first = LineStarts[PageFirstLine[page - 1]];
            int end = page < PageCount ? LineStarts[PageFirstLine[page]] : Length;
            return new[] { first, end };
        }
    }
}
