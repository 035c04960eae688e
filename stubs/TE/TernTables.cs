// Stand-in for the editor control Tern (CalvoTia.TE), an outside editor engine that cannot be had.
// Tables kept in memory: cells (chained per row, with a parent cell for nesting), rows and tables.
// A cell's text is the lines carrying its cell id, ended by a cell-end line (char 19); a row ends
// with a row-end line (char 18).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CalvoTia.TE
{
    public partial class Tern
    {
        internal class CellRec
        {
            internal int Row, Prev, Next, Width, RowSpan = 1, ColSpan = 1, Flags, Just, Margin, Parent, Pct;
            internal int LeftW, RightW, TopW, BotW;
            internal Color CLeft = tc.CLR_AUTO, CRight = tc.CLR_AUTO, CTop = tc.CLR_AUTO, CBot = tc.CLR_AUTO;
            internal Color BkColor = Color.White;
            internal Dictionary<int, int> Params = new Dictionary<int, int>();
        }

        internal class RowRec { internal int First, Last, Height, Indent, Flags, Table; }
        internal class TableRec { internal int Width; }

        // index 0 unused: ids start at 1
        internal List<CellRec> cells = new List<CellRec> { null };
        internal List<RowRec> rows = new List<RowRec> { null };
        internal List<TableRec> tables = new List<TableRec> { null };

        CellRec CellOf(int id) { return id > 0 && id < cells.Count ? cells[id] : null; }
        bool OnCell(int cell, Action<CellRec> set)
        {
            CellRec c = CellOf(cell);
            if (c != null) set(c);
            return c != null;
        }

        int ParentOf(int id) { return id > 0 && id < cells.Count ? cells[id].Parent : 0; }
        RowRec RowOf(int id) { return id > 0 && id < rows.Count ? rows[id] : null; }

        /// <summary>Nesting level of a cell: number of parent cells.</summary>
        int Level(int cell)
        {
            int d = 0;
            for (CellRec c = CellOf(cell); c != null && c.Parent > 0 && d < 64; c = CellOf(c.Parent)) d++;
            return d;
        }

        /// <summary>True when the cell is 'cell' or one of its parents.</summary>
        bool Within(int lineCell, int cell)
        {
            for (int c = lineCell, n = 0; c > 0 && n < 64; c = ParentOf(c), n++)
                if (c == cell) return true;
            return false;
        }

        List<int> RowCells(int row)
        {
            var r = new List<int>();
            RowRec rr = RowOf(row);
            for (int c = rr != null ? rr.First : 0; c > 0 && r.Count < 10000; c = cells[c].Next) r.Add(c);
            return r;
        }

        /// <summary>First and last line of a cell (including nested cells); false when it has none.</summary>
        bool CellLines(int cell, out int a, out int b)
        {
            a = b = -1;
            for (int l = 0; l < lines.Count; l++)
                if (Within(lines[l].Cell, cell)) { if (a < 0) a = l; b = l; }
            return a >= 0;
        }

        bool RowLines(int row, out int a, out int b)
        {
            a = b = -1;
            List<int> rc = RowCells(row);
            for (int l = 0; l < lines.Count; l++)
                foreach (int c in rc)
                    if (Within(lines[l].Cell, c)) { if (a < 0) a = l; b = l; break; }
            return a >= 0;
        }

        /// <summary>Rows of a table in document order.</summary>
        List<int> TableRows(int table)
        {
            var r = new List<int>();
            foreach (Line ln in lines)
                for (int c = ln.Cell, n = 0; CellOf(c) != null && n < 64; c = cells[c].Parent, n++)
                {
                    int row = cells[c].Row;
                    if (rows[row].Table == table) { if (!r.Contains(row)) r.Add(row); break; }
                }
            return r;
        }

        int AddCell(CellRec c, int after)
        {
            cells.Add(c);
            int id = cells.Count - 1;
            RowRec rr = rows[c.Row];
            CellRec p = CellOf(after);
            if (p == null)
            {
                c.Next = rr.First;
                if (rr.First > 0) cells[rr.First].Prev = id;
                rr.First = id;
            }
            else
            {
                c.Prev = after;
                c.Next = p.Next;
                if (p.Next > 0) cells[p.Next].Prev = id;
                p.Next = id;
            }
            if (c.Next == 0) rr.Last = id;
            return id;
        }

        public int TerCreateCellId(bool NewRow, int PrevCell, int CellJust, int RowIndent, int RowHeight, int CellWidth, int group, int LeftBorder, int RightBorder, int TopBorder, int BotBorder, int RowSpan, int ColSpan, int flags)
        {
            CellRec prev = CellOf(PrevCell);
            int row;
            if (NewRow || prev == null)
            {
                var r = new RowRec { Height = RowHeight, Indent = RowIndent, Flags = CellJust & 3 };
                if (prev != null) r.Table = rows[prev.Row].Table;
                else { tables.Add(new TableRec()); r.Table = tables.Count - 1; r.Flags |= 32768; }
                rows.Add(r);
                row = rows.Count - 1;
            }
            else row = prev.Row;
            var c = new CellRec
            {
                Row = row, Width = CellWidth, Just = CellJust, LeftW = LeftBorder, RightW = RightBorder,
                TopW = TopBorder, BotW = BotBorder, RowSpan = Math.Max(1, RowSpan), ColSpan = Math.Max(1, ColSpan),
                Flags = flags, Parent = prev != null ? prev.Parent : 0
            };
            return AddCell(c, rows[row].Last);
        }

        public bool TerGetCellInfo(int cell, out int RowId, out int PrevCell, out int NextCell, out int width, out int border, out int shading, out int RowSpan, out int ColSpan, out int flags)
        {
            CellRec c = CellOf(cell) ?? new CellRec { RowSpan = 0, ColSpan = 0 };
            RowId = c.Row; PrevCell = c.Prev; NextCell = c.Next; width = c.Width;
            border = (c.LeftW > 0 ? 1 : 0) | (c.RightW > 0 ? 2 : 0) | (c.TopW > 0 ? 4 : 0) | (c.BotW > 0 ? 8 : 0);
            shading = 0; RowSpan = c.RowSpan; ColSpan = c.ColSpan; flags = c.Flags;
            return CellOf(cell) != null;
        }

        public bool TerGetCellInfo2(int cell, out Color BkColor, out int margin)
        {
            CellRec c = CellOf(cell);
            BkColor = c != null ? c.BkColor : Color.White;
            margin = c != null ? c.Margin : 0;
            return c != null;
        }

        /// <summary>Type 0 = stored percent width; other types as stored by TerSetCellParam.</summary>
        public int TerGetCellParam(int type, int cell, out int val)
        {
            CellRec c = CellOf(Math.Abs(cell));
            val = 0;
            if (c != null) val = type == 0 ? c.Pct : c.Params.TryGetValue(type, out val) ? val : 0;
            return val;
        }

        /// <summary>Row attributes; a negative row is -(cell id). RowFlags 1 centre, 2 right, 32768 new table.</summary>
        public bool TerGetRowInfo(int row, out int a1, out int RowHeight, out int TableWidth, out int a4, out int a5, out int RowIndent, out int RowFlags, out int a8, out int RowWidth)
        {
            if (row < 0) row = CellOf(-row) != null ? cells[-row].Row : 0;
            RowRec r = RowOf(row);
            a1 = RowHeight = TableWidth = a4 = a5 = RowIndent = RowFlags = a8 = RowWidth = 0;
            if (r == null) return false;
            List<int> rc = RowCells(row);
            a1 = r.First; a4 = rc.Count; a5 = r.Table; a8 = r.Last;
            RowHeight = r.Height; TableWidth = tables[r.Table].Width; RowIndent = r.Indent; RowFlags = r.Flags;
            foreach (int c in rc) RowWidth += Math.Max(cells[c].Width, 0);
            return true;
        }

        public bool TerGetCellBorderColor(int cell, out Color left, out Color right, out Color top, out Color bottom)
        {
            CellRec c = CellOf(cell) ?? new CellRec();
            left = c.CLeft; right = c.CRight; top = c.CTop; bottom = c.CBot;
            return CellOf(cell) != null;
        }

        public bool TerGetCellBorderWidth(int cell, out int left, out int right, out int top, out int bottom)
        {
            CellRec c = CellOf(cell) ?? new CellRec();
            left = c.LeftW; right = c.RightW; top = c.TopW; bottom = c.BotW;
            return CellOf(cell) != null;
        }

        public int TerGetTableLevel(int line)
        {
            return ValidLine(line) && lines[line].Cell > 0 ? Level(lines[line].Cell) : 0;
        }

        public int TerGetLevelCell(int level, int line)
        {
            if (!ValidLine(line)) return 0;
            int c = lines[line].Cell;
            while (CellOf(c) != null && Level(c) > level) c = cells[c].Parent;
            return CellOf(c) != null && Level(c) == level ? c : 0;
        }

        /// <summary>True when the rows differ in cell count, spans or widths.</summary>
        public bool TerDifTableRows(int row1, int row2)
        {
            if (RowOf(row1) == null || RowOf(row2) == null) return true;
            int w1, w2;
            return Columns(row1, out w1) != Columns(row2, out w2) || Math.Abs(w1 - w2) > 20;
        }

        /// <summary>Columns of a row, counting column spans, and its width.</summary>
        int Columns(int row, out int width)
        {
            int cols = width = 0;
            foreach (int c in RowCells(row)) { cols += cells[c].ColSpan; width += Math.Max(cells[c].Width, 0); }
            return cols;
        }

        public bool TerSetHtmlColSpan(int row) { return RowOf(row) != null; }

        public bool TerSetCellBorderColor(int cell, Color top, Color bottom, Color left, Color right)
        {
            return OnCell(cell, c => { c.CTop = top; c.CBot = bottom; c.CLeft = left; c.CRight = right; });
        }

        public bool TerSetCellInfo(int cell, Color BorderColor, int x)
        {
            return OnCell(cell, c => c.CTop = c.CBot = c.CLeft = c.CRight = BorderColor);
        }

        public bool TerSetCellInfo2(int cell, Color BkColor, int margin, int ParentCell)
        {
            CellRec c = CellOf(cell);
            if (c == null || ParentCell == cell) return false;
            c.BkColor = BkColor;
            c.Margin = margin < 0 ? 60 : margin;   // a negative margin asks for the default, 60 twips
            c.Parent = CellOf(ParentCell) != null ? ParentCell : 0;
            return true;
        }

        /// <summary>Stores a cell parameter; a negative cell is -(cell id). Type 0 = percent width.</summary>
        public bool TerSetCellParam(int cell, int type, int val, bool repaint)
        {
            CellRec c = CellOf(Math.Abs(cell));
            if (c == null) return false;
            if (type == 0) c.Pct = val; else c.Params[type] = val;
            return true;
        }

        TableRec TableOfCell(int cell)
        {
            if (cell == -1 && ValidLine(curLine)) cell = lines[curLine].Cell;
            CellRec c = CellOf(cell);
            return c != null ? tables[rows[c.Row].Table] : null;
        }

        public bool TerSetHtmlTblWidth(int cell, int width)
        {
            TableRec t = TableOfCell(cell);
            if (t == null) return false;
            t.Width = width;
            return true;
        }

        public bool TerSetHtmlTblCellSpacing(int cell, int spacing) { return true; }

        public bool TerSetHtmlCellPadding(int cell, int top, int bottom) { return true; }

        public bool TerSetHtmlCellPaddingH(int cell, int left, int right) { return true; }

        public bool TerSetHtmlCellHeight(int cell, int height) { return true; }

        public bool TerSetRowKeep(int cell, bool keep, bool repaint) { return true; }

        public bool TerSetRowFlags(int cell, int flags, int x, bool repaint)
        {
            return OnCell(cell, c => rows[c.Row].Flags |= flags);
        }

        /// <summary>Pads every row of the table to TotalCols cells (each new cell gets a cell-end line).</summary>
        public bool TerEquateHtmlTable(int cell, int TotalCols)
        {
            CellRec c0 = CellOf(cell);
            if (c0 == null) return false;
            foreach (int row in TableRows(rows[c0.Row].Table))
            {
                RowRec rr = rows[row];
                int cols = 0;
                foreach (int c in RowCells(row)) cols += cells[c].ColSpan;
                for (; cols < TotalCols; cols++)
                {
                    int a, b;
                    if (!RowLines(row, out a, out b)) break;
                    CellRec last = cells[rr.Last];
                    int id = AddCell(new CellRec { Row = row, Parent = last.Parent, Flags = last.Flags & ~(16 | 64), Margin = last.Margin,
                        CLeft = last.CLeft, CRight = last.CRight, CTop = last.CTop, CBot = last.CBot }, rr.Last);
                    Line end = lines[b];
                    int at = LastChar(end) == RowChar ? b : b + 1;
                    lines.Insert(at, new Line { Chars = CellChar.ToString(), Fonts = { end.Fonts.Count > 0 ? end.Fonts[0] : 0 }, Para = end.Para, Cell = id, Frame = end.Frame });
                    if (at == b) lines[b + 1].Cell = id;   // the row-end line belongs to the last cell
                }
            }
            return true;
        }

        /// <summary>Outer border of a table; a negative width leaves that side as it is.</summary>
        public bool TerTableOutlineBorder2(int cell, int wTop, Color cTop, int wBot, Color cBot, int wLeft, Color cLeft, int wRight, Color cRight, bool repaint)
        {
            CellRec c0 = CellOf(cell);
            if (c0 == null) return false;
            List<int> tr = TableRows(rows[c0.Row].Table);
            for (int i = 0; i < tr.Count; i++)
            {
                List<int> rc = RowCells(tr[i]);
                if (rc.Count == 0) continue;
                foreach (int c in rc)
                {
                    if (i == 0 && wTop >= 0) { cells[c].TopW = wTop; cells[c].CTop = cTop; }
                    if (i == tr.Count - 1 && wBot >= 0) { cells[c].BotW = wBot; cells[c].CBot = cBot; }
                }
                if (wLeft >= 0) { cells[rc[0]].LeftW = wLeft; cells[rc[0]].CLeft = cLeft; }
                if (wRight >= 0) { cells[rc[rc.Count - 1]].RightW = wRight; cells[rc[rc.Count - 1]].CRight = cRight; }
            }
            if (repaint) Invalidate();
            return true;
        }

        public bool TerTableOutlineBorder(int cell, int width, Color color, bool repaint)
        {
            return TerTableOutlineBorder2(cell, width, color, width, color, width, color, width, color, repaint);
        }

        /// <summary>Column widths: each column gets the widest fixed width of its cells, columns
        /// without one share the rest of the table width; then every cell spans its columns.</summary>
        public bool TerAdjustHtmlTable()
        {
            for (int t = 1; t < tables.Count; t++)
            {
                List<int> tr = TableRows(t);
                int ncol = 0;
                foreach (int row in tr)
                {
                    int n = 0;
                    foreach (int c in RowCells(row)) n += cells[c].ColSpan;
                    ncol = Math.Max(ncol, n);
                }
                if (ncol == 0) continue;
                int[] col = new int[ncol];
                foreach (int row in tr)
                {
                    int k = 0;
                    foreach (int c in RowCells(row))
                    {
                        if (cells[c].ColSpan == 1 && cells[c].Width > 0) col[k] = Math.Max(col[k], cells[c].Width);
                        k += cells[c].ColSpan;
                    }
                }
                int tw = tables[t].Width, set = 0, unset = 0;
                foreach (int w in col) { set += w; if (w == 0) unset++; }
                CellRec first = tr.Count > 0 ? CellOf(rows[tr[0]].First) : null;
                CellRec parent = first != null ? CellOf(first.Parent) : null;
                int outer = parent != null && parent.Width > 0 ? parent.Width : 9360;   // page text or parent cell width
                int avail = tw > 0 ? tw : tw < 0 ? outer * -tw / 100 : Math.Max(outer, set);
                int share = unset > 0 ? Math.Max(avail - set, 720 * unset) / unset : 0;
                for (int k = 0; k < ncol; k++) if (col[k] == 0) col[k] = share;
                foreach (int row in tr)
                {
                    int k = 0;
                    foreach (int c in RowCells(row))
                    {
                        int w = 0;
                        for (int j = k; j < k + cells[c].ColSpan && j < ncol; j++) w += col[j];
                        if (cells[c].Width < 0 && cells[c].Pct == 0) cells[c].Pct = -cells[c].Width;
                        cells[c].Width = w;
                        k += cells[c].ColSpan;
                    }
                }
            }
            Invalidate();
            return true;
        }

        // ---- menu table editing at the caret ----

        int CaretCell() { return ValidLine(curLine) ? lines[curLine].Cell : 0; }

        /// <summary>Inserts the lines of a new row (one cell-end line per cell, then the row-end line).</summary>
        void InsertRowLines(int at, int row, int para, int font)
        {
            var rc = RowCells(row);
            for (int i = 0; i < rc.Count; i++)
                lines.Insert(at + i, new Line { Chars = CellChar.ToString(), Fonts = { font }, Para = para, Cell = rc[i] });
            lines.Insert(at + rc.Count, new Line { Chars = RowChar.ToString(), Fonts = { font }, Para = para, Cell = rows[row].Last });
            curLine = at;
            curCol = 0;
            modified = true;
        }

        public bool TerCreateTable(int rows, int cols, bool repaint)
        {
            if (readOnly) return false;
            if (rows <= 0) rows = 2;
            if (cols <= 0) cols = 2;
            int parent = CaretCell(), prev = 0, font = TerGetEffectiveFont(), at = curLine;
            while (at > 0 && !IsParaStart(at)) at--;
            int width = (parent > 0 && cells[parent].Width > 0 ? cells[parent].Width : 9360) / cols;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    prev = TerCreateCellId(c == 0, prev, 0, 0, 0, width, 0, 15, 15, 15, 15, 1, 1, 0);
                    cells[prev].Parent = parent;
                }
                InsertRowLines(at + r * (cols + 1), cells[prev].Row, 0, font);
            }
            curLine = at;
            if (repaint) Invalidate();
            return true;
        }

        public bool TerInsertTableRow(bool before, bool repaint)
        {
            CellRec cur = CellOf(CaretCell());
            int a, b;
            if (cur == null || readOnly || !RowLines(cur.Row, out a, out b)) return false;
            RowRec old = rows[cur.Row];
            rows.Add(new RowRec { Height = old.Height, Indent = old.Indent, Flags = old.Flags & ~32768, Table = old.Table });
            int row = rows.Count - 1;
            if (before && (old.Flags & 32768) != 0) { rows[row].Flags |= 32768; old.Flags &= ~32768; }
            foreach (int c in RowCells(cur.Row))
            {
                CellRec o = cells[c];
                AddCell(new CellRec { Row = row, Width = o.Width, ColSpan = o.ColSpan, Flags = o.Flags & ~(16 | 64), Parent = o.Parent,
                    Margin = o.Margin, LeftW = o.LeftW, RightW = o.RightW, TopW = o.TopW, BotW = o.BotW,
                    CLeft = o.CLeft, CRight = o.CRight, CTop = o.CTop, CBot = o.CBot }, rows[row].Last);
            }
            InsertRowLines(before ? a : b + 1, row, lines[b].Para, lines[b].Fonts.Count > 0 ? lines[b].Fonts[0] : 0);
            if (repaint) Invalidate();
            return true;
        }

        /// <summary>Position of a cell in its row.</summary>
        int CellIndex(int cell) { return RowCells(cells[cell].Row).IndexOf(cell); }

        public bool TerInsertTableCol(bool before, bool x, bool repaint)
        {
            int cell = CaretCell();
            if (CellOf(cell) == null || readOnly) return false;
            int k = CellIndex(cell);
            foreach (int row in TableRows(rows[cells[cell].Row].Table))
            {
                List<int> rc = RowCells(row);
                if (rc.Count == 0) continue;
                int refc = rc[Math.Min(k, rc.Count - 1)], a, b;
                bool front = before && k < rc.Count;
                if (!CellLines(refc, out a, out b)) continue;
                CellRec o = cells[refc];
                int id = AddCell(new CellRec { Row = row, Width = o.Width, Parent = o.Parent, Margin = o.Margin,
                    LeftW = o.LeftW, RightW = o.RightW, TopW = o.TopW, BotW = o.BotW,
                    CLeft = o.CLeft, CRight = o.CRight, CTop = o.CTop, CBot = o.CBot }, front ? o.Prev : refc);
                int at = front ? a : b + 1;
                lines.Insert(at, new Line { Chars = CellChar.ToString(), Fonts = { lines[a].Fonts.Count > 0 ? lines[a].Fonts[0] : 0 }, Para = lines[a].Para, Cell = id });
                if (rows[row].Last == id && LastChar(lines[at + 1]) == RowChar) lines[at + 1].Cell = id;
            }
            if (CellLines(cell, out int ca, out int cb)) { curLine = ca; curCol = 0; }
            modified = true;
            ClampCaret();
            if (repaint) Invalidate();
            return true;
        }

        void UnlinkCell(int id)
        {
            CellRec c = cells[id];
            RowRec rr = rows[c.Row];
            if (c.Prev > 0) cells[c.Prev].Next = c.Next; else rr.First = c.Next;
            if (c.Next > 0) cells[c.Next].Prev = c.Prev; else rr.Last = c.Prev;
            c.Prev = c.Next = 0;
        }

        void RemoveLines(int a, int b)
        {
            lines.RemoveRange(a, b - a + 1);
            if (lines.Count == 0) lines.Add(new Line { Chars = ParaChar.ToString(), Fonts = { 0 } });
            modified = true;
            ClampCaret();
        }

        void DeleteRow(int row)
        {
            int a, b;
            if (!RowLines(row, out a, out b)) return;
            RemoveLines(a, b);
            if ((rows[row].Flags & 32768) != 0)
            {
                List<int> tr = TableRows(rows[row].Table);
                if (tr.Count > 0) rows[tr[0]].Flags |= 32768;
            }
            rows[row].First = rows[row].Last = 0;
        }

        /// <summary>3 = delete the caret row, 2 = delete the caret column.</summary>
        public bool TerDeleteCells(int what, bool repaint)
        {
            int cell = CaretCell(), a, b;
            if (CellOf(cell) == null || readOnly) return false;
            if (what == 3) DeleteRow(cells[cell].Row);
            else if (what == 2)
            {
                int k = CellIndex(cell);
                foreach (int row in TableRows(rows[cells[cell].Row].Table))
                {
                    List<int> rc = RowCells(row);
                    if (k >= rc.Count) continue;
                    if (rc.Count == 1) { DeleteRow(row); continue; }
                    int end = RowLines(row, out a, out b) && LastChar(lines[b]) == RowChar ? b : -1;
                    if (CellLines(rc[k], out a, out b))
                    {
                        if (b == end) b--;                   // keep the row-end line
                        RemoveLines(a, b);
                        if (end >= 0) end -= b - a + 1;
                    }
                    UnlinkCell(rc[k]);
                    if (end >= 0) lines[end].Cell = rows[row].Last;
                }
            }
            else return false;
            ClampCaret();
            if (repaint) Invalidate();
            return true;
        }

        /// <summary>Background colour of the caret cell.</summary>
        public bool TerCellColor(int what, Color color, bool repaint)
        {
            CellRec c = CellOf(CaretCell());
            if (c == null) return false;
            c.BkColor = color;
            modified = true;
            if (repaint) Invalidate();
            return true;
        }

        /// <summary>Toggles the percent-width flag (512) on the cells of the caret's table.</summary>
        public bool TerHtmlCellWidthFlag(int a, int b, bool repaint)
        {
            CellRec cur = CellOf(CaretCell());
            if (cur == null) return false;
            bool on = (cur.Flags & 512) == 0;
            foreach (int row in TableRows(rows[cur.Row].Table))
                foreach (int c in RowCells(row))
                    if (on) cells[c].Flags |= 512; else cells[c].Flags &= ~512;
            modified = true;
            return true;
        }
    }
}
