// Stand-in for the editor control Tern (CalvoTia.TE), an outside editor engine that cannot be had.
// File and buffer input/output of the in-memory document: a plain RTF subset (paragraphs,
// \b \i \ul \strike \fs \plain, bulleted paragraphs, escapes, font and colour tables) or plain
// text, plus directory and HTTP helpers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;

namespace CalvoTia.TE
{
    public partial class Tern
    {
        static readonly Encoding Ansi = GetAnsi();

        static Encoding GetAnsi()
        {
            try { return Encoding.GetEncoding(1252); }
            catch (Exception) { return Encoding.GetEncoding("iso-8859-1"); }
        }

        public bool TerSetOutputFormat(int fmt) { outputFormat = fmt; return true; }

        public bool ReadTerFile(string file)
        {
            string data;
            try
            {
                byte[] raw = File.ReadAllBytes(file);
                data = Ansi.GetString(raw);
                if (!data.TrimStart().StartsWith("{\\rtf", StringComparison.Ordinal)) data = File.ReadAllText(file);
            }
            catch (Exception) { return false; }
            lines.Clear();
            lines.Add(new Line());
            if (data.TrimStart().StartsWith("{\\rtf", StringComparison.Ordinal)) ReadRtf(data);
            else AppendText(data, 0, 0, 0, 0);
            Line last = lines[lines.Count - 1];
            if (last.Chars.Length == 0 && lines.Count > 1) lines.RemoveAt(lines.Count - 1);
            else if (!Ends(last)) AppendText(ParaChar.ToString(), last.Fonts.Count > 0 ? last.Fonts[last.Fonts.Count - 1] : 0, -1, 0, 0);
            curLine = curCol = topLine = 0;
            hilightType = 0;
            effFont = -1;
            docName = file;
            modified = false;
            Invalidate();
            return true;
        }

        public bool SaveTerFile(string file)
        {
            try
            {
                if (outputFormat == 2) File.WriteAllText(file, RtfText(), Ansi);
                else File.WriteAllText(file, RangeText(0, 0, lines.Count - 1, int.MaxValue));
            }
            catch (Exception) { return false; }
            docName = file;
            modified = false;
            return true;
        }

        public string GetTerBuffer()
        {
            return outputFormat == 2 ? RtfText() : RangeText(0, 0, lines.Count - 1, int.MaxValue);
        }

        public char[] TerFileToMem(string file, out int len)
        {
            try
            {
                char[] data = File.ReadAllText(file).ToCharArray();
                len = data.Length;
                return data;
            }
            catch (Exception) { len = 0; return null; }
        }

        /// <summary>Directory part of a path, with its trailing separator ("" when none).</summary>
        public bool TerGetDir(string path, out string dir)
        {
            dir = "";
            if (path == null) return false;
            int i = path.LastIndexOfAny(new[] { '\\', '/', ':' });
            dir = i >= 0 ? path.Substring(0, i + 1) : "";
            return true;
        }

        /// <summary>HTTP GET of url into the file path.</summary>
        public bool TerInternetGet(string url, string path)
        {
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (var wc = new WebClient()) wc.DownloadFile(url, path);
                return true;
            }
            catch (Exception)
            {
                try { if (File.Exists(path)) File.Delete(path); } catch (Exception) { }
                return false;
            }
        }

        // ---- RTF writer ----

