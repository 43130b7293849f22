// Stands in for Word's document engine: the in-memory model (an OpenXml WordprocessingDocument) behind the NetOffice Word wrappers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using W14 = DocumentFormat.OpenXml.Office2010.Word;
using W15 = DocumentFormat.OpenXml.Office2013.Word;

namespace NetOffice.WordApi.Model
{
    internal enum SegKind { Text, Char, ParaMark, CellEnd, RowEnd, SdtStart, SdtEnd }

    /// <summary>One piece of a story's character stream.</summary>
    internal sealed class Seg
    {
        public int Start;
        public int Length;
        public SegKind Kind;
        public OpenXmlElement El;      // w:t (Text), run child (Char), paragraph (ParaMark/CellEnd), row (RowEnd), sdt (SdtStart/End)
        public OpenXmlElement Cell;    // the cell for CellEnd
        public string Text;
        public int End { get { return Start + Length; } }
    }

    internal struct Span
    {
        public int Start, End;
        public Span(int s, int e) { Start = s; End = e; }
    }

    /// <summary>A story (main text, a header or a footer): its root element and its character map.</summary>
    internal sealed class StoryModel
    {
        public readonly DocModel Doc;
        public OpenXmlCompositeElement Root;
        public readonly int StoryType;
        public OpenXmlPart Part;

        private List<Seg> _segs;
        private int _length;
        private Dictionary<OpenXmlElement, Span> _spans;
        private Dictionary<string, Span> _bookmarks;
        private Dictionary<OpenXmlElement, int> _order;

        public StoryModel(DocModel doc, OpenXmlCompositeElement root, int storyType, OpenXmlPart part)
        {
            Doc = doc; Root = root; StoryType = storyType; Part = part;
        }

        public void Invalidate() { _segs = null; }

        public List<Seg> Segs { get { Ensure(); return _segs; } }
        public int Length { get { Ensure(); return _length; } }

        public Span SpanOf(OpenXmlElement el)
        {
            Ensure();
            Span s;
            if (el != null && _spans.TryGetValue(el, out s)) return s;
            return new Span(-1, -1);
        }

        public bool Contains(OpenXmlElement el) { Ensure(); return el != null && _spans.ContainsKey(el); }

        public int OrderOf(OpenXmlElement el) { Ensure(); int i; return _order.TryGetValue(el, out i) ? i : -1; }

        public Dictionary<string, Span> Bookmarks { get { Ensure(); return _bookmarks; } }

        public IEnumerable<OpenXmlElement> Elements { get { Ensure(); return _order.OrderBy(k => k.Value).Select(k => k.Key); } }

        private void Ensure()
        {
            if (_segs != null) return;
            lock (Doc.Sync)
            {
                if (_segs != null) return;
                _build = new List<Seg>();
                _spans = new Dictionary<OpenXmlElement, Span>();
                _bookmarks = new Dictionary<string, Span>(StringComparer.OrdinalIgnoreCase);
                _order = new Dictionary<OpenXmlElement, int>();
                _bmIds = new Dictionary<string, Tuple<string, int>>();
                _pos = 0; _fieldDepth = new Stack<bool>();
                Walk(Root);
                _length = _pos;
                _bmIds = null;
                _segs = _build; // published last: readers see a finished map
                _build = null;
            }
        }

        private List<Seg> _build;

        private int _pos;
        private Stack<bool> _fieldDepth; // true while in the code part of a complex field
        private Dictionary<string, Tuple<string, int>> _bmIds;

        private void Add(SegKind k, OpenXmlElement el, string text, int len)
        {
            _build.Add(new Seg { Start = _pos, Length = len, Kind = k, El = el, Text = text });
            _pos += len;
        }

        private bool InFieldCode { get { return _fieldDepth.Count > 0 && _fieldDepth.Peek(); } }

        private void Walk(OpenXmlElement e)
        {
            foreach (var c in e.ChildElements) WalkEl(c);
        }

