/*
 * Caches, per Word document, how each table that contains content controls maps a cell's position
 * in its row to the grid column that cell starts at, so callers can translate column numbers in
 * tables with merged or uneven cells. Get attaches one instance to the document, and Init or
 * InitSync then parses the whole document's OpenXML once and registers each table's TableCache
 * under the IDs of its cell-level and row-level content controls. The lookup methods find a cache
 * by a content control's ID. When it is absent or judged stale, they rebuild it from that single
 * table's OpenXML through ReadTableCache. Every read and write of the shared dictionary happens
 * under syncObj, and ReadTableCache takes that same lock again, which a Monitor allows on the
 * thread that already holds it.
 */
using Logger = PRILATO.Common.Utils.Logger;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi;
using PRILATO.Common.Utils;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Drawing;

namespace PRILATO.Common.WordAddin
{
    internal class UnuniformedTableCache
    {
        /// <summary>
        /// The cache's own proxy of the document, from WordHelper.DuplicateDocProxy; InitSync reads
        /// the whole document's OpenXML through it.
        /// </summary>
        private NetOffice.WordApi.Document wordDoc;
        private object syncObj = new object();
        /// <summary>
        /// Maps a content control ID, cell-level or row-level, to the TableCache of its table; many
        /// keys share one TableCache instance, so evicting a table means removing each of its
        /// placeholder keys.
        /// </summary>
        private Dictionary<string, TableCache> cache = new Dictionary<string, TableCache>();

        public static UnuniformedTableCache Get(NetOffice.WordApi.Document wordDoc)
        {
            // Returns the instance already attached to this document, so repeated calls share one
            // cache; only the first call creates and attaches one.
            var res = DocumentTags<UnuniformedTableCache>.Get(wordDoc);
            if (res == null)
            {
                res = new UnuniformedTableCache();
                // The proxy is set before the instance is attached, so any instance later returned
                // by Get already has its document.
                res.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);
                DocumentTags<UnuniformedTableCache>.Set(wordDoc, res);
            }
            return res;
        }

        public void Init()
        {
            // Runs InitSync on a thread-pool task and returns at once; nothing waits for it, so
            // lookups made before it finishes fall back to rebuilding from the single table.
            System.Threading.Tasks.Task.Factory.StartNew(InitSync);
        }

