// Stand-in for the editor control Tern (CalvoTia.TE), an outside editor engine that cannot be had.
// Font table kept in memory: index = font id, id 0 = default font. Pictures and embedded controls
// share this id space (style bit 128). This file also holds character styles and hyperlinks.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    public partial class Tern
    {
        internal class FontRec
        {
            internal bool InUse = true;
            internal string Typeface = "Arial";
            internal int PointSize = 12, Style;
            internal Color TextColor = Color.Black, BkColor = Color.White;
            internal int FieldId;
            internal string FieldCode = "";
            internal int AuxId, Aux1Id, CharStyleId, ParaStyleId, Expand, CharSet = 1;

            // pictures and controls
            internal Image Image;
            internal string LinkName = "", AltText, SourceFile = "";
            internal int PictWidth, PictHeight, PctWidth, Align, Frame, MapId;
            internal Control Ctl;
            internal string CtlName = "";
            internal int CtlType, CtlId = -1;
            internal Rectangle PaintRect;

            internal bool IsPict { get { return (Style & 128) != 0; } }

            internal FontRec Copy() { return (FontRec)MemberwiseClone(); }

            internal bool SameText(FontRec o)
            {
                return string.Equals(Typeface, o.Typeface, StringComparison.OrdinalIgnoreCase) &&
                    PointSize == o.PointSize && Style == o.Style &&
                    TextColor.ToArgb() == o.TextColor.ToArgb() && BkColor.ToArgb() == o.BkColor.ToArgb() &&
                    FieldId == o.FieldId && (FieldCode ?? "") == (o.FieldCode ?? "") &&
                    AuxId == o.AuxId && Aux1Id == o.Aux1Id && CharStyleId == o.CharStyleId &&
                    ParaStyleId == o.ParaStyleId && Expand == o.Expand && CharSet == o.CharSet;
            }
        }

        internal List<FontRec> fonts = new List<FontRec>();
        int nextFontAux1 = -1;     // one-shot Aux1Id for the next created font
        int nextPictFont = -1;     // one-shot: the next picture reuses this font id (TerSetFontId)

        void InitFonts()
        {
            fonts.Add(new FontRec());
        }

        FontRec FontOf(int font)
        {
            return font >= 0 && font < fonts.Count && fonts[font].InUse ? fonts[font] : null;
        }

        /// <summary>Returns an identical text font or appends this one.</summary>
        int AddFontShared(FontRec n)
        {
            for (int i = 0; i < fonts.Count; i++)
                if (fonts[i].InUse && !fonts[i].IsPict && fonts[i].SameText(n)) return i;
            fonts.Add(n);
            return fonts.Count - 1;
        }

        /// <summary>Slot for a new picture or control font (reuses the TerSetFontId slot).</summary>
        int AddPictFont(FontRec n)
        {
            if (nextPictFont > 0 && nextPictFont < fonts.Count)
            {
                // the new picture keeps the old one's place: style, aux, link field, frame, map, alt, src name
                int id = nextPictFont;
                FontRec o = fonts[id];
                nextPictFont = -1;
                n.Style |= o.Style;
                n.AuxId = o.AuxId;
                n.FieldId = o.FieldId;
                n.FieldCode = o.FieldCode;
                n.Frame = o.Frame;
                n.MapId = o.MapId;
                n.AltText = o.AltText;
                if (n.LinkName.Length == 0) n.LinkName = o.LinkName;
                if (o.Ctl != null && n.Ctl != o.Ctl) Controls.Remove(o.Ctl);
                fonts[id] = n;
                return id;
            }
            fonts.Add(n);
            return fonts.Count - 1;
        }

        int FontAt(int line, int col)
        {
            if (!ValidLine(line)) return 0;
            List<int> f = lines[line].Fonts;
            if (col >= 0 && col < f.Count) return f[col];
            return f.Count > 0 ? f[f.Count - 1] : 0;
        }

        public bool GetFontInfo(int font, out string typeface, out int PointSize, out int style)
        {
            FontRec fr = FontOf(font);
            typeface = fr != null ? fr.Typeface : "";
            PointSize = fr != null ? fr.PointSize : 0;
            style = fr != null ? fr.Style : 0;
            return fr != null;
        }

        public bool TerGetTextColor(int font, out Color TextColor, out Color TextBkColor)
        {
            FontRec fr = FontOf(font);
            TextColor = fr != null ? fr.TextColor : Color.Black;
            TextBkColor = fr != null ? fr.BkColor : Color.White;
            return fr != null;
        }

        public int TerCreateFont3(int font, bool shared, string typeface, int PointSize, int style, Color TextColor, Color TextBkColor, int FieldId, int AuxId, int CharStyleId, int ParaStyleId, int expand, int CharSet)
        {
            FontRec old = font >= 0 ? FontOf(font) : null;
            if (font >= 0 && old == null) return -1;
            FontRec n = old != null ? old.Copy() : new FontRec();
            if (!string.IsNullOrEmpty(typeface)) n.Typeface = typeface;
            else if (old == null) n.Typeface = fonts[0].Typeface;
            n.PointSize = PointSize > 0 ? PointSize : fonts[0].PointSize;
            n.Style = old != null && old.IsPict ? style | 128 : style;
            n.TextColor = TextColor;
            n.BkColor = TextBkColor;
            n.FieldId = FieldId;
            n.FieldCode = "";
            n.AuxId = AuxId;
            n.CharStyleId = CharStyleId;
            n.ParaStyleId = ParaStyleId;
            n.Expand = expand;
            n.CharSet = CharSet;
            if (nextFontAux1 >= 0) { n.Aux1Id = nextFontAux1; nextFontAux1 = -1; }
            else if (old == null) n.Aux1Id = 0;
            if (old != null) { fonts[font] = n; Invalidate(); return font; }
            if (shared) return AddFontShared(n);
            fonts.Add(n);
            return fonts.Count - 1;
        }

        /// <summary>Font at the caret: the one the next typed character gets.</summary>
        public int TerGetEffectiveFont()
        {
            if (FontOf(effFont) != null) return effFont;
            ClampCaret();
            List<int> f = lines[curLine].Fonts;
            if (curCol < f.Count && !IsMarker(lines[curLine].Chars[curCol])) return f[curCol];
            if (curCol > 0 && curCol <= f.Count) return f[curCol - 1];
            return f.Count > 0 ? f[0] : 0;
        }

        public bool TerSetEffectiveFont(int font)
        {
            if (FontOf(font) == null) return false;
            effFont = font;
            return true;
        }

        public int TerGetCurFont(int line, int col) { return FontAt(line, col); }

        public int TerGetFontAux1Id(int font)
        {
            FontRec fr = FontOf(font);
            return fr != null ? fr.Aux1Id : 0;
        }

        public bool TerSetNextFontAux1Id(int id) { nextFontAux1 = id; return true; }

        public int TerGetFontFieldId(int font)
        {
            FontRec fr = FontOf(font);
            return fr != null ? fr.FieldId : 0;
        }

        public bool TerGetFontFieldCode(int font, out string code)
        {
            FontRec fr = FontOf(font);
            code = fr != null ? fr.FieldCode ?? "" : "";
            return fr != null;
        }

        public bool TerSetFontField(int font, int FieldId, string FieldCode)
        {
            FontRec fr = FontOf(font);
            if (fr == null) return false;
            fr.FieldId = FieldId;
            fr.FieldCode = FieldCode ?? "";
            return true;
        }

        /// <summary>A font like 'font' carrying the field; pictures take the field themselves.</summary>
        public int TerGetFieldFont(int font, int FieldId, string FieldCode)
        {
            FontRec fr = FontOf(font);
            if (fr == null) return font;
            if (fr.IsPict) { fr.FieldId = FieldId; fr.FieldCode = FieldCode ?? ""; return font; }
            if (fr.FieldId == FieldId && fr.FieldCode == (FieldCode ?? "")) return font;
            FontRec n = fr.Copy();
            n.FieldId = FieldId;
            n.FieldCode = FieldCode ?? "";
            return AddFontShared(n);
        }

        /// <summary>2 = character set, 4 = picture height in twips, 21 = font flags (none kept).</summary>
        public int TerGetFontParam(int font, int type)
        {
            FontRec fr = FontOf(font);
            if (fr == null) return 0;
            switch (type)
            {
                case 2: return fr.CharSet;
                case 4: return fr.PictHeight * 15;
                case 21: return 0;                    // no footnote fonts in this model
            }
            return 0;
        }

        /// <summary>Vertical offset: this model raises/lowers text only by style bits 16/32.</summary>
        public int TerGetPictOffset(int font) { return 0; }

        /// <summary>Turns style bits on/off for the selection, or for the typing font.</summary>
        public bool SetTerCharStyle(int style, bool on, bool repaint)
        {
            int l1, c1, l2, c2;
            if (!SelRange(out l1, out c1, out l2, out c2))
            {
                effFont = Restyle(TerGetEffectiveFont(), style, on);
                return true;
            }
            var map = new Dictionary<int, int>();
            for (int l = l1; l <= l2; l++)
            {
                List<int> f = lines[l].Fonts;
                int a = l == l1 ? c1 : 0, b = l == l2 ? Math.Min(c2, f.Count) : f.Count;
                for (int i = a; i < b; i++)
                {
                    int nf;
                    if (!map.TryGetValue(f[i], out nf)) map[f[i]] = nf = Restyle(f[i], style, on);
                    f[i] = nf;
                }
            }
            modified = true;
            if (repaint) Invalidate();
            return true;
        }

        int Restyle(int font, int style, bool on)
        {
            FontRec fr = FontOf(font);
            if (fr == null || fr.IsPict) return font;
            FontRec n = fr.Copy();
            if (on) n.Style |= style; else n.Style &= ~style;
            if (on && (style & 16) != 0) n.Style &= ~32;   // super and sub exclude each other
            if (on && (style & 32) != 0) n.Style &= ~16;
            return n.Style == fr.Style ? font : AddFontShared(n);
        }

        // ---- hyperlinks (field 14 with the link code) ----

        /// <summary>Start and end column of the run around (line,col) whose fonts carry 'code'.</summary>
        bool LinkRun(int line, int col, out int a, out int b, out string code)
        {
            a = b = col;
            code = "";
            if (!ValidLine(line)) return false;
            FontRec fr = FontOf(FontAt(line, col));
            if (fr == null || (fr.FieldId != 14 && (fr.Style & 16384) == 0)) return false;
            code = fr.FieldCode ?? "";
            List<int> f = lines[line].Fonts;
            while (a > 0 && SameLink(f[a - 1], code)) a--;
            while (b < f.Count && SameLink(f[b], code)) b++;
            return b > a;
        }

        bool SameLink(int font, string code)
        {
            FontRec fr = FontOf(font);
            return fr != null && (fr.FieldId == 14 || (fr.Style & 16384) != 0) &&
                string.Equals(fr.FieldCode ?? "", code, StringComparison.OrdinalIgnoreCase);
        }

        public bool TerGetHypertextEx(out string text, out string code, bool x)
        {
            int a, b;
            text = "";
            if (!LinkRun(curLine, curCol, out a, out b, out code)) return false;
            text = lines[curLine].Chars.Substring(a, b - a);
            return true;
        }

        public int TerInsertHyperlink(string text, string code, int pict, bool repaint)
        {
            if (readOnly) return -1;
            int font;
            if (!string.IsNullOrEmpty(text))
            {
                FontRec n = (FontOf(TerGetEffectiveFont()) ?? fonts[0]).Copy();
                n.Style |= 16384 | linkStyle;
                n.TextColor = linkColor;
                n.FieldId = 14;
                n.FieldCode = code ?? "";
                font = AddFontShared(n);
            }
            else
            {
                FontRec fr = FontOf(pict);
                if (fr == null || !fr.IsPict) return -1;
                fr.Style |= 16384;
                fr.FieldId = 14;
                fr.FieldCode = code ?? "";
                font = pict;
                text = PictChar.ToString();
            }
            int l, c;
            InsertText(curLine, curCol, text, font, -1, out l, out c);
            curLine = l; curCol = c; effFont = -1;
            ClampCaret();
            if (repaint) Invalidate();
            return font;
        }

        public bool TerUpdateHyperlinkCode(string code)
        {
            int a, b;
            string old;
            if (!LinkRun(curLine, curCol, out a, out b, out old)) return false;
            List<int> f = lines[curLine].Fonts;
            for (int i = a; i < b; i++)
            {
                FontRec fr = FontOf(f[i]);
                if (fr.IsPict) fr.FieldCode = code ?? "";
                else f[i] = TerGetFieldFont(f[i], 14, code);
            }
            modified = true;
            Invalidate();
            return true;
        }

        /// <summary>Finds the next field whose code contains 'search', or 'replace' followed by white space or the end.</summary>
        public bool TerFindHlinkField(string search, string replace, ref int line, ref int col)
        {
            for (int l = Math.Max(line, 0); l < lines.Count; l++)
            {
                List<int> f = lines[l].Fonts;
                for (int c = l == line ? Math.Max(col, 0) : 0; c < f.Count; c++)
                {
                    FontRec fr = FontOf(f[c]);
                    if (fr == null || fr.FieldId == 0 || string.IsNullOrEmpty(fr.FieldCode)) continue;
                    string code = fr.FieldCode.ToLowerInvariant();
                    if ((!string.IsNullOrEmpty(search) && code.Contains(search.ToLowerInvariant())) ||
                        (!string.IsNullOrEmpty(replace) && Regex.IsMatch(code, Regex.Escape(replace.ToLowerInvariant()) + @"(\s|$)")))
                    {
                        line = l; col = c;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