        private void Mark(OpenXmlElement el, int start)
        {
            _spans[el] = new Span(start, _pos);
            _order[el] = _order.Count;
        }

        private void WalkEl(OpenXmlElement c)
        {
            if (c is W.Paragraph)
            {
                int s = _pos; _order[c] = _order.Count;
                Walk(c);
                Add(SegKind.ParaMark, c, "\r", 1);
                _spans[c] = new Span(s, _pos);
            }
            else if (c is W.Run)
            {
                foreach (var rc in c.ChildElements) WalkRunChild(rc);
            }
            else if (c is W.Table)
            {
                int s = _pos; _order[c] = _order.Count;
                Walk(c);
                _spans[c] = new Span(s, _pos);
            }
            else if (c is W.TableRow)
            {
                int s = _pos; _order[c] = _order.Count;
                Walk(c);
                Add(SegKind.RowEnd, c, "\r\a", 1);
                _spans[c] = new Span(s, _pos);
            }
            else if (c is W.TableCell)
            {
                int s = _pos; _order[c] = _order.Count;
                Walk(c);
                var last = _build.Count > 0 ? _build[_build.Count - 1] : null;
                if (last != null && last.Kind == SegKind.ParaMark && last.Start >= s)
                {
                    last.Kind = SegKind.CellEnd; last.Text = "\r\a"; last.Cell = c;
                }
                else
                {
                    Add(SegKind.CellEnd, null, "\r\a", 1);
                    _build[_build.Count - 1].Cell = c;
                }
                _spans[c] = new Span(s, _pos);
            }
            else if (c is W.SdtElement)
            {
                int s = _pos; _order[c] = _order.Count;
                Add(SegKind.SdtStart, c, "", 1);
                var content = c.ChildElements.FirstOrDefault(x => x is W.SdtContentBlock || x is W.SdtContentRun || x is W.SdtContentRow || x is W.SdtContentCell);
                if (content != null) Walk(content);
                Add(SegKind.SdtEnd, c, "", 1);
                _spans[c] = new Span(s, _pos);
            }
            else if (c is W.BookmarkStart)
            {
                var b = (W.BookmarkStart)c;
                if (b.Id != null && b.Name != null) _bmIds[b.Id.Value] = Tuple.Create(b.Name.Value, _pos);
            }
            else if (c is W.BookmarkEnd)
            {
                var b = (W.BookmarkEnd)c;
                Tuple<string, int> t;
                if (b.Id != null && _bmIds.TryGetValue(b.Id.Value, out t)) _bookmarks[t.Item1] = new Span(t.Item2, _pos);
            }
            else if (c is W.DeletedRun || c is W.MoveFromRun || c is W.ParagraphProperties || c is W.SectionProperties
                || c is W.SdtProperties || c is W.SdtEndCharProperties || c is W.TableProperties || c is W.TableGrid
                || c is W.TableRowProperties || c is W.TableCellProperties || c is W.RunProperties || c is W.TablePropertyExceptions)
            {
            }
            else if (c is AlternateContentFallback)
            {
                // only the choice is read, as Word does
            }
            else if (c is W.SimpleField)
            {
                Walk(c);
            }
            else if (c is OpenXmlCompositeElement)
            {
                // hyperlinks, inserted runs, custom XML and smart tags: walk into
                Walk(c);
            }
        }

