// Stands in for Word's editing engine: text replace/insert/delete, run splitting, content control wrapping and block insertion on the OpenXml model.
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;
using W14 = DocumentFormat.OpenXml.Office2010.Word;
using W15 = DocumentFormat.OpenXml.Office2013.Word;

namespace NetOffice.WordApi.Model
{
    internal static class Edit
    {
        // ------------------------------------------------------------ entry points (one document is edited by one thread at a time, as Word's COM calls are)

        public static Span ReplaceText(StoryModel st, int s, int e, string text, Range self) { lock (st.Doc.Sync) return ReplaceTextCore(st, s, e, text, self); }
        public static W.SdtElement WrapInContentControl(StoryModel st, int s, int e, int type) { lock (st.Doc.Sync) return WrapInContentControlCore(st, s, e, type); }
        public static void RemoveContentControl(StoryModel st, W.SdtElement sdt, bool deleteContents) { lock (st.Doc.Sync) RemoveContentControlCore(st, sdt, deleteContents); }
        public static Span InsertBlocks(StoryModel st, int s, int e, IList<OpenXmlElement> blocks, Range self) { lock (st.Doc.Sync) return InsertBlocksCore(st, s, e, blocks, self); }

        // ------------------------------------------------------------ helpers

        public static bool IsRunContent(OpenXmlElement e) { return !(e is W.RunProperties); }

        public static W.Text NewText(string s)
        {
            var t = new W.Text(s);
            if (s.Length > 0 && (char.IsWhiteSpace(s[0]) || char.IsWhiteSpace(s[s.Length - 1]))) t.Space = SpaceProcessingModeValues.Preserve;
            return t;
        }

        private static void SetText(W.Text t, string s)
        {
            t.Text = s;
            if (s.Length > 0 && (char.IsWhiteSpace(s[0]) || char.IsWhiteSpace(s[s.Length - 1]))) t.Space = SpaceProcessingModeValues.Preserve;
        }

        /// <summary>Splits a w:t at k characters and the run before the second half.</summary>
        private static void SplitText(W.Text t, int k)
        {
            var s = t.Text ?? "";
            if (k <= 0 || k >= s.Length) return;
            SetText(t, s.Substring(0, k));
            var t2 = NewText(s.Substring(k));
            t.InsertAfterSelf(t2);
            SplitRunBefore(t2);
        }

        /// <summary>Moves child and everything after it in its run to a new run right after.</summary>
        public static void SplitRunBefore(OpenXmlElement child)
        {
            var run = child.Parent as W.Run;
            if (run == null) return;
            bool anyBefore = false;
            for (var p = child.PreviousSibling(); p != null; p = p.PreviousSibling()) if (IsRunContent(p)) { anyBefore = true; break; }
            if (!anyBefore) return;
            var clone = new W.Run();
            if (run.RunProperties != null) clone.AppendChild(run.RunProperties.CloneNode(true));
            var move = new List<OpenXmlElement>();
            for (var c = child; c != null; c = c.NextSibling()) move.Add(c);
            foreach (var m in move) { m.Remove(); clone.AppendChild(m); }
            run.InsertAfterSelf(clone);
        }

        /// <summary>Makes a run boundary at pos (no text change).</summary>
        public static void SplitAt(StoryModel st, int pos)
        {
            var seg = st.SegAt(pos);
            if (seg == null) return;
            if (seg.Kind == SegKind.Text && pos > seg.Start)
            {
                SplitText((W.Text)seg.El, pos - seg.Start);
                st.Invalidate();
                return;
            }
            if (seg.Kind == SegKind.Text || seg.Kind == SegKind.Char)
            {
                SplitRunBefore(seg.El);
                st.Invalidate();
            }
        }

        /// <summary>The w:r elements whose text lies in [s,e), after splitting at both ends.</summary>
        public static List<W.Run> RunsIn(StoryModel st, int s, int e)
        {
            if (e > s) { SplitAt(st, s); SplitAt(st, e); }
            var res = new List<W.Run>();
            foreach (var seg in st.SegsIn(s, e))
            {
                if (seg.Kind != SegKind.Text && seg.Kind != SegKind.Char) continue;
                var r = seg.El.Parent as W.Run;
                if (r != null && !res.Contains(r)) res.Add(r);
            }
            return res;
        }

        private static W.RunProperties LastRunProps(OpenXmlElement container)
        {
            var r = container.Descendants<W.Run>().LastOrDefault(x => x.RunProperties != null || x.ChildElements.Any(IsRunContent));
            return r?.RunProperties;
        }

        private static W.Paragraph LastParagraph(OpenXmlElement container, bool create)
        {
            var p = container.Descendants<W.Paragraph>().LastOrDefault();
            if (p == null && create)
            {
                p = new W.Paragraph();
                container.AppendChild(p);
            }
            return p;
        }

        // ------------------------------------------------------------ placeholders

        public static bool ShowingPlaceholder(W.SdtElement sdt)
        {
            return sdt.SdtProperties?.GetFirstChild<W.ShowingPlaceholder>() != null;
        }

        /// <summary>Drops the placeholder text of a content control showing it, before real content goes in.</summary>
        public static void ClearPlaceholder(StoryModel st, W.SdtElement sdt)
        {
            var flag = sdt.SdtProperties?.GetFirstChild<W.ShowingPlaceholder>();
            if (flag == null) return;
            flag.Remove();
            var content = ContentOf(sdt);
            if (content == null) return;
            foreach (var r in content.Descendants<W.Run>().ToList())
            {
                if (r.Descendants<W.SdtElement>().Any()) continue;
                r.Remove();
            }
            // placeholder runs carry the PlaceholderText style; nothing else to undo
            st.Doc.Changed();
        }

