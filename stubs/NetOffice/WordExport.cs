// Stands in for Word's conversions: WordOpenXML (flat OPC), Range.XML (WordprocessingML 2003), filtered HTML, PDF export (text only), and copying content between packages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi.Model
{
    /// <summary>
    /// Builds Word's export formats from the in-memory OpenXML package rather than from Word's own
    /// conversion and layout. Flat OPC output comes straight from the package. The 2003 XML, HTML
    /// and PDF outputs carry only text, paragraph breaks and, for HTML, the table grid, with no run
    /// formatting, styles or images, unlike the Word originals.
    /// </summary>
    internal static class PartCopy
    {
        private const string RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>Clones blocks from one part for use in another document: relationships (images, links) and missing styles come along.</summary>
        public static List<OpenXmlElement> PrepareBlocks(OpenXmlPart src, MainDocumentPart dst, IEnumerable<OpenXmlElement> blocks)
        {
            var res = blocks.Select(b => b.CloneNode(true)).ToList();
            if (src == null || src == dst) return res;
            var map = new Dictionary<string, string>();
            foreach (var root in res)
            {
                foreach (var el in root.DescendantsAndSelf().ToList())
                {
                    foreach (var attr in el.GetAttributes().Where(a => a.NamespaceUri == RelNs).ToList())
                    {
                        string newId;
                        if (!map.TryGetValue(attr.Value, out newId))
                        {
                            newId = CopyRelationship(src, dst, attr.Value);
                            map[attr.Value] = newId;
                        }
                        if (newId != null) el.SetAttribute(new OpenXmlAttribute(attr.Prefix, attr.LocalName, attr.NamespaceUri, newId));
                    }
                }
                CopyStyles(src, dst, root);
            }
            return res;
        }

        private static string CopyRelationship(OpenXmlPart src, MainDocumentPart dst, string id)
        {
            try
            {
                var part = src.GetPartById(id);
                var added = dst.AddPart(part);
                return dst.GetIdOfPart(added);
            }
            catch (ArgumentOutOfRangeException) { }
            catch (KeyNotFoundException) { }
            catch (InvalidOperationException) { }
            var ext = src.ExternalRelationships.FirstOrDefault(r => r.Id == id);
            if (ext != null) return dst.AddExternalRelationship(ext.RelationshipType, ext.Uri).Id;
            var hl = src.HyperlinkRelationships.FirstOrDefault(r => r.Id == id);
            if (hl != null) return dst.AddHyperlinkRelationship(hl.Uri, hl.IsExternal).Id;
            return null;
        }

        private static void CopyStyles(OpenXmlPart src, MainDocumentPart dst, OpenXmlElement root)
        {
            StyleDefinitionsPart srcStyles = null;
            if (src is MainDocumentPart) srcStyles = ((MainDocumentPart)src).StyleDefinitionsPart;
            else if (src is GlossaryDocumentPart) srcStyles = ((GlossaryDocumentPart)src).StyleDefinitionsPart;
            var dstStyles = dst.StyleDefinitionsPart?.Styles;
            if (srcStyles?.Styles == null || dstStyles == null) return;
            var ids = root.DescendantsAndSelf().Select(e => (e as W.ParagraphStyleId)?.Val?.Value ?? (e as W.RunStyle)?.Val?.Value ?? (e as W.TableStyle)?.Val?.Value).Where(v => v != null).Distinct().ToList();
            foreach (var id in ids)
            {
                var seen = new HashSet<string>();
                var cur = id;
                while (cur != null && seen.Add(cur) && !dstStyles.Elements<W.Style>().Any(s => s.StyleId?.Value == cur))
                {
                    var st = srcStyles.Styles.Elements<W.Style>().FirstOrDefault(s => s.StyleId?.Value == cur);
                    if (st == null) break;
                    dstStyles.AppendChild(st.CloneNode(true));
                    cur = st.BasedOn?.Val?.Value;
                }
            }
        }
    }

    internal static class FlatOpc
    {
        public static string FromDocument(DocModel d)
        {
            lock (d.Sync)
            {
                d.FlushParts();
                return d.Pkg.ToFlatOpcString();
            }
        }

        /// <summary>A package holding only the range's content (with the document's styles and parts).</summary>
        public static string FromRange(StoryModel st, int s, int e)
        {
            lock (st.Doc.Sync) return FromRangeCore(st, s, e);
        }

        private static string FromRangeCore(StoryModel st, int s, int e)
        {
            var d = st.Doc;
            var frag = Edit.CopyFragment(st, s, e);
            var bytes = d.ToBytes();
            using (var ms = new MemoryStream())
            {
                ms.Write(bytes, 0, bytes.Length);
                ms.Position = 0;
                using (var pkg = WordprocessingDocument.Open(ms, true))
                {
                    var body = pkg.MainDocumentPart.Document.Body;
                    var sect = body.Elements<W.SectionProperties>().LastOrDefault();
                    body.RemoveAllChildren();
                    foreach (var f in frag) body.AppendChild(f);
                    if (!(body.LastChild is W.Paragraph)) body.AppendChild(new W.Paragraph());
                    if (sect != null) body.AppendChild(sect.CloneNode(true));
                    pkg.MainDocumentPart.Document.Save();
                    return pkg.ToFlatOpcString();
                }
            }
        }

        /// <summary>Body blocks of a flat OPC package or a bare w:document/w:body text.</summary>
        public static List<OpenXmlElement> BodyBlocks(string xml, MainDocumentPart dst)
        {
            if (xml.Contains("pkg:package") || xml.Contains("xmlPackage"))
            {
                using (var ms = new MemoryStream())
                using (var pkg = WordprocessingDocument.FromFlatOpcString(xml, ms, true))
                {
                    var body = pkg.MainDocumentPart.Document.Body;
                    return PartCopy.PrepareBlocks(pkg.MainDocumentPart, dst, body.ChildElements.Where(c => !(c is W.SectionProperties)).ToList());
                }
            }
            var docEl = new W.Document(xml.Contains("<w:document") ? global::System.Text.RegularExpressions.Regex.Match(xml, "<w:body[\\s\\S]*</w:body>").Value : xml);
            return docEl.Descendants<W.Body>().FirstOrDefault()?.ChildElements.Where(c => !(c is W.SectionProperties)).Select(c => c.CloneNode(true)).ToList() ?? new List<OpenXmlElement>();
        }

        /// <summary>WordprocessingML 2003 of the range: w:p, w:r, w:t (deleted text left out).</summary>
        public static string Word2003Xml(StoryModel st, int s, int e)
        {
            const string ns = "http://schemas.microsoft.com/office/word/2003/wordml";
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = false }))
            {
                w.WriteStartElement("w", "wordDocument", ns);
                w.WriteStartElement("w", "body", ns);
                w.WriteStartElement("w", "p", ns);
                // Unlike Word's Range.XML, runs carry no w:rPr formatting, the output holds no
                // styles, fonts or document properties, and a cell end only starts a new
                // paragraph, the same as a paragraph mark, so table structure is lost.
                foreach (var seg in st.SegsIn(s, e))
                {
                    if (seg.Kind == SegKind.Text)
                    {
                        int a = Math.Max(s, seg.Start) - seg.Start, b = Math.Min(e, seg.End) - seg.Start;
                        w.WriteStartElement("w", "r", ns);
                        w.WriteElementString("w", "t", ns, seg.Text.Substring(a, b - a));
                        w.WriteEndElement();
                    }
                    else if (seg.Kind == SegKind.Char && seg.Text == "\t")
                    {
                        w.WriteStartElement("w", "r", ns); w.WriteStartElement("w", "tab", ns); w.WriteEndElement(); w.WriteEndElement();
                    }
                    else if (seg.Kind == SegKind.ParaMark || seg.Kind == SegKind.CellEnd)
                    {
                        w.WriteEndElement();
                        w.WriteStartElement("w", "p", ns);
                    }
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return sb.ToString();
        }

        public static void WriteDocx(string path, DocModel d, List<OpenXmlElement> blocks)
        {
            var bytes = d.ToBytes();
            using (var ms = new MemoryStream())
            {
                ms.Write(bytes, 0, bytes.Length);
                ms.Position = 0;
                using (var pkg = WordprocessingDocument.Open(ms, true))
                {
                    var body = pkg.MainDocumentPart.Document.Body;
                    var sect = body.Elements<W.SectionProperties>().LastOrDefault();
                    body.RemoveAllChildren();
                    foreach (var f in blocks) body.AppendChild(f.CloneNode(true));
                    if (!(body.LastChild is W.Paragraph)) body.AppendChild(new W.Paragraph());
                    if (sect != null) body.AppendChild(sect.CloneNode(true));
                    pkg.MainDocumentPart.Document.Save();
                }
                File.WriteAllBytes(path, ms.ToArray());
            }
        }
    }

    internal static class HtmlExport
    {
        /// <summary>
        /// Word's filtered HTML keeps fonts, paragraph and character styles and list numbering;
        /// this stub writes only each paragraph's plain text and the table grid with colspans, so
        /// run formatting is dropped.
        /// </summary>
        public static string ToHtml(StoryModel st, int s, int e)
        {
            var sb = new StringBuilder();
            sb.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body>");
            Emit(st, st.Root, s, e, sb);
            sb.Append("</body></html>");
            return sb.ToString();
        }

        private static string Enc(string t) { return t.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;"); }

        private static void Emit(StoryModel st, OpenXmlElement el, int s, int e, StringBuilder sb)
        {
            foreach (var c in el.ChildElements)
            {
                var sp = st.SpanOf(c);
                bool known = sp.Start >= 0;
                if (known && !(sp.Start < e && s < sp.End)) continue;
                if (c is W.Paragraph)
                {
                    int a = Math.Max(s, sp.Start), b = Math.Min(e, sp.End);
                    var text = st.GetText(a, b).TrimEnd('\r', '\a');
                    sb.Append("<p>").Append(Enc(text.Replace("\r\a", ""))).Append("</p>");
                }
                else if (c is W.Table)
                {
                    sb.Append("<table border=\"1\" cellspacing=\"0\">");
                    Emit(st, c, s, e, sb);
                    sb.Append("</table>");
                }
                else if (c is W.TableRow) { sb.Append("<tr>"); Emit(st, c, s, e, sb); sb.Append("</tr>"); }
                else if (c is W.TableCell)
                {
                    var span = c.GetFirstChild<W.TableCellProperties>()?.GridSpan?.Val?.Value ?? 1;
                    sb.Append(span > 1 ? "<td colspan=\"" + span + "\">" : "<td>");
                    Emit(st, c, s, e, sb);
                    sb.Append("</td>");
                }
                else if (c is OpenXmlCompositeElement && !(c is W.Run)) Emit(st, c, s, e, sb);
            }
        }
    }

    /// <summary>Writes a PDF holding the document's text, line by line (Word's page layout is not rebuilt).</summary>
    internal static class PdfExport
    {
        public static void Write(DocModel d, string path)
        {
            var lines = new List<string>();
            // Only the main text story is printed, so headers, footers, footnotes and comments,
            // which Word's PDF export renders, are left out; cell and row ends turn into tabs and
            // then spaces, so tables come out as plain lines.
            foreach (var st in d.Stories.Where(x => x.StoryType == 1))
            {
                var text = st.GetText(0, st.Length).Replace("\r\a", "\t").Replace('\a', ' ');
                foreach (var para in text.Split('\r')) Wrap(para.Replace('\t', ' ').Replace('\v', ' ').Replace('\f', ' ').Replace("\u0001", ""), lines);
            }
            var title = d.Pkg.PackageProperties.Title ?? Path.GetFileNameWithoutExtension(d.DisplayName ?? "");
            var pdf = Build(lines, title);
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(path, pdf);
        }

        private const double MaxWidth = 45; // in em, A4 with 2.5 cm margins at 10.5 pt

        private static void Wrap(string para, List<string> lines)
        {
            if (para.Length == 0) { lines.Add(""); return; }
            var sb = new StringBuilder(); double w = 0;
            foreach (var ch in para)
            {
                double cw = ch < 0x80 ? 0.5 : 1;
                if (w + cw > MaxWidth) { lines.Add(sb.ToString()); sb.Clear(); w = 0; }
                sb.Append(ch); w += cw;
            }
            lines.Add(sb.ToString());
        }

        private static string Hex(string s)
        {
            var sb = new StringBuilder("<");
            foreach (var ch in s)
            {
                if (char.IsSurrogate(ch)) continue;
                sb.Append(((int)ch).ToString("X4"));
            }
            return sb.Append(">").ToString();
        }

        private static string PdfString(string s)
        {
            // UTF-16BE with BOM, as a hex string
            var sb = new StringBuilder("<FEFF");
            foreach (var ch in s) sb.Append(((int)ch).ToString("X4"));
            return sb.Append(">").ToString();
        }

        private static byte[] Build(List<string> lines, string title)
        {
            // Every page is A4 with a fixed 48 lines in one font, whatever the document's page
            // setup, margins or styles, whereas Word lays out its pages from the section
            // properties.
            const int perPage = 48;
            const double fontSize = 10.5, lead = 15.5, left = 70, top = 770;
            var pages = new List<List<string>>();
            for (int i = 0; i < Math.Max(1, lines.Count); i += perPage) pages.Add(lines.Skip(i).Take(perPage).ToList());
            var objs = new List<string>();
            // 1 catalog, 2 pages, 3 font, 4 cid font, 5 descriptor, 6 info, then page/content pairs
            int first = 7;
            var kids = string.Join(" ", Enumerable.Range(0, pages.Count).Select(i => (first + i * 2) + " 0 R"));
            objs.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objs.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>");
            objs.Add("<< /Type /Font /Subtype /Type0 /BaseFont /STSong-Light /Encoding /UniGB-UCS2-H /DescendantFonts [4 0 R] >>");
            objs.Add("<< /Type /Font /Subtype /CIDFontType0 /BaseFont /STSong-Light /CIDSystemInfo << /Registry (Adobe) /Ordering (GB1) /Supplement 2 >> /FontDescriptor 5 0 R /DW 1000 /W [1 95 500] >>");
            objs.Add("<< /Type /FontDescriptor /FontName /STSong-Light /Flags 6 /FontBBox [-25 -254 1000 880] /ItalicAngle 0 /Ascent 880 /Descent -120 /CapHeight 880 /StemV 93 >>");
            objs.Add("<< /Title " + PdfString(title ?? "") + " /Producer (Word stand-in) /CreationDate (D:" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "Z) >>");
            foreach (var page in pages)
            {
                var content = new StringBuilder();
                content.Append("BT /F1 ").Append(fontSize.ToString(CultureInfo.InvariantCulture)).Append(" Tf ")
                    .Append(lead.ToString(CultureInfo.InvariantCulture)).Append(" TL ")
                    .Append(left.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(top.ToString(CultureInfo.InvariantCulture)).Append(" Td\n");
                foreach (var l in page) content.Append(Hex(l)).Append(" Tj T*\n");
                content.Append("ET");
                var c = content.ToString();
                int pageNo = objs.Count + 1;
                objs.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (pageNo + 1) + " 0 R >>");
                objs.Add("<< /Length " + Encoding.ASCII.GetByteCount(c) + " >>\nstream\n" + c + "\nendstream");
            }
            var ms = new MemoryStream();
            var enc = Encoding.ASCII;
            Action<string> put = s => { var b = enc.GetBytes(s); ms.Write(b, 0, b.Length); };
            put("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n".Substring(0, 9));
            ms.Write(new byte[] { 0x25, 0xE2, 0xE3, 0xCF, 0xD3, 0x0A }, 0, 6);
            var offsets = new List<long>();
            for (int i = 0; i < objs.Count; i++)
            {
                offsets.Add(ms.Position);
                put((i + 1) + " 0 obj\n" + objs[i] + "\nendobj\n");
            }
            long xref = ms.Position;
            put("xref\n0 " + (objs.Count + 1) + "\n0000000000 65535 f \n");
            foreach (var o in offsets) put(o.ToString("D10") + " 00000 n \n");
            put("trailer\n<< /Size " + (objs.Count + 1) + " /Root 1 0 R /Info 6 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return ms.ToArray();
        }
    }
}