        private void WalkRunChild(OpenXmlElement rc)
        {
            if (rc is W.FieldChar)
            {
                var t = ((W.FieldChar)rc).FieldCharType?.Value;
                if (t == W.FieldCharValues.Begin) _fieldDepth.Push(true);
                else if (t == W.FieldCharValues.Separate) { if (_fieldDepth.Count > 0) { _fieldDepth.Pop(); _fieldDepth.Push(false); } }
                else if (t == W.FieldCharValues.End) { if (_fieldDepth.Count > 0) _fieldDepth.Pop(); }
                return;
            }
            // Field code text and the field's begin, separator and end characters get no positions
            // here. In Word they hold character positions, and Field.Code is itself a Range.
            // Offsets after a complex field therefore come out smaller in this stub than in Word.
            if (InFieldCode) return;
            if (rc is W.Text)
            {
                var s = ((W.Text)rc).Text ?? "";
                if (s.Length > 0) Add(SegKind.Text, rc, s, s.Length);
            }
            else if (rc is W.TabChar || rc is W.PositionalTab) Add(SegKind.Char, rc, "\t", 1);
            else if (rc is W.Break)
            {
                var bt = ((W.Break)rc).Type?.Value;
                Add(SegKind.Char, rc, bt == W.BreakValues.Page ? "\f" : bt == W.BreakValues.Column ? "\u000e" : "\v", 1);
            }
            else if (rc is W.CarriageReturn) Add(SegKind.Char, rc, "\v", 1);
            else if (rc is W.NoBreakHyphen) Add(SegKind.Char, rc, "\u001e", 1);
            else if (rc is W.SoftHyphen) Add(SegKind.Char, rc, "\u001f", 1);
            else if (rc is W.SymbolChar)
            {
                var ch = ((W.SymbolChar)rc).Char?.Value;
                int code;
                string s = "?";
                if (ch != null && int.TryParse(ch, global::System.Globalization.NumberStyles.HexNumber, null, out code))
                {
                    if (code >= 0xF000) code -= 0xF000;
                    s = char.ConvertFromUtf32(code);
                }
                Add(SegKind.Char, rc, s, 1);
            }
            else if (rc is W.Drawing || rc is W.Picture || rc is W.EmbeddedObject) Add(SegKind.Char, rc, "\u0001", 1);
        }

        // ---------------------------------------------------------------- queries

        public int SegIndexAt(int pos)
        {
            var segs = Segs;
            int lo = 0, hi = segs.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                var s = segs[mid];
                if (pos < s.Start) hi = mid - 1;
                else if (pos >= s.End) lo = mid + 1;
                else return mid;
            }
            return -1;
        }

        public Seg SegAt(int pos) { int i = SegIndexAt(pos); return i < 0 ? null : Segs[i]; }

        public IEnumerable<Seg> SegsIn(int start, int end)
        {
            var segs = Segs;
            int i = SegIndexAt(start);
            if (i < 0) yield break;
            for (; i < segs.Count && segs[i].Start < end; i++) yield return segs[i];
        }

        public string GetText(int start, int end)
        {
            if (end <= start) return "";
            var sb = new StringBuilder();
            foreach (var s in SegsIn(start, end))
            {
                if (s.Kind == SegKind.Text)
                {
                    int a = Math.Max(start, s.Start) - s.Start, b = Math.Min(end, s.End) - s.Start;
                    sb.Append(s.Text, a, b - a);
                }
                else sb.Append(s.Text);
            }
            return sb.ToString();
        }

        /// <summary>Elements of type T whose span overlaps [start,end) (or holds the insertion point when collapsed), in document order.</summary>
        public List<T> Overlapping<T>(int start, int end) where T : OpenXmlElement
        {
            Ensure();
            var res = new List<T>();
            foreach (var kv in _spans)
            {
                var el = kv.Key as T;
                if (el == null) continue;
                var sp = kv.Value;
                bool hit = start == end ? (sp.Start <= start && start < sp.End) : (sp.Start < end && start < sp.End);
                if (hit) res.Add(el);
            }
            res.Sort((a, b) => OrderOf(a).CompareTo(OrderOf(b)));
            return res;
        }

        /// <summary>Elements of type T entirely inside [start,end).</summary>
        public List<T> Inside<T>(int start, int end) where T : OpenXmlElement
        {
            Ensure();
            var res = new List<T>();
            foreach (var kv in _spans)
            {
                var el = kv.Key as T;
                if (el == null) continue;
                if (kv.Value.Start >= start && kv.Value.End <= end) res.Add(el);
            }
            res.Sort((a, b) => OrderOf(a).CompareTo(OrderOf(b)));
            return res;
        }