        public static OpenXmlCompositeElement ContentOf(OpenXmlElement sdt)
        {
            return sdt.ChildElements.FirstOrDefault(x => x is W.SdtContentBlock || x is W.SdtContentRun || x is W.SdtContentRow || x is W.SdtContentCell) as OpenXmlCompositeElement;
        }

        // ------------------------------------------------------------ insert point

        private sealed class Point
        {
            public OpenXmlCompositeElement Parent;
            public OpenXmlElement Before;
            public W.RunProperties Fmt;
            public bool CreatedParagraph;
        }

        private static Point Locate(StoryModel st, int pos)
        {
            SplitAt(st, pos);
            var seg = st.SegAt(pos);
            var pt = new Point();
            if (seg == null)
            {
                var p = st.Root.Elements<W.Paragraph>().LastOrDefault() ?? LastParagraph(st.Root, true);
                pt.Parent = p; pt.Fmt = LastRunProps(p);
                return pt;
            }
            switch (seg.Kind)
            {
                case SegKind.Text:
                case SegKind.Char:
                    {
                        var run = (W.Run)seg.El.Parent;
                        pt.Parent = (OpenXmlCompositeElement)run.Parent; pt.Before = run; pt.Fmt = run.RunProperties;
                        // formatting follows the run before the insertion point when there is one
                        var prev = run.PreviousSibling<W.Run>();
                        if (prev != null && prev.RunProperties != null) pt.Fmt = prev.RunProperties;
                        return pt;
                    }
                case SegKind.ParaMark:
                case SegKind.CellEnd:
                    {
                        var p = seg.El as W.Paragraph;
                        if (p == null) p = LastParagraph(seg.Cell, true);
                        pt.Parent = p; pt.Fmt = LastRunProps(p);
                        return pt;
                    }
                case SegKind.SdtStart:
                    {
                        if (seg.El is W.SdtRun)
                        {
                            pt.Parent = (OpenXmlCompositeElement)seg.El.Parent; pt.Before = seg.El;
                            var prev = seg.El.PreviousSibling<W.Run>();
                            pt.Fmt = prev?.RunProperties;
                            return pt;
                        }
                        if (seg.El is W.SdtBlock)
                        {
                            // text before a block control: at the end of the paragraph before it, else in a new paragraph
                            var prevSeg = pos > 0 ? st.SegAt(pos - 1) : null;
                            var p = new W.Paragraph();
                            seg.El.InsertBeforeSelf(p);
                            pt.Parent = p; pt.CreatedParagraph = true;
                            pt.Fmt = prevSeg?.El is W.Paragraph ? LastRunProps(prevSeg.El) : null;
                            return pt;
                        }
                        var fp = seg.El.Descendants<W.Paragraph>().FirstOrDefault();
                        pt.Parent = fp ?? LastParagraph(seg.El, true);
                        pt.Before = pt.Parent.ChildElements.FirstOrDefault(x => !(x is W.ParagraphProperties));
                        return pt;
                    }
                case SegKind.SdtEnd:
                    {
                        var sdt = (W.SdtElement)seg.El;
                        var content = ContentOf(sdt);
                        if (content == null) { content = sdt is W.SdtRun ? (OpenXmlCompositeElement)new W.SdtContentRun() : new W.SdtContentBlock(); sdt.AppendChild(content); }
                        if (sdt is W.SdtRun)
                        {
                            pt.Parent = content;
                            pt.Fmt = LastRunProps(content) ?? sdt.SdtProperties?.GetFirstChild<W.RunProperties>();
                            return pt;
                        }
                        var p = LastParagraph(content, true);
                        pt.Parent = p; pt.Fmt = LastRunProps(p) ?? sdt.SdtProperties?.GetFirstChild<W.RunProperties>();
                        return pt;
                    }
                case SegKind.RowEnd:
                default:
                    {
                        var p = LastParagraph(seg.El, true);
                        pt.Parent = p; pt.Fmt = LastRunProps(p);
                        return pt;
                    }
            }
        }

        /// <summary>Puts a zero-width marker (bookmark or comment range mark) at pos.</summary>
        public static void PlaceMarker(StoryModel st, int pos, OpenXmlElement marker)
        {
            // at the start of a table or block control the mark goes before it, not into its first paragraph
            var seg = st.SegAt(pos);
            OpenXmlElement outer = null;
            for (var el = seg?.El ?? seg?.Cell; el != null && el != st.Root; el = el.Parent)
                if ((el is W.Table || el is W.SdtBlock) && st.SpanOf(el).Start == pos) outer = el;
            if (outer != null)
            {
                outer.InsertBeforeSelf(marker);
                st.Invalidate();
                return;
            }
            var pt = Locate(st, pos);
            if (pt.Before != null) pt.Before.InsertBeforeSelf(marker); else pt.Parent.AppendChild(marker);
            st.Invalidate();
        }