        string RtfText()
        {
            var faces = new List<string>();
            var colors = new List<int> { -1 };      // index 0 = automatic colour
            foreach (Line ln in lines)
                foreach (int f in ln.Fonts)
                {
                    FontRec fr = FontOf(f) ?? fonts[0];
                    if (!faces.Contains(fr.Typeface)) faces.Add(fr.Typeface);
                    int rgb = fr.TextColor.ToArgb() & 0xFFFFFF;
                    if (rgb != 0 && !colors.Contains(rgb)) colors.Add(rgb);
                }
            var sb = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl");
            for (int i = 0; i < faces.Count; i++) sb.Append("{\\f" + i + " " + faces[i] + ";}");
            sb.Append("}{\\colortbl;");
            for (int i = 1; i < colors.Count; i++)
                sb.Append("\\red" + ((colors[i] >> 16) & 255) + "\\green" + ((colors[i] >> 8) & 255) + "\\blue" + (colors[i] & 255) + ";");
            sb.Append("}\r\n");
            for (int l = 0; l < lines.Count; l++)
            {
                Line ln = lines[l];
                int cur = -1;
                if (IsParaStart(l))
                {
                    ParaRec p = ParaOf(ln.Para);
                    sb.Append("\\pard");
                    if ((p.Flags & 8) != 0)
                        sb.Append("{\\pntext\\'b7\\tab}{\\*\\pn\\pnlvlblt\\pnindent0{\\pntxtb\\'b7}}");
                    if (p.LeftIndent != 0) sb.Append("\\li" + p.LeftIndent);
                    if (p.RightIndent != 0) sb.Append("\\ri" + p.RightIndent);
                    if (p.FirstIndent != 0) sb.Append("\\fi" + p.FirstIndent);
                    if (p.SpaceBefore > 0) sb.Append("\\sb" + p.SpaceBefore);
                    if (p.SpaceAfter > 0) sb.Append("\\sa" + p.SpaceAfter);
                    if ((p.Flags & 1) != 0) sb.Append("\\qc");
                    else if ((p.Flags & 2) != 0) sb.Append("\\qr");
                    else if ((p.Flags & 2048) != 0) sb.Append("\\qj");
                    sb.Append(' ');
                }
                for (int i = 0; i < ln.Chars.Length; i++)
                {
                    char c = ln.Chars[i];
                    if (ln.Fonts[i] != cur && !IsMarker(c))
                    {
                        cur = ln.Fonts[i];
                        FontRec fr = FontOf(cur) ?? fonts[0];
                        sb.Append("\\plain\\f" + faces.IndexOf(fr.Typeface) + "\\fs" + fr.PointSize * 2);
                        if ((fr.Style & 2) != 0) sb.Append("\\b");
                        if ((fr.Style & 4) != 0) sb.Append("\\i");
                        if ((fr.Style & 1) != 0) sb.Append("\\ul");
                        if ((fr.Style & 8) != 0) sb.Append("\\strike");
                        if ((fr.Style & 16) != 0) sb.Append("\\super");
                        if ((fr.Style & 32) != 0) sb.Append("\\sub");
                        if ((fr.Style & 64) != 0) sb.Append("\\v");
                        int rgb = fr.TextColor.ToArgb() & 0xFFFFFF;
                        if (rgb != 0) sb.Append("\\cf" + colors.IndexOf(rgb));
                        sb.Append(' ');
                    }
                    switch (c)
                    {
                        case ParaChar: case RowChar: sb.Append("\\par\r\n"); break;
                        case BreakChar: sb.Append("\\line "); break;
                        case CellChar: case '\t': sb.Append("\\tab "); break;
                        case PageChar: sb.Append("\\page\r\n"); break;
                        case PictChar: break;
                        case '\\': case '{': case '}': sb.Append('\\').Append(c); break;
                        default:
                            if (c < 128) sb.Append(c);
                            else if (c < 256) sb.Append("\\'" + ((int)c).ToString("x2"));
                            else sb.Append("\\u" + (short)c + "?");
                            break;
                    }
                }
            }
            sb.Append("}");
            return sb.ToString();
        }

        // ---- RTF reader ----

        class RtfState
        {
            internal int Face, HalfPts, Style, Color, Uc = 1, Dest;   // Dest: 0 text, 1 font table, 2 colour table, 3 skipped
            internal RtfState Copy() { return (RtfState)MemberwiseClone(); }
        }

