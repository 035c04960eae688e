// Stand-in for the editor control Tern (CalvoTia.TE), an outside editor engine that cannot be had.
// Paragraph ids (a table of paragraph formats, id 0 = default) and lists/bullets kept in memory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace CalvoTia.TE
{
    public partial class Tern
    {
        internal class ParaRec
        {
            internal int LeftIndent, RightIndent, FirstIndent, TabId, StyleId, AuxId, Aux1Id, Shading, PFlags;
            internal int SpaceBefore, SpaceAfter, SpaceBetween, Flags, BltId, Flow;
            internal Color BkColor = Color.White, BorderColor = Color.Black;

            internal ParaRec Copy() { return (ParaRec)MemberwiseClone(); }

            internal bool Same(ParaRec o)
            {
                return LeftIndent == o.LeftIndent && RightIndent == o.RightIndent && FirstIndent == o.FirstIndent &&
                    TabId == o.TabId && StyleId == o.StyleId && AuxId == o.AuxId && Aux1Id == o.Aux1Id &&
                    Shading == o.Shading && PFlags == o.PFlags && SpaceBefore == o.SpaceBefore &&
                    SpaceAfter == o.SpaceAfter && SpaceBetween == o.SpaceBetween && Flags == o.Flags &&
                    BltId == o.BltId && Flow == o.Flow &&
                    BkColor.ToArgb() == o.BkColor.ToArgb() && BorderColor.ToArgb() == o.BorderColor.ToArgb();
            }
        }

        internal List<ParaRec> paras = new List<ParaRec>();
        int nextParaAux1 = -1;     // one-shot Aux1Id for the next created paragraph id

        void InitParas() { paras.Add(new ParaRec()); }

        ParaRec ParaOf(int id) { return id >= 0 && id < paras.Count ? paras[id] : paras[0]; }

        /// <summary>Returns an identical paragraph id or appends this one.</summary>
        int AddPara(ParaRec p, bool shared)
        {
            if (shared)
                for (int i = 0; i < paras.Count; i++)
                    if (paras[i].Same(p)) return i;
            paras.Add(p);
            return paras.Count - 1;
        }

        /// <summary>Paragraph id: -(id) for a negative argument, else the id of line 'line'.</summary>
        ParaRec ParaSel(int line, out bool ok)
        {
            ok = true;
            if (line < 0 && -line < paras.Count) return paras[-line];
            if (ValidLine(line)) return ParaOf(lines[line].Para);
            ok = false;
            return paras[0];
        }

        public bool TerGetParaInfo(int line, out int LeftIndent, out int RightIndent, out int FirstIndent, out int TabId, out int StyleId, out int AuxId, out int shading, out int pflags, out int SpaceBefore, out int SpaceAfter, out int SpaceBetween, out int ParaFlags)
        {
            ParaRec p = ValidLine(line) ? ParaOf(lines[line].Para) : paras[0];
            LeftIndent = p.LeftIndent; RightIndent = p.RightIndent; FirstIndent = p.FirstIndent;
            TabId = p.TabId; StyleId = p.StyleId; AuxId = p.AuxId; shading = p.Shading; pflags = p.PFlags;
            SpaceBefore = p.SpaceBefore; SpaceAfter = p.SpaceAfter; SpaceBetween = p.SpaceBetween; ParaFlags = p.Flags;
            return ValidLine(line);
        }

        /// <summary>4 space before, 5 space after, 7 line spacing percent; -999999 = not set.</summary>
        public int TerGetParaParam(int line, bool x, int type)
        {
            bool ok;
            ParaRec p = ParaSel(line, out ok);
            if (!ok) return -999999;
            switch (type)
            {
                case 4: return p.SpaceBefore;
                case 5: return p.SpaceAfter;
                case 7: return p.SpaceBetween > 0 ? p.SpaceBetween * 100 / 240 : -999999;  // of a 12pt line
            }
            return -999999;
        }

        /// <summary>2 border colour, 3 background colour.</summary>
        public int TerGetParaParam(int line, bool x, int type, out Color color)
        {
            bool ok;
            ParaRec p = ParaSel(line, out ok);
            color = type == 2 ? p.BorderColor : p.BkColor;
            if (!ok || (type != 2 && type != 3)) return TerGetParaParam(line, x, type);
            return 0;
        }

        ParaRec NewPara(int LeftIndent, int RightIndent, int FirstIndent, int TabId, int StyleId, int AuxId, int shading, int pflags, int SpaceBefore, int SpaceAfter, int SpaceBetween, int ParaFlags)
        {
            var p = new ParaRec
            {
                LeftIndent = LeftIndent, RightIndent = RightIndent, FirstIndent = FirstIndent, TabId = TabId,
                StyleId = StyleId, AuxId = AuxId, Shading = shading, PFlags = pflags, SpaceBefore = SpaceBefore,
                SpaceAfter = SpaceAfter, SpaceBetween = SpaceBetween, Flags = ParaFlags
            };
            if (nextParaAux1 >= 0) { p.Aux1Id = nextParaAux1; nextParaAux1 = -1; }
            return p;
        }

        int StorePara(int ParaId, bool shared, ParaRec p)
        {
            if (ParaId > 0 && ParaId < paras.Count) { paras[ParaId] = p; Invalidate(); return ParaId; }
            return AddPara(p, shared);
        }

        public int TerCreateParaId(int ParaId, bool shared, int LeftIndent, int RightIndent, int FirstIndent, int TabId, int StyleId, int AuxId, int shading, int pflags, int SpaceBefore, int SpaceAfter, int SpaceBetween, int ParaFlags)
        {
            return StorePara(ParaId, shared, NewPara(LeftIndent, RightIndent, FirstIndent, TabId, StyleId, AuxId,
                shading, pflags, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags));
        }

        public int TerCreateParaIdEx(int ParaId, bool shared, int LeftIndent, int RightIndent, int FirstIndent, int TabId, int StyleId, int AuxId, int shading, int pflags, int SpaceBefore, int SpaceAfter, int SpaceBetween, int ParaFlags, int BltId, Color BkColor)
        {
            ParaRec p = NewPara(LeftIndent, RightIndent, FirstIndent, TabId, StyleId, AuxId,
                shading, pflags, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags);
            p.BltId = BltId > 0 ? BltId : 0;
            if (p.BltId > 0) p.Flags |= 8;            // bulleted paragraph
            p.BkColor = BkColor;
            return StorePara(ParaId, shared, p);
        }

        /// <summary>Lines FirstLine..LastLine; (-1,-1) = the selected paragraphs or the caret paragraph.</summary>
        IEnumerable<int> ParaLines(int FirstLine, int LastLine)
        {
            if (FirstLine >= 0)
            {
                for (int l = FirstLine; l <= LastLine && l < lines.Count; l++) yield return l;
                yield break;
            }
            int a = int.MaxValue, b = -1;
            foreach (int l in TargetLines()) { a = Math.Min(a, l); b = Math.Max(b, l); }
            while (a > 0 && LastChar(lines[a - 1]) == BreakChar) a--;
            while (b < lines.Count - 1 && LastChar(lines[b]) == BreakChar) b++;
            for (int l = a; l <= b; l++) yield return l;
        }

        public bool TerSetParaId(int FirstLine, int LastLine, int ParaId)
        {
            if (ParaId < 0 || ParaId >= paras.Count) return false;
            foreach (int l in ParaLines(FirstLine, LastLine)) lines[l].Para = ParaId;
            modified = true;
            return true;
        }

        /// <summary>Gives the lines a copy of their paragraph id changed by 'change'.</summary>
        void ChangeParas(IEnumerable<int> which, Action<ParaRec> change)
        {
            var map = new Dictionary<int, int>();
            foreach (int l in which)
            {
                int id = lines[l].Para, nid;
                if (!map.TryGetValue(id, out nid))
                {
                    ParaRec p = ParaOf(id).Copy();
                    change(p);
                    map[id] = nid = AddPara(p, true);
                }
                lines[l].Para = nid;
            }
            modified = true;
        }

        public bool TerSetParaAuxId(int FirstLine, int LastLine, int AuxId)
        {
            ChangeParas(ParaLines(FirstLine, LastLine), p => p.AuxId = AuxId);
            return true;
        }

        public int TerGetParaAux1Id(int ParaId) { return ParaOf(ParaId).Aux1Id; }

        public bool TerSetNextParaAux1Id(int id) { nextParaAux1 = id; return true; }

        public int TerSetParaIdWidthHeight(int ParaId, int width, int height) { return ParaId; }

        public int TerSetParaIdTextFlow(int ParaId, int flow)
        {
            ParaRec p = ParaOf(ParaId).Copy();
            p.Flow = flow;
            return AddPara(p, true);
        }

        public bool TerSetParaSpacing(int SpaceBefore, int SpaceAfter, int SpaceBetween, bool repaint)
        {
            ChangeParas(ParaLines(-1, -1), p => { p.SpaceBefore = SpaceBefore; p.SpaceAfter = SpaceAfter; p.SpaceBetween = SpaceBetween; });
            if (repaint) Invalidate();
            return true;
        }

        /// <summary>Alignment: 1 center, 2 right, 1024 left, 2048 justify.</summary>
        public bool SetTerParaFmt(int flags, bool on, bool repaint)
        {
            const int align = 1 | 2 | 1024 | 2048;
            ChangeParas(ParaLines(-1, -1), p =>
            {
                if ((flags & align) != 0 && on) p.Flags &= ~align;
                if (on) p.Flags |= flags; else p.Flags &= ~flags;
            });
            if (repaint) Invalidate();
            return true;
        }

        // ---- lists and bullets ----

        internal class LevelRec
        {
            internal int Start = 1, NumType, Flags, Font;
            internal string Text = "\u2022";
            internal bool Numbered { get { return Text != null && Text.IndexOf('~') >= 0; } }
        }

        internal class ListRec
        {
            internal string Name = "";
            internal LevelRec[] Levels = new LevelRec[9];
            internal ListRec() { for (int i = 0; i < 9; i++) Levels[i] = new LevelRec(); }
        }

        internal class BulletRec { internal int ListOrId, Level; }

        // index 0 unused in each table: ids start at 1
        internal List<ListRec> lists = new List<ListRec> { null };
        internal List<int> listOrs = new List<int> { 0 };        // override id -> list id
        internal List<BulletRec> bullets = new List<BulletRec> { null };

        ListRec ListOf(int id) { return id > 0 && id < lists.Count ? lists[id] : null; }

        /// <summary>Bullet record and level definition of a paragraph id (null when none).</summary>
        LevelRec BulletLevel(int para, out BulletRec b)
        {
            int id = ParaOf(para).BltId;
            b = id > 0 && id < bullets.Count ? bullets[id] : null;
            if (b == null) return null;
            ListRec lr = b.ListOrId > 0 && b.ListOrId < listOrs.Count ? ListOf(listOrs[b.ListOrId]) : null;
            return lr != null && b.Level >= 0 && b.Level < 9 ? lr.Levels[b.Level] : null;
        }

        int BulletFont(int para)
        {
            BulletRec b;
            LevelRec lv = BulletLevel(para, out b);
            return lv != null ? lv.Font : -1;
        }

        public int TerEditList(bool insert, int ListId, bool x, string name, bool y, int z)
        {
            if (insert && ListId <= 0)
            {
                lists.Add(new ListRec { Name = name ?? "" });
                return lists.Count - 1;
            }
            ListRec lr = ListOf(ListId);
            if (lr == null) return -1;
            if (name != null) lr.Name = name;
            return ListId;
        }

        public int TerEditListOr(bool insert, int id, bool x, int ListId, bool y, int z)
        {
            if (ListOf(ListId) == null) return -1;
            if (insert && id <= 0)
            {
                listOrs.Add(ListId);
                return listOrs.Count - 1;
            }
            if (id <= 0 || id >= listOrs.Count) return -1;
            listOrs[id] = ListId;
            return id;
        }

        public bool TerEditListLevel(bool insert, int ListId, int level, int start, int NumType, int flags, string text, int font, int z)
        {
            ListRec lr = ListOf(ListId);
            if (lr == null || level < 0 || level >= 9) return false;
            lr.Levels[level] = new LevelRec { Start = start, NumType = NumType, Flags = flags, Text = text ?? "", Font = font };
            return true;
        }

        public int TerCreateListBulletId(int ListOrId, int level)
        {
            if (ListOrId <= 0 || ListOrId >= listOrs.Count) return 0;
            for (int i = 1; i < bullets.Count; i++)
                if (bullets[i].ListOrId == ListOrId && bullets[i].Level == level) return i;
            bullets.Add(new BulletRec { ListOrId = ListOrId, Level = level });
            return bullets.Count - 1;
        }

        public int TerCreateListBulletId2(int ListOrId, int level, int x) { return TerCreateListBulletId(ListOrId, level); }

        /// <summary>Number type as the bullet reports it: 1 A, 2 a, 3 I, 4 i, 0 decimal
        /// (the list level keeps the RTF number format: 3 A, 4 a, 1 I, 2 i, 23 bullet).</summary>
        static int BulletNumType(int fmt)
        {
            switch (fmt) { case 3: return 1; case 4: return 2; case 1: return 3; case 2: return 4; }
            return 0;
        }

        /// <summary>Bullet of the line's paragraph: returns its bullet id (-1 for a plain bullet
        /// paragraph without list), 0 when none. 'bullet' is true for an unnumbered bullet.</summary>
        public int TerGetBulletInfo(int a, int line, out bool bullet, out int start, out int x, out int NumType, out int y)
        {
            int level, lor, flags;
            return BulletInfo(line, out bullet, out x, out level, out y, out lor, out flags, out start, out NumType);
        }

        public int TerGetBulletInfo2(int a, int line, out bool bullet, out int x, out int level, out int y, out int ListOrId, out int flags)
        {
            int start, type;
            return BulletInfo(line, out bullet, out x, out level, out y, out ListOrId, out flags, out start, out type);
        }

        int BulletInfo(int line, out bool bullet, out int x, out int level, out int y, out int ListOrId, out int flags, out int start, out int NumType)
        {
            bullet = false;
            x = level = y = ListOrId = flags = NumType = 0;
            start = 1;
            if (!ValidLine(line)) return 0;
            ParaRec p = ParaOf(lines[line].Para);
            BulletRec b;
            LevelRec lv = BulletLevel(lines[line].Para, out b);
            if (lv == null)
            {
                if ((p.Flags & 8) == 0) return 0;
                bullet = true;
                return -1;
            }
            bullet = !lv.Numbered;
            level = b.Level;
            ListOrId = b.ListOrId;
            start = lv.Start;
            NumType = BulletNumType(lv.NumType);
            x = lv.Font;
            return p.BltId;
        }

        public bool TerGetListOrInfo(int ListOrId, out int ListId, out int a, out int b)
        {
            ListId = ListOrId > 0 && ListOrId < listOrs.Count ? listOrs[ListOrId] : 0;
            a = b = 0;          // no level overrides
            return ListId > 0;
        }

        public bool TerGetListInfo(int ListId, out string name, out int a, out int b)
        {
            ListRec lr = ListOf(ListId);
            name = lr != null ? lr.Name : "";
            a = lr != null ? lr.Levels.Length : 0;   // number of levels
            b = 0;
            return lr != null;
        }

        public bool TerGetListLevelInfo(bool IsList, int id, int level, out int a, out int fmt, out int b, out string text, out int c, out int d)
        {
            a = fmt = b = c = d = 0;
            text = "";
            ListRec lr = ListOf(IsList ? id : (id > 0 && id < listOrs.Count ? listOrs[id] : 0));
            if (lr == null || level < 0 || level >= 9) return false;
            LevelRec lv = lr.Levels[level];
            a = lv.Start; fmt = lv.NumType; b = lv.Flags; text = lv.Text; c = lv.Font;
            return true;
        }

        public int TerGetListId(string name)
        {
            for (int i = 1; i < lists.Count; i++)
                if (string.Equals(lists[i].Name, name, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        /// <summary>For an unbulleted paragraph indented like a preceding list item (with only such
        /// paragraphs between), the line of that item; else -1.</summary>
        public int TerGetListLine(int line)
        {
            if (!ValidLine(line)) return -1;
            ParaRec p = ParaOf(lines[line].Para);
            if ((p.Flags & 8) != 0 || p.LeftIndent <= 0) return -1;
            for (int l = line - 1; l >= 0; l--)
            {
                ParaRec q = ParaOf(lines[l].Para);
                if (q.LeftIndent != p.LeftIndent || lines[l].Cell != lines[line].Cell) return -1;
                if ((q.Flags & 8) != 0)
                {
                    while (l > 0 && lines[l - 1].Para == lines[l].Para && !IsParaStart(l)) l--;
                    return l;
                }
            }
            return -1;
        }

        static string NumberText(int n, int fmt)
        {
            if (fmt == 3 || fmt == 4)
            {
                string s = "";
                for (int v = n; v > 0; v = (v - 1) / 26) s = (char)('A' + (v - 1) % 26) + s;
                return fmt == 4 ? s.ToLowerInvariant() : s;
            }
            if (fmt == 1 || fmt == 2)
            {
                int[] val = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
                string[] sym = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
                var sb = new StringBuilder();
                for (int i = 0, v = n; i < val.Length; i++) while (v >= val[i]) { sb.Append(sym[i]); v -= val[i]; }
                return fmt == 2 ? sb.ToString().ToLowerInvariant() : sb.ToString();
            }
            return n.ToString();
        }

        /// <summary>Writes the bullets and numbers as text at the start of their paragraphs and
        /// removes the automatic bullets.</summary>
        public bool TerBulletToText(bool all, bool repaint)
        {
            var counters = new Dictionary<int, int[]>();   // list override -> counter per level
            for (int l = 0; l < lines.Count; l++)
            {
                if (!IsParaStart(l)) continue;
                int para = lines[l].Para;
                BulletRec b;
                LevelRec lv = BulletLevel(para, out b);
                if (lv == null) continue;
                int[] cnt;
                if (!counters.TryGetValue(b.ListOrId, out cnt)) counters[b.ListOrId] = cnt = new int[9];
                cnt[b.Level] = cnt[b.Level] == 0 ? lv.Start : cnt[b.Level] + 1;
                for (int k = b.Level + 1; k < 9; k++) cnt[k] = 0;
                string text = lv.Text ?? "";
                ListRec lr = ListOf(listOrs[b.ListOrId]);
                for (int k = 0; k < 9; k++)
                    text = text.Replace("~" + (k + 1) + "~", NumberText(Math.Max(cnt[k], 1), lr.Levels[k].NumType));
                int font = FontOf(lv.Font) != null ? lv.Font : FontAt(l, 0), el, ec;
                InsertText(l, 0, text + "\t", font, -1, out el, out ec);
                ChangeParas(new[] { l }, p => { p.BltId = 0; p.Flags &= ~8; });
                for (int k = l + 1; k < lines.Count && lines[k].Para == para && !IsParaStart(k); k++) lines[k].Para = lines[l].Para;
            }
            if (repaint) Invalidate();
            return true;
        }
    }
}
