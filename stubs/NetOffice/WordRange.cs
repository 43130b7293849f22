// Stands in for NetOffice.WordApi.Range, Find, Font, ParagraphFormat and ListFormat: a (start,end) span over a story's character stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi
{
    public class Range : COMObject
    {
        internal readonly StoryModel Story;
        internal int RawStart, RawEnd;

        internal Range(StoryModel st, int start, int end)
        {
            Story = st; RawStart = start; RawEnd = Math.Max(start, end);
            st.Doc.Register(this);
        }

        internal DocModel D { get { return Story.Doc; } }

        private int Len { get { return Story.Length; } }

        public int Start
        {
            get { return Math.Min(RawStart, Len); }
            set { RawStart = Math.Max(0, Math.Min(value, Len)); if (RawEnd < RawStart) RawEnd = RawStart; }
        }

        public int End
        {
            get { return Math.Max(Start, Math.Min(RawEnd, Len)); }
            set { RawEnd = Math.Max(0, Math.Min(value, Len)); if (RawStart > RawEnd) RawStart = RawEnd; }
        }

        public void SetRange(int start, int end)
        {
            if (end < start) { var t = start; start = end; end = t; }
            RawStart = Math.Max(0, Math.Min(start, Len)); RawEnd = Math.Max(RawStart, Math.Min(end, Len));
        }

        public Application Application { get { return new Application(D.App); } }
        public Document Document { get { return new Document(D); } }
        public Range Duplicate { get { return new Range(Story, Start, End); } }
        public WdStoryType StoryType { get { return (WdStoryType)Story.StoryType; } }

        public string Text
        {
            get { return Story.GetText(Start, End); }
            set
            {
                var sp = Edit.ReplaceText(Story, Start, End, value ?? "", this);
                RawStart = sp.Start; RawEnd = sp.End;
            }
        }

        /// <summary>
        /// This stub ignores the unit and count arguments: it removes only the range, or the single
        /// character after a collapsed range, and returns 1 (0 at the story's end). Word's
        /// Range.Delete removes the given count of units and returns how many it deleted.
        /// </summary>
        public int Delete(object unit = null, object count = null)
        {
            int s = Start, e = End;
            if (s == e)
            {
                if (e >= Len) return 0;
                e = s + 1;
            }
            Edit.Delete(Story, s, e, this);
            RawStart = RawEnd = s;
            return 1;
        }

        public void InsertAfter(string text)
        {
            int pos = End;
            if (pos >= Len && Len > 0) pos = Len - 1;
            int s = Start;
            var sp = Edit.ReplaceText(Story, pos, pos, text ?? "", this);
            RawStart = Math.Min(s, sp.Start); RawEnd = sp.End;
        }

        public void InsertBefore(string text)
        {
            int s = Start, e = End;
            var sp = Edit.ReplaceText(Story, s, s, text ?? "", this);
            RawStart = s; RawEnd = e + (sp.End - sp.Start);
        }

        public void InsertParagraphAfter() { InsertAfter("\r"); }

        /// <summary>Inserts the body of another .docx at this range.</summary>
        public void InsertFile(string fileName, object range = null, object confirmConversions = null, object link = null, object attachment = null)
        {
            // Here the file is always opened as a .docx package, read-only from memory. The range,
            // confirmConversions, link and attachment arguments are ignored. Word's InsertFile
            // also converts other formats, can insert only a named range or bookmark of the file,
            // and can link to it.
            var bytes = File.ReadAllBytes(fileName);
            using (var ms = new MemoryStream(bytes))
            using (var src = WordprocessingDocument.Open(ms, false))
            {
                var body = src.MainDocumentPart.Document.Body;
                var blocks = body.ChildElements.Where(x => !(x is W.SectionProperties)).ToList();
                var copies = PartCopy.PrepareBlocks(src.MainDocumentPart, D.Main, blocks);
                var sp = Edit.InsertBlocks(Story, Start, End, copies, this);
                RawStart = sp.Start; RawEnd = sp.End;
            }
        }

        /// <summary>Inserts WordprocessingML (a flat OPC package or a w:document).</summary>
        public void InsertXML(string xml, object transform = null)
        {
            // The transform argument is ignored in this stub; Word applies the given XSLT
            // transform to the XML before inserting it.
            var blocks = FlatOpc.BodyBlocks(xml, D.Main);
            var sp = Edit.InsertBlocks(Story, Start, End, blocks, this);
            RawStart = sp.Start; RawEnd = sp.End;
        }

        public Range FormattedText
        {
            get { return Duplicate; }
            set
            {
                if (value == null) return;
                var frag = Edit.CopyFragment(value.Story, value.Start, value.End);
                if (value.D != D) frag = PartCopy.PrepareBlocks(value.D.Main, D.Main, frag);
                // whole rows put on whole rows go in above them, as pasted rows do; the target rows stay
                var srcRows = value.Story.Inside<W.TableRow>(value.Start, value.End);
                var dstRows = Story.Inside<W.TableRow>(Start, End);
                if (srcRows.Count > 0 && frag.All(f => f is W.TableRow || f is W.SdtRow) && dstRows.Count > 0)
                {
                    lock (D.Sync)
                    {
                        D.PushUndo();
                        int before = Len, s = Story.SpanOf(dstRows[0]).Start;
                        var anchor = dstRows[0];
                        foreach (var f in frag) { Edit.RenumberSdts(D, f); anchor.InsertBeforeSelf(f); }
                        D.Changed();
                        int added = Len - before;
                        D.Shift(Story, s, 0, added, this);
                        RawStart = s; RawEnd = s + added;
                    }
                    Edit.RaiseAddedIn(Story, RawStart, RawEnd);
                    return;
                }
                var sp = Edit.InsertBlocks(Story, Start, End, frag, this);
                RawStart = sp.Start; RawEnd = sp.End;
            }
        }

        public object Information(WdInformation type)
        {
            return RangeInfo.Information(Story, Start, End, type);
        }

        public bool InRange(Range range)
        {
            if (range == null || range.Story != Story) return false;
            return Start >= range.Start && End <= range.End;
        }

        public int Expand(object unit = null)
        {
            int before = End - Start;
            var u = Document.IsGiven(unit) ? (WdUnits)Convert.ToInt32(unit) : WdUnits.wdWord;
            var sp = RangeInfo.ExpandSpan(Story, Start, End, u);
            RawStart = sp.Start; RawEnd = sp.End;
            return (End - Start) - before;
        }

        public Range Next(object unit = null, object count = null)
        {
            var u = Document.IsGiven(unit) ? (WdUnits)Convert.ToInt32(unit) : WdUnits.wdCharacter;
            int n = Document.IsGiven(count) ? Convert.ToInt32(count) : 1;
            var sp = new Span(Start, End);
            for (int i = 0; i < n; i++)
            {
                var nx = RangeInfo.NextUnit(Story, sp, u);
                if (nx == null) return null;
                sp = nx.Value;
            }
            return new Range(Story, sp.Start, sp.End);
        }

        public Range Previous(object unit = null, object count = null)
        {
            var u = Document.IsGiven(unit) ? (WdUnits)Convert.ToInt32(unit) : WdUnits.wdCharacter;
            int n = Document.IsGiven(count) ? Convert.ToInt32(count) : 1;
            var sp = new Span(Start, End);
            for (int i = 0; i < n; i++)
            {
                var pv = RangeInfo.PreviousUnit(Story, sp, u);
                if (pv == null) return null;
                sp = pv.Value;
            }
            return new Range(Story, sp.Start, sp.End);
        }

        public void Select()
        {
            D.App.MoveSelection(D.Window, Story, Start, End);
        }

        // ------------------------------------------------------------ formatting

        public Font Font
        {
            get { return new Font(Story, Start, End); }
            set { if (value != null) new Font(Story, Start, End).CopyFrom(value); }
        }

        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(Story, Start, End); } }
        public ListFormat ListFormat { get { return new ListFormat(Story, Start, End); } }
        public int Bold { get { return Font.Bold; } set { Font.Bold = value; } }

        // ------------------------------------------------------------ collections

        public Paragraphs Paragraphs { get { return new Paragraphs(Story, () => Story.Overlapping<W.Paragraph>(Start, End)); } }
        public Tables Tables { get { return new Tables(Story, () => RangeInfo.TablesIn(Story, Start, End)); } }
        public Rows Rows
        {
            get
            {
                return new Rows(Story, () =>
                {
                    var rows = Story.Overlapping<W.TableRow>(Start, End);
                    var inner = RangeInfo.InnermostTableAt(Story, Start);
                    if (inner != null) rows = rows.Where(r => RangeInfo.TableOf(r) == inner).ToList();
                    return rows;
                }, null);
            }
        }
        public Cells Cells
        {
            get
            {
                return new Cells(Story, () =>
                {
                    var inner = RangeInfo.InnermostTableAt(Story, Start);
                    var cells = Story.Overlapping<W.TableCell>(Start, End);
                    if (inner != null) cells = cells.Where(c => RangeInfo.TableOf(c) == inner).ToList();
                    return cells;
                });
            }
        }

        public ContentControls ContentControls
        {
            get
            {
                int s = Start, e = End;
                return new ContentControls(D, () => RangeInfo.ContentControlsIn(Story, s, e));
            }
        }

        public ContentControl ParentContentControl
        {
            get
            {
                var sdt = Story.InnermostSdt(Start, End);
                return sdt == null ? null : new ContentControl(D, sdt);
            }
        }

        public Bookmarks Bookmarks { get { return new Bookmarks(D, this); } }
        public Comments Comments { get { return new Comments(D, this); } }
        public Revisions Revisions { get { return new Revisions(D, null, Story, Start, End); } }
        public ShapeRange ShapeRange { get { return new ShapeRange(); } }

        public Find Find { get { return _find ?? (_find = new Find(this)); } }
        private Find _find;

        public Range NextStoryRange
        {
            get
            {
                // next story of the same kind (headers after headers)
                var same = D.Stories.Where(s => s.StoryType == Story.StoryType).ToList();
                int i = same.IndexOf(Story);
                if (i < 0 || i + 1 >= same.Count) return null;
                var n = same[i + 1];
                return new Range(n, 0, n.Length);
            }
        }

        public string WordOpenXML { get { return FlatOpc.FromRange(Story, Start, End); } }

        /// <summary>WordprocessingML 2003 of the range (paragraphs, runs, w:t).</summary>
        public string XML { get { return FlatOpc.Word2003Xml(Story, Start, End); } }

        public void ExportFragment(string fileName, WdSaveFormat format)
        {
            if (format == WdSaveFormat.wdFormatFilteredHTML || format == WdSaveFormat.wdFormatHTML)
                File.WriteAllText(fileName, HtmlExport.ToHtml(Story, Start, End), new UTF8Encoding(false));
            else
            {
                var frag = Edit.CopyFragment(Story, Start, End);
                FlatOpc.WriteDocx(fileName, D, frag);
            }
        }

        public override object UnderlyingObject { get { return this; } }
    }

    // ------------------------------------------------------------------ find

    public class Find : COMObject
    {
        private readonly Range _range;
        private bool _started;
        private int _limit;

        internal Find(Range r) { _range = r; }

        public string Text { get; set; } = "";
        public bool Forward { get; set; } = true;
        public WdFindWrap Wrap { get; set; } = WdFindWrap.wdFindStop;
        public bool Format { get; set; }
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }
        public ParagraphFormat ParagraphFormat { get { return _pf ?? (_pf = new ParagraphFormat()); } set { _pf = value; } }
        private ParagraphFormat _pf;

        public void ClearFormatting() { _pf = new ParagraphFormat(); Format = false; }

        /// <summary>Searches forward (or back) from the range; on a hit the range becomes the match.</summary>
        public bool Execute(object findText = null, object matchCase = null, object matchWholeWord = null, object matchWildcards = null,
            object matchSoundsLike = null, object matchAllWordForms = null, object forward = null, object wrap = null, object format = null,
            object replaceWith = null, object replace = null, object matchKashida = null, object matchDiacritics = null,
            object matchAlefHamza = null, object matchControl = null)
        {
            // This stub reads only findText, matchCase and forward here, and replace and
            // replaceWith below. The wildcard, sounds-like, word-form, wrap, format and whole-word
            // arguments are ignored, so MatchWholeWord and Format come only from the properties.
            // The Wrap property is never read, so a search never wraps around as Word's does with
            // wdFindContinue.
            if (Document.IsGiven(findText)) Text = Convert.ToString(findText);
            if (Document.IsGiven(matchCase)) MatchCase = Convert.ToBoolean(matchCase);
            if (Document.IsGiven(forward)) Forward = Convert.ToBoolean(forward);
            var st = _range.Story;
            int len = st.Length;
            int from, to;
            if (!_started)
            {
                _started = true;
                if (_range.Start == _range.End) { from = _range.Start; to = len; _limit = len; }
                else { from = _range.Start; to = _range.End; _limit = len; }
            }
            else { from = _range.End; to = _limit; }
            if (!Forward) { to = _range.Start; from = 0; }
            int[] map;
            var text = RangeInfo.TextWithMap(st, from, to, out map);
            var needle = Text ?? "";
            var level = Format && _pf != null ? _pf.CriteriaOutlineLevel : null;
            var cmp = MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (needle.Length == 0)
            {
                if (level == null) return false;
                // whole paragraphs of the outline level
                foreach (var p in st.Overlapping<W.Paragraph>(from, Math.Max(from + 1, to)))
                {
                    var sp = st.SpanOf(p);
                    if (sp.Start < from) continue;
                    if (RangeInfo.OutlineLevelOf(st.Doc, p) == (int)level.Value) { _range.SetRange(sp.Start, sp.End); return true; }
                }
                return false;
            }
            int idx = Forward ? text.IndexOf(needle, cmp) : text.LastIndexOf(needle, cmp);
            while (idx >= 0)
            {
                int s = map[idx], e = map[idx + needle.Length - 1] + 1;
                bool ok = true;
                if (level != null)
                {
                    var p = st.Overlapping<W.Paragraph>(s, s + 1).LastOrDefault();
                    ok = p != null && RangeInfo.OutlineLevelOf(st.Doc, p) == (int)level.Value;
                }
                if (ok && MatchWholeWord)
                {
                    bool lb = idx == 0 || !char.IsLetterOrDigit(text[idx - 1]);
                    bool rb = idx + needle.Length >= text.Length || !char.IsLetterOrDigit(text[idx + needle.Length]);
                    ok = lb && rb;
                }
                if (ok)
                {
                    // Any nonzero replace value replaces only this one match and then returns.
                    // Word's wdReplaceAll replaces every match in the searched range.
                    if (Document.IsGiven(replace) && Convert.ToInt32(replace) != 0 && Document.IsGiven(replaceWith))
                    {
                        _range.SetRange(s, e);
                        _range.Text = Convert.ToString(replaceWith);
                    }
                    else _range.SetRange(s, e);
                    return true;
                }
                idx = Forward ? text.IndexOf(needle, idx + 1, cmp) : (idx == 0 ? -1 : text.LastIndexOf(needle, idx - 1, cmp));
            }
            return false;
        }
    }

    // ------------------------------------------------------------------ character formatting

    public class Font : COMObject
    {
        private readonly StoryModel _st;
        private readonly int _s, _e;

        internal Font(StoryModel st, int s, int e) { _st = st; _s = s; _e = e; }

        private W.RunProperties FirstProps()
        {
            var seg = _st.SegsIn(_s, Math.Max(_e, _s + 1)).FirstOrDefault(x => x.Kind == SegKind.Text || x.Kind == SegKind.Char);
            var run = seg?.El.Parent as W.Run;
            if (run != null) return run.RunProperties;
            var p = _st.Overlapping<W.Paragraph>(_s, Math.Max(_e, _s + 1)).FirstOrDefault();
            return p?.Descendants<W.Run>().FirstOrDefault()?.RunProperties;
        }

        private void Apply(Action<W.RunProperties> set)
        {
            var runs = Edit.RunsIn(_st, _s, _e);
            if (runs.Count == 0 && _s == _e) return;
            foreach (var r in runs)
            {
                var rp = r.RunProperties ?? r.PrependChild(new W.RunProperties());
                set(rp);
            }
            // paragraph marks in the range take the formatting too
            foreach (var p in _st.Overlapping<W.Paragraph>(_s, _e))
            {
                var sp = _st.SpanOf(p);
                if (sp.End > _e || sp.End - 1 < _s) continue;
            }
            _st.Doc.Changed();
        }

        private T Get<T>(string key, Func<W.RunProperties, T> get, T dflt)
        {
            // The key and default arguments are ignored, and every value comes from the first run
            // in the span, then its style chain. Word's Font properties return wdUndefined
            // (9999999) when the range has mixed formatting; this stub never does.
            return get(Effective());
        }

        /// <summary>What the text shows, as Word's Font answers: each property from the run, else its paragraph style (and the styles it is based on), else the document defaults.</summary>
        private W.RunProperties Effective()
        {
            var doc = _st.Doc;
            var chain = new List<OpenXmlElement>();
            var rp = FirstProps();
            if (rp != null) chain.Add(rp);
            var p = _st.Overlapping<W.Paragraph>(_s, Math.Max(_e, _s + 1)).FirstOrDefault();
            foreach (var style in RangeInfo.StyleChain(doc, p?.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? RangeInfo.DefaultParaStyle(doc)))
                if (style.StyleRunProperties != null) chain.Add(style.StyleRunProperties);
            var defaults = doc.Main.StyleDefinitionsPart?.Styles?.DocDefaults?.RunPropertiesDefault?.RunPropertiesBaseStyle;
            if (defaults != null) chain.Add(defaults);
            var effective = new W.RunProperties();
            foreach (var props in chain)
                foreach (var child in props.ChildElements)
                    if (!effective.ChildElements.Any(x => x.GetType() == child.GetType())) effective.AppendChild(child.CloneNode(true));
            return effective;
        }

        private void Set(string key, object value, Action<W.RunProperties> set)
        {
            Apply(set);
        }

        private static int OnOff(W.OnOffType t) { return t == null ? 0 : (t.Val == null || t.Val.Value ? -1 : 0); }

        public int Bold
        {
            get { return Get("Bold", rp => OnOff(rp.Bold), 0); }
            set { Set("Bold", value, rp => { rp.Bold = value != 0 ? new W.Bold() : new W.Bold { Val = false }; }); }
        }
        public int BoldBi
        {
            get { return Get("BoldBi", rp => OnOff(rp.BoldComplexScript), 0); }
            set { Set("BoldBi", value, rp => { rp.BoldComplexScript = value != 0 ? new W.BoldComplexScript() : new W.BoldComplexScript { Val = false }; }); }
        }
        public int Italic
        {
            get { return Get("Italic", rp => OnOff(rp.Italic), 0); }
            set { Set("Italic", value, rp => { rp.Italic = value != 0 ? new W.Italic() : new W.Italic { Val = false }; }); }
        }
        public int ItalicBi
        {
            get { return Get("ItalicBi", rp => OnOff(rp.ItalicComplexScript), 0); }
            set { Set("ItalicBi", value, rp => { rp.ItalicComplexScript = value != 0 ? new W.ItalicComplexScript() : new W.ItalicComplexScript { Val = false }; }); }
        }
        public int Hidden
        {
            get { return Get("Hidden", rp => OnOff(rp.Vanish), 0); }
            set { Set("Hidden", value, rp => { rp.Vanish = value != 0 ? new W.Vanish() : null; }); }
        }
        public string Name
        {
            get { return Get("Name", rp => rp.RunFonts?.EastAsia?.Value ?? rp.RunFonts?.Ascii?.Value ?? "", ""); }
            set
            {
                Set("Name", value, rp =>
                {
                    var f = rp.RunFonts ?? (rp.RunFonts = new W.RunFonts());
                    f.Ascii = value; f.HighAnsi = value; f.EastAsia = value; f.ComplexScript = value;
                });
            }
        }
        public float Size
        {
            get { return Get("Size", rp => rp.FontSize?.Val != null ? float.Parse(rp.FontSize.Val.Value, global::System.Globalization.CultureInfo.InvariantCulture) / 2f : 10.5f, 10.5f); }
            set
            {
                var half = ((int)Math.Round(value * 2)).ToString(global::System.Globalization.CultureInfo.InvariantCulture);
                Set("Size", value, rp => { rp.FontSize = new W.FontSize { Val = half }; rp.FontSizeComplexScript = new W.FontSizeComplexScript { Val = half }; });
            }
        }
        public WdUnderline Underline
        {
            // Only none, double and words are told apart from single here. Every other underline
            // kind reads as single, and the setter writes every other WdUnderline value as single.
            // Word keeps kinds such as dotted or wavy as they are.
            get { return Get("Underline", rp => rp.Underline?.Val == null ? WdUnderline.wdUnderlineNone : rp.Underline.Val.Value == W.UnderlineValues.None ? WdUnderline.wdUnderlineNone : rp.Underline.Val.Value == W.UnderlineValues.Double ? WdUnderline.wdUnderlineDouble : rp.Underline.Val.Value == W.UnderlineValues.Words ? WdUnderline.wdUnderlineWords : WdUnderline.wdUnderlineSingle, WdUnderline.wdUnderlineNone); }
            set
            {
                Set("Underline", value, rp =>
                {
                    rp.Underline = new W.Underline { Val = value == WdUnderline.wdUnderlineNone ? W.UnderlineValues.None : value == WdUnderline.wdUnderlineDouble ? W.UnderlineValues.Double : value == WdUnderline.wdUnderlineWords ? W.UnderlineValues.Words : W.UnderlineValues.Single };
                });
            }
        }

        internal void CopyFrom(Font other)
        {
            Bold = other.Bold; Italic = other.Italic; Underline = other.Underline;
            if (!string.IsNullOrEmpty(other.Name)) Name = other.Name;
            Size = other.Size;
        }
    }

    // ------------------------------------------------------------------ paragraph formatting

    public class ParagraphFormat : COMObject
    {
        private readonly StoryModel _st;
        private readonly int _s, _e;
        internal WdOutlineLevel? CriteriaOutlineLevel;
        private WdParagraphAlignment _critAlign;

        internal ParagraphFormat(StoryModel st, int s, int e) { _st = st; _s = s; _e = e; }
        public ParagraphFormat() { }

        private List<W.Paragraph> Paras { get { return _st.Overlapping<W.Paragraph>(_s, _e == _s ? _s : _e); } }

        public WdOutlineLevel OutlineLevel
        {
            get
            {
                if (_st == null) return CriteriaOutlineLevel ?? WdOutlineLevel.wdOutlineLevelBodyText;
                var p = Paras.FirstOrDefault();
                return p == null ? WdOutlineLevel.wdOutlineLevelBodyText : (WdOutlineLevel)RangeInfo.OutlineLevelOf(_st.Doc, p);
            }
            set
            {
                if (_st == null) { CriteriaOutlineLevel = value; return; }
                foreach (var p in Paras)
                {
                    var pp = p.ParagraphProperties ?? p.PrependChild(new W.ParagraphProperties());
                    pp.OutlineLevel = new W.OutlineLevel { Val = (int)value - 1 };
                }
                _st.Doc.Changed();
            }
        }

        public WdParagraphAlignment Alignment
        {
            get
            {
                if (_st == null) return _critAlign;
                var p = Paras.FirstOrDefault();
                return p == null ? WdParagraphAlignment.wdAlignParagraphLeft : RangeInfo.AlignmentOf(_st.Doc, p);
            }
            set
            {
                if (_st == null) { _critAlign = value; return; }
                W.JustificationValues jv;
                switch (value)
                {
                    case WdParagraphAlignment.wdAlignParagraphCenter: jv = W.JustificationValues.Center; break;
                    case WdParagraphAlignment.wdAlignParagraphRight: jv = W.JustificationValues.Right; break;
                    case WdParagraphAlignment.wdAlignParagraphJustify: jv = W.JustificationValues.Both; break;
                    case WdParagraphAlignment.wdAlignParagraphDistribute: jv = W.JustificationValues.Distribute; break;
                    // Only left, center, right, justify and distribute have their own
                    // justification here. Any other WdParagraphAlignment value, such as the low,
                    // medium and high justify kinds, is written as left, while Word keeps them as
                    // distinct justifications.
                    default: jv = W.JustificationValues.Left; break;
                }
                foreach (var p in Paras)
                {
                    var pp = p.ParagraphProperties ?? p.PrependChild(new W.ParagraphProperties());
                    pp.Justification = new W.Justification { Val = jv };
                }
                _st.Doc.Changed();
            }
        }
    }

    // ------------------------------------------------------------------ lists

    public class ListFormat : COMObject
    {
        private readonly StoryModel _st;
        private readonly int _s, _e;
        internal ListFormat(StoryModel st, int s, int e) { _st = st; _s = s; _e = e; }

        private W.Paragraph First { get { return _st.Overlapping<W.Paragraph>(_s, _e == _s ? _s : _e).FirstOrDefault(); } }

        /// <summary>The number or bullet text Word shows before the first paragraph (e.g. "1.", "（一）").</summary>
        public string ListString
        {
            get
            {
                var p = First;
                return p == null ? "" : Numbering.ListStringOf(_st, p) ?? "";
            }
        }

        public void RemoveNumbers(object numberType = null)
        {
            // The numberType argument is ignored, so every number or bullet on the range's
            // paragraphs is removed. Word's NumberType can limit the removal to one kind of
            // number.
            foreach (var p in _st.Overlapping<W.Paragraph>(_s, _e == _s ? _s : _e))
            {
                var pp = p.ParagraphProperties;
                if (pp?.NumberingProperties != null) pp.NumberingProperties = null;
                else if (Numbering.NumPrOf(_st.Doc, p) != null)
                {
                    pp = pp ?? p.PrependChild(new W.ParagraphProperties());
                    pp.NumberingProperties = new W.NumberingProperties(new W.NumberingId { Val = 0 });
                }
            }
            _st.Doc.Changed();
        }
    }
}
