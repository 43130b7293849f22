// Stand-in for HtmlToOpenXml's NotesFor.HtmlToOpenXml.HtmlConverter (no registry serves it): only
// the members PasteTable.cs and PasteTableFunc.cs call, new HtmlConverter(mainPart).Parse(html).
// It parses the HTML with HtmlAgilityPack and returns the body's blocks as OpenXML elements:
// paragraphs of plain text runs (whitespace collapsed as HTML does, <br> as a break, &nbsp; as a
// space) and tables (rows of thead/tbody/tfoot too, colspan as GridSpan, rowspan as vertical merge
// with a continuation cell in each row below, nested tables inside their cell). Text formatting,
// images, lists' numbering and links are not converted: their text is kept as plain runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;

namespace NotesFor.HtmlToOpenXml
{
    public class HtmlConverter
    {
        readonly MainDocumentPart mainPart;

        public HtmlConverter(MainDocumentPart mainPart)
        {
            // Kept for the converter's signature; plain text and tables need nothing from the part.
            this.mainPart = mainPart;
        }

        /// <summary>
        /// Converts the HTML (a whole page, e.g. the clipboard's "HTML Format" with its header, or
        /// a fragment) into the body's top-level paragraphs and tables.
        /// </summary>
        public IList<OpenXmlCompositeElement> Parse(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html ?? "");
            var root = doc.DocumentNode.SelectSingleNode("//body") ?? doc.DocumentNode;
            var blocks = new BlockBuilder();
            blocks.AddChildren(root);
            return blocks.Finish();
        }

        /// <summary>Collects blocks; inline content goes into the current paragraph.</summary>
        class BlockBuilder
        {
            static readonly HashSet<string> Skipped = new HashSet<string>
            {
                "head", "title", "style", "script", "meta", "link", "colgroup", "col", "caption"
            };

            static readonly HashSet<string> Blocks = new HashSet<string>
            {
                "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "dl", "dt", "dd",
                "blockquote", "pre", "address", "center", "section", "article", "header", "footer",
                "hr", "form", "fieldset", "tr", "td", "th", "thead", "tbody", "tfoot"
            };

            readonly List<OpenXmlCompositeElement> output = new List<OpenXmlCompositeElement>();
            Paragraph current;
            bool pendingSpace;

            public List<OpenXmlCompositeElement> Finish()
            {
                Flush();
                return output;
            }

            public void AddChildren(HtmlNode parent)
            {
                foreach (var child in parent.ChildNodes)
                    Add(child);
            }

            void Add(HtmlNode node)
            {
                if (node.NodeType == HtmlNodeType.Text)
                {
                    AddText(HtmlEntity.DeEntitize(((HtmlTextNode)node).Text));
                    return;
                }
                if (node.NodeType != HtmlNodeType.Element)
                    return; // comments such as <!--StartFragment-->

                string name = node.Name.ToLowerInvariant();
                if (Skipped.Contains(name))
                    return;
                if (name == "br")
                {
                    Current().Append(new Run(new Break()));
                    pendingSpace = false;
                    return;
                }
                if (name == "table")
                {
                    Flush();
                    output.Add(BuildTable(node));
                    return;
                }
                bool block = Blocks.Contains(name);
                if (block)
                    Flush();
                AddChildren(node);
                if (block)
                    Flush();
            }

            void AddText(string text)
            {
                var sb = new StringBuilder();
                foreach (char c in text)
                {
                    if (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f' || c == '\u00A0')
                    {
                        pendingSpace = true;
                        continue;
                    }
                    if (pendingSpace && (sb.Length > 0 || (current != null && current.InnerText.Length > 0)))
                        sb.Append(' ');
                    pendingSpace = false;
                    sb.Append(c);
                }
                if (sb.Length > 0)
                    Current().Append(new Run(new Text(sb.ToString()) { Space = SpaceProcessingModeValues.Preserve }));
            }

            Paragraph Current()
            {
                if (current == null)
                    current = new Paragraph();
                return current;
            }

            void Flush()
            {
                if (current != null)
                    output.Add(current);
                current = null;
                pendingSpace = false;
            }
        }

        static Table BuildTable(HtmlNode tableNode)
        {
            var rows = new List<TableRow>();
            // Per grid column: rows still covered by a rowspan above, and that cell's colspan.
            var carried = new Dictionary<int, int[]>();
            int columns = 0;
            foreach (var tr in Rows(tableNode))
            {
                var row = new TableRow();
                int col = 0;
                foreach (var td in tr.ChildNodes.Where(n => n.Name == "td" || n.Name == "th"))
                {
                    col = AddContinuations(row, carried, col, false);
                    int colspan = Span(td, "colspan");
                    int rowspan = Span(td, "rowspan");
                    var props = new TableCellProperties();
                    if (colspan > 1)
                        props.Append(new GridSpan { Val = colspan });
                    if (rowspan > 1)
                    {
                        props.Append(new VerticalMerge { Val = MergedCellValues.Restart });
                        carried[col] = new[] { rowspan - 1, colspan };
                    }
                    var cell = new TableCell(props);
                    var content = new BlockBuilder();
                    content.AddChildren(td);
                    cell.Append(content.Finish().Select(e => (OpenXmlElement)e));
                    if (!(cell.LastChild is Paragraph))
                        cell.Append(new Paragraph());
                    row.Append(cell);
                    col += colspan;
                }
                col = AddContinuations(row, carried, col, true);
                columns = Math.Max(columns, col);
                rows.Add(row);
            }

            var grid = new TableGrid();
            for (int i = 0; i < columns; i++)
                grid.Append(new GridColumn());
            var table = new Table(new TableProperties(
                new TableWidth { Type = TableWidthUnitValues.Auto, Width = "0" },
                new TableBorders(
                    new TopBorder { Val = BorderValues.Single, Size = 4 },
                    new LeftBorder { Val = BorderValues.Single, Size = 4 },
                    new BottomBorder { Val = BorderValues.Single, Size = 4 },
                    new RightBorder { Val = BorderValues.Single, Size = 4 },
                    new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 },
                    new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 })), grid);
            table.Append(rows.Select(r => (OpenXmlElement)r));
            return table;
        }

        /// <summary>
        /// Adds the continuation cells of rowspans from above that sit at column col (and after it,
        /// when toRowEnd), and returns the column after them.
        /// </summary>
        static int AddContinuations(TableRow row, Dictionary<int, int[]> carried, int col, bool toRowEnd)
        {
            while (true)
            {
                int[] carry;
                if (!carried.TryGetValue(col, out carry) || carry[0] == 0)
                {
                    if (!toRowEnd || !carried.Any(c => c.Key > col && c.Value[0] > 0))
                        return col;
                    col++;
                    continue;
                }
                var props = new TableCellProperties();
                if (carry[1] > 1)
                    props.Append(new GridSpan { Val = carry[1] });
                props.Append(new VerticalMerge { Val = MergedCellValues.Continue });
                row.Append(new TableCell(props, new Paragraph()));
                carry[0]--;
                col += carry[1];
            }
        }

        static IEnumerable<HtmlNode> Rows(HtmlNode table)
        {
            foreach (var child in table.ChildNodes)
            {
                if (child.Name == "tr")
                    yield return child;
                else if (child.Name == "thead" || child.Name == "tbody" || child.Name == "tfoot")
                    foreach (var tr in child.ChildNodes.Where(n => n.Name == "tr"))
                        yield return tr;
            }
        }

        static int Span(HtmlNode cell, string attribute)
        {
            int span;
            return int.TryParse(cell.GetAttributeValue(attribute, "1"), out span) && span > 1 ? span : 1;
        }
    }
}