        public static W.Run MakeRun(string text, W.RunProperties fmt)
        {
            var run = new W.Run();
            if (fmt != null)
            {
                var f = (W.RunProperties)fmt.CloneNode(true);
                f.RemoveAllChildren<W.RunStyle>();
                if (f.HasChildren || f.HasAttributes) run.AppendChild(f);
                var style = fmt.GetFirstChild<W.RunStyle>();
                if (style != null && style.Val?.Value != "PlaceholderText")
                    (run.RunProperties ?? run.PrependChild(new W.RunProperties())).PrependChild((W.RunStyle)style.CloneNode(true));
            }
            var sb = new global::System.Text.StringBuilder();
            Action flush = () => { if (sb.Length > 0) { run.AppendChild(NewText(sb.ToString())); sb.Clear(); } };
            foreach (var ch in text)
            {
                if (ch == '\t') { flush(); run.AppendChild(new W.TabChar()); }
                else if (ch == '\v' || ch == '\u000b') { flush(); run.AppendChild(new W.Break()); }
                else if (ch == '\f') { flush(); run.AppendChild(new W.Break { Type = W.BreakValues.Page }); }
                else if (ch == '\a' || ch == '\u0001') { }
                else sb.Append(ch);
            }
            flush();
            return run;
        }

        /// <summary>Inserts text at pos; '\r' or '\n' starts a new paragraph. Returns the number of positions added.</summary>
        private static int InsertRaw(StoryModel st, int pos, string text, W.RunProperties fmt = null)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            var pt = Locate(st, pos);
            text = text.Replace("\r\n", "\r").Replace('\n', '\r').Replace("\a", "");
            // a paragraph made for the insertion already brings its own mark
            if (pt.CreatedParagraph && text.EndsWith("\r")) text = text.Substring(0, text.Length - 1);
            var lines = text.Split('\r');
            var parent = pt.Parent; var beforeEl = pt.Before;
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Length > 0)
                {
                    var run = MakeRun(lines[i], fmt ?? pt.Fmt);
                    if (beforeEl != null) beforeEl.InsertBeforeSelf(run); else parent.AppendChild(run);
                }
                if (i < lines.Length - 1)
                {
                    var p = parent as W.Paragraph;
                    if (p != null)
                    {
                        var p2 = new W.Paragraph();
                        if (p.ParagraphProperties != null) p2.AppendChild(p.ParagraphProperties.CloneNode(true));
                        var move = new List<OpenXmlElement>();
                        for (var c = beforeEl; c != null; c = c.NextSibling()) move.Add(c);
                        foreach (var m in move) { m.Remove(); p2.AppendChild(m); }
                        p.InsertAfterSelf(p2);
                        parent = p2;
                        beforeEl = p2.ChildElements.FirstOrDefault(x => !(x is W.ParagraphProperties));
                    }
                    else
                    {
                        var br = new W.Run(new W.Break());
                        if (beforeEl != null) beforeEl.InsertBeforeSelf(br); else parent.AppendChild(br);
                    }
                }
            }
            st.Doc.Changed();
            // every character kept is one position; a paragraph made for the insertion brings one more
            int added = text.Length - text.Count(ch => ch == '\u0001') + (pt.CreatedParagraph ? 1 : 0);
            return added;
        }

        // ------------------------------------------------------------ delete

        /// <summary>Deletes [s,e); returns the number of positions removed.</summary>
        private static int DeleteRaw(StoryModel st, int s, int e, bool raiseEvents)
        {
            if (e <= s) return 0;
            int before = st.Length;
            var doc = st.Doc;
            // whole content controls, tables and rows inside the span go as a whole
            var sdts = st.Inside<W.SdtElement>(s, e);
            var tables = st.Inside<W.Table>(s, e);
            var rows = st.Inside<W.TableRow>(s, e);
            var segs = st.SegsIn(s, e).ToList();
            if (raiseEvents)
                foreach (var sdt in sdts) doc.App.RaiseContentControlBeforeDelete(doc, sdt);
            foreach (var sdt in sdts) if (Attached(sdt, st.Root)) RemoveBlockSafe(sdt);
            foreach (var t in tables) if (Attached(t, st.Root)) RemoveBlockSafe(t);
            foreach (var r in rows) if (Attached(r, st.Root)) { var tbl = r.Ancestors<W.Table>().FirstOrDefault(); r.Remove(); if (tbl != null && !tbl.Descendants<W.TableRow>().Any()) RemoveBlockSafe(tbl); }
            // characters
            var texts = new Dictionary<W.Text, List<Tuple<int, int>>>();
            var marks = new List<W.Paragraph>();
            foreach (var seg in segs)
            {
                if (!Attached(seg.El ?? seg.Cell, st.Root)) continue;
                switch (seg.Kind)
                {
                    case SegKind.Text:
                        {
                            int a = Math.Max(s, seg.Start) - seg.Start, b = Math.Min(e, seg.End) - seg.Start;
                            var t = (W.Text)seg.El;
                            List<Tuple<int, int>> l;
                            if (!texts.TryGetValue(t, out l)) texts[t] = l = new List<Tuple<int, int>>();
                            l.Add(Tuple.Create(a, b));
                            break;
                        }
                    case SegKind.Char:
                        seg.El.Remove();
                        break;
                    case SegKind.ParaMark:
                        marks.Add((W.Paragraph)seg.El);
                        break;
                }
            }
            foreach (var kv in texts)
            {
                var str = kv.Key.Text ?? "";
                foreach (var ab in kv.Value.OrderByDescending(x => x.Item1)) str = str.Remove(ab.Item1, ab.Item2 - ab.Item1);
                if (str.Length == 0)
                {
                    var run = kv.Key.Parent as W.Run;
                    kv.Key.Remove();
                    if (run != null && !run.ChildElements.Any(IsRunContent)) run.Remove();
                }
                else SetText(kv.Key, str);
            }
            for (int i = marks.Count - 1; i >= 0; i--)
            {
                var p = marks[i];
                if (!Attached(p, st.Root)) continue;
                var next = p.NextSibling();
                bool empty = !p.ChildElements.Any(x => !(x is W.ParagraphProperties) && !(x is W.BookmarkStart) && !(x is W.BookmarkEnd));
                if (next is W.Paragraph)
                {
                    if (empty) { KeepMarkers(p, next, true); p.Remove(); }
                    else
                    {
                        foreach (var c in next.ChildElements.Where(x => !(x is W.ParagraphProperties)).ToList()) { c.Remove(); p.AppendChild(c); }
                        next.Remove();
                    }
                }
                else if (empty && p.Parent != null && p.Parent.Elements<W.Paragraph>().Count() + p.Parent.Elements<W.Table>().Count() + p.Parent.Elements<W.SdtBlock>().Count() > 1)
                {
                    if (!(p.Parent is W.Body) || p.Parent.Elements<W.Paragraph>().LastOrDefault() != p) { KeepMarkersAround(p); p.Remove(); }
                }
            }
            doc.Changed();
            return before - st.Length;
        }

        /// <summary>Moves a paragraph's bookmark marks into its neighbour before the paragraph goes.</summary>
        private static void KeepMarkers(W.Paragraph p, OpenXmlElement next, bool intoNext)
        {
            var marks = p.ChildElements.Where(x => x is W.BookmarkStart || x is W.BookmarkEnd).ToList();
            if (marks.Count == 0) return;
            var np = next as W.Paragraph;
            if (np != null && intoNext)
            {
                var after = (OpenXmlElement)np.ParagraphProperties;
                foreach (var m in marks)
                {
                    m.Remove();
                    if (after != null) { after.InsertAfterSelf(m); after = m; }
                    else { np.PrependChild(m); after = m; }
                }
            }
            else KeepMarkersAround(p);
        }

        private static void KeepMarkersAround(W.Paragraph p)
        {
            foreach (var m in p.ChildElements.Where(x => x is W.BookmarkStart || x is W.BookmarkEnd).ToList()) { m.Remove(); p.InsertBeforeSelf(m); }
        }

        private static bool Attached(OpenXmlElement el, OpenXmlElement root)
        {
            if (el == null) return false;
            for (var p = el; p != null; p = p.Parent) if (p == root) return true;
            return false;
        }

        /// <summary>Removes a block; a cell or body keeps at least one paragraph.</summary>
        private static void RemoveBlockSafe(OpenXmlElement el)
        {
            var parent = el.Parent;
            el.Remove();
            if (parent is W.TableCell && !parent.Elements<W.Paragraph>().Any() && !parent.Elements<W.Table>().Any() && !parent.Elements<W.SdtBlock>().Any())
                parent.AppendChild(new W.Paragraph());
            if (parent is W.Body && !parent.Elements<W.Paragraph>().Any())
            {
                var sect = parent.GetFirstChild<W.SectionProperties>();
                if (sect != null) sect.InsertBeforeSelf(new W.Paragraph()); else parent.AppendChild(new W.Paragraph());
            }
            if (parent is W.SdtContentRow && !parent.HasChildren) { }
        }

        // ------------------------------------------------------------ public edits (with live range upkeep)

        /// <summary>Replaces [s,e) by text; returns the new span.</summary>
        private static Span ReplaceTextCore(StoryModel st, int s, int e, string text, Range self)
        {
            var doc = st.Doc;
            doc.PushUndo();
            var sdt = st.InnermostSdt(s, e);
            if (sdt != null && ShowingPlaceholder(sdt))
            {
                var cs = st.ContentSpan(sdt);
                if (s >= cs.Start && e <= cs.End)
                {
                    // the whole placeholder goes, the range becomes the control's content
                    int removed0 = DeleteRaw(st, cs.Start, cs.End, false);
                    ClearPlaceholder(st, sdt);
                    doc.Shift(st, cs.Start, removed0, 0, self);
                    s = cs.Start; e = cs.Start;
                }
            }
            // as in Word, the new text takes the formatting of the first character it replaces
            var first = st.SegsIn(s, e).FirstOrDefault(x => x.Kind == SegKind.Text || x.Kind == SegKind.Char);
            var fmt = first == null ? null : (W.RunProperties)((first.El.Parent as W.Run)?.RunProperties?.CloneNode(true) ?? new W.RunProperties());
            int removed = DeleteRaw(st, s, e, true);
            int added = InsertRaw(st, s, text ?? "", fmt);
            doc.Shift(st, s, removed, added, self);
            if (sdt != null && sdt.Parent != null && string.IsNullOrEmpty(text))
            {
                var cs = st.ContentSpan(sdt);
                if (cs.Start == cs.End && cs.Start == s) ShowPlaceholder(st, sdt);
            }
            doc.AfterTextChange(st, s, s + added);
            return new Span(s, s + added);
        }

        public static int Insert(StoryModel st, int pos, string text, Range self)
        {
            var sp = ReplaceText(st, pos, pos, text, self);
            return sp.End - sp.Start;
        }

        public static void Delete(StoryModel st, int s, int e, Range self)
        {
            ReplaceText(st, s, e, "", self);
        }

        /// <summary>Puts a control back into its placeholder state (its placeholder building block's text, or nothing).</summary>
        public static void ShowPlaceholder(StoryModel st, W.SdtElement sdt)
        {
            var pr = sdt.SdtProperties;
            if (pr == null || pr.GetFirstChild<W.ShowingPlaceholder>() != null) return;
            var text = st.Doc.PlaceholderTextOf(sdt);
            if (string.IsNullOrEmpty(text)) return;
            pr.AppendChild(new W.ShowingPlaceholder());
            var content = ContentOf(sdt);
            var fmt = new W.RunProperties(new W.RunStyle { Val = "PlaceholderText" });
            var run = new W.Run(fmt, NewText(text));
            if (content is W.SdtContentRun) content.AppendChild(run);
            else if (content != null) LastParagraph(content, true).AppendChild(run);
            st.Doc.Changed();
            var sp = st.ContentSpan(sdt);
            st.Doc.Shift(st, sp.Start, 0, text.Length, null);
        }

        // ------------------------------------------------------------ content controls

        private static W.SdtElement WrapInContentControlCore(StoryModel st, int s, int e, int type)
        {
            var doc = st.Doc;
            doc.PushUndo();
            // a control showing its placeholder gets the new control in place of that text
            DropShownPlaceholder(st, ref s, ref e, null);
            int before = st.Length;
            bool block = st.SegsIn(s, e).Any(x => x.Kind == SegKind.ParaMark || x.Kind == SegKind.CellEnd || x.Kind == SegKind.RowEnd);
            var props = NewSdtProperties(doc, type);
            W.SdtElement sdt;
            string placeholder = null;
            if (!block)
            {
                var runs = new List<OpenXmlElement>();
                if (e > s)
                {
                    SplitAt(st, s); SplitAt(st, e);
                    foreach (var seg in st.SegsIn(s, e))
                    {
                        OpenXmlElement node = seg.Kind == SegKind.Text || seg.Kind == SegKind.Char ? seg.El.Parent : seg.El;
                        if (node == null) continue;
                        // lift to a sibling of the first node
                        if (runs.Count > 0) while (node.Parent != null && node.Parent != runs[0].Parent && node.Parent != st.Root) node = node.Parent;
                        if (!runs.Contains(node)) runs.Add(node);
                    }
                }
                var content = new W.SdtContentRun();
                sdt = new W.SdtRun(props, content);
                if (runs.Count > 0)
                {
                    runs[0].InsertBeforeSelf(sdt);
                    foreach (var r in runs) { r.Remove(); content.AppendChild(r); }
                }
                else
                {
                    var pt = Locate(st, s);
                    if (pt.Before != null) pt.Before.InsertBeforeSelf(sdt); else pt.Parent.AppendChild(sdt);
                    placeholder = DefaultPlaceholder(type);
                    if (type == 8) content.AppendChild(new W.Run(new W.RunProperties(new W.RunFonts { Ascii = "MS Gothic", EastAsia = "MS Gothic", HighAnsi = "MS Gothic", Hint = W.FontTypeHintValues.EastAsia }), new W.Text("\u2610")));
                    else if (placeholder != null)
                    {
                        content.AppendChild(new W.Run(new W.RunProperties(new W.RunStyle { Val = "PlaceholderText" }), NewText(placeholder)));
                        props.AppendChild(new W.ShowingPlaceholder());
                    }
                }
            }
            else
            {
                var first = BlockAncestor(st.SegAt(s)?.El ?? st.SegAt(s)?.Cell, st.Root);
                var lastSeg = st.SegAt(Math.Max(s, e - 1));
                var last = BlockAncestor(lastSeg?.El ?? lastSeg?.Cell, st.Root);
                if (first == null) first = st.Root.Elements<W.Paragraph>().First();
                if (last == null) last = first;
                var wholeRows = st.Inside<W.TableRow>(s, e);
                if (wholeRows.Count > 0 && st.SpanOf(wholeRows[0]).Start == s && st.SpanOf(wholeRows[wholeRows.Count - 1]).End == e)
                {
                    first = wholeRows[0]; last = wholeRows[wholeRows.Count - 1];
                }
                // bring both to the same parent
                var fa = first.AncestorsAndSelf().ToList();
                var common = last.AncestorsAndSelf().FirstOrDefault(a => fa.Contains(a.Parent));
                if (common != null) { last = common; first = fa.First(x => x.Parent == common.Parent); }
                OpenXmlCompositeElement content;
                if (first is W.TableRow || first is W.SdtRow)
                {
                    content = new W.SdtContentRow();
                    sdt = new W.SdtRow(props, content);
                }
                else if (first is W.TableCell || first is W.SdtCell)
                {
                    content = new W.SdtContentCell();
                    sdt = new W.SdtCell(props, content);
                }
                else
                {
                    content = new W.SdtContentBlock();
                    sdt = new W.SdtBlock(props, content);
                }
                first.InsertBeforeSelf(sdt);
                var move = new List<OpenXmlElement>();
                for (var c = first; c != null; c = c.NextSibling()) { move.Add(c); if (c == last) break; }
                foreach (var m in move) { m.Remove(); content.AppendChild(m); }
            }
            doc.Changed();
            // two markers were added: the start marker before s, the end marker after the content
            doc.Shift(st, s, 0, st.Length - before, null);
            doc.App.RaiseContentControlAfterAdd(doc, sdt);
            return sdt;
        }

        private static OpenXmlElement BlockAncestor(OpenXmlElement el, OpenXmlElement root)
        {
            for (var p = el; p != null && p != root; p = p.Parent)
                if (p is W.Paragraph || p is W.Table || p is W.SdtBlock) { if (p.Parent is W.Body || p.Parent is W.TableCell || p.Parent is W.SdtContentBlock || p.Parent is W.Header || p.Parent is W.Footer) return p; }
            return null;
        }

        private static string DefaultPlaceholder(int type)
        {
            switch (type)
            {
                // The placeholder texts are fixed English strings in this stub, unlike Word, which
                // shows them in its user interface language.
                case 0: case 1: return "Click or tap here to enter text.";
                case 3: case 4: return "Choose an item.";
                case 6: return "Click or tap to enter a date.";
                default: return null;
            }
        }

        public static W.SdtProperties NewSdtProperties(DocModel doc, int type)
        {
            var p = new W.SdtProperties(new W.SdtId { Val = doc.NewSdtId() });
            switch (type)
            {
                case 1: p.AppendChild(new W.SdtContentText()); break;
                case 2: p.AppendChild(new W.SdtContentPicture()); break;
                case 3: p.AppendChild(new W.SdtContentComboBox()); break;
                case 4: p.AppendChild(new W.SdtContentDropDownList()); break;
                case 5: p.AppendChild(new W.SdtContentDocPartObject(new W.DocPartGallery { Val = "Quick Parts" })); break;
                // This stub always gives a new date control the fixed display format yyyy/M/d,
                // language zh-CN and the Gregorian calendar, unlike Word, which takes the date
                // format and language from the document's language settings.
                case 6: p.AppendChild(new W.SdtContentDate(new W.DateFormat { Val = "yyyy/M/d" }, new W.LanguageId { Val = "zh-CN" }, new W.SdtDateMappingType { Val = W.DateFormatValues.DateTime }, new W.Calendar { Val = W.CalendarValues.Gregorian })); break;
                case 7: p.AppendChild(new W.SdtContentGroup()); break;
                case 8:
                    p.AppendChild(new W14.SdtContentCheckBox(
                        new W14.Checked { Val = W14.OnOffValues.Zero },
                        new W14.CheckedState { Font = "MS Gothic", Val = "2612" },
                        new W14.UncheckedState { Font = "MS Gothic", Val = "2610" }));
                    break;
                case 9: p.AppendChild(new W15.SdtRepeatedSection()); break;
                case 10: p.AppendChild(new W15.SdtRepeatedSectionItem()); break;
            }
            return p;
        }

        /// <summary>Removes a control; its content stays in place unless deleteContents.</summary>
        private static void RemoveContentControlCore(StoryModel st, W.SdtElement sdt, bool deleteContents)
        {
            var doc = st.Doc;
            doc.PushUndo();
            var sp = st.SpanOf(sdt);
            doc.App.RaiseContentControlBeforeDelete(doc, sdt);
            if (sdt.Parent == null) return;
            if (deleteContents || ShowingPlaceholder(sdt))
            {
                if (sdt is W.SdtRun || sdt is W.SdtBlock)
                {
                    var parent = sdt.Parent;
                    sdt.Remove();
                    if (sdt is W.SdtBlock && (parent is W.TableCell || parent is W.Body) && !parent.Elements<W.Paragraph>().Any()) RemoveBlockSafeFix(parent);
                }
                else sdt.Remove();
            }
            else
            {
                var content = ContentOf(sdt);
                if (content != null)
                    foreach (var c in content.ChildElements.ToList()) { c.Remove(); sdt.InsertBeforeSelf(c); }
                sdt.Remove();
            }
            doc.Changed();
            if (sp.Start >= 0)
            {
                int now = st.Length;
                if (deleteContents) doc.Shift(st, sp.Start, sp.End - sp.Start, 0, null);
                else { doc.Shift(st, sp.End - 1, 1, 0, null); doc.Shift(st, sp.Start, 1, 0, null); }
            }
        }

        private static void RemoveBlockSafeFix(OpenXmlElement parent)
        {
            if (parent is W.TableCell) parent.AppendChild(new W.Paragraph());
            else
            {
                var sect = parent.GetFirstChild<W.SectionProperties>();
                if (sect != null) sect.InsertBeforeSelf(new W.Paragraph()); else parent.AppendChild(new W.Paragraph());
            }
        }

        /// <summary>Where [s,e) lies in a control showing its placeholder, that text goes and the span becomes the control's (empty) content.</summary>
        private static void DropShownPlaceholder(StoryModel st, ref int s, ref int e, Range self)
        {
            var sdtAt = st.InnermostSdt(s, e);
            if (sdtAt == null || !ShowingPlaceholder(sdtAt)) return;
            var cs = st.ContentSpan(sdtAt);
            if (s < cs.Start || e > cs.End) return;
            int r0 = DeleteRaw(st, cs.Start, cs.End, false);
            ClearPlaceholder(st, sdtAt);
            st.Doc.Shift(st, cs.Start, r0, 0, self);
            s = e = cs.Start;
        }

        // ------------------------------------------------------------ blocks (files, building blocks, formatted text)

        /// <summary>Replaces [s,e) by copies of the given body elements (paragraphs, tables, controls). Returns the new span.</summary>
        private static Span InsertBlocksCore(StoryModel st, int s, int e, IList<OpenXmlElement> blocks, Range self)
        {
            var doc = st.Doc;
            doc.PushUndo();
            DropShownPlaceholder(st, ref s, ref e, self);
            int removed = DeleteRaw(st, s, e, true);
            int before = st.Length;
            var list = blocks.Select(b => b.CloneNode(true)).ToList();
            foreach (var b in list) RenumberSdts(doc, b);
            bool inline = list.Count == 1 && list[0] is W.Paragraph;
            var seg = st.SegAt(s);
            // a table arriving at a row boundary joins that table: its rows go in there
            if (list.Count > 0 && list.All(b => b is W.Table) && MergeRowsAt(st, s, list))
            {
                doc.Changed();
                int addedRows = st.Length - before;
                doc.Shift(st, s, removed, addedRows, self);
                doc.BindingsMayHaveChanged();
                doc.AfterTextChange(st, s, s + addedRows);
                RaiseAddedIn(st, s, s + addedRows);
                return new Span(s, s + addedRows);
            }
            var sdtEnd = seg != null && seg.Kind == SegKind.SdtEnd ? seg.El as W.SdtElement : null;
            if (inline || (seg != null && (seg.El is W.SdtRun || sdtEnd is W.SdtRun)))
            {
                var pt = Locate(st, s);
                foreach (var b in list)
                {
                    var runs = b is W.Paragraph ? b.ChildElements.Where(x => !(x is W.ParagraphProperties)).ToList() : b.Descendants<W.Run>().Cast<OpenXmlElement>().ToList();
                    foreach (var r in runs)
                    {
                        r.Remove();
                        if (pt.Before != null) pt.Before.InsertBeforeSelf(r); else pt.Parent.AppendChild(r);
                    }
                }
            }
            else if (sdtEnd is W.SdtBlock)
            {
                var content = ContentOf(sdtEnd);
                var lastP = content.LastChild as W.Paragraph;
                bool emptyLast = lastP != null && !lastP.Elements<W.Run>().Any() && content.ChildElements.Count > 0;
                foreach (var b in list) content.AppendChild(b);
                if (emptyLast && lastP.Parent != null && content.ChildElements.Count > 1) lastP.Remove();
            }
            else
            {
                // block insert inside or around a paragraph
                W.Paragraph p = null;
                if (seg != null && (seg.Kind == SegKind.ParaMark || seg.Kind == SegKind.CellEnd)) p = seg.El as W.Paragraph;
                else if (seg != null && (seg.Kind == SegKind.Text || seg.Kind == SegKind.Char)) p = seg.El.Ancestors<W.Paragraph>().FirstOrDefault();
                OpenXmlElement anchor = null; bool after = false;
                if (p == null)
                {
                    anchor = seg == null ? st.Root.Elements<W.Paragraph>().LastOrDefault() : (seg.El is W.SdtBlock ? seg.El : BlockAncestor(seg.El ?? seg.Cell, st.Root));
                    after = seg == null;
                }
                else
                {
                    var ps = st.SpanOf(p);
                    bool empty = !p.Descendants<W.Text>().Any(t => !string.IsNullOrEmpty(t.Text)) && !p.Descendants<W.SdtElement>().Any();
                    if (empty && !(p.Parent is W.Body && p.Parent.Elements<W.Paragraph>().LastOrDefault() == p))
                    {
                        foreach (var b in list) p.InsertBeforeSelf(b);
                        if (!(p.Parent is W.TableCell && p.Parent.Elements<W.Paragraph>().Count() == 1))
                        {
                            // a bookmark held by the replaced paragraph now spans the inserted blocks
                            if (list.Count > 0)
                            {
                                foreach (var m in p.Elements<W.BookmarkStart>().ToList()) { m.Remove(); list[0].InsertBeforeSelf(m); }
                                foreach (var m in p.Elements<W.BookmarkEnd>().ToList()) { m.Remove(); list[list.Count - 1].InsertAfterSelf(m); }
                            }
                            else KeepMarkersAround(p);
                            p.Remove();
                        }
                        list.Clear();
                    }
                    else if (s <= ps.Start)
                    {
                        anchor = p;
                        // content put at a bookmark's start goes inside the bookmark
                        var lead = p.ChildElements.Where(x => !(x is W.ParagraphProperties)).TakeWhile(x => x is W.BookmarkStart).ToList();
                        if (lead.Count > 0 && list.Count > 0)
                        {
                            foreach (var m in lead) m.Remove();
                            var first = list[0];
                            foreach (var m in lead) p.InsertBeforeSelf(m);
                        }
                    }
                    else
                    {
                        // split the paragraph at s and put the blocks between
                        SplitAt(st, s);
                        var sseg = st.SegAt(s);
                        if (sseg != null && (sseg.Kind == SegKind.Text || sseg.Kind == SegKind.Char))
                        {
                            OpenXmlElement node = sseg.El.Parent;
                            while (node.Parent != p && node.Parent != null) node = node.Parent;
                            var p2 = new W.Paragraph();
                            if (p.ParagraphProperties != null) p2.AppendChild(p.ParagraphProperties.CloneNode(true));
                            var move = new List<OpenXmlElement>();
                            for (var c = node; c != null; c = c.NextSibling()) move.Add(c);
                            foreach (var m in move) { m.Remove(); p2.AppendChild(m); }
                            p.InsertAfterSelf(p2);
                            anchor = p2;
                        }
                        else { anchor = p; after = true; }
                    }
                }
                if (anchor != null)
                {
                    if (after) { var a = anchor; foreach (var b in list) { a.InsertAfterSelf(b); a = b; } }
                    else foreach (var b in list) anchor.InsertBeforeSelf(b);
                }
            }
            doc.Changed();
            int added = st.Length - before;
            doc.Shift(st, s, removed, added, self);
            doc.BindingsMayHaveChanged();
            doc.AfterTextChange(st, s, s + added);
            RaiseAddedIn(st, s, s + added);
            return new Span(s, s + added);
        }

        /// <summary>Word raises ContentControlAfterAdd for every control that arrives with pasted or inserted content.</summary>
        public static void RaiseAddedIn(StoryModel st, int s, int e)
        {
            if (st.Doc.CcAfterAdd == null || e <= s) return;
            foreach (var sdt in st.Inside<W.SdtElement>(s, e))
                if (sdt.Parent != null) st.Doc.App.RaiseContentControlAfterAdd(st.Doc, sdt);
        }

        private static bool MergeRowsAt(StoryModel st, int s, List<OpenXmlElement> tables)
        {
            OpenXmlElement before = null, after = null;
            foreach (var el in st.Elements)
            {
                if (!(el is W.TableRow || el is W.SdtRow)) continue;
                var sp = st.SpanOf(el);
                if (sp.Start == s && before == null) before = el;
                if (sp.End == s && el is W.TableRow) after = el;
            }
            if (before == null && after == null) return false;
            var rows = tables.SelectMany(t => t.ChildElements.Where(x => x is W.TableRow || x is W.SdtRow || x is W.CustomXmlRow)).ToList();
            if (rows.Count == 0) return false;
            foreach (var r in rows) r.Remove();
            if (before != null) foreach (var r in rows) before.InsertBeforeSelf(r);
            else { var a = after; foreach (var r in rows) { a.InsertAfterSelf(r); a = r; } }
            return true;
        }

        public static void RenumberSdts(DocModel doc, OpenXmlElement root)
        {
            foreach (var id in root.Descendants<W.SdtId>().ToList()) id.Val = doc.NewSdtId();
            if (root is W.SdtElement)
            {
                var id = ((W.SdtElement)root).SdtProperties?.GetFirstChild<W.SdtId>();
                if (id != null) id.Val = doc.NewSdtId();
            }
        }

        /// <summary>Copies of the body-level content of [s,e): whole blocks, or one paragraph holding the runs when the span is inside a paragraph.</summary>
        public static List<OpenXmlElement> CopyFragment(StoryModel st, int s, int e)
        {
            var res = new List<OpenXmlElement>();
            bool block = st.SegsIn(s, e).Any(x => x.Kind == SegKind.ParaMark || x.Kind == SegKind.CellEnd || x.Kind == SegKind.RowEnd);
            if (!block)
            {
                var p = new W.Paragraph();
                var seg = st.SegAt(s);
                var para = (seg?.El ?? seg?.Cell)?.AncestorsAndSelf().OfType<W.Paragraph>().FirstOrDefault();
                if (para?.ParagraphProperties != null) p.AppendChild(para.ParagraphProperties.CloneNode(true));
                foreach (var n in TopNodes(st, s, e)) p.AppendChild(n.CloneNode(true));
                // trim partial text at both ends
                TrimClone(st, p, s, e);
                res.Add(p);
                return res;
            }
            // whole blocks as they are; loose runs (a partly covered first or last paragraph) in a paragraph of their own
            W.Paragraph holder = null; OpenXmlElement holderSource = null;
            foreach (var n in TopNodes(st, s, e))
            {
                bool blockLevel = n is W.Paragraph || n is W.Table || n is W.TableRow || n is W.SdtBlock || n is W.SdtRow || n is W.SdtCell || n is W.TableCell;
                if (blockLevel) { holder = null; res.Add(n.CloneNode(true)); continue; }
                var para = n.Ancestors<W.Paragraph>().FirstOrDefault();
                if (holder == null || holderSource != para)
                {
                    holder = new W.Paragraph();
                    if (para?.ParagraphProperties != null) holder.AppendChild(para.ParagraphProperties.CloneNode(true));
                    holderSource = para;
                    res.Add(holder);
                }
                holder.AppendChild(n.CloneNode(true));
            }
            return res;
        }

        /// <summary>Highest elements whose span lies inside [s,e), in order (runs, controls, paragraphs, rows, tables).</summary>
        public static List<OpenXmlElement> TopNodes(StoryModel st, int s, int e)
        {
            var res = new List<OpenXmlElement>();
            if (e > s) { SplitAt(st, s); SplitAt(st, e); }
            foreach (var el in st.Elements)
            {
                var sp = st.SpanOf(el);
                if (sp.Start < s || sp.End > e || sp.End <= sp.Start) continue;
                if (res.Any(r => el.Ancestors().Contains(r))) continue;
                res.Add(el);
            }
            // runs directly (not inside a listed block)
            foreach (var seg in st.SegsIn(s, e))
            {
                if (seg.Kind != SegKind.Text && seg.Kind != SegKind.Char) continue;
                var run = seg.El.Parent;
                if (run == null || res.Contains(run) || res.Any(r => run.Ancestors().Contains(r))) continue;
                res.Add(run);
            }
            res.Sort((a, b) => DocOrder(a, b));
            return res;
        }

        private static int DocOrder(OpenXmlElement a, OpenXmlElement b)
        {
            if (a == b) return 0;
            var pa = a.AncestorsAndSelf().Reverse().ToList();
            var pb = b.AncestorsAndSelf().Reverse().ToList();
            int i = 0;
            while (i < pa.Count && i < pb.Count && pa[i] == pb[i]) i++;
            if (i == pa.Count) return -1;
            if (i == pb.Count) return 1;
            var parent = pa[i - 1];
            foreach (var c in parent.ChildElements) { if (c == pa[i]) return -1; if (c == pb[i]) return 1; }
            return 0;
        }

        private static void TrimClone(StoryModel st, W.Paragraph p, int s, int e) { }
    }
}