        /// <summary>Content span of a content control: inside its two markers.</summary>
        public Span ContentSpan(OpenXmlElement sdt)
        {
            var sp = SpanOf(sdt);
            if (sp.Start < 0) return sp;
            return new Span(sp.Start + 1, sp.End - 1);
        }

        /// <summary>Innermost content control whose content holds [start,end).</summary>
        public W.SdtElement InnermostSdt(int start, int end)
        {
            W.SdtElement best = null; int bestLen = int.MaxValue;
            Ensure();
            foreach (var kv in _spans)
            {
                var sdt = kv.Key as W.SdtElement;
                if (sdt == null) continue;
                int cs = kv.Value.Start + 1, ce = kv.Value.End - 1;
                if (cs <= start && end <= ce && (start < ce || start == cs || end <= ce))
                {
                    int len = ce - cs;
                    if (len < bestLen || (len == bestLen && OrderOf(sdt) > OrderOf(best))) { best = sdt; bestLen = len; }
                }
            }
            return best;
        }
    }

    /// <summary>One open document.</summary>
    internal sealed partial class DocModel
    {
        public readonly AppModel App;
        /// <summary>
        /// Held while the model is read or changed. Word's documents are its main thread's: that thread holds this (its Word's)
        /// lock while it is busy, so a call from another thread (an add-in's background task) waits until Word is idle.
        /// </summary>
        public object Sync { get { return App; } }
        public MemoryStream Stream;
        public WordprocessingDocument Pkg;
        public string FullName;       // "" for an unsaved document
        public string DisplayName;
        public bool IsTemplateFile;
        public string AttachedTemplatePath;
        public bool Saved = true;
        public bool Closed;
        public bool ReadOnly;
        public bool TrackRevisions;
        public bool ShowRevisions = true;
        public readonly List<StoryModel> Stories = new List<StoryModel>();
        public readonly List<WeakReference<Range>> LiveRanges = new List<WeakReference<Range>>();
        // the document's events (any wrapper of this document adds to these)
        public Document_ContentControlAfterAddEventHandler CcAfterAdd;
        public Document_ContentControlBeforeDeleteEventHandler CcBeforeDelete;
        public Document_ContentControlOnEnterEventHandler CcOnEnter;
        public Document_ContentControlOnExitEventHandler CcOnExit;
        public readonly WindowModel Window;
        public OfficeApi.Model.CustomXmlStore XmlStore;
        public readonly List<OpenXmlElement> UndoStack = new List<OpenXmlElement>();
        public int Version;

        public DocModel(AppModel app, byte[] bytes, string fullName, bool isTemplate)
        {
            App = app;
            Stream = new MemoryStream();
            Stream.Write(bytes, 0, bytes.Length);
            Stream.Position = 0;
            Pkg = WordprocessingDocument.Open(Stream, true);
            if (Pkg.DocumentType != WordprocessingDocumentType.Document && Pkg.DocumentType != WordprocessingDocumentType.MacroEnabledDocument && !isTemplate)
                Pkg.ChangeDocumentType(WordprocessingDocumentType.Document);
            FullName = fullName ?? "";
            IsTemplateFile = isTemplate;
            BuildStories();
            Window = new WindowModel(this);
            XmlStore = new OfficeApi.Model.CustomXmlStore(this);
            var settings = Pkg.MainDocumentPart.DocumentSettingsPart?.Settings;
            TrackRevisions = settings?.GetFirstChild<W.TrackRevisions>() != null;
        }

        public MainDocumentPart Main { get { return Pkg.MainDocumentPart; } }
        public W.Body Body { get { return Main.Document.Body; } }

        public void BuildStories()
        {
            Stories.Clear();
            if (Main.Document == null) Main.Document = new W.Document(new W.Body(new W.Paragraph()));
            if (Main.Document.Body == null) Main.Document.AppendChild(new W.Body(new W.Paragraph()));
            // Only the main text, header and footer stories are built here. Word's StoryRanges
            // also holds footnote, endnote, comment and text-frame stories (WdStoryType 2 to 5),
            // which have no model in this stub.
            Stories.Add(new StoryModel(this, Main.Document.Body, 1, Main));
            var sect = Body.Descendants<W.SectionProperties>().ToList();
            foreach (var sp in sect)
            {
                foreach (var hr in sp.Elements<W.HeaderReference>())
                {
                    var part = hr.Id != null ? Main.GetPartById(hr.Id.Value) as HeaderPart : null;
                    if (part?.Header == null || Stories.Any(s => s.Root == part.Header)) continue;
                    var type = hr.Type?.Value;
                    int st = type == W.HeaderFooterValues.First ? 10 : type == W.HeaderFooterValues.Even ? 6 : 7;
                    Stories.Add(new StoryModel(this, part.Header, st, part));
                }
                foreach (var fr in sp.Elements<W.FooterReference>())
                {
                    var part = fr.Id != null ? Main.GetPartById(fr.Id.Value) as FooterPart : null;
                    if (part?.Footer == null || Stories.Any(s => s.Root == part.Footer)) continue;
                    var type = fr.Type?.Value;
                    int st = type == W.HeaderFooterValues.First ? 11 : type == W.HeaderFooterValues.Even ? 8 : 9;
                    Stories.Add(new StoryModel(this, part.Footer, st, part));
                }
            }
        }

        public StoryModel MainStory { get { return Stories[0]; } }

        public IEnumerable<OpenXmlElement> AllStoriesElements()
        {
            foreach (var st in Stories.ToList()) foreach (var e in st.Root.Descendants()) yield return e;
        }

        public List<int> AllStoriesBookmarkIds()
        {
            var l = new List<int>();
            foreach (var b in AllStoriesElements().OfType<W.BookmarkStart>()) { int i; if (int.TryParse(b.Id?.Value, out i)) l.Add(i); }
            return l;
        }

        public StoryModel StoryOf(OpenXmlElement el)
        {
            if (el == null) return null;
            var root = el;
            while (root.Parent != null && !(root is W.Body) && !(root is W.Header) && !(root is W.Footer) && !(root is W.TextBoxContent && Stories.Any(s => s.Root == root))) root = root.Parent;
            foreach (var s in Stories) if (s.Root == root) return s;
            return null;
        }

        public void Changed()
        {
            foreach (var s in Stories) s.Invalidate();
            Saved = false;
            Version++;
        }

        /// <summary>Moves live ranges after an edit at pos that removed 'removed' and added 'added' positions.</summary>
        public void Shift(StoryModel story, int pos, int removed, int added, Range except)
        {
            for (int i = LiveRanges.Count - 1; i >= 0; i--)
            {
                Range r;
                if (!LiveRanges[i].TryGetTarget(out r)) { LiveRanges.RemoveAt(i); continue; }
                if (r == null || ReferenceEquals(r, except) || r.Story != story) continue;
                r.RawStart = ShiftPos(r.RawStart, pos, removed, added, true);
                r.RawEnd = ShiftPos(r.RawEnd, pos, removed, added, false);
                if (r.RawEnd < r.RawStart) r.RawEnd = r.RawStart;
            }
            Window.Selection.ShiftAfterEdit(story, pos, removed, added);
        }

        internal static int ShiftPos(int x, int pos, int removed, int added, bool isStart)
        {
            int delta = added - removed;
            if (x < pos) return x;
            // text put in at a range's end stays outside it; at its start it pushes the range on
            if (x == pos && removed == 0) return isStart ? x + added : x;
            if (x >= pos + removed) return x + delta;
            return pos;
        }

        private int _pruneAt = 4000;

        public void Register(Range r)
        {
            lock (Sync) RegisterCore(r);
        }

        private void RegisterCore(Range r)
        {
            if (LiveRanges.Count > _pruneAt)
            {
                LiveRanges.RemoveAll(w => { Range t; return !w.TryGetTarget(out t); });
                _pruneAt = Math.Max(4000, LiveRanges.Count * 2);
            }
            LiveRanges.Add(new WeakReference<Range>(r));
        }

        // ---------------------------------------------------------------- ids

        private readonly Random _rnd = new Random();
        public int NewSdtId()
        {
            var used = new HashSet<int>(AllSdts().Select(s => s.SdtProperties?.GetFirstChild<W.SdtId>()?.Val?.Value ?? 0));
            int id;
            do { id = _rnd.Next(1, int.MaxValue); } while (used.Contains(id));
            return id;
        }

        public IEnumerable<W.SdtElement> AllSdts()
        {
            foreach (var st in Stories)
                foreach (var s in st.Root.Descendants<W.SdtElement>()) yield return s;
        }

        // ---------------------------------------------------------------- save

        public void FlushParts()
        {
            XmlStore.Flush();
            Main.Document.Save();
            foreach (var st in Stories.Skip(1))
            {
                (st.Root as W.Header)?.Save();
                (st.Root as W.Footer)?.Save();
            }
            Main.DocumentSettingsPart?.Settings?.Save();
        }

        public byte[] ToBytes(WordprocessingDocumentType? asType = null)
        {
            lock (Sync) return ToBytesCore(asType);
        }

        private byte[] ToBytesCore(WordprocessingDocumentType? asType)
        {
            FlushParts();
            if (asType.HasValue && Pkg.DocumentType != asType.Value)
            {
                Pkg.ChangeDocumentType(asType.Value);
                IsTemplateFile = asType.Value == WordprocessingDocumentType.Template;
            }
            // the package is written into its own memory stream (Clone into a new stream fails under Mono's packaging)
            Pkg.Save();
            return Stream.ToArray();
        }

        public void Dispose()
        {
            try { Pkg?.Dispose(); } catch { }
            Pkg = null;
        }

        // ---------------------------------------------------------------- undo (snapshots of the main story)

        /// <summary>
        /// Keeps the main story as it was before the first edit of an open custom undo record, so that Undo
        /// takes the whole record back. Single edits outside a record are not kept (a copy per keystroke of a
        /// large report costs more than the add-in's use of Undo, which is always inside a record, is worth).
        /// </summary>
        public void PushUndo()
        {
            if (!App.UndoRecordModel.Recording || App.UndoRecordModel.SnapshotTaken.Contains(this)) return;
            // Only the body is copied, so Undo in this stub leaves header and footer edits in
            // place. Word's undo also takes back edits made in headers and footers.
            UndoStack.Add(Body.CloneNode(true));
            if (UndoStack.Count > 20) UndoStack.RemoveAt(0);
            App.UndoRecordModel.SnapshotTaken.Add(this);
        }

        public bool Undo()
        {
            if (UndoStack.Count == 0) return false;
            var nb = (W.Body)UndoStack[UndoStack.Count - 1];
            UndoStack.RemoveAt(UndoStack.Count - 1);
            Main.Document.ReplaceChild(nb, Main.Document.Body);
            Stories[0].Root = nb;
            Changed();
            return true;
        }
    }

    internal sealed class WindowModel
    {
        public readonly DocModel Doc;
        public readonly SelectionModel Selection;
        public bool DocumentMap;
        public int ViewType = 3;
        public bool ReadingLayout;
        public bool ShowHiddenText;
        public int LastScrolledTo;
        private readonly int _numberHwnd;
        private static int _nextHwnd = 0x10010;
        private global::System.Windows.Forms.Form _frame;
        private global::System.Windows.Forms.Control _workPane;
        private bool _noFrame;

        /// <summary>The window's handle. In a visible Word (one a user started) it is a real window
        /// that dialogs can be owned by: a hidden frame made when the handle is first asked for.
        /// An invisible Word (started through automation, as tests do) or one without a display
        /// has a number of its own, which owns no dialog.
        /// The frame holds Word's inner windows as child windows, each control's Name standing for
        /// its window class: the command bar dock, in it the work pane titled with the caption, in
        /// it the document window ("_WwG", "XForms Parent").</summary>
        public int Hwnd
        {
            get
            {
                if (_frame == null && !_noFrame && Doc.App.Visible)
                {
                    try
                    {
                        var frame = new global::System.Windows.Forms.Form { Text = Doc.DisplayName + " - Word", ShowInTaskbar = false };
                        var dock = new global::System.Windows.Forms.Control { Name = "MsoCommandBarDock" };
                        var workPane = new global::System.Windows.Forms.Control { Name = "MsoWorkPane" };
                        var docWindow = new DocumentWindowControl { Name = "_WwG", Text = "XForms Parent" };
                        frame.Controls.Add(dock);
                        dock.Controls.Add(workPane);
                        workPane.Controls.Add(docWindow);
                        foreach (var window in new global::System.Windows.Forms.Control[] { frame, dock, workPane, docWindow })
                            window.Handle.ToInt64();
                        _frame = frame;
                        _workPane = workPane;
                    }
                    catch (Exception)
                    {
                        _noFrame = true;
                    }
                }
                // the work pane's title follows the caption (a save under another name changes it)
                if (_workPane != null && _workPane.Text != Doc.DisplayName) _workPane.Text = Doc.DisplayName;
                return _frame != null ? (int)_frame.Handle : _numberHwnd;
            }
        }

        /// <summary>Word destroys a document's window when the document closes.</summary>
        public void Destroy()
        {
            _noFrame = true;
            if (_frame == null) return;
            _frame.Dispose();
            _frame = null;
            _workPane = null;
        }

        public WindowModel(DocModel doc)
        {
            Doc = doc;
            _numberHwnd = global::System.Threading.Interlocked.Add(ref _nextHwnd, 16);
            Selection = new SelectionModel(this);
        }
    }

    /// <summary>
    /// Word's document window. Add-ins subclass it (NativeWindow.AssignHandle) to hear its WM_DESTROY,
    /// as Windows sends it to every window procedure in the chain. Mono's WinForms drops it for the
    /// subclassing windows once the control has let go of its handle on WM_DESTROY; this window
    /// passes it on to them.
    /// </summary>
    internal sealed class DocumentWindowControl : global::System.Windows.Forms.Control
    {
        private const int WM_DESTROY = 0x0002;
        private static readonly global::System.Reflection.MethodInfo WndProcOfWindow = typeof(global::System.Windows.Forms.NativeWindow).GetMethod("WndProc",
            global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null,
            new[] { typeof(global::System.Windows.Forms.Message).MakeByRefType() }, null);

        protected override void WndProc(ref global::System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            if (m.Msg != WM_DESTROY || Environment.OSVersion.Platform == PlatformID.Win32NT) return;
            global::System.Windows.Forms.NativeWindow subclass, last = null;
            while ((subclass = global::System.Windows.Forms.NativeWindow.FromHandle(m.HWnd)) != null && subclass != last)
            {
                WndProcOfWindow.Invoke(subclass, new object[] { global::System.Windows.Forms.Message.Create(m.HWnd, m.Msg, m.WParam, m.LParam) });
                last = subclass;
            }
        }
    }

    internal sealed class SelectionModel
    {
        public readonly WindowModel Win;
        public StoryModel Story;
        public int Start, End;
        public SelectionModel(WindowModel w) { Win = w; Story = w.Doc.MainStory; }

        public void ShiftAfterEdit(StoryModel st, int pos, int removed, int added)
        {
            if (st != Story) return;
            Start = DocModel.ShiftPos(Start, pos, removed, added, true);
            End = DocModel.ShiftPos(End, pos, removed, added, false);
            if (End < Start) End = Start;
        }

        public void Clamp()
        {
            if (Story == null || Story.Root.Parent == null && !(Story.Root is W.Body)) Story = Win.Doc.MainStory;
            int len = Story.Length;
            if (Start > len) Start = len;
            if (End > len) End = len;
            if (Start < 0) Start = 0;
            if (End < Start) End = Start;
        }
    }

    internal sealed class UndoRecordModel
    {
        public bool Recording;
        public string Name = "";
        public int Depth;
        public readonly HashSet<DocModel> SnapshotTaken = new HashSet<DocModel>();
    }
}