        void ReadRtf(string rtf)
        {
            int defSize = fonts[0].PointSize * 2, deff = 0;
            var st = new RtfState { HalfPts = defSize };
            var stack = new Stack<RtfState>();
            var faces = new Dictionary<int, string>();
            var colors = new List<Color>();
            int r = 0, g = 0, b = 0, tblFont = 0;
            var faceName = new StringBuilder();
            int li = 0, ri = 0, fi = 0, sb = 0, sa = 0, sl = 0, align = 0;
            bool bullet = false, paraDirty = true, groupStart = false;
            int para = 0;
            var pend = new StringBuilder();
            int pendFont = 0, pendPara = 0, skipChars = 0;
            var fontCache = new Dictionary<string, int>();

            Action flush = () =>
            {
                if (pend.Length > 0) AppendText(pend.ToString(), pendFont, pendPara, 0, 0);
                pend.Length = 0;
            };
            Action<char> emit = c =>
            {
                if (skipChars > 0) { skipChars--; return; }
                if (st.Dest == 1) { if (c == ';') { faces[tblFont] = faceName.ToString().Trim(); faceName.Length = 0; } else faceName.Append(c); return; }
                if (st.Dest == 2) { if (c == ';') { colors.Add(Color.FromArgb(r, g, b)); r = g = b = 0; } return; }
                if (st.Dest != 0) return;
                if (paraDirty)
                {
                    para = TerCreateParaId(-1, true, li, ri, fi, 0, 0, 0, 0, 0, sb, sa, sl, align | (bullet ? 8 : 0));
                    paraDirty = false;
                }
                string face;
                if (!faces.TryGetValue(st.Face, out face)) face = fonts[0].Typeface;
                Color col = st.Color > 0 && st.Color < colors.Count ? colors[st.Color] : Color.Black;   // entry 0 = auto
                string key = face + "|" + st.HalfPts + "|" + st.Style + "|" + col.ToArgb();
                int font;
                if (!fontCache.TryGetValue(key, out font))
                    fontCache[key] = font = TerCreateFont3(-1, true, face, Math.Max(1, st.HalfPts / 2), st.Style, col, Color.White, 0, 0, 0, 0, 0, 1);
                if (font != pendFont || para != pendPara) { flush(); pendFont = font; pendPara = para; }
                pend.Append(c);
            };

            int n = rtf.Length, i = 0;
            while (i < n)
            {
                char c = rtf[i];
                if (c == '{') { stack.Push(st.Copy()); groupStart = true; i++; continue; }
                if (c == '}') { if (stack.Count > 0) st = stack.Pop(); i++; continue; }
                bool first = groupStart;
                groupStart = false;
                if (c == '\r' || c == '\n') { i++; continue; }
                if (c != '\\' || i + 1 >= n) { emit(c); i++; continue; }
                char nx = rtf[i + 1];
                if (nx == '\'' && i + 3 < n)
                {
                    int v;
                    if (int.TryParse(rtf.Substring(i + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out v))
                        emit(Ansi.GetString(new[] { (byte)v })[0]);
                    i += 4;
                    continue;
                }
                if (!char.IsLetter(nx))
                {
                    i += 2;
                    switch (nx)
                    {
                        case '\\': case '{': case '}': emit(nx); break;
                        case '~': emit('\u00a0'); break;
                        case '_': emit('-'); break;
                        case '*': st.Dest = st.Dest == 0 ? 3 : st.Dest; break;
                        case '\r': case '\n': emit(ParaChar); break;
                    }
                    continue;
                }
                int s = ++i;
                while (i < n && char.IsLetter(rtf[i])) i++;
                string word = rtf.Substring(s, i - s);
                int ps = i;
                if (i < n && (rtf[i] == '-' || char.IsDigit(rtf[i]))) { i++; while (i < n && char.IsDigit(rtf[i])) i++; }
                bool hasNum = i > ps;
                int num = 0;
                if (hasNum) int.TryParse(rtf.Substring(ps, i - ps), out num);
                if (i < n && rtf[i] == ' ') i++;
                bool on = !hasNum || num != 0;
                switch (word)
                {
                    case "par": case "row": emit(ParaChar); break;
                    case "line": emit(BreakChar); break;
                    case "page": emit(PageChar); break;
                    case "tab": case "cell": emit('\t'); break;
                    case "emdash": emit('\u2014'); break;
                    case "endash": emit('\u2013'); break;
                    case "bullet": emit('\u2022'); break;
                    case "lquote": emit('\u2018'); break;
                    case "rquote": emit('\u2019'); break;
                    case "ldblquote": emit('\u201c'); break;
                    case "rdblquote": emit('\u201d'); break;
                    case "u": emit((char)(num < 0 ? num + 65536 : num)); skipChars = st.Uc; break;
                    case "uc": st.Uc = num; break;
                    case "plain": st.Face = deff; st.HalfPts = defSize; st.Style = 0; st.Color = 0; break;
                    case "b": st.Style = on ? st.Style | 2 : st.Style & ~2; break;
                    case "i": st.Style = on ? st.Style | 4 : st.Style & ~4; break;
                    case "ul": st.Style = on ? st.Style | 1 : st.Style & ~1; break;
                    case "ulnone": st.Style &= ~1; break;
                    case "strike": st.Style = on ? st.Style | 8 : st.Style & ~8; break;
                    case "super": st.Style = (st.Style & ~32) | 16; break;
                    case "sub": st.Style = (st.Style & ~16) | 32; break;
                    case "nosupersub": st.Style &= ~48; break;
                    case "v": st.Style = on ? st.Style | 64 : st.Style & ~64; break;
                    case "fs": st.HalfPts = num > 0 ? num : defSize; break;
                    case "f": if (st.Dest == 1) tblFont = num; else st.Face = num; break;
                    case "cf": st.Color = num; break;
                    case "deff": deff = st.Face = num; break;
                    case "fonttbl": st.Dest = 1; break;
                    case "colortbl": st.Dest = 2; break;
                    case "red": r = num; break;
                    case "green": g = num; break;
                    case "blue": b = num; break;
                    case "pard": li = ri = fi = sb = sa = sl = align = 0; bullet = false; paraDirty = true; break;
                    case "li": li = num; paraDirty = true; break;
                    case "ri": ri = num; paraDirty = true; break;
                    case "fi": fi = num; paraDirty = true; break;
                    case "sb": sb = num; paraDirty = true; break;
                    case "sa": sa = num; paraDirty = true; break;
                    case "sl": sl = num; paraDirty = true; break;
                    case "qc": align = 1; paraDirty = true; break;
                    case "qr": align = 2; paraDirty = true; break;
                    case "qj": align = 2048; paraDirty = true; break;
                    case "ql": align = 0; paraDirty = true; break;
                    case "pnlvlblt": bullet = true; paraDirty = true; break;
                    case "info": case "stylesheet": case "pict": case "header": case "footer": case "headerl":
                    case "headerr": case "headerf": case "footerl": case "footerr": case "footerf": case "footnote":
                    case "pntext": case "object": case "fldinst": case "listtable": case "listoverridetable":
                        if (first) st.Dest = 3;
                        break;
                }
            }
            flush();
        }
    }
}
