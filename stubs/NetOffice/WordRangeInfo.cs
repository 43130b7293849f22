// Stands in for Word's range navigation: Information, Expand/Next/Previous by unit, tables/cells/controls in a range, outline levels and list numbering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using NetOffice.WordApi.Enums;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi.Model
{
    internal static class RangeInfo
    {
        public static W.Table TableOf(OpenXmlElement el) { return el.Ancestors<W.Table>().FirstOrDefault(); }

        public static List<W.TableRow> RowsOf(W.Table t)
        {
            return t.Descendants<W.TableRow>().Where(r => TableOf(r) == t).ToList();
        }

        public static List<W.TableCell> CellsOf(W.TableRow r)
        {
            return r.Descendants<W.TableCell>().Where(c => c.Ancestors<W.TableRow>().FirstOrDefault() == r).ToList();
        }

        public static List<W.TableCell> CellsOf(W.Table t)
        {
            return t.Descendants<W.TableCell>().Where(c => TableOf(c) == t).ToList();
        }

        public static W.TableCell CellAt(StoryModel st, int pos)
        {
            return st.Overlapping<W.TableCell>(pos, pos).LastOrDefault();
        }

        public static W.Table InnermostTableAt(StoryModel st, int pos)
        {
            var c = CellAt(st, pos);
            if (c == null)
            {
                // a row end mark
                var r = st.Overlapping<W.TableRow>(pos, pos).LastOrDefault();
                return r == null ? null : TableOf(r);
            }
            return TableOf(c);
        }

        public static int RowIndex(W.TableRow r) { var t = TableOf(r); return t == null ? -1 : RowsOf(t).IndexOf(r) + 1; }
        public static int ColumnIndex(W.TableCell c) { var r = c.Ancestors<W.TableRow>().FirstOrDefault(); return r == null ? -1 : CellsOf(r).IndexOf(c) + 1; }

        public static object Information(StoryModel st, int s, int e, WdInformation type)
        {
            switch (type)
            {
                case WdInformation.wdWithInTable:
                    return InnermostTableAt(st, s) != null;
                case WdInformation.wdInContentControl:
                    return st.InnermostSdt(s, e) != null;
                case WdInformation.wdInHeaderFooter:
                    return st.StoryType >= 6 && st.StoryType <= 11;
                case WdInformation.wdStartOfRangeRowNumber:
                    {
                        var r = st.Overlapping<W.TableRow>(s, s).LastOrDefault();
                        return r == null ? -1 : RowIndex(r);
                    }
                case WdInformation.wdEndOfRangeRowNumber:
                    {
                        int p = e > s ? e - 1 : e;
                        var r = st.Overlapping<W.TableRow>(p, p).LastOrDefault();
                        return r == null ? -1 : RowIndex(r);
                    }
                case WdInformation.wdStartOfRangeColumnNumber:
                    {
                        var c = CellAt(st, s);
                        return c == null ? -1 : ColumnIndex(c);
                    }
                case WdInformation.wdMaximumNumberOfRows:
                    {
                        var t = InnermostTableAt(st, s);
                        return t == null ? -1 : RowsOf(t).Count;
                    }
                case WdInformation.wdMaximumNumberOfColumns:
                    {
                        var t = InnermostTableAt(st, s);
                        return t == null ? -1 : RowsOf(t).Select(r => CellsOf(r).Count).DefaultIfEmpty(0).Max();
                    }
                // Any other WdInformation type, such as page or line numbers, gives -1 in this
                // stub, whereas Word returns the real value for that type.
                default:
                    return -1;
            }
        }

        private static Span Union<T>(StoryModel st, List<T> els, int s, int e) where T : OpenXmlElement
        {
            if (els.Count == 0) return new Span(s, e);
            int a = els.Min(x => st.SpanOf(x).Start), b = els.Max(x => st.SpanOf(x).End);
            return new Span(Math.Min(a, s), Math.Max(b, e));
        }

        public static Span ExpandSpan(StoryModel st, int s, int e, WdUnits unit)
        {
            int len = st.Length;
            switch (unit)
            {
                case WdUnits.wdParagraph:
                    return Union(st, st.Overlapping<W.Paragraph>(s, e), s, e);
                case WdUnits.wdRow:
                    {
                        var t = InnermostTableAt(st, s);
                        var rows = st.Overlapping<W.TableRow>(s, e).Where(r => t == null || TableOf(r) == t).ToList();
                        return Union(st, rows, s, e);
                    }
                case WdUnits.wdCell:
                    {
                        var t = InnermostTableAt(st, s);
                        var cells = st.Overlapping<W.TableCell>(s, e).Where(c => t == null || TableOf(c) == t).ToList();
                        return Union(st, cells, s, e);
                    }
                case WdUnits.wdTable:
                    {
                        var t = InnermostTableAt(st, s);
                        return t == null ? new Span(s, e) : Union(st, new List<W.Table> { t }, s, e);
                    }
                // wdSection gives the whole story here, whereas Word expands to the section
                // holding the range; the two agree only when the story has a single section.
                case WdUnits.wdStory:
                case WdUnits.wdSection:
                    return new Span(0, len);
                case WdUnits.wdCharacter:
                    return e > s ? new Span(s, e) : new Span(s, Math.Min(len, s + 1));
                // Sentences and lines both expand to whole paragraphs in this stub, unlike Word,
                // which expands to the sentence or to the laid-out line.
                case WdUnits.wdSentence:
                case WdUnits.wdLine:
                    return Union(st, st.Overlapping<W.Paragraph>(s, e), s, e);
                case WdUnits.wdWord:
                default:
                    {
                        int[] map;
                        var ps = Union(st, st.Overlapping<W.Paragraph>(s, e), s, e);
                        var text = TextWithMap(st, ps.Start, ps.End, out map);
                        int i0 = Array.FindIndex(map, p => p >= s); if (i0 < 0) return new Span(s, e);
                        int i1 = Array.FindLastIndex(map, p => p < Math.Max(e, s + 1)); if (i1 < i0) i1 = i0;
                        while (i0 > 0 && char.IsLetterOrDigit(text[i0 - 1])) i0--;
                        while (i1 + 1 < text.Length && char.IsLetterOrDigit(text[i1 + 1])) i1++;
                        while (i1 + 1 < text.Length && text[i1 + 1] == ' ') i1++;
                        return new Span(Math.Min(s, map[i0]), Math.Max(e, map[i1] + 1));
                    }
            }
        }

        private static Span? NextOf<T>(StoryModel st, int after, Func<T, bool> filter = null) where T : OpenXmlElement
        {
            T best = null; int bestStart = int.MaxValue;
            foreach (var el in st.Elements.OfType<T>())
            {
                var sp = st.SpanOf(el);
                if (sp.Start >= after && sp.Start < bestStart && (filter == null || filter(el))) { best = el; bestStart = sp.Start; }
            }
            return best == null ? (Span?)null : st.SpanOf(best);
        }

        private static Span? PrevOf<T>(StoryModel st, int before, Func<T, bool> filter = null) where T : OpenXmlElement
        {
            T best = null; int bestEnd = int.MinValue;
            foreach (var el in st.Elements.OfType<T>())
            {
                var sp = st.SpanOf(el);
                if (sp.End <= before && sp.End > bestEnd && (filter == null || filter(el))) { best = el; bestEnd = sp.End; }
            }
            return best == null ? (Span?)null : st.SpanOf(best);
        }

        public static Span? NextUnit(StoryModel st, Span cur, WdUnits unit)
        {
            int len = st.Length;
            switch (unit)
            {
                case WdUnits.wdParagraph:
                    {
                        var cover = Union(st, st.Overlapping<W.Paragraph>(cur.Start, Math.Max(cur.End, cur.Start)), cur.Start, cur.End);
                        return NextOf<W.Paragraph>(st, cover.End);
                    }
                case WdUnits.wdRow:
                    {
                        var cover = ExpandSpan(st, cur.Start, cur.End, WdUnits.wdRow);
                        var t = InnermostTableAt(st, cur.Start);
                        return NextOf<W.TableRow>(st, cover.End, r => t == null || TableOf(r) == t);
                    }
                case WdUnits.wdCell:
                    {
                        var cover = ExpandSpan(st, cur.Start, cur.End, WdUnits.wdCell);
                        return NextOf<W.TableCell>(st, cover.End);
                    }
                case WdUnits.wdTable:
                    {
                        var cover = ExpandSpan(st, cur.Start, cur.End, WdUnits.wdTable);
                        return NextOf<W.Table>(st, cover.End);
                    }
                case WdUnits.wdWord:
                    {
                        if (cur.End >= len) return null;
                        var w = ExpandSpan(st, cur.End, cur.End, WdUnits.wdWord);
                        return w;
                    }
                // Units without their own case, such as wdSentence and wdLine, step by one
                // character here, whereas Word's Next moves by the unit asked for.
                case WdUnits.wdCharacter:
                default:
                    {
                        // control marks are not characters: the next real character is taken
                        int p = cur.End;
                        while (p < len && IsMark(st, p)) p++;
                        return p >= len ? (Span?)null : new Span(p, p + 1);
                    }
            }
        }

        private static bool IsMark(StoryModel st, int pos)
        {
            var seg = st.SegAt(pos);
            return seg != null && (seg.Kind == SegKind.SdtStart || seg.Kind == SegKind.SdtEnd);
        }

        public static Span? PreviousUnit(StoryModel st, Span cur, WdUnits unit)
        {
            switch (unit)
            {
                case WdUnits.wdParagraph:
                    {
                        var cover = Union(st, st.Overlapping<W.Paragraph>(cur.Start, cur.Start), cur.Start, cur.Start);
                        return PrevOf<W.Paragraph>(st, cover.Start);
                    }
                case WdUnits.wdRow:
                    {
                        var cover = ExpandSpan(st, cur.Start, cur.Start, WdUnits.wdRow);
                        var t = InnermostTableAt(st, cur.Start);
                        return PrevOf<W.TableRow>(st, cover.Start, r => t == null || TableOf(r) == t);
                    }
                case WdUnits.wdCell:
                    {
                        var cover = ExpandSpan(st, cur.Start, cur.Start, WdUnits.wdCell);
                        return PrevOf<W.TableCell>(st, cover.Start);
                    }
                case WdUnits.wdTable:
                    {
                        var cover = ExpandSpan(st, cur.Start, cur.Start, WdUnits.wdTable);
                        return PrevOf<W.Table>(st, cover.Start);
                    }
                // Previous by word, sentence or line falls to this single-character step in this
                // stub, while Word returns the previous unit of that kind.
                case WdUnits.wdCharacter:
                default:
                    {
                        int p = cur.Start - 1;
                        while (p >= 0 && IsMark(st, p)) p--;
                        return p < 0 ? (Span?)null : new Span(p, p + 1);
                    }
            }
        }

        /// <summary>Tables a range touches: the outermost ones, or the innermost table when the range lies in one cell.</summary>
        public static List<W.Table> TablesIn(StoryModel st, int s, int e)
        {
            var all = st.Overlapping<W.Table>(s, e);
            var res = new List<W.Table>();
            foreach (var t in all)
            {
                var parentTable = TableOf(t);
                if (parentTable != null && all.Contains(parentTable))
                {
                    // keep the nested table only when the range lies inside the parent's cell that holds it
                    var cell = t.Ancestors<W.TableCell>().First();
                    var cs = st.SpanOf(cell);
                    if (!(s >= cs.Start && e <= cs.End)) continue;
                    res.Remove(parentTable);
                }
                res.Add(t);
            }
            return res;
        }

        /// <summary>Content controls in a range, nested ones included; a control holding the whole range is not "in" it.</summary>
        public static List<W.SdtElement> ContentControlsIn(StoryModel st, int s, int e)
        {
            var res = new List<W.SdtElement>();
            foreach (var sdt in st.Overlapping<W.SdtElement>(s, e == s ? s : e))
            {
                var sp = st.SpanOf(sdt);
                int cs = sp.Start + 1, ce = sp.End - 1;
                if (cs <= s && e <= ce) continue; // it contains the range
                if (e == s) continue;
                res.Add(sdt);
            }
            return res;
        }

        /// <summary>Text of [s,e) and, per character, its position (cell/row marks give two characters for one position).</summary>
        public static string TextWithMap(StoryModel st, int s, int e, out int[] map)
        {
            var sb = new StringBuilder();
            var m = new List<int>();
            foreach (var seg in st.SegsIn(s, e))
            {
                if (seg.Kind == SegKind.Text)
                {
                    int a = Math.Max(s, seg.Start) - seg.Start, b = Math.Min(e, seg.End) - seg.Start;
                    for (int i = a; i < b; i++) { sb.Append(seg.Text[i]); m.Add(seg.Start + i); }
                }
                else
                {
                    foreach (var ch in seg.Text) { sb.Append(ch); m.Add(seg.Start); }
                }
            }
            map = m.ToArray();
            return sb.ToString();
        }

        // ------------------------------------------------------------ styles

        public static W.Style StyleById(DocModel doc, string id)
        {
            var styles = doc.Main.StyleDefinitionsPart?.Styles;
            return styles?.Elements<W.Style>().FirstOrDefault(x => x.StyleId?.Value == id);
        }

        public static IEnumerable<W.Style> StyleChain(DocModel doc, string id)
        {
            var seen = new HashSet<string>();
            while (!string.IsNullOrEmpty(id) && seen.Add(id))
            {
                var s = StyleById(doc, id);
                if (s == null) yield break;
                yield return s;
                id = s.BasedOn?.Val?.Value;
            }
        }

        public static string DefaultParaStyle(DocModel doc)
        {
            var styles = doc.Main.StyleDefinitionsPart?.Styles;
            return styles?.Elements<W.Style>().FirstOrDefault(x => x.Type?.Value == W.StyleValues.Paragraph && x.Default?.Value == true)?.StyleId?.Value;
        }

        public static int OutlineLevelOf(DocModel doc, W.Paragraph p)
        {
            var ol = p.ParagraphProperties?.OutlineLevel?.Val?.Value;
            if (ol == null)
            {
                var sid = p.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? DefaultParaStyle(doc);
                foreach (var s in StyleChain(doc, sid))
                {
                    ol = s.StyleParagraphProperties?.OutlineLevel?.Val?.Value;
                    if (ol != null) break;
                }
            }
            if (ol == null || ol.Value >= 9) return 10;
            return ol.Value + 1;
        }

        public static WdParagraphAlignment AlignmentOf(DocModel doc, W.Paragraph p)
        {
            var jc = p.ParagraphProperties?.Justification?.Val;
            if (jc == null)
            {
                var sid = p.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? DefaultParaStyle(doc);
                foreach (var s in StyleChain(doc, sid))
                {
                    jc = s.StyleParagraphProperties?.Justification?.Val;
                    if (jc != null) break;
                }
            }
            if (jc == null) return WdParagraphAlignment.wdAlignParagraphLeft;
            var v = jc.Value;
            if (v == W.JustificationValues.Center) return WdParagraphAlignment.wdAlignParagraphCenter;
            if (v == W.JustificationValues.Right || v == W.JustificationValues.End) return WdParagraphAlignment.wdAlignParagraphRight;
            if (v == W.JustificationValues.Both) return WdParagraphAlignment.wdAlignParagraphJustify;
            if (v == W.JustificationValues.Distribute) return WdParagraphAlignment.wdAlignParagraphDistribute;
            return WdParagraphAlignment.wdAlignParagraphLeft;
        }
    }

    /// <summary>List numbering text (what Word shows before a numbered paragraph).</summary>
    internal static class Numbering
    {
        public static Tuple<int, int> NumPrOf(DocModel doc, W.Paragraph p)
        {
            var np = p.ParagraphProperties?.NumberingProperties;
            int? numId = np?.NumberingId?.Val?.Value;
            int ilvl = np?.NumberingLevelReference?.Val?.Value ?? 0;
            if (numId == null)
            {
                var sid = p.ParagraphProperties?.ParagraphStyleId?.Val?.Value;
                var seen = new HashSet<string>();
                while (sid != null && seen.Add(sid))
                {
                    var s = RangeInfo.StyleById(doc, sid);
                    var snp = s?.StyleParagraphProperties?.NumberingProperties;
                    if (snp?.NumberingId?.Val != null) { numId = snp.NumberingId.Val.Value; ilvl = snp.NumberingLevelReference?.Val?.Value ?? ilvl; break; }
                    sid = s?.BasedOn?.Val?.Value;
                }
            }
            if (numId == null || numId.Value == 0) return null;
            return Tuple.Create(numId.Value, ilvl);
        }

        private static W.Level LevelOf(DocModel doc, int numId, int ilvl)
        {
            var numbering = doc.Main.NumberingDefinitionsPart?.Numbering;
            if (numbering == null) return null;
            var inst = numbering.Elements<W.NumberingInstance>().FirstOrDefault(n => n.NumberID?.Value == numId);
            if (inst == null) return null;
            var ov = inst.Elements<W.LevelOverride>().FirstOrDefault(o => o.LevelIndex?.Value == ilvl)?.Level;
            if (ov != null) return ov;
            var absId = inst.AbstractNumId?.Val?.Value;
            var abs = numbering.Elements<W.AbstractNum>().FirstOrDefault(a => a.AbstractNumberId?.Value == absId);
            return abs?.Elements<W.Level>().FirstOrDefault(l => l.LevelIndex?.Value == ilvl);
        }

        public static string ListStringOf(StoryModel st, W.Paragraph target)
        {
            var doc = st.Doc;
            var own = NumPrOf(doc, target);
            if (own == null) return "";
            var counters = new Dictionary<int, int[]>();
            foreach (var p in st.Root.Descendants<W.Paragraph>())
            {
                var np = NumPrOf(doc, p);
                if (np == null || np.Item1 != own.Item1) continue;
                int[] c;
                if (!counters.TryGetValue(np.Item1, out c)) counters[np.Item1] = c = new int[9];
                int l = Math.Max(0, Math.Min(8, np.Item2));
                if (c[l] == 0)
                {
                    var lvl = LevelOf(doc, np.Item1, l);
                    c[l] = (lvl?.StartNumberingValue?.Val?.Value ?? 1);
                }
                else c[l]++;
                for (int k = l + 1; k < 9; k++) c[k] = 0;
                if (p == target) return Format(doc, np.Item1, l, c);
            }
            return "";
        }

        private static string Format(DocModel doc, int numId, int ilvl, int[] c)
        {
            var lvl = LevelOf(doc, numId, ilvl);
            var text = lvl?.LevelText?.Val?.Value ?? ("%" + (ilvl + 1) + ".");
            for (int k = 0; k <= ilvl; k++)
            {
                var kl = LevelOf(doc, numId, k);
                int v = c[k] == 0 ? (kl?.StartNumberingValue?.Val?.Value ?? 1) : c[k];
                text = text.Replace("%" + (k + 1), Fmt(v, kl?.NumberingFormat?.Val?.Value ?? W.NumberFormatValues.Decimal));
            }
            return text;
        }

        private static readonly string Digits = "零一二三四五六七八九";

        private static string Fmt(int v, W.NumberFormatValues f)
        {
            // A bullet level gives empty text in this stub, whereas Word's ListString gives the
            // bullet character.
            if (f == W.NumberFormatValues.Bullet) return "";
            // Letters wrap after 26 here, so 27 gives A again, while Word goes on with AA, BB and
            // so on.
            if (f == W.NumberFormatValues.UpperLetter) return ((char)('A' + (v - 1) % 26)).ToString();
            if (f == W.NumberFormatValues.LowerLetter) return ((char)('a' + (v - 1) % 26)).ToString();
            if (f == W.NumberFormatValues.UpperRoman) return Roman(v);
            if (f == W.NumberFormatValues.LowerRoman) return Roman(v).ToLowerInvariant();
            if (f == W.NumberFormatValues.ChineseCounting || f == W.NumberFormatValues.ChineseCountingThousand || f == W.NumberFormatValues.IdeographTraditional || f == W.NumberFormatValues.JapaneseCounting) return Chinese(v);
            if (f == W.NumberFormatValues.DecimalEnclosedCircle || f == W.NumberFormatValues.DecimalEnclosedCircleChinese) return v >= 1 && v <= 20 ? ((char)(0x2460 + v - 1)).ToString() : v.ToString();
            if (f == W.NumberFormatValues.DecimalZero) return v.ToString("00");
            return v.ToString();
        }

        private static string Roman(int v)
        {
            var vals = new[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            var syms = new[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            var sb = new StringBuilder();
            for (int i = 0; i < vals.Length; i++) while (v >= vals[i]) { v -= vals[i]; sb.Append(syms[i]); }
            return sb.ToString();
        }

        /// <summary>
        /// Numbers from 100 up come back as Arabic digits in this stub, whereas Word still writes
        /// them in the chosen counting system.
        /// </summary>
        private static string Chinese(int v)
        {
            if (v <= 0) return v.ToString();
            if (v < 10) return Digits[v].ToString();
            if (v < 20) return "十" + (v % 10 == 0 ? "" : Digits[v % 10].ToString());
            if (v < 100) return Digits[v / 10] + "十" + (v % 10 == 0 ? "" : Digits[v % 10].ToString());
            return v.ToString();
        }
    }
}