namespace NetOffice.WordApi.Model
{
    using NetOffice.OfficeApi.Model;

    // content-control data binding (two-way sync with custom XML parts) and placeholders
    internal static class Binding
    {
        public static W.DataBinding Of(W.SdtElement sdt) { return sdt.SdtProperties?.GetFirstChild<W.DataBinding>(); }

        public static int TypeOf(W.SdtElement sdt)
        {
            var pr = sdt.SdtProperties;
            if (pr == null) return 0;
            if (pr.GetFirstChild<W.SdtContentText>() != null) return 1;
            if (pr.GetFirstChild<W.SdtContentPicture>() != null) return 2;
            if (pr.GetFirstChild<W.SdtContentComboBox>() != null) return 3;
            if (pr.GetFirstChild<W.SdtContentDropDownList>() != null) return 4;
            if (pr.GetFirstChild<W.SdtContentDocPartObject>() != null || pr.GetFirstChild<W.SdtContentDocPartList>() != null) return 5;
            if (pr.GetFirstChild<W.SdtContentDate>() != null) return 6;
            if (pr.GetFirstChild<W.SdtContentGroup>() != null) return 7;
            if (pr.GetFirstChild<W14.SdtContentCheckBox>() != null) return 8;
            if (pr.GetFirstChild<W15.SdtRepeatedSection>() != null) return 9;
            if (pr.GetFirstChild<W15.SdtRepeatedSectionItem>() != null) return 10;
            return 0;
        }