        public void InitSync()
        {
            using (new ProcessTimer(typeof(Logger.LogHelper), "异性表格结构初始化", 0))
            {
                // Parses the document's flat OpenXML as an in-memory package; nothing here writes
                // the parsed package back to the Word document.
                using (var stream = OpcHelper.GetPackageStreamFromRange(wordDoc.WordOpenXML))
                {
                    using (WordprocessingDocument doc = WordprocessingDocument.Open(stream, true))
                    {
                        // Descendants also yields tables nested inside cells, and each one is
                        // handled as a table of its own.
                        var tables = doc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Table>();
                        foreach (var table in tables)
                        {
                            // Tables with no content control anywhere inside get no cache, because
                            // entries are reachable only through a content control ID.
                            if (!table.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtElement>().Any()) continue;

                            //计算总列数
                            var gridColumnCount = table.Descendants<TableGrid>().FirstOrDefault().Elements<GridColumn>().Count();

                            //计算最大列数
                            var maxColumn = 0;
                            // Physical rows, including every row inside each row-level content
                            // control.
                            var rows = GetTableRows(table);

                            // MaxColumnIndex is the largest number of cell elements in any one
                            // row, with a cell-level content control counted as one cell and spans
                            // ignored.
                            foreach (var row in rows)
                            {
                                var colNum = 0;
                                foreach (var cell in row.ChildElements)
                                {
                                    if (cell is TableCell || cell is SdtCell)
                                    {
                                        colNum++;
                                    }
                                }
                                if (colNum > maxColumn)
                                {
                                    maxColumn = colNum;
                                }
                            }

                            //建立单元格映射表
                            var tc = new TableCache()
                            {
                                GridColumnCount = gridColumnCount,
                                MaxColumnIndex = maxColumn,
                                Placeholders = new Dictionary<string, PlaceholderCache>(),
                                CellMapDic = new Dictionary<Point, Point>(),
                            };


                            // rowIndex and colIndex are 1-based positions of the row and of the
                            // cell element within it; adjColIndex is the grid column the cell
                            // starts at. For cells A with gridSpan 2, then B, then C, the mapping
                            // is A 1→1, B 2→3, C 3→4.
                            int rowIndex = 0;
                            foreach (var row in rows)
                            {
                                rowIndex++;
                                int colIndex = 0;
                                int adjColIndex = 0;
                                int lastGridSpan = 0;
                                List<string> colPlaceholders = new List<string>();
                                foreach (var cell in row.ChildElements)
                                {
                                    if (cell is TableCell || cell is SdtCell)
                                    {
                                        colIndex++;
                                        if (lastGridSpan == 0)
                                        {
                                            // The first cell, or a cell after one without
                                            // gridSpan, moves on by exactly one grid column.
                                            adjColIndex++;
                                        }
                                        else
                                        {
                                            adjColIndex += lastGridSpan;
                                        }

                                        // Takes the first content control ID inside the cell: for
                                        // a cell-level content control that is its own ID, and for
                                        // a plain cell it is the first content control in its
                                        // content. If the same ID appears again later, the later
                                        // entry overwrites the earlier one.
                                        var id = cell.Descendants<SdtId>().FirstOrDefault();
                                        if (id != null)
                                        {
                                            var placeholder = new PlaceholderCache
                                            {
                                                RowIndex = rowIndex,
                                                ColIndex = colIndex,
                                                CCId = SdtIdHelper.ConvertSdtIdValToCCId(id.Val.Value),
                                            };
                                            placeholder.AdjustedColIndex = adjColIndex;
                                            tc.Placeholders[placeholder.CCId] = placeholder;
                                            colPlaceholders.Add(placeholder.CCId);
                                        }

                                        //添加到单元格映射表
                                        var origin = new Point(rowIndex, colIndex);
                                        var target = new Point(rowIndex, adjColIndex);
                                        // Every cell gets a mapping, whether or not it holds a
                                        // placeholder; X holds the row and Y the column, and
                                        // GetAdjColIndex reads Y back.
                                        tc.CellMapDic[origin] = target;


                                        // The span is reset before it is read, so a cell without
                                        // gridSpan does not carry over an earlier cell's span into
                                        // the next step.
                                        lastGridSpan = 0;
                                        TableCellProperties tableCellProperties = null;
                                        if (cell is TableCell)
                                        {
                                            tableCellProperties = cell.Elements<TableCellProperties>().FirstOrDefault();
                                        }
                                        else
                                        {
                                            // A cell-level content control has no cell properties
                                            // of its own, so the span is read from the first table
                                            // cell inside it.
                                            var cc = cell.Descendants<TableCell>().FirstOrDefault();
                                            if (cc != null)
                                            {
                                                tableCellProperties = cc.Elements<TableCellProperties>().FirstOrDefault();
                                            }
                                        }
                                        if (tableCellProperties != null)
                                        {
                                            var gridSpan = tableCellProperties.Elements<GridSpan>().FirstOrDefault();
                                            if (gridSpan != null)
                                            {
                                                lastGridSpan = gridSpan.Val.Value;
                                            }
                                        }
                                    }
                                }
                                {
                                    // A row wrapped in a row-level content control also registers
                                    // that control's ID, so GetTableCache(ContentControl) can find
                                    // the table from a row placeholder; such keys are not in
                                    // Placeholders.
                                    var SdtContentRow = row.Parent as SdtContentRow;
                                    if (SdtContentRow != null)
                                    {
                                        var SdtRow = SdtContentRow.Parent as SdtRow;
                                        if (SdtRow != null)
                                        {
                                            var rowSdtId = SdtRow.Descendants<SdtId>().FirstOrDefault();
                                            if (rowSdtId != null)
                                            {
                                                var key = SdtIdHelper.ConvertSdtIdValToCCId(rowSdtId.Val.Value);
                                                //行占位符
                                                lock (syncObj) cache[key] = tc;
                                            }

                                        }
                                    }
                                }
                            }

                            lock (syncObj)
                            {
                                // Registers the finished cache under every cell placeholder ID in
                                // one locked step.
                                foreach (var key in tc.Placeholders.Keys)
                                {
                                    cache[key] = tc;
                                }
                            }

                            // MaxRowIndex ends as the count of physical rows walked, including
                            // rows inside row-level content controls.
                            tc.MaxRowIndex = rowIndex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns direct rows plus, for each row-level content control, every row of this table
        /// inside it. Other children such as table properties and the grid are ignored.
        /// </summary>
        private static List<TableRow> GetTableRows(DocumentFormat.OpenXml.Wordprocessing.Table table)
        {
            var rows = new List<TableRow>();
            foreach (var child in table.ChildElements)
            {
                if (child is TableRow)
                {
                    rows.Add(child as TableRow);
                }
                else if (child is SdtRow)
                {
                    foreach (var tr in child.Descendants<TableRow>())
                    {
                        // Descendants would also reach rows of tables nested inside the row-level
                        // content control; Ancestors starts from the nearest parent, so this keeps
                        // only rows whose closest enclosing table is this one.
                        if (tr.Ancestors<DocumentFormat.OpenXml.Wordprocessing.Table>().FirstOrDefault() == table)
                        {
                            rows.Add(tr);
                        }
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// 获取表格结构缓存
        /// </summary>
        internal TableCache GetTableCache(NetOffice.WordApi.Table table)
        {
            //判断是否要更新列结构
            lock (syncObj)
            using (var range = table.Range)
            {
                int maxColIndex, maxRowIndex;
                // Word's current dimensions for the table are compared with the cached
                // MaxColumnIndex and MaxRowIndex to decide whether the cached structure still
                // fits.
                WordHelper.GetMaxColIndexAndRowIndex(range, out maxColIndex, out maxRowIndex);

                //使用表格中第一个占位符确定缓存是否要失效
                using (var contentControls = range.ContentControls)
                {
                    // Only the first content control in the table's range serves as the key for
                    // finding the cached table.
                    var cc = contentControls.FirstOrDefault();
                    if (cc != null)
                    {
                        // The lookup can hit only if this ID equals a key produced by
                        // SdtIdHelper.ConvertSdtIdValToCCId during a walk.
                        var ccId = cc.ID;
                        TableCache tc;
                        if (this.cache.TryGetValue(ccId, out tc))
                        {
                            // Matching dimensions are treated as an unchanged structure, and the
                            // cached instance is returned as is.
                            if (tc.MaxColumnIndex == maxColIndex && tc.MaxRowIndex == maxRowIndex)
                            {
                                return tc;
                            }
                            //清除缓存
                            foreach (var key in tc.Placeholders)
                            {
                                // Removes every cell placeholder key of the stale cache; row-level
                                // keys are not removed here and are replaced only if
                                // ReadTableCache finds them again.
                                if (cache.ContainsKey(key.Key))
                                {
                                    cache.Remove(key.Key);
                                }
                            }

                            //重新计算缓存
                            tc = ReadTableCache(table);
                            // ReadTableCache already registers these keys, so this loop stores the
                            // same instance a second time.
                            foreach (var key in tc.Placeholders.Keys)
                            {
                                this.cache[key] = tc;
                            }
                            return tc;
                        }
                        else
                        {
                            tc = ReadTableCache(table);
                            foreach (var key in tc.Placeholders.Keys)
                            {
                                this.cache[key] = tc;
                            }
                            return tc;
                        }
                    }
                    else
                    {
                        // With no content control in the table there is no key, so the structure
                        // is rebuilt from OpenXML on every call.
                        return ReadTableCache(table);
                    }
                }
            }
        }


        /// <summary>
        /// 获取调整后的序号
        /// </summary>
        public int GetAdjustedColIndex(ContentControl placeholder, int colIndex)
        {
            var ccId = placeholder.ID;
            TableCache tc;
            PlaceholderCache pc;
            lock (syncObj)
            if (this.cache.TryGetValue(ccId, out tc))
            {
                // The cached mapping is reused only when the caller's column number equals the
                // 1-based cell position recorded for this placeholder; any other value triggers a
                // rebuild of the whole table.
                if (tc.Placeholders.TryGetValue(ccId, out pc))
                {
                    //如果列号相同，则缓存结构一致
                    if (pc.ColIndex == colIndex)
                    {
                        return pc.AdjustedColIndex;
                    }
                }
                //否则重新计算缓存
                if (tc != null)
                {
                    // Removes the stale cache's cell placeholder keys before rebuilding, so no key
                    // keeps pointing at the old structure.
                    foreach (var key in tc.Placeholders)
                    {
                        if (cache.ContainsKey(key.Key))
                        {
                            cache.Remove(key.Key);
                        }
                    }
                }

                using (var expandRange = placeholder.Range)
                {
                    // Word collections are 1-based, so this is the first table in the
                    // placeholder's range, which is taken as the table that holds it.
                    var table = expandRange.Tables[1];
                    tc = ReadTableCache(table);

                    //添加列缓存
                    foreach (var key in tc.Placeholders.Keys)
                    {
                        this.cache[key] = tc;
                    }

                    // The indexer throws KeyNotFoundException if the rebuilt table has no cell
                    // placeholder with this ID, as with an ID known only as a row-level key.
                    return tc.Placeholders[ccId].AdjustedColIndex;

                }
            }
            else
            {
                // Not cached yet: the table is parsed, registered under its placeholder IDs, and
                // the same lookup is made.
                using (var expandRange = placeholder.Range)
                {
                    var table = expandRange.Tables[1];
                    tc = ReadTableCache(table);

                    //添加列缓存
                    foreach (var key in tc.Placeholders.Keys)
                    {
                        this.cache[key] = tc;
                    }
                    return tc.Placeholders[ccId].AdjustedColIndex;
                }
            }
        }

        /// <summary>
        /// 获取占位符所在表格的结构缓存
        /// </summary>
        internal TableCache GetTableCache(NetOffice.WordApi.ContentControl placeholder)
        {
            var ccId = placeholder.ID;
            TableCache tc;
            lock (syncObj)
            if (this.cache.TryGetValue(ccId, out tc))
            {
                // A hit is returned without comparing dimensions, unlike GetTableCache(Table);
                // row-level IDs registered by a walk also hit here.
                return tc;
            }
            else
            {
                // On a miss, the first table in the placeholder's range is parsed and registered
                // under its placeholder IDs.
                using (var expandRange = placeholder.Range)
                {
                    var table = expandRange.Tables[1];
                    tc = ReadTableCache(table);

                    //添加列缓存
                    foreach (var key in tc.Placeholders.Keys)
                    {
                        this.cache[key] = tc;
                    }
                    return tc;
                }
            }
        }


        /// <summary>
        /// Rebuilds one table's structure from its own range's OpenXML with the same walk as
        /// InitSync, and registers it in cache under its cell and row placeholder IDs before
        /// returning it.
        /// </summary>
        private TableCache ReadTableCache(NetOffice.WordApi.Table table)
        {
            // Every caller already holds syncObj, and Monitor re-entry on the same thread lets
            // this lock succeed without blocking.
            lock (syncObj)
            {
                using (new ProcessTimer(typeof(Logger.LogHelper), "异性表格结构初始化", 0))
                {
                    //获取最大列数
                    using (var range = table.Range)
                    {
                        var openXml = range.WordOpenXML;
                        TableCache tc = new TableCache();
                        tc.Placeholders = new Dictionary<string, PlaceholderCache>();
                        tc.CellMapDic = new Dictionary<Point, Point>();

                        int maxCol, maxRow;
                        // MaxRowIndex keeps Word's row count from this call, while MaxColumnIndex
                        // is overwritten below with the largest cell count found in the OpenXML.
                        WordHelper.GetMaxColIndexAndRowIndex(range, out maxCol, out maxRow);
                        tc.MaxColumnIndex = maxCol;
                        tc.MaxRowIndex = maxRow;

                        using (var stream = OpcHelper.GetPackageStreamFromRange(openXml))
                        {
                            using (WordprocessingDocument doc = WordprocessingDocument.Open(stream, true))
                            {
                                // The first table in the range's package is taken as this table.
                                var opxTable = doc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Table>().FirstOrDefault();
                                tc.GridColumnCount = opxTable.Descendants<TableGrid>().FirstOrDefault().Elements<GridColumn>().Count();

                                var rows = GetTableRows(opxTable);

                                int rowIndex = 0;
                                int maxColumn = 0;
                                foreach (var row in rows)
                                {
                                    int colNum = 0;
                                    foreach (var cell in row.ChildElements)
                                    {
                                        if (cell is TableCell || cell is SdtCell)
                                        {
                                            colNum++;
                                        }
                                    }
                                    if (colNum > maxColumn)
                                    {
                                        maxColumn = colNum;
                                    }
                                }

                                tc.MaxColumnIndex = maxColumn;

                                foreach (var row in rows)
                                {
                                    // Uses the same numbering as InitSync: 1-based row and cell
                                    // positions, with adjColIndex moved on by the previous cell's
                                    // gridSpan.
                                    rowIndex++;
                                    int colIndex = 0;
                                    int adjColIndex = 0;
                                    int lastGridSpan = 0;
                                    List<string> colPlaceholders = new List<string>();
                                    foreach (var cell in row.ChildElements)
                                    {
                                        if (cell is TableCell || cell is SdtCell)
                                        {
                                            colIndex++;
                                            if (lastGridSpan == 0)
                                            {
                                                adjColIndex++;
                                            }
                                            else
                                            {
                                                adjColIndex += lastGridSpan;
                                            }

                                            var id = cell.Descendants<SdtId>().FirstOrDefault();
                                            if (id != null)
                                            {
                                                var placeholder = new PlaceholderCache
                                                {
                                                    RowIndex = rowIndex,
                                                    ColIndex = colIndex,
                                                    CCId = SdtIdHelper.ConvertSdtIdValToCCId(id.Val.Value),
                                                };
                                                placeholder.AdjustedColIndex = adjColIndex;
                                                tc.Placeholders[placeholder.CCId] = placeholder;
                                                colPlaceholders.Add(placeholder.CCId);
                                            }

                                            //添加到单元格映射表
                                            var origin = new Point(rowIndex, colIndex);
                                            var target = new Point(rowIndex, adjColIndex);
                                            tc.CellMapDic[origin] = target;

                                            // Cleared so the next cell steps by one unless this
                                            // cell declares its own span.
                                            lastGridSpan = 0;
                                            TableCellProperties tableCellProperties = null;
                                            if (cell is TableCell)
                                            {
                                                tableCellProperties = cell.Elements<TableCellProperties>().FirstOrDefault();
                                            }
                                            else
                                            {
                                                var cc = cell.Descendants<TableCell>().FirstOrDefault();
                                                if (cc != null)
                                                {
                                                    tableCellProperties = cc.Elements<TableCellProperties>().FirstOrDefault();
                                                }
                                            }
                                            if (tableCellProperties != null)
                                            {
                                                var gridSpan = tableCellProperties.Elements<GridSpan>().FirstOrDefault();
                                                if (gridSpan != null)
                                                {
                                                    lastGridSpan = gridSpan.Val.Value;
                                                }
                                            }
                                        }
                                    }
                                    {
                                        var SdtContentRow = row.Parent as SdtContentRow;
                                        if (SdtContentRow != null)
                                        {
                                            var SdtRow = SdtContentRow.Parent as SdtRow;
                                            if (SdtRow != null)
                                            {
                                                var rowSdtId = SdtRow.Descendants<SdtId>().FirstOrDefault();
                                                if (rowSdtId != null)
                                                {
                                                    // The lock is already held here, so the row-level
                                                    // key is written to the dictionary directly.
                                                    var key = SdtIdHelper.ConvertSdtIdValToCCId(rowSdtId.Val.Value);
                                                    //行占位符
                                                    cache[key] = tc;
                                                }

                                            }
                                        }
                                    }
                                }
                                // Registers the rebuilt structure under each cell placeholder ID
                                // before it is returned.
                                foreach (var key in tc.Placeholders.Keys)
                                {
                                    cache[key] = tc;
                                }
                            }
                        }
                        return tc;
                    }
                }
            }
        }



        /// <summary>
        /// Structure of one table: its dimensions, a map from row and cell position to row and
        /// starting grid column, and the cell placeholders keyed by content control ID.
        /// </summary>
        internal class TableCache
        {
            public int MaxColumnIndex;
            /// <summary>
            /// Number of gridCol entries in the table's grid definition.
            /// </summary>
            public int GridColumnCount;
            public int MaxRowIndex;
            public Dictionary<Point, Point> CellMapDic;
            public Dictionary<string, PlaceholderCache> Placeholders;

            public int GetAdjColIndex(int rowIndex, int colIndex)
            {
                var origin = new Point(rowIndex, colIndex);
                var target = new Point();
                // Looks up by 1-based row and cell position; a pair the walk never produced, such
                // as a column past the end of a short row, leads to the exception below.
                if (CellMapDic.TryGetValue(origin, out target))
                {
                    return target.Y;
                }
                else
                {
                    throw new Exception(string.Format("无法转换行号{0},列号{1}", rowIndex, colIndex));
                }
            }
        }

        /// <summary>
        /// Position of one cell placeholder: ColIndex is its 1-based cell position in the row, and
        /// AdjustedColIndex is the grid column that cell starts at.
        /// </summary>
        internal class PlaceholderCache
        {
            public string CCId;

            public int ColIndex;
            public int RowIndex;

            public int AdjustedColIndex;
        }

    }
}
