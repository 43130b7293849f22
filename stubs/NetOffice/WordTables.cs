// Stands in for NetOffice.WordApi's tables (Tables, Table, Rows, Row, Cells, Cell, Columns, Borders) over w:tbl elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NetOffice.WordApi
{
    public class Tables : COMObject, IEnumerable<Table>
    {
        private readonly StoryModel St;
        private readonly Func<List<W.Table>> _source;
        internal Tables(StoryModel st, Func<List<W.Table>> source) { St = st; _source = source; }
        private List<W.Table> Items { get { return _source().Where(t => t.Parent != null).ToList(); } }
        public int Count { get { return Items.Count; } }
        public Table this[int index]
        {
            get
            {
                var items = Items;
                if (index < 1 || index > items.Count) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return new Table(St, items[index - 1]);
            }
        }
        public IEnumerator<Table> GetEnumerator() { return Items.Select(t => new Table(St, t)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Table : COMObject
    {
        internal readonly StoryModel St;
        internal readonly W.Table T;
        internal Table(StoryModel st, W.Table t) { St = st; T = t; }

        public Range Range { get { var sp = St.SpanOf(T); return new Range(St, sp.Start, sp.End); } }
        public Rows Rows { get { return new Rows(St, () => RangeInfo.RowsOf(T), T); } }
        public Columns Columns { get { return new Columns(St, T); } }
        public Borders Borders { get { return new Borders(St.Doc, T); } }

        /// <summary>True when every row has the same cells and no cell is merged.</summary>
        public bool Uniform
        {
            get
            {
                var rows = RangeInfo.RowsOf(T);
                if (rows.Count == 0) return true;
                int n = RangeInfo.CellsOf(rows[0]).Count;
                foreach (var r in rows)
                {
                    var cells = RangeInfo.CellsOf(r);
                    if (cells.Count != n) return false;
                    if (cells.Any(c => (c.TableCellProperties?.GridSpan?.Val?.Value ?? 1) > 1 || c.TableCellProperties?.VerticalMerge != null)) return false;
                }
                return true;
            }
        }

        public Cell Cell(int row, int column)
        {
            var rows = RangeInfo.RowsOf(T);
            if (row < 1 || row > rows.Count) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
            var cells = RangeInfo.CellsOf(rows[row - 1]);
            if (column < 1 || column > cells.Count) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
            return new Cell(St, cells[column - 1]);
        }

        public override object UnderlyingObject { get { return T; } }
    }

    public class Rows : COMObject, IEnumerable<Row>
    {
        private readonly StoryModel St;
        private readonly Func<List<W.TableRow>> _source;
        private readonly W.Table _table;
        internal Rows(StoryModel st, Func<List<W.TableRow>> source, W.Table table) { St = st; _source = source; _table = table; }
        private List<W.TableRow> Items { get { return _source().Where(r => r.Parent != null).ToList(); } }
        public int Count { get { return Items.Count; } }
        public Row this[int index]
        {
            get
            {
                var items = Items;
                if (index < 1 || index > items.Count) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return new Row(St, items[index - 1]);
            }
        }
        public Row First { get { return this[1]; } }
        public Row Last { get { return this[Count]; } }

        /// <summary>Adds an empty row before beforeRow (or at the end), formatted like its neighbour.</summary>
        public Row Add(object beforeRow = null)
        {
            var before = beforeRow as Row;
            var table = _table ?? (before != null ? RangeInfo.TableOf(before.R) : Items.Select(RangeInfo.TableOf).FirstOrDefault());
            var model = before?.R ?? (table != null ? RangeInfo.RowsOf(table).LastOrDefault() : null);
            if (model == null) throw new global::System.Runtime.InteropServices.COMException("No row to add after.");
            var nr = RowOps.EmptyCopy(model);
            return new Row(St, RowOps.InsertRow(St, nr, before != null ? before.R : null, model));
        }

        public void Delete()
        {
            var items = Items;
            if (items.Count == 0) return;
            int s = items.Min(r => St.SpanOf(r).Start), e = items.Max(r => St.SpanOf(r).End);
            Edit.Delete(St, s, e, null);
        }

        public IEnumerator<Row> GetEnumerator() { return Items.Select(r => new Row(St, r)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal static class RowOps
    {
        public static W.TableRow EmptyCopy(W.TableRow model)
        {
            var nr = new W.TableRow();
            if (model.TableRowProperties != null) nr.AppendChild(model.TableRowProperties.CloneNode(true));
            foreach (var c in RangeInfo.CellsOf(model))
            {
                var nc = new W.TableCell();
                if (c.TableCellProperties != null) nc.AppendChild(c.TableCellProperties.CloneNode(true));
                var p = new W.Paragraph();
                var fp = c.Descendants<W.Paragraph>().FirstOrDefault();
                if (fp?.ParagraphProperties != null) p.AppendChild(fp.ParagraphProperties.CloneNode(true));
                nc.AppendChild(p);
                nr.AppendChild(nc);
            }
            return nr;
        }

        /// <summary>Puts a row before 'before' (or after 'after' when before is null), keeping live ranges in place.</summary>
        public static W.TableRow InsertRow(StoryModel st, W.TableRow nr, W.TableRow before, W.TableRow after)
        {
            var doc = st.Doc;
            doc.PushUndo();
            int len = st.Length;
            int pos;
            if (before != null) { pos = st.SpanOf(before).Start; before.InsertBeforeSelf(nr); }
            else { pos = st.SpanOf(after).End; after.InsertAfterSelf(nr); }
            doc.Changed();
            doc.Shift(st, pos, 0, st.Length - len, null);
            return nr;
        }
    }

    public class Row : COMObject
    {
        internal readonly StoryModel St;
        internal readonly W.TableRow R;
        internal Row(StoryModel st, W.TableRow r) { St = st; R = r; }

        public Range Range { get { var sp = St.SpanOf(R); return new Range(St, sp.Start, sp.End); } }
        public Cells Cells { get { return new Cells(St, () => RangeInfo.CellsOf(R)); } }

        public void Delete()
        {
            var sp = St.SpanOf(R);
            if (sp.Start < 0) return;
            Edit.Delete(St, sp.Start, sp.End, null);
        }

        public override object UnderlyingObject { get { return R; } }
    }

    public class Cells : COMObject, IEnumerable<Cell>
    {
        private readonly StoryModel St;
        private readonly Func<List<W.TableCell>> _source;
        internal Cells(StoryModel st, Func<List<W.TableCell>> source) { St = st; _source = source; }
        private List<W.TableCell> Items { get { return _source().Where(c => c.Parent != null).ToList(); } }
        public int Count { get { return Items.Count; } }
        public Cell this[int index]
        {
            get
            {
                var items = Items;
                if (index < 1 || index > items.Count) throw new global::System.Runtime.InteropServices.COMException("The requested member of the collection does not exist.");
                return new Cell(St, items[index - 1]);
            }
        }
        public IEnumerator<Cell> GetEnumerator() { return Items.Select(c => new Cell(St, c)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Cell : COMObject
    {
        internal readonly StoryModel St;
        internal readonly W.TableCell C;
        internal Cell(StoryModel st, W.TableCell c) { St = st; C = c; }

        public Range Range { get { var sp = St.SpanOf(C); return new Range(St, sp.Start, sp.End); } }
        public int RowIndex { get { var r = C.Ancestors<W.TableRow>().FirstOrDefault(); return r == null ? -1 : RangeInfo.RowIndex(r); } }
        public int ColumnIndex { get { return RangeInfo.ColumnIndex(C); } }

        /// <summary>The next cell of the table (across rows), or null after the last.</summary>
        public Cell Next
        {
            get
            {
                var t = RangeInfo.TableOf(C);
                var all = RangeInfo.CellsOf(t);
                int i = all.IndexOf(C);
                return i >= 0 && i + 1 < all.Count ? new Cell(St, all[i + 1]) : null;
            }
        }

        private W.TableCellProperties Props { get { return C.TableCellProperties ?? C.PrependChild(new W.TableCellProperties()); } }

        /// <summary>Width in points.</summary>
        public float Width
        {
            get
            {
                var w = C.TableCellProperties?.TableCellWidth;
                if (w?.Width != null && (w.Type == null || w.Type.Value == W.TableWidthUnitValues.Dxa))
                {
                    float v; if (float.TryParse(w.Width.Value, out v)) return v / 20f;
                }
                // from the grid
                var t = RangeInfo.TableOf(C);
                var grid = t?.GetFirstChild<W.TableGrid>()?.Elements<W.GridColumn>().ToList();
                int idx = ColumnIndex - 1;
                if (grid != null && idx >= 0 && idx < grid.Count && grid[idx].Width != null) { float v; if (float.TryParse(grid[idx].Width.Value, out v)) return v / 20f; }
                // With no dxa width on the cell or its grid column this stub gives a fixed 72
                // points; Word reports the cell's actual width.
                return 72f;
            }
            set { SetWidth(value, WdRulerStyle.wdAdjustNone); }
        }

        /// <summary>
        /// rulerStyle is ignored here, so no other cell ever moves; in Word the other ruler styles
        /// also resize the cells to the right.
        /// </summary>
        public void SetWidth(float columnWidth, WdRulerStyle rulerStyle)
        {
            Props.TableCellWidth = new W.TableCellWidth { Width = ((int)Math.Round(columnWidth * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa };
            St.Doc.Changed();
        }

        public WdPreferredWidthType PreferredWidthType
        {
            get
            {
                var t = C.TableCellProperties?.TableCellWidth?.Type?.Value;
                if (t == W.TableWidthUnitValues.Pct) return WdPreferredWidthType.wdPreferredWidthPercent;
                if (t == W.TableWidthUnitValues.Dxa) return WdPreferredWidthType.wdPreferredWidthPoints;
                return WdPreferredWidthType.wdPreferredWidthAuto;
            }
            set
            {
                var w = Props.TableCellWidth ?? (Props.TableCellWidth = new W.TableCellWidth());
                if (value == WdPreferredWidthType.wdPreferredWidthPercent)
                {
                    if (w.Type?.Value != W.TableWidthUnitValues.Pct)
                    {
                        var row = C.Ancestors<W.TableRow>().First();
                        var cells = RangeInfo.CellsOf(row);
                        float total = cells.Sum(c => new Cell(St, c).Width);
                        float mine = Width;
                        w.Width = total > 0 ? ((int)Math.Round(mine / total * 5000)).ToString() : (5000 / Math.Max(1, cells.Count)).ToString();
                        w.Type = W.TableWidthUnitValues.Pct;
                    }
                }
                else if (value == WdPreferredWidthType.wdPreferredWidthPoints) { w.Width = ((int)Math.Round(Width * 20)).ToString(); w.Type = W.TableWidthUnitValues.Dxa; }
                else { w.Type = W.TableWidthUnitValues.Auto; w.Width = "0"; }
                St.Doc.Changed();
            }
        }

        public WdCellVerticalAlignment VerticalAlignment
        {
            get
            {
                var v = C.TableCellProperties?.TableCellVerticalAlignment?.Val?.Value;
                if (v == W.TableVerticalAlignmentValues.Center) return WdCellVerticalAlignment.wdCellAlignVerticalCenter;
                if (v == W.TableVerticalAlignmentValues.Bottom) return WdCellVerticalAlignment.wdCellAlignVerticalBottom;
                return WdCellVerticalAlignment.wdCellAlignVerticalTop;
            }
            set
            {
                var v = value == WdCellVerticalAlignment.wdCellAlignVerticalCenter ? W.TableVerticalAlignmentValues.Center
                    : value == WdCellVerticalAlignment.wdCellAlignVerticalBottom ? W.TableVerticalAlignmentValues.Bottom : W.TableVerticalAlignmentValues.Top;
                Props.TableCellVerticalAlignment = new W.TableCellVerticalAlignment { Val = v };
                St.Doc.Changed();
            }
        }

        public void Select() { Range.Select(); }

        public override object UnderlyingObject { get { return C; } }
    }

    public class Columns : COMObject
    {
        private readonly StoryModel St;
        private readonly W.Table T;
        internal Columns(StoryModel st, W.Table t) { St = st; T = t; }
        public int Count
        {
            get
            {
                if (T == null) return 0;
                var grid = T.GetFirstChild<W.TableGrid>()?.Elements<W.GridColumn>().Count() ?? 0;
                int cells = RangeInfo.RowsOf(T).Select(r => RangeInfo.CellsOf(r).Sum(c => c.TableCellProperties?.GridSpan?.Val?.Value ?? 1)).DefaultIfEmpty(0).Max();
                return Math.Max(grid, cells);
            }
        }
    }

    public class Borders : COMObject
    {
        private readonly DocModel D;
        private readonly W.Table T;
        internal Borders(DocModel d, W.Table t) { D = d; T = t; }

        public WdLineStyle OutsideLineStyle
        {
            get
            {
                // Only the top border is read, and any visible style comes back as single; Word
                // reports the table's actual outside style, such as double.
                var b = T.GetFirstChild<W.TableProperties>()?.TableBorders;
                var v = b?.TopBorder?.Val?.Value;
                return v == null || v == W.BorderValues.None || v == W.BorderValues.Nil ? WdLineStyle.wdLineStyleNone : WdLineStyle.wdLineStyleSingle;
            }
            set
            {
                var tp = T.GetFirstChild<W.TableProperties>() ?? T.PrependChild(new W.TableProperties());
                var b = tp.TableBorders ?? (tp.TableBorders = new W.TableBorders());
                // Styles other than none, double and dot are written as single here; Word applies
                // the style given.
                var v = value == WdLineStyle.wdLineStyleNone ? W.BorderValues.None : value == WdLineStyle.wdLineStyleDouble ? W.BorderValues.Double : value == WdLineStyle.wdLineStyleDot ? W.BorderValues.Dotted : W.BorderValues.Single;
                uint size = value == WdLineStyle.wdLineStyleNone ? 0U : 4U;
                b.TopBorder = new W.TopBorder { Val = v, Size = size };
                b.LeftBorder = new W.LeftBorder { Val = v, Size = size };
                b.BottomBorder = new W.BottomBorder { Val = v, Size = size };
                b.RightBorder = new W.RightBorder { Val = v, Size = size };
                D.Changed();
            }
        }
    }
}
