// Stands in for NetOffice.WordApi's Selection, Window, View, Paragraphs, Bookmarks, Variables, Comments, Revisions, Fields, shapes, sections, headers and story ranges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi
{
    // ------------------------------------------------------------------ selection

    /// <summary>The window's selection. Moving it (SetRange, Start/End, Range.Select) raises the events a user's click raises.</summary>
    public class Selection : COMObject
    {
        internal readonly WindowModel Win;
        internal Selection(WindowModel w) { Win = w; }

        private SelectionModel S { get { Win.Selection.Clamp(); return Win.Selection; } }
        internal DocModel D { get { return Win.Doc; } }

        public int Start { get { return S.Start; } set { SetRange(value, Math.Max(value, S.End)); } }
        public int End { get { return S.End; } set { SetRange(Math.Min(S.Start, value), value); } }
        public Range Range { get { return new Range(S.Story, S.Start, S.End); } }
        public Document Document { get { return new Document(D); } }

        /// <summary>Moves the selection as a user would (raises ContentControlOnExit/OnEnter and WindowSelectionChange).</summary>
        public void SetRange(int start, int end)
        {
            if (end < start) { var t = start; start = end; end = t; }
            D.App.MoveSelection(Win, S.Story, start, end);
        }

        public object Information(WdInformation type) { return RangeInfo.Information(S.Story, S.Start, S.End, type); }

        public Cells Cells { get { return Range.Cells; } }
        public Tables Tables { get { return Range.Tables; } }
        public Font Font { get { return Range.Font; } }
        public ContentControl ParentContentControl { get { return Range.ParentContentControl; } }

        /// <summary>
        /// The unit argument is ignored in this stub, so count always counts character positions.
        /// Word's MoveLeft moves by the unit given, such as a word or a cell.
        /// </summary>
        public int MoveLeft(object unit = null, object count = null, object extend = null)
        {
            int n = Document.IsGiven(count) ? Convert.ToInt32(count) : 1;
            bool ext = Document.IsGiven(extend) && Convert.ToInt32(extend) != 0;
            int s = S.Start, e = S.End;
            if (!ext && s != e) { SetRange(s, s); return 1; }
            int ns = Math.Max(0, s - n);
            SetRange(ns, ext ? e : ns);
            return s - ns;
        }

        /// <summary>Types text at the selection (replacing it), as the keyboard does.</summary>
        public void TypeText(string text)
        {
            var r = Range;
            r.Text = text;
            SetRange(r.End, r.End);
        }

        public void TypeBackspace()
        {
            int s = S.Start, e = S.End;
            if (s == e)
            {
                if (s == 0) return;
                var r = new Range(S.Story, s - 1, s);
                r.Delete();
                SetRange(s - 1, s - 1);
            }
            else
            {
                var r = new Range(S.Story, s, e);
                r.Delete();
                SetRange(s, s);
            }
        }

        /// <summary>
        /// Both unit and count are ignored here, and only the current selection is deleted. Word's
        /// Selection.Delete uses them to decide how much text to delete.
        /// </summary>
        public int Delete(object unit = null, object count = null)
        {
            var r = Range;
            int n = r.Delete();
            SetRange(r.Start, r.Start);
            return n;
        }

        /// <summary>Pastes what the host put on the clipboard (Application.Clipboard*), else the system clipboard's text.</summary>
        public void Paste()
        {
            var app = D.App;
            var r = Range;
            if (app.ClipboardFragment != null)
            {
                var sp = Edit.InsertBlocks(r.Story, r.Start, r.End, app.ClipboardFragment, null);
                SetRange(sp.End, sp.End);
                return;
            }
            string text = app.ClipboardText;
            if (text == null)
            {
                try { text = global::System.Windows.Forms.Clipboard.GetText(); } catch { text = null; }
            }
            if (string.IsNullOrEmpty(text)) return;
            r.Text = text.Replace("\r\n", "\r");
            SetRange(r.End, r.End);
        }

        /// <summary>Inserts empty rows above the selected rows.</summary>
        public void InsertRowsAbove(object numRows = null)
        {
            int n = Document.IsGiven(numRows) ? Convert.ToInt32(numRows) : 1;
            var rows = S.Story.Overlapping<W.TableRow>(S.Start, S.End);
            var t = RangeInfo.InnermostTableAt(S.Story, S.Start);
            rows = rows.Where(r => RangeInfo.TableOf(r) == t).ToList();
            if (rows.Count == 0) throw new global::System.Runtime.InteropServices.COMException("The selection is not in a table.");
            var first = rows[0];
            W.TableRow firstNew = null;
            for (int i = 0; i < n; i++)
            {
                var nr = RowOps.EmptyCopy(first);
                RowOps.InsertRow(S.Story, nr, first, null);
                if (firstNew == null) firstNew = nr;
            }
            var sp = S.Story.SpanOf(firstNew);
            SetRange(sp.Start, sp.Start);
        }

        /// <summary>
        /// Nothing is written to the system clipboard in this stub. The fragment is kept on the
        /// host Application object and the system clipboard is emptied, whereas Word's Copy puts
        /// the selection on the system clipboard.
        /// </summary>
        public void Copy()
        {
            D.App.ClipboardFragment = Edit.CopyFragment(S.Story, S.Start, S.End);
            D.App.ClipboardText = null;
            // What another program put on the clipboard (e.g. Excel's "HTML Format") is replaced.
            try { global::System.Windows.Forms.Clipboard.Clear(); } catch { }
        }

        public override object UnderlyingObject { get { return Win.Selection; } }
    }

    // ------------------------------------------------------------------ window

    public class Window : COMObject
    {
        internal readonly WindowModel W_;
        internal Window(WindowModel w) { W_ = w; }

        public Document Document { get { return new Document(W_.Doc); } }
        public Selection Selection { get { return new Selection(W_); } }
        public View View { get { return new View(W_); } }
        public string Caption { get { return W_.Doc.DisplayName; } }
        public int Hwnd { get { return W_.Hwnd; } }
        public bool DocumentMap { get { return W_.DocumentMap; } set { W_.DocumentMap = value; } }

        // A plain layout for the screen-position calls: one line of 15 px for every 50 positions, 7 px per position across.
        private const int LineChars = 50, LinePx = 15, CharPx = 7, OriginX = 100, OriginY = 100;

        /// <summary>Screen rectangle of a range in the plain layout above.</summary>
        public void GetPoint(out int screenPixelsLeft, out int screenPixelsTop, out int screenPixelsWidth, out int screenPixelsHeight, object obj)
        {
            int start = 0, end = 0;
            var r = obj as Range;
            if (r != null) { start = r.Start; end = r.End; }
            screenPixelsLeft = OriginX + (start % LineChars) * CharPx;
            screenPixelsTop = OriginY + (start / LineChars) * LinePx;
            screenPixelsWidth = Math.Max(1, Math.Min(LineChars, end - start)) * CharPx;
            screenPixelsHeight = LinePx * (1 + Math.Max(0, end - 1) / LineChars - start / LineChars);
        }

        /// <summary>The insertion point at a screen position (the inverse of GetPoint).</summary>
        public object RangeFromPoint(int x, int y)
        {
            var st = W_.Doc.MainStory;
            int line = Math.Max(0, (y - OriginY) / LinePx), col = Math.Max(0, Math.Min(LineChars - 1, (x - OriginX) / CharPx));
            int pos = Math.Min(st.Length, line * LineChars + col);
            return new Range(st, pos, pos);
        }

        /// <summary>
        /// Only the start of a Range argument is recorded, with 0 for anything else, and nothing on
        /// screen moves. Word scrolls the document window so that the object is visible.
        /// </summary>
        public void ScrollIntoView(object obj, object start = null) { W_.LastScrolledTo = (obj as Range)?.Start ?? 0; }

        public override object UnderlyingObject { get { return W_; } }
    }

    public class View : COMObject
    {
        private readonly WindowModel W_;
        internal View(WindowModel w) { W_ = w; }
        public bool ReadingLayout { get { return W_.ReadingLayout; } set { W_.ReadingLayout = value; } }
        public bool ShowHiddenText { get { return W_.ShowHiddenText; } set { W_.ShowHiddenText = value; } }
        public WdViewType Type { get { return (WdViewType)W_.ViewType; } set { W_.ViewType = (int)value; } }
    }

    // ------------------------------------------------------------------ paragraphs

    public class Paragraphs : COMObject, IEnumerable<Paragraph>
    {
        private readonly StoryModel St;
        private readonly Func<List<W.Paragraph>> _source;
        internal Paragraphs(StoryModel st, Func<List<W.Paragraph>> source) { St = st; _source = source; }
        private List<W.Paragraph> Items { get { return _source(); } }
        public int Count { get { return Items.Count; } }
        public Paragraph this[int index]
        {
            get
            {
                var items = Items;
                if (index < 1 || index > items.Count) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return new Paragraph(St, items[index - 1]);
            }
        }
        public Paragraph Last { get { var i = Items; return i.Count == 0 ? null : new Paragraph(St, i[i.Count - 1]); } }
        public IEnumerator<Paragraph> GetEnumerator() { return Items.Select(p => new Paragraph(St, p)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Paragraph : COMObject
    {
        internal readonly StoryModel St;
        internal readonly W.Paragraph P;
        internal Paragraph(StoryModel st, W.Paragraph p) { St = st; P = p; }

        public Range Range { get { var sp = St.SpanOf(P); return new Range(St, sp.Start, sp.End); } }

        private List<W.Paragraph> All { get { return St.Elements.OfType<W.Paragraph>().ToList(); } }

        public Paragraph Next(object count = null)
        {
            int n = Document.IsGiven(count) ? Convert.ToInt32(count) : 1;
            var all = All; int i = all.IndexOf(P) + n;
            return i >= 0 && i < all.Count && all.IndexOf(P) >= 0 ? new Paragraph(St, all[i]) : null;
        }

        public override object UnderlyingObject { get { return P; } }
    }

    // ------------------------------------------------------------------ bookmarks

    public class Bookmarks : COMObject, IEnumerable<Bookmark>
    {
        private readonly DocModel D;
        private readonly Range _within;
        internal Bookmarks(DocModel d, Range within) { D = d; _within = within; }

        private List<string> Names
        {
            get
            {
                var st = _within?.Story ?? D.MainStory;
                // Names beginning with an underscore are always left out in this stub. Word leaves
                // such hidden bookmarks out only while Bookmarks.ShowHidden is false.
                return st.Bookmarks.Where(kv => !kv.Key.StartsWith("_") && (_within == null || (kv.Value.Start >= _within.Start && kv.Value.End <= _within.End)))
                    .OrderBy(kv => kv.Value.Start).Select(kv => kv.Key).ToList();
            }
        }

        public Bookmark this[object index]
        {
            get
            {
                var names = Names;
                string name = index is string ? names.FirstOrDefault(n => string.Equals(n, (string)index, StringComparison.OrdinalIgnoreCase)) : names.ElementAtOrDefault(Convert.ToInt32(index) - 1);
                if (name == null) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return new Bookmark(D, _within?.Story ?? D.MainStory, name);
            }
        }

        /// <summary>Adds (or moves) a bookmark over the range (default: the collection's range, else the selection).</summary>
        public Bookmark Add(string name, object range = null)
        {
            var r = range as Range ?? _within ?? new Selection(D.Window).Range;
            BookmarkOps.Place(r.Story, name, r.Start, r.End);
            return new Bookmark(D, r.Story, name);
        }

        public IEnumerator<Bookmark> GetEnumerator() { var st = _within?.Story ?? D.MainStory; return Names.Select(n => new Bookmark(D, st, n)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal static class BookmarkOps
    {
        public static void Remove(StoryModel st, string name)
        {
            foreach (var bs in st.Root.Descendants<W.BookmarkStart>().Where(b => string.Equals(b.Name?.Value, name, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                var id = bs.Id?.Value;
                foreach (var be in st.Root.Descendants<W.BookmarkEnd>().Where(b => b.Id?.Value == id).ToList()) be.Remove();
                bs.Remove();
            }
            st.Doc.Changed();
        }

        public static void Place(StoryModel st, string name, int s, int e)
        {
            Remove(st, name);
            var ids = st.Doc.AllStoriesBookmarkIds();
            int id = ids.Count == 0 ? 0 : ids.Max() + 1;
            var bs = new W.BookmarkStart { Name = name, Id = id.ToString() };
            var be = new W.BookmarkEnd { Id = id.ToString() };
            Edit.PlaceMarker(st, s, bs);
            if (e == s) bs.InsertAfterSelf(be);
            else Edit.PlaceMarker(st, e, be);
            st.Doc.Changed();
        }
    }

    public class Bookmark : COMObject
    {
        private readonly DocModel D;
        private readonly StoryModel St;
        internal Bookmark(DocModel d, StoryModel st, string name) { D = d; St = st; Name = name; }

        public string Name { get; }
        private Span Sp { get { Span sp; if (!St.Bookmarks.TryGetValue(Name, out sp)) throw new global::System.Runtime.InteropServices.COMException("Object has been deleted."); return sp; } }
        public Range Range { get { var sp = Sp; return new Range(St, sp.Start, sp.End); } }
        public int Start { get { return Sp.Start; } set { var sp = Sp; BookmarkOps.Place(St, Name, value, Math.Max(value, sp.End)); } }
        public int End { get { return Sp.End; } set { var sp = Sp; BookmarkOps.Place(St, Name, Math.Min(sp.Start, value), value); } }
        public override object UnderlyingObject { get { return D.GetHashCode() + "|bm|" + Name.ToLowerInvariant(); } }
    }

    // ------------------------------------------------------------------ document variables

    public class Variables : COMObject, IEnumerable<Variable>
    {
        private readonly DocModel D;
        internal Variables(DocModel d) { D = d; }

        internal W.DocumentVariables Vars(bool create)
        {
            var sp = D.Main.DocumentSettingsPart;
            if (sp == null) { if (!create) return null; sp = D.Main.AddNewPart<DocumentSettingsPart>(); sp.Settings = new W.Settings(); }
            if (sp.Settings == null) sp.Settings = new W.Settings();
            var v = sp.Settings.GetFirstChild<W.DocumentVariables>();
            if (v == null && create)
            {
                v = new W.DocumentVariables();
                var anchor = sp.Settings.ChildElements.FirstOrDefault(c => c is W.Rsids || c is DocumentFormat.OpenXml.Math.MathProperties || c is W.AttachedSchema || c is W.ThemeFontLanguages || c is W.ColorSchemeMapping || c is W.DoNotIncludeSubdocsInStats || c is W.ShapeDefaults || c is W.DecimalSymbol || c is W.ListSeparator);
                if (anchor != null) anchor.InsertBeforeSelf(v); else sp.Settings.AppendChild(v);
            }
            return v;
        }

        private List<W.DocumentVariable> Items { get { return Vars(false)?.Elements<W.DocumentVariable>().ToList() ?? new List<W.DocumentVariable>(); } }

        public Variable Add(string name, object value = null)
        {
            if (Items.Any(x => string.Equals(x.Name?.Value, name, StringComparison.OrdinalIgnoreCase)))
                throw new global::System.Runtime.InteropServices.COMException("This variable name already exists.");
            var v = new W.DocumentVariable { Name = name, Val = Convert.ToString(value) ?? "" };
            Vars(true).AppendChild(v);
            D.Saved = false;
            return new Variable(this, v, name);
        }

        internal void Touched() { D.Saved = false; }

        public override object UnderlyingObject { get { return D.GetHashCode() + "|vars"; } }
        public IEnumerator<Variable> GetEnumerator() { return Items.Select(v => new Variable(this, v, v.Name?.Value)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Variable : COMObject
    {
        private readonly Variables _owner;
        private readonly W.DocumentVariable _v;
        private readonly string _name;
        internal Variable(Variables owner, W.DocumentVariable v, string name) { _owner = owner; _v = v; _name = name; }

        private W.DocumentVariable V { get { if (_v == null || _v.Parent == null) throw new global::System.Runtime.InteropServices.COMException("Object has been deleted."); return _v; } }

        public string Name { get { return _v?.Name?.Value ?? _name; } }
        public string Value { get { return V.Val?.Value ?? ""; } set { V.Val = value ?? ""; _owner.Touched(); } }
        public void Delete() { if (_v?.Parent != null) { _v.Remove(); _owner.Touched(); } }
        public override object UnderlyingObject { get { return (object)_v ?? _name; } }
    }

    // ------------------------------------------------------------------ comments and revisions

    public class Comments : COMObject, IEnumerable<Comment>
    {
        private readonly DocModel D;
        private readonly Range _within;
        internal Comments(DocModel d, Range within) { D = d; _within = within; }

        private List<W.Comment> Items
        {
            get
            {
                var all = D.Main.WordprocessingCommentsPart?.Comments?.Elements<W.Comment>().ToList() ?? new List<W.Comment>();
                if (_within == null) return all;
                var ids = _within.Story.Root.Descendants<W.CommentRangeStart>().Where(c => { var sp = PosOf(c); return sp >= _within.Start && sp <= _within.End; }).Select(c => c.Id?.Value).ToList();
                return all.Where(c => ids.Contains(c.Id?.Value)).ToList();
            }
        }

        private int PosOf(OpenXmlElement marker)
        {
            var st = _within.Story;
            var next = marker.ElementsAfter().FirstOrDefault(x => st.SpanOf(x).Start >= 0);
            return next == null ? st.SpanOf(marker.Parent).Start : st.SpanOf(next).Start;
        }

        /// <summary>Adds a comment over the range.</summary>
        public Comment Add(Range range, object text = null)
        {
            var part = D.Main.WordprocessingCommentsPart ?? D.Main.AddNewPart<WordprocessingCommentsPart>();
            if (part.Comments == null) part.Comments = new W.Comments();
            int id = part.Comments.Elements<W.Comment>().Select(c => int.Parse(c.Id?.Value ?? "0")).DefaultIfEmpty(-1).Max() + 1;
            var c = new W.Comment(new W.Paragraph(new W.Run(Edit.NewText(Convert.ToString(text) ?? "")))) { Id = id.ToString(), Author = Environment.UserName, Initials = "", Date = DateTime.Now };
            part.Comments.AppendChild(c);
            part.Comments.Save();
            var st = range.Story;
            int s = range.Start, e = range.End;
            var cs = new W.CommentRangeStart { Id = id.ToString() };
            var ce = new W.CommentRangeEnd { Id = id.ToString() };
            Edit.PlaceMarker(st, s, cs);
            if (e == s) cs.InsertAfterSelf(ce); else Edit.PlaceMarker(st, e, ce);
            ce.InsertAfterSelf(new W.Run(new W.CommentReference { Id = id.ToString() }));
            D.Changed();
            return new Comment(D, c);
        }

        public IEnumerator<Comment> GetEnumerator() { return Items.Select(c => new Comment(D, c)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Comment : COMObject
    {
        private readonly DocModel D;
        private readonly W.Comment C;
        internal Comment(DocModel d, W.Comment c) { D = d; C = c; }
        public string Text { get { return string.Concat(C.Descendants<W.Text>().Select(t => t.Text)); } }
        public override object UnderlyingObject { get { return C; } }
    }

    public class Revisions : COMObject, IEnumerable<Revision>
    {
        private readonly DocModel D;
        private readonly OpenXmlElement _root;
        private readonly StoryModel _st;
        private readonly int _s, _e;
        internal Revisions(DocModel d, OpenXmlElement root, StoryModel st = null, int s = 0, int e = 0) { D = d; _root = root; _st = st; _s = s; _e = e; }

        private List<OpenXmlElement> Items
        {
            get
            {
                var root = _root ?? _st.Root;
                var all = root.Descendants().Where(x => x is W.InsertedRun || x is W.DeletedRun || x is W.Inserted || x is W.Deleted || x is W.ParagraphPropertiesChange || x is W.RunPropertiesChange).ToList();
                if (_st == null) return all;
                return all.Where(x =>
                {
                    var host = x.Ancestors().FirstOrDefault(a => _st.SpanOf(a).Start >= 0) ?? x.Parent;
                    var sp = _st.SpanOf(x);
                    if (sp.Start < 0) sp = _st.SpanOf(host);
                    return sp.Start < Math.Max(_e, _s + 1) && _s < sp.End || (sp.Start >= _s && sp.Start <= _e);
                }).ToList();
            }
        }

        public IEnumerator<Revision> GetEnumerator() { return Items.Select(x => new Revision(D, x)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Revision : COMObject
    {
        private readonly DocModel D;
        private readonly OpenXmlElement X;
        internal Revision(DocModel d, OpenXmlElement x) { D = d; X = x; }

        public override object UnderlyingObject { get { return X; } }
    }

    // ------------------------------------------------------------------ fields

    public class Fields : COMObject, IEnumerable<Field>
    {
        private readonly DocModel D;
        private readonly OpenXmlElement _root;
        private readonly StoryModel _st;
        private readonly int _s, _e;
        internal Fields(DocModel d, OpenXmlElement root, StoryModel st = null, int s = 0, int e = int.MaxValue) { D = d; _root = root; _st = st; _s = s; _e = e; }

        private List<OpenXmlElement> Items
        {
            get
            {
                var res = new List<OpenXmlElement>();
                foreach (var x in _root.Descendants())
                {
                    if (x is W.SimpleField) res.Add(x);
                    else if (x is W.FieldChar && ((W.FieldChar)x).FieldCharType?.Value == W.FieldCharValues.Begin) res.Add(x);
                }
                return res;
            }
        }

        public IEnumerator<Field> GetEnumerator() { return Items.Select(x => new Field(D, x)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Field : COMObject
    {
        private readonly DocModel D;
        private readonly OpenXmlElement X;
        internal Field(DocModel d, OpenXmlElement x) { D = d; X = x; }

        /// <summary>The field code text (e.g. " PAGEREF _Toc1 \h ").</summary>
        public string CodeText
        {
            get
            {
                if (X is W.SimpleField) return ((W.SimpleField)X).Instruction?.Value ?? "";
                var sb = new global::System.Text.StringBuilder();
                var run = X.Parent;
                int depth = 0;
                for (var r = run; r != null; r = r.NextSibling())
                {
                    foreach (var c in r.ChildElements)
                    {
                        var fc = c as W.FieldChar;
                        if (fc != null)
                        {
                            if (fc.FieldCharType?.Value == W.FieldCharValues.Begin) depth++;
                            else if (fc.FieldCharType?.Value == W.FieldCharValues.Separate || fc.FieldCharType?.Value == W.FieldCharValues.End) { if (--depth <= 0) return sb.ToString(); }
                        }
                        else if (c is W.FieldCode && depth == 1) sb.Append(((W.FieldCode)c).Text);
                    }
                }
                return sb.ToString();
            }
        }

        public WdFieldType Type
        {
            get
            {
                var code = CodeText.Trim();
                var word = code.Split(' ').FirstOrDefault()?.ToUpperInvariant() ?? "";
                switch (word)
                {
                    case "PAGEREF": return WdFieldType.wdFieldPageRef;
                    case "REF": return WdFieldType.wdFieldRef;
                    case "PAGE": return WdFieldType.wdFieldPage;
                    case "TOC": return WdFieldType.wdFieldTOC;
                    case "HYPERLINK": return WdFieldType.wdFieldHyperlink;
                    case "DOCVARIABLE": return WdFieldType.wdFieldDocVariable;
                    // Any other leading code word, such as DATE or SEQ, gives wdFieldEmpty here.
                    // Word reports the matching WdFieldType for each kind of field.
                    default: return WdFieldType.wdFieldEmpty;
                }
            }
        }

        /// <summary>Updates the field; page numbers need a layout this Word does not have, so results stay as they are.</summary>
        public bool Update() { return true; }
        public override object UnderlyingObject { get { return X; } }
    }

    // ------------------------------------------------------------------ shapes

    public class InlineShapes : COMObject, IEnumerable<InlineShape>
    {
        private readonly StoryModel St;
        private readonly int _s, _e;
        internal InlineShapes(StoryModel st, int s, int e) { St = st; _s = s; _e = e; }
        private List<Seg> Items { get { return St.SegsIn(_s, Math.Min(_e, St.Length)).Where(x => x.Kind == SegKind.Char && (x.El is W.Drawing || x.El is W.Picture || x.El is W.EmbeddedObject) && (!(x.El is W.Drawing) || x.El.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline>().Any())).ToList(); } }
        public IEnumerator<InlineShape> GetEnumerator() { return Items.Select(x => new InlineShape(St, x.El)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class InlineShape : COMObject
    {
        private readonly StoryModel St;
        private readonly OpenXmlElement X;
        internal InlineShape(StoryModel st, OpenXmlElement x) { St = st; X = x; }
        public Range Range { get { var seg = St.Segs.FirstOrDefault(s => s.El == X); int p = seg?.Start ?? 0; return new Range(St, p, seg == null ? p : p + 1); } }
        public override object UnderlyingObject { get { return X; } }
    }

    public class Shapes : COMObject, IEnumerable<Shape>
    {
        private readonly DocModel D;
        internal Shapes(DocModel d) { D = d; }
        private List<OpenXmlElement> Items { get { return D.Body.Descendants<W.Drawing>().Where(x => x.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor>().Any()).Cast<OpenXmlElement>().ToList(); } }
        public IEnumerator<Shape> GetEnumerator() { return Items.Select(x => new Shape(D, x)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ShapeRange : COMObject, IEnumerable<Shape>
    {
        /// <summary>
        /// Enumerating always yields no shapes in this stub. Word's ShapeRange yields the shapes it
        /// was built from.
        /// </summary>
        public IEnumerator<Shape> GetEnumerator() { return new List<Shape>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Shape : COMObject
    {
        private readonly DocModel D;
        private readonly OpenXmlElement X;
        internal Shape(DocModel d, OpenXmlElement x) { D = d; X = x; }
        public TextFrame TextFrame { get { return new TextFrame(D, X); } }
        public override object UnderlyingObject { get { return X; } }
    }

    public class TextFrame : COMObject
    {
        private readonly DocModel D;
        private readonly OpenXmlElement X;
        internal TextFrame(DocModel d, OpenXmlElement x) { D = d; X = x; }

        /// <summary>The text box's own story.</summary>
        public Range TextRange
        {
            get
            {
                var content = X.Descendants<W.TextBoxContent>().FirstOrDefault();
                if (content == null) return null;
                var st = D.Stories.FirstOrDefault(s => s.Root == content);
                if (st == null) { st = new StoryModel(D, content, 5, D.Main); D.Stories.Add(st); }
                return new Range(st, 0, st.Length);
            }
        }
    }

    // ------------------------------------------------------------------ sections, headers, stories

    public class Sections : COMObject, IEnumerable<Section>
    {
        private readonly DocModel D;
        internal Sections(DocModel d) { D = d; }
        private List<W.SectionProperties> Items { get { return D.Body.Descendants<W.SectionProperties>().ToList(); } }
        public IEnumerator<Section> GetEnumerator() { return Items.Select(s => new Section(D, s)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Section : COMObject
    {
        private readonly DocModel D;
        private readonly W.SectionProperties S;
        internal Section(DocModel d, W.SectionProperties s) { D = d; S = s; }
        public HeadersFooters Headers { get { return new HeadersFooters(D, S, true); } }
        public override object UnderlyingObject { get { return S; } }
    }

    public class HeadersFooters : COMObject, IEnumerable<HeaderFooter>
    {
        private readonly DocModel D;
        private readonly W.SectionProperties S;
        private readonly bool _headers;
        internal HeadersFooters(DocModel d, W.SectionProperties s, bool headers) { D = d; S = s; _headers = headers; }

        private List<StoryModel> Items
        {
            get
            {
                var res = new List<StoryModel>();
                // Only the header or footer parts that the section references, and that already
                // have a story in the model, are listed, so fewer than three can come back. Word's
                // HeadersFooters collection always holds the three kinds (primary, first page and
                // even pages), whether or not they exist.
                var ids = _headers ? S.Elements<W.HeaderReference>().Select(h => h.Id?.Value) : S.Elements<W.FooterReference>().Select(h => h.Id?.Value);
                foreach (var id in ids)
                {
                    var part = id == null ? null : D.Main.GetPartById(id);
                    var st = D.Stories.FirstOrDefault(x => x.Part == part);
                    if (st != null) res.Add(st);
                }
                return res;
            }
        }

        public IEnumerator<HeaderFooter> GetEnumerator() { return Items.Select(s => new HeaderFooter(D, s, s.StoryType)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class HeaderFooter : COMObject
    {
        private readonly DocModel D;
        private readonly StoryModel St;
        private readonly int _type;
        internal HeaderFooter(DocModel d, StoryModel st, int type) { D = d; St = st; _type = type; }
        public Range Range
        {
            get
            {
                if (St == null) throw new global::System.Runtime.InteropServices.COMException("The header/footer does not exist.");
                return new Range(St, 0, St.Length);
            }
        }
        public override object UnderlyingObject { get { return (object)St ?? this; } }
    }

    /// <summary>The first story of each kind (main text, then headers and footers); NextStoryRange walks the rest.</summary>
    public class StoryRanges : COMObject, IEnumerable<Range>
    {
        private readonly DocModel D;
        internal StoryRanges(DocModel d) { D = d; }
        /// <summary>
        /// Stories of type 5, which TextFrame.TextRange registers for text box content, are left
        /// out here. Word's StoryRanges also lists the text frame story when the document has one.
        /// </summary>
        private List<StoryModel> Firsts { get { return D.Stories.Where(s => s.StoryType != 5).GroupBy(s => s.StoryType).Select(g => g.First()).OrderBy(s => s.StoryType).ToList(); } }
        public IEnumerator<Range> GetEnumerator() { return Firsts.Select(s => new Range(s, 0, s.Length)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
