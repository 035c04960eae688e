// Stand-in for the editor control Tern (CalvoTia.TE), an outside editor engine that cannot be had.
// It keeps the document in memory: a list of lines (characters with one font id each, plus the
// paragraph, cell and frame id of the line), a font table, paragraph ids, table cells and rows,
// lists, pictures, image maps and frames. This file holds the line model, the state snapshot
// (GetTerFields), caret and selection, text editing, flag words and the view (paint, mouse, keys).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    public partial class Tern : Control
    {
        // Characters that end a line
        internal const char ParaChar = (char)21, BreakChar = (char)15, CellChar = (char)19,
            RowChar = (char)18, PageChar = (char)12, PictChar = (char)24;

        /// <summary>One line of text: its characters end with at most one marker character.</summary>
        internal class Line
        {
            internal string Chars = "";
            internal List<int> Fonts = new List<int>();
            internal int Para, Cell, Frame;

            internal Line Empty() { return new Line { Para = Para, Cell = Cell, Frame = Frame }; }
        }

        internal List<Line> lines = new List<Line>();

        // caret, selection, mouse
        int curLine, curCol, effFont = -1;
        int hilightType, begRow, begCol, endRow, endCol;
        int mouseX, mouseY;

        // document scalars
        bool modified, readOnly;
        int flags1, flags3, flags4, flags6;
        int zoom = 100, outputFormat;
        Color linkColor = Color.Blue;
        int linkStyle = 1;
        bool showParaMark, showHiddenText, previewOn;
        Color pageBkColor = Color.White, defTextColor = Color.Black;
        int bkPictId;
        string docName = "";
        readonly List<int> requests = new List<int>();   // UI work asked of the editor (print, dialogs)
        int topLine;

        /// <summary>Raised when link text (style 16384) is clicked; link.code is its field code.</summary>
        public event HypertextEvent Hypertext;

        public Tern()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = Color.White;
            InitFonts();
            InitParas();
            lines.Add(new Line { Chars = ParaChar.ToString(), Fonts = { 0 } });
        }

        // ---- line helpers ----

        internal static bool IsMarker(char c)
        {
            return c == ParaChar || c == BreakChar || c == CellChar || c == RowChar || c == PageChar;
        }

        bool ValidLine(int line) { return line >= 0 && line < lines.Count; }

        static char LastChar(Line ln) { return ln.Chars.Length > 0 ? ln.Chars[ln.Chars.Length - 1] : '\0'; }

        static bool Ends(Line ln) { return IsMarker(LastChar(ln)); }

        /// <summary>Last column the caret may take in a line (before its end marker).</summary>
        int MaxCol(int line)
        {
            Line ln = lines[line];
            return Ends(ln) ? ln.Chars.Length - 1 : ln.Chars.Length;
        }

        /// <summary>Converts CR/LF to paragraph marks.</summary>
        static string Plain(string text)
        {
            if (text == null) return "";
            return text.Replace("\r\n", "\u0015").Replace('\r', ParaChar).Replace('\n', ParaChar);
        }

        static int CountMarkers(string s, out int last)
        {
            int n = 0;
            last = -1;
            for (int i = 0; i < s.Length; i++)
                if (IsMarker(s[i])) { n++; last = i; }
            return n;
        }

        /// <summary>Restores the line rules at line i: a line without end marker is joined with the
        /// next one, and a marker inside a line splits it.</summary>
        void FixLine(int i)
        {
            if (!ValidLine(i)) return;
            Line ln = lines[i];
            while (!Ends(ln) && i < lines.Count - 1)
            {
                Line nx = lines[i + 1];
                ln.Chars += nx.Chars;
                ln.Fonts.AddRange(nx.Fonts);
                lines.RemoveAt(i + 1);
            }
            for (int k = 0; k < ln.Chars.Length - 1; k++)
            {
                if (!IsMarker(ln.Chars[k])) continue;
                Line rest = ln.Empty();
                rest.Chars = ln.Chars.Substring(k + 1);
                rest.Fonts = ln.Fonts.GetRange(k + 1, ln.Fonts.Count - k - 1);
                ln.Chars = ln.Chars.Substring(0, k + 1);
                ln.Fonts.RemoveRange(k + 1, ln.Fonts.Count - k - 1);
                lines.Insert(++i, rest);
                ln = rest;
                k = -1;
            }
            ClampCaret();
        }

        void ClampCaret()
        {
            if (curLine >= lines.Count) curLine = lines.Count - 1;
            if (curLine < 0) curLine = 0;
            if (curCol > MaxCol(curLine)) curCol = MaxCol(curLine);
            if (curCol < 0) curCol = 0;
            if (hilightType != 0 && (begRow >= lines.Count || endRow >= lines.Count)) hilightType = 0;
            if (topLine >= lines.Count) topLine = lines.Count - 1;
            if (topLine < 0) topLine = 0;
        }

        /// <summary>Gives line i and the lines before it in the same paragraph the paragraph id.</summary>
        void SetParaBack(int i, int para)
        {
            lines[i].Para = para;
            for (int j = i - 1; j >= 0 && LastChar(lines[j]) == BreakChar; j--) lines[j].Para = para;
        }

        /// <summary>Appends text at the end of the document (para -1 = continue the last one).</summary>
        internal void AppendText(string text, int font, int para, int cell, int frame)
        {
            text = Plain(text);
            int start = 0;
            while (start < text.Length)
            {
                int end = start;
                while (end < text.Length && !IsMarker(text[end])) end++;
                if (end < text.Length) end++;
                Line ln = lines[lines.Count - 1];
                if (Ends(ln))
                {
                    ln = new Line { Para = ln.Para, Cell = cell, Frame = frame };
                    lines.Add(ln);
                }
                ln.Cell = cell;
                ln.Frame = frame;
                if (para >= 0) SetParaBack(lines.Count - 1, para);   // the whole paragraph takes the id
                ln.Chars += text.Substring(start, end - start);
                for (int k = start; k < end; k++) ln.Fonts.Add(font);
                start = end;
            }
            modified = true;
        }

        /// <summary>Inserts text at (line,col); returns the position after it. The inserted
        /// paragraphs get para (when >= 0); the text after the insertion keeps its paragraph.</summary>
        internal void InsertText(int line, int col, string text, int font, int para, out int eLine, out int eCol)
        {
            text = Plain(text);
            Line ln = lines[line];
            if (col > ln.Chars.Length) col = ln.Chars.Length;
            if (col < 0) col = 0;
            int oldPara = ln.Para;
            ln.Chars = ln.Chars.Substring(0, col) + text + ln.Chars.Substring(col);
            for (int k = 0; k < text.Length; k++) ln.Fonts.Insert(col, font);
            int last;
            int n = CountMarkers(text, out last);
            FixLine(line);
            eLine = line + n;
            eCol = n == 0 ? col + text.Length : text.Length - last - 1;
            if (eLine >= lines.Count) lines.Add(lines[lines.Count - 1].Empty());
            lines[eLine].Para = oldPara;
            if (para >= 0)
            {
                if (n == 0) lines[line].Para = para;
                for (int l = line; l < eLine; l++) lines[l].Para = para;
            }
            modified = true;
        }

        /// <summary>Deletes the characters from (l1,c1) up to (l2,c2), end excluded.</summary>
        internal void DeleteRange(int l1, int c1, int l2, int c2)
        {
            if (l2 < l1 || (l2 == l1 && c2 < c1)) { int t = l1; l1 = l2; l2 = t; t = c1; c1 = c2; c2 = t; }
            if (!ValidLine(l1) || !ValidLine(l2)) return;
            Line a = lines[l1], b = lines[l2];
            c1 = Math.Min(Math.Max(c1, 0), a.Chars.Length);
            c2 = Math.Min(Math.Max(c2, 0), b.Chars.Length);
            List<int> f = a.Fonts.GetRange(0, c1);
            f.AddRange(b.Fonts.GetRange(c2, b.Fonts.Count - c2));
            a.Chars = a.Chars.Substring(0, c1) + b.Chars.Substring(c2);
            a.Fonts = f;
            lines.RemoveRange(l1 + 1, l2 - l1);
            curLine = l1;
            curCol = c1;
            hilightType = 0;
            FixLine(l1);
            modified = true;
        }

        /// <summary>Characters from (l1,c1) to (l2,c2), markers converted to CR/LF.</summary>
        string RangeText(int l1, int c1, int l2, int c2)
        {
            var sb = new System.Text.StringBuilder();
            for (int l = l1; l <= l2 && l < lines.Count; l++)
            {
                string s = lines[l].Chars;
                int a = l == l1 ? Math.Min(c1, s.Length) : 0, b = l == l2 ? Math.Min(c2, s.Length) : s.Length;
                for (int i = a; i < b; i++)
                {
                    char c = s[i];
                    if (IsMarker(c)) sb.Append(c == CellChar ? "\t" : "\r\n");
                    else if (c != PictChar) sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>Selection as (l1,c1)-(l2,c2) in document order; false when nothing is selected.</summary>
        bool SelRange(out int l1, out int c1, out int l2, out int c2)
        {
            l1 = begRow; c1 = begCol; l2 = endRow; c2 = endCol;
            if (hilightType == 0) return false;
            if (l2 < l1 || (l2 == l1 && c2 < c1)) { l1 = endRow; c1 = endCol; l2 = begRow; c2 = begCol; }
            return !(l1 == l2 && c1 == c2);
        }

        bool HasTableMarks(int l1, int c1, int l2, int c2)
        {
            string s = RangeTextRaw(l1, c1, l2, c2);
            return s.IndexOf(CellChar) >= 0 || s.IndexOf(RowChar) >= 0;
        }

        string RangeTextRaw(int l1, int c1, int l2, int c2)
        {
            var sb = new System.Text.StringBuilder();
            for (int l = l1; l <= l2 && l < lines.Count; l++)
            {
                string s = lines[l].Chars;
                int a = l == l1 ? Math.Min(c1, s.Length) : 0, b = l == l2 ? Math.Min(c2, s.Length) : s.Length;
                if (b > a) sb.Append(s, a, b - a);
            }
            return sb.ToString();
        }

        /// <summary>Lines to work on: the selected lines, or the caret line.</summary>
        IEnumerable<int> TargetLines()
        {
            int l1, c1, l2, c2;
            if (!SelRange(out l1, out c1, out l2, out c2)) { yield return curLine; yield break; }
            for (int l = l1; l <= l2; l++) yield return l;
        }

        // ---- state snapshot ----

        Rectangle WinRect()
        {
            Rectangle r = ClientRectangle;
            return r.Width > 0 && r.Height > 0 ? r : new Rectangle(0, 0, 640, 480);
        }

        void Fill(ref tc.StrTerField f, int line)
        {
            Line ln = lines[line];
            ParaRec p = ParaOf(ln.Para);
            f.TotalLines = lines.Count;
            f.TotalFonts = fonts.Count;
            f.CurLine = curLine;
            f.CurCol = curCol;
            f.LineLen = ln.Chars.Length;
            f.text = ln.Chars;
            f.font = ln.Fonts.ToArray();
            f.pfmt = ln.Para;
            f.modified = modified;
            f.HilightType = hilightType;
            f.HilightBegRow = begRow;
            f.HilightBegCol = begCol;
            f.HilightEndRow = endRow;
            f.HilightEndCol = endCol;
            f.ParaLeftIndent = p.LeftIndent;
            f.ParaRightIndent = p.RightIndent;
            f.ParaFirstIndent = p.FirstIndent;
            f.ParaFlags = p.Flags;
            f.ParaSpaceBefore = p.SpaceBefore;
            f.ParaSpaceAfter = p.SpaceAfter;
            f.ParaSpaceBetween = p.SpaceBetween;
            f.ParaCellId = ln.Cell;
            f.ParaAuxId = p.AuxId;
            f.TerWinRect = WinRect();
            f.MouseX = mouseX;
            f.MouseY = mouseY;
            f.LinkColor = linkColor;
            f.LinkStyle = linkStyle;
            f.ShowHiddenText = showHiddenText;
            f.ShowParaMark = showParaMark;
        }

        public bool GetTerFields(out tc.StrTerField fld)
        {
            fld = default(tc.StrTerField);
            ClampCaret();
            Fill(ref fld, curLine);
            if (curCol >= fld.font.Length)
            {
                // the caret stands past the last character: its font is the typing font
                int[] f = new int[curCol + 1];
                fld.font.CopyTo(f, 0);
                for (int i = fld.font.Length; i <= curCol; i++) f[i] = TerGetEffectiveFont();
                fld.font = f;
            }
            return true;
        }

        public bool GetTerFieldsAlt(out tc.StrTerField fld, int line)
        {
            fld = default(tc.StrTerField);
            if (!ValidLine(line)) return false;
            Fill(ref fld, line);
            return true;
        }

        public bool SetTerFields(tc.StrTerField fld)
        {
            if (ValidLine(fld.CurLine)) { curLine = fld.CurLine; curCol = fld.CurCol; }
            modified = fld.modified;
            hilightType = fld.HilightType;
            begRow = fld.HilightBegRow; begCol = fld.HilightBegCol;
            endRow = fld.HilightEndRow; endCol = fld.HilightEndCol;
            linkColor = fld.LinkColor;
            linkStyle = fld.LinkStyle;
            showHiddenText = fld.ShowHiddenText;
            showParaMark = fld.ShowParaMark;
            ClampCaret();
            Invalidate();
            return true;
        }

        // ---- lines ----

        public int TerGetLine(int line, out string text, out int[] font)
        {
            if (!ValidLine(line)) { text = ""; font = new int[0]; return -1; }
            text = lines[line].Chars;
            font = lines[line].Fonts.ToArray();
            return text.Length;
        }

        public bool TerSetLine(int line, string text, int[] font)
        {
            if (!ValidLine(line) || text == null) return false;
            Line ln = lines[line];
            var f = new List<int>(text.Length);
            for (int i = 0; i < text.Length; i++)
                f.Add(font != null && i < font.Length ? font[i] : i < ln.Fonts.Count ? ln.Fonts[i] : 0);
            ln.Chars = text;
            ln.Fonts = f;
            FixLine(line);
            modified = true;
            return true;
        }

        /// <summary>Line flag word: 1 ends a paragraph (or page), 2 ends a cell or row,
        /// 4 starts a paragraph, 256 a rule line (an empty paragraph with a top or bottom
        /// border), 512/1024 top/bottom paragraph border (paragraph bits 16/32).</summary>
        int LineFlags(int line)
        {
            Line ln = lines[line];
            char c = LastChar(ln);
            int fl = 0;
            if (c == ParaChar || c == PageChar) fl |= 1;
            if (c == CellChar || c == RowChar) fl |= 2;
            bool first = IsParaStart(line);
            if (first) fl |= 4;
            int pf = ParaOf(ln.Para).Flags;
            if ((pf & 16) != 0 && first) fl |= 512;
            if ((pf & 32) != 0 && (fl & 3) != 0) fl |= 1024;
            if ((pf & 48) != 0 && ln.Chars == ParaChar.ToString()) fl |= 256;
            return fl;
        }

        bool IsParaStart(int line)
        {
            if (line <= 0) return true;
            return LastChar(lines[line - 1]) != BreakChar;
        }

        public bool TerGetLineInfo(int line, out int ParaId, out int CellId, out int a3, out int a4, out int a5, out int a6, out int LineFlags, out int a8)
        {
            ParaId = CellId = a3 = a4 = a5 = a6 = LineFlags = a8 = 0;
            if (!ValidLine(line)) return false;
            ParaId = lines[line].Para;
            CellId = lines[line].Cell;
            a3 = lines[line].Chars.Length;
            a4 = lines[line].Frame;
            LineFlags = this.LineFlags(line);
            return true;
        }

        public int TerGetLineParam(int line, int type)
        {
            if (!ValidLine(line)) return 9999;
            Line ln = lines[line];
            switch (type)
            {
                case 1: return LineFlags(line);
                case 2: return ParaOf(ln.Para).Flow == tc.FLOW_RIGHT ? 32 : 0;   // 32: the paragraph flows right to left
                case 3: return ln.Chars.Length;
                case 4: return 9999;                                   // no start-at override
                case 5: { int f = BulletFont(ln.Para); return f >= 0 ? f : 9999; }
                case 6: return ln.Cell;
                case 7: return ln.Frame;
                case 12: return LastChar(ln) == ParaChar ? 1 : 0;     // line ends with a paragraph mark
            }
            return 0;
        }

        /// <summary>Info flags: 4 page-break line, 16 ends a cell, 32 row-end line.</summary>
        public bool TerLineInfoFlags(int line, int flag)
        {
            if (!ValidLine(line)) return false;
            Line ln = lines[line];
            int fl = 0;
            if (ln.Chars == PageChar.ToString()) fl |= 4;
            if (LastChar(ln) == CellChar) fl |= 16;
            if (LastChar(ln) == RowChar) fl |= 32;
            return (fl & flag) != 0;
        }

        public bool TerAppendTextEx(string text, int font, int ParaId, int CellId, int ParaFID, bool repaint)
        {
            if (text == null) return false;
            AppendText(text, FontOf(font) != null ? font : 0, ParaId, CellId, ParaFID);
            if (repaint) Invalidate();
            return true;
        }

        public bool TerInsertText(string text, int font, int ParaId, bool repaint)
        {
            if (text == null || readOnly) return false;
            if (FontOf(font) == null) font = TerGetEffectiveFont();
            int l, c;
            InsertText(curLine, curCol, text, font, ParaId, out l, out c);
            curLine = l; curCol = c; effFont = -1;
            ClampCaret();
            if (repaint) Invalidate();
            return true;
        }

        // ---- caret and selection ----

        public bool TerLineSelected(int line)
        {
            int l1, c1, l2, c2;
            if (!SelRange(out l1, out c1, out l2, out c2)) return line == curLine;
            return line >= l1 && line <= l2;
        }

        public bool DeselectTerText(bool repaint)
        {
            hilightType = 0;
            if (repaint) Invalidate();
            return true;
        }

        public bool TerNormalizeBlock()
        {
            int l1, c1, l2, c2;
            SelRange(out l1, out c1, out l2, out c2);
            begRow = l1; begCol = c1; endRow = l2; endCol = c2;
            return true;
        }

        public bool SetTerCursorPos(int line, int col, bool repaint)
        {
            if (!ValidLine(line)) return false;
            curLine = line;
            curCol = col;
            effFont = -1;
            ClampCaret();
            if (repaint) Invalidate();
            return true;
        }

        /// <summary>Scrolls the line to the top of the window; the caret goes to its start.</summary>
        public bool TerPosLineAtTop(int line, bool repaint)
        {
            if (!ValidLine(line)) return false;
            topLine = curLine = line;
            curCol = 0;
            hilightType = 0;
            effFont = -1;
            if (repaint) Invalidate();
            return true;
        }

        public int TerTab2Spaces(int line, int col)
        {
            return 4 - (col < 0 ? 0 : col) % 4;   // tab stops every 4 characters
        }

        bool HasStyle(int line, int col, int style)
        {
            FontRec fr = FontOf(lines[line].Fonts[col]);
            return fr != null && (fr.Style & style) != 0;
        }

        public bool TerLocateStyle(int style, ref int line, ref int col, out int len)
        {
            len = 0;
            for (int l = Math.Max(line, 0); l < lines.Count; l++)
            {
                int n = lines[l].Chars.Length;
                for (int c = l == line ? Math.Max(col, 0) : 0; c < n; c++)
                {
                    if (!HasStyle(l, c, style)) continue;
                    int e = c;
                    while (e < n && HasStyle(l, e, style)) e++;
                    line = l; col = c; len = e - c;
                    return true;
                }
            }
            return false;
        }

        public bool TerLocateStyleChar(int style, bool present, ref int line, ref int col, bool forward)
        {
            if (!ValidLine(line)) return false;
            int l = line, c = col;
            while (true)
            {
                if (c >= 0 && c < lines[l].Chars.Length && HasStyle(l, c, style) == present)
                {
                    line = l; col = c;
                    return true;
                }
                if (forward)
                {
                    if (++c >= lines[l].Chars.Length)
                    {
                        if (l + 1 >= lines.Count) break;
                        l++; c = 0;
                        if (lines[l].Chars.Length == 0) c = -1;
                    }
                }
                else
                {
                    if (--c < 0)
                    {
                        if (l == 0) break;
                        l--; c = lines[l].Chars.Length - 1;
                    }
                }
            }
            if (forward && !present)
            {
                // the end of the document lacks every style
                line = lines.Count - 1; col = lines[line].Chars.Length;
                return true;
            }
            return false;
        }

        public int TerHdrFtrExists(int type)
        {
            int r = 0;
            foreach (Line ln in lines)
            {
                int pf = ParaOf(ln.Para).Flags;
                if ((pf & 4096) != 0) r |= 1;
                if ((pf & 8192) != 0) r |= 2;
            }
            return r;
        }

        // ---- editor state ----

        /// <summary>Empties the document (one paragraph mark); the font, paragraph and list
        /// tables stay, so their ids remain valid.</summary>
        public bool TerClear(bool repaint)
        {
            foreach (FontRec fr in fonts)
                if (fr.Ctl != null && Controls.Contains(fr.Ctl)) Controls.Remove(fr.Ctl);
            lines.Clear();
            lines.Add(new Line { Chars = ParaChar.ToString(), Fonts = { 0 } });
            curLine = curCol = topLine = hilightType = 0;
            bkPictId = 0;
            effFont = -1;
            modified = false;
            docName = "";
            if (repaint) Invalidate();
            return true;
        }

        public bool TerSetModify(bool modified) { this.modified = modified; return true; }
        public bool TerGetReadOnly() { return readOnly; }
        public bool TerSetReadOnly(bool ro) { readOnly = ro; return true; }
        public bool TerRepaint(bool all) { Invalidate(); return true; }
        public bool TerRepaginate(bool repaint) { if (repaint) Invalidate(); return true; }

        static int SetBits(ref int word, bool set, int flags)
        {
            if (set) word |= flags; else word &= ~flags;
            return word;
        }

        public int TerSetFlags(bool set, int flags) { return SetBits(ref flags1, set, flags); }
        public int TerSetFlags3(bool set, int flags) { return SetBits(ref flags3, set, flags); }
        public int TerSetFlags4(bool set, int flags) { return SetBits(ref flags4, set, flags); }
        public int TerSetFlags6(bool set, int flags) { return SetBits(ref flags6, set, flags); }

        public int TerSetZoom(int zoom)
        {
            if (zoom > 0) { this.zoom = zoom; Invalidate(); }
            return this.zoom;
        }

        /// <summary>Menu commands: 686/692 toggle the view flags, 628/629 cut/copy; the rest is
        /// UI work of the editor and is only recorded.</summary>
        public bool TerCommand(int cmd)
        {
            int l1, c1, l2, c2;
            switch (cmd)
            {
                case 686: showParaMark = !showParaMark; break;
                case 692: showHiddenText = !showHiddenText; break;
                case 717: previewOn = !previewOn; requests.Add(cmd); break;
                case 628:
                case 629:
                    if (!SelRange(out l1, out c1, out l2, out c2)) return false;
                    try { Clipboard.SetText(RangeText(l1, c1, l2, c2)); } catch (Exception) { }
                    if (cmd == 628 && !readOnly && !HasTableMarks(l1, c1, l2, c2)) DeleteRange(l1, c1, l2, c2);
                    break;
                default: requests.Add(cmd); break;
            }
            Invalidate();
            return true;
        }

        public int TerMenuEnable(int cmd)
        {
            int l1, c1, l2, c2;
            if (cmd == 628 || cmd == 629) return SelRange(out l1, out c1, out l2, out c2) ? 0 : 1;
            return 0;
        }

        public int TerMenuSelect(int cmd)
        {
            if (cmd == 717) return previewOn ? 8 : 0;
            if (cmd == 686) return showParaMark ? 8 : 0;
            if (cmd == 692) return showHiddenText ? 8 : 0;
            return 0;
        }

        public bool TerPrint(bool dialog) { requests.Add(dialog ? -1 : -2); return true; }

        public bool TerSetPageBkColor(Color color) { pageBkColor = color; Invalidate(); return true; }

        public bool TerGetParam(int type, out Color color)
        {
            color = pageBkColor;
            return type == 26;
        }

        public bool TerSetDefTextColor(Color color, bool repaint)
        {
            defTextColor = color;
            if (repaint) Invalidate();
            return true;
        }

        public bool TerSetHtmlAutoSpacing(bool on) { return true; }

        public bool TerSetRtfDocInfo(int type, string text) { return true; }

        public bool TerDocName(bool get, ref string name)
        {
            if (get) name = docName;
            else docName = name ?? "";
            return true;
        }

        public bool UseWindow { get { return IsHandleCreated; } }
        public bool InServer { get { return false; } }
        public bool FittedView { get; set; }
        public bool BorderMargin { get; set; }
        public bool ReadOnlyMode { get { return readOnly; } set { readOnly = value; } }
        public bool VertScrollBar { get; set; }

        // ---- view ----

        /// <summary>Where a painted line lies: X[i] is the left edge of character i.</summary>
        class RowBox { internal int Line, Y, H; internal float[] X; }
        readonly List<RowBox> boxes = new List<RowBox>();
        readonly Dictionary<FontStyle, Font> viewFonts = new Dictionary<FontStyle, Font>();
        readonly Dictionary<long, float> charWidths = new Dictionary<long, float>();
        StringFormat fmt;
        int dragLine = -1, dragCol;

        static int Px(int twips) { return twips / 15; }

        protected override void OnFontChanged(EventArgs e)
        {
            viewFonts.Clear();
            charWidths.Clear();
            base.OnFontChanged(e);
        }

        Font ViewFont(FontRec fr)
        {
            FontStyle fs = FontStyle.Regular;
            if (fr != null)
            {
                if ((fr.Style & 2) != 0) fs |= FontStyle.Bold;
                if ((fr.Style & 4) != 0) fs |= FontStyle.Italic;
            }
            Font f;
            if (!viewFonts.TryGetValue(fs, out f)) viewFonts[fs] = f = new Font(Font, fs);
            return f;
        }

        float CharWidth(Graphics g, char c, Font f)
        {
            long key = ((long)f.Style << 32) | c;
            float w;
            if (!charWidths.TryGetValue(key, out w))
                charWidths[key] = w = g.MeasureString(c.ToString(), f, PointF.Empty, fmt).Width;
            return w;
        }

        bool Hidden(FontRec fr) { return fr != null && (fr.Style & 64) != 0 && !showHiddenText; }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            if (fmt == null)
            {
                fmt = (StringFormat)StringFormat.GenericTypographic.Clone();
                fmt.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            }
            g.Clear(pageBkColor);
            if (bkPictId > 0 && FontOf(bkPictId) != null && FontOf(bkPictId).Image != null)
                using (var tb = new TextureBrush(FontOf(bkPictId).Image)) g.FillRectangle(tb, ClientRectangle);
            boxes.Clear();
            var shown = new HashSet<Control>();
            float lh = Font.GetHeight(g);
            int y = 2;
            int l1, c1, l2, c2;
            bool sel = SelRange(out l1, out c1, out l2, out c2);
            for (int l = topLine; l < lines.Count && y < ClientSize.Height; l++)
            {
                Line ln = lines[l];
                ParaRec p = ParaOf(ln.Para);
                int n = ln.Chars.Length;
                var box = new RowBox { Line = l, Y = y, X = new float[n + 1] };
                float x = 4 + Px(p.LeftIndent + (IsParaStart(l) ? p.FirstIndent : 0));
                if (x < 4) x = 4;
                float h = lh;
                for (int i = 0; i < n; i++)
                {
                    box.X[i] = x;
                    char c = ln.Chars[i];
                    FontRec fr = FontOf(ln.Fonts[i]);
                    if (c == PictChar && fr != null && fr.IsPict)
                    {
                        x += fr.PictWidth;
                        h = Math.Max(h, fr.PictHeight);
                    }
                    else if (IsMarker(c)) x += c == ParaChar && showParaMark ? CharWidth(g, '\u00b6', Font) : 0;
                    else if (!Hidden(fr)) x += CharWidth(g, c == '\t' ? ' ' : c, ViewFont(fr)) * (c == '\t' ? 4 : 1);
                }
                box.X[n] = x;
                box.H = (int)Math.Ceiling(h);
                if (sel && l >= l1 && l <= l2)
                {
                    int a = l == l1 ? c1 : 0, b = l == l2 ? c2 : n;
                    if (b > a) g.FillRectangle(SystemBrushes.Highlight, box.X[a], y, box.X[b] - box.X[a] + (l < l2 ? 4 : 0), box.H);
                }
                PaintLine(g, ln, box, lh, shown);
                boxes.Add(box);
                y += box.H;
            }
            foreach (FontRec fr in fonts)
                if (fr.Ctl != null && fr.Ctl.Visible != shown.Contains(fr.Ctl)) fr.Ctl.Visible = shown.Contains(fr.Ctl);
            foreach (RowBox b in boxes)
                if (b.Line == curLine && Focused && hilightType == 0)
                {
                    float cx = b.X[Math.Min(curCol, b.X.Length - 1)];
                    g.DrawLine(SystemPens.WindowText, cx, b.Y, cx, b.Y + b.H - 1);
                }
            base.OnPaint(e);
        }

        void PaintLine(Graphics g, Line ln, RowBox box, float lh, HashSet<Control> shown)
        {
            int n = ln.Chars.Length, i = 0;
            float baseY = box.Y + box.H - lh;
            while (i < n)
            {
                char c = ln.Chars[i];
                FontRec fr = FontOf(ln.Fonts[i]);
                if (c == PictChar && fr != null && fr.IsPict)
                {
                    var r = new Rectangle((int)box.X[i], box.Y + box.H - fr.PictHeight, fr.PictWidth, fr.PictHeight);
                    fr.PaintRect = r;
                    if (fr.Image != null) g.DrawImage(fr.Image, r);
                    else if (fr.Ctl != null)
                    {
                        if (fr.Ctl.Bounds != r) fr.Ctl.Bounds = r;
                        shown.Add(fr.Ctl);
                    }
                    else g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width - 1, r.Height - 1);
                    i++;
                    continue;
                }
                if (IsMarker(c))
                {
                    if (c == ParaChar && showParaMark) g.DrawString("\u00b6", Font, Brushes.Gray, box.X[i], baseY, fmt);
                    i++;
                    continue;
                }
                int j = i;
                while (j < n && ln.Fonts[j] == ln.Fonts[i] && !IsMarker(ln.Chars[j]) && ln.Chars[j] != PictChar) j++;
                if (!Hidden(fr))
                {
                    Color fg = fr == null || fr.TextColor.ToArgb() == Color.Black.ToArgb() ? defTextColor : fr.TextColor;
                    if (fr != null && fr.BkColor.ToArgb() != Color.White.ToArgb())
                        using (var bb = new SolidBrush(fr.BkColor)) g.FillRectangle(bb, box.X[i], baseY, box.X[j] - box.X[i], lh);
                    using (var br = new SolidBrush(fg))
                    using (var pen = new Pen(fg))
                    {
                        g.DrawString(ln.Chars.Substring(i, j - i).Replace('\t', ' '), ViewFont(fr), br, box.X[i], baseY, fmt);
                        // underline and strike-out lines are drawn here (libgdiplus may skip them)
                        if (fr != null && (fr.Style & 1) != 0) g.DrawLine(pen, box.X[i], baseY + lh * 0.92f, box.X[j], baseY + lh * 0.92f);
                        if (fr != null && (fr.Style & 8) != 0) g.DrawLine(pen, box.X[i], baseY + lh * 0.55f, box.X[j], baseY + lh * 0.55f);
                    }
                }
                i = j;
            }
        }

        /// <summary>Line and column at a client point; onChar tells whether a character lies there.</summary>
        bool HitTest(Point pt, out int line, out int col, out bool onChar)
        {
            line = col = 0;
            onChar = false;
            if (boxes.Count == 0) return false;
            RowBox box = boxes[boxes.Count - 1];
            foreach (RowBox b in boxes)
                if (pt.Y < b.Y + b.H) { box = b; break; }
            line = box.Line;
            int n = box.X.Length - 1;
            col = n;
            for (int i = 0; i < n; i++)
                if (pt.X < box.X[i + 1]) { col = i; onChar = pt.X >= box.X[i] && pt.Y >= box.Y; break; }
            if (col > MaxCol(line)) col = MaxCol(line);
            return true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            mouseX = e.X;
            mouseY = e.Y;
            int l, c;
            bool on;
            if (e.Button != MouseButtons.Left || !HitTest(e.Location, out l, out c, out on)) return;
            curLine = dragLine = l;
            curCol = dragCol = c;
            effFont = -1;
            hilightType = 0;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int l, c;
            bool on;
            if (e.Button != MouseButtons.Left || dragLine < 0 || !HitTest(e.Location, out l, out c, out on)) return;
            if (l == dragLine && c == dragCol) return;
            hilightType = 2;
            begRow = dragLine; begCol = dragCol;
            endRow = curLine = l; endCol = curCol = c;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragLine = -1;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            int l, c;
            bool on;
            if (e.Button != MouseButtons.Left || hilightType != 0 || !HitTest(e.Location, out l, out c, out on) || !on) return;
            FontRec fr = FontOf(lines[l].Fonts.Count > c ? lines[l].Fonts[c] : 0);
            if (fr == null) return;
            if (fr.IsPict && fr.MapId > 0) HitMapArea(fr, e.X, e.Y);
            if ((fr.Style & 16384) != 0 && Hypertext != null)
            {
                var link = new tc.StrHyperlink { code = fr.FieldCode ?? "" };
                Hypertext(this, ref link);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            topLine -= e.Delta / 40;
            ClampCaret();
            Invalidate();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down: return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            int l1, c1, l2, c2;
            switch (e.KeyCode)
            {
                case Keys.Left:
                    if (curCol > 0) curCol--; else if (curLine > 0) { curLine--; curCol = MaxCol(curLine); }
                    break;
                case Keys.Right:
                    if (curCol < MaxCol(curLine)) curCol++; else if (curLine < lines.Count - 1) { curLine++; curCol = 0; }
                    break;
                case Keys.Up: if (curLine > 0) curLine--; break;
                case Keys.Down: if (curLine < lines.Count - 1) curLine++; break;
                case Keys.Home: curCol = 0; break;
                case Keys.End: curCol = MaxCol(curLine); break;
                case Keys.Delete:
                    if (readOnly) return;
                    if (SelRange(out l1, out c1, out l2, out c2)) { if (!HasTableMarks(l1, c1, l2, c2)) DeleteRange(l1, c1, l2, c2); }
                    else if (curCol < lines[curLine].Chars.Length)
                    {
                        char ch = lines[curLine].Chars[curCol];
                        if (ch != CellChar && ch != RowChar && curLine < lines.Count - 1 || !IsMarker(ch))
                            DeleteRange(curLine, curCol, curLine, curCol + 1);
                    }
                    break;
                default: return;
            }
            if (e.KeyCode != Keys.Delete) hilightType = 0;
            effFont = -1;
            ClampCaret();
            if (curLine < topLine) topLine = curLine;
            Invalidate();
            e.Handled = true;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (readOnly) return;
            char ch = e.KeyChar;
            int l1, c1, l2, c2;
            bool sel = SelRange(out l1, out c1, out l2, out c2);
            if (sel && (ch >= ' ' || ch == '\r' || ch == '\b'))
            {
                if (HasTableMarks(l1, c1, l2, c2)) return;
                DeleteRange(l1, c1, l2, c2);
                if (ch == '\b') { Invalidate(); return; }
            }
            if (ch == '\b')
            {
                int l = curLine, c = curCol - 1;
                if (c < 0) { if (l == 0) return; l--; c = lines[l].Chars.Length - 1; }
                char prev = lines[l].Chars[c];
                if (prev == CellChar || prev == RowChar) return;
                DeleteRange(l, c, l, c + 1);
            }
            else if (ch >= ' ' || ch == '\r' || ch == '\t')
            {
                int font = TerGetEffectiveFont(), l, c;
                InsertText(curLine, curCol, ch.ToString(), font, -1, out l, out c);
                curLine = l; curCol = c;
                effFont = font;
            }
            else return;
            ClampCaret();
            Invalidate();
            e.Handled = true;
        }
    }
}