        public static bool IsChecked(W.SdtElement sdt)
        {
            var cb = sdt.SdtProperties?.GetFirstChild<W14.SdtContentCheckBox>();
            var v = cb?.GetFirstChild<W14.Checked>()?.Val?.Value;
            return v == W14.OnOffValues.One || v == W14.OnOffValues.True;
        }

        public static IEnumerable<W.ListItem> ListItems(W.SdtElement sdt)
        {
            var pr = sdt.SdtProperties;
            OpenXmlElement list = (OpenXmlElement)pr?.GetFirstChild<W.SdtContentComboBox>() ?? pr?.GetFirstChild<W.SdtContentDropDownList>();
            return list == null ? Enumerable.Empty<W.ListItem>() : list.Elements<W.ListItem>();
        }

        /// <summary>The value a control writes to its mapped node.</summary>
        public static string ValueOf(StoryModel st, W.SdtElement sdt)
        {
            if (TypeOf(sdt) == 8) return IsChecked(sdt) ? "true" : "false";
            if (Edit.ShowingPlaceholder(sdt)) return "";
            var sp = st.ContentSpan(sdt);
            var text = st.GetText(sp.Start, sp.End);
            if (text.EndsWith("\r")) text = text.Substring(0, text.Length - 1);
            var item = ListItems(sdt).FirstOrDefault(i => i.DisplayText?.Value == text);
            if (item != null && item.Value != null) return item.Value.Value;
            return text;
        }
    }


}

namespace NetOffice.WordApi.Model
{
    internal static class XExt
    {
        public static IEnumerable<OpenXmlElement> AncestorsAndSelf(this OpenXmlElement e)
        {
            for (var p = e; p != null; p = p.Parent) yield return p;
        }

        public static IEnumerable<OpenXmlElement> DescendantsAndSelf(this OpenXmlElement e)
        {
            yield return e;
            foreach (var d in e.Descendants()) yield return d;
        }
    }
}
