// Stand-in for the editor control Tern (CalvoTia.TE), an outside editor engine that cannot be had.
// Pictures and embedded controls (font ids with style 128), image maps, and frames (drawing
// objects), kept in memory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CalvoTia.TE
{
    public partial class Tern
    {
        FontRec PictOf(int pict)
        {
            FontRec fr = FontOf(pict);
            return fr != null && fr.IsPict ? fr : null;
        }

        bool OnPict(int pict, Action<FontRec> set)
        {
            FontRec fr = PictOf(pict);
            if (fr != null) set(fr);
            return fr != null;
        }

        public int TerInsertPictureFile(string file, bool embed, int align, bool insert)
        {
            Image img;
            try
            {
                using (Image src = Image.FromFile(file)) img = new Bitmap(src);   // copy: the file stays free
            }
            catch (Exception) { nextPictFont = -1; return 0; }   // a failed load replaces nothing
            var fr = new FontRec
            {
                Style = 128, Image = img, SourceFile = file, Align = align,
                PictWidth = img.Width, PictHeight = img.Height, Typeface = fonts[0].Typeface, PointSize = fonts[0].PointSize
            };
            int id = AddPictFont(fr);
            if (insert) TerInsertObjectId(id, true);
            return id;
        }

        public bool TerInsertObjectId(int pict, bool repaint)
        {
            if (PictOf(pict) == null || readOnly) return false;
            int l, c;
            InsertText(curLine, curCol, PictChar.ToString(), pict, -1, out l, out c);
            curLine = l; curCol = c; effFont = -1;
            ClampCaret();
            if (repaint) Invalidate();
            return true;
        }

        /// <summary>Works for any font id: style bits, picture rectangle (client pixels where it was
        /// last painted), alignment and the font's AuxId.</summary>
        public bool TerGetPictInfo(int pict, out int style, out Rectangle rect, out int align, out int aux)
        {
            FontRec fr = FontOf(pict);
            style = fr != null ? fr.Style : 0;
            align = fr != null ? fr.Align : 0;
            aux = fr != null ? fr.AuxId : 0;
            rect = Rectangle.Empty;
            if (fr != null && fr.IsPict)
                rect = new Rectangle(fr.PaintRect.X, fr.PaintRect.Y, fr.PictWidth, fr.PictHeight);
            return fr != null;
        }

        public bool TerSetPictInfo(int pict, int style, int align, int aux)
        {
            return OnPict(pict, fr => { fr.Style = style | 128; fr.Align = align; fr.AuxId = aux; });
        }

        /// <summary>Display size in screen pixels; -1 keeps a side.</summary>
        public bool TerSetPictSize(int pict, int width, int height)
        {
            FontRec fr = PictOf(pict);
            if (fr == null) return false;
            if (width >= 0) fr.PictWidth = width;
            if (height >= 0) fr.PictHeight = height;
            if (fr.Ctl != null) fr.Ctl.Size = new Size(fr.PictWidth, fr.PictHeight);
            Invalidate();
            return true;
        }

        public bool TerSetPictPctWidth(int pict, int pct)
        {
            return OnPict(pict, fr => fr.PctWidth = pct);
        }

        public bool TerSetPictFrame(int pict, int frame, bool repaint)
        {
            return OnPict(pict, fr => fr.Frame = frame);
        }

        public int TerGetPictFrame(int pict)
        {
            FontRec fr = PictOf(pict);
            return fr != null ? fr.Frame : 0;
        }

        /// <summary>The next picture or control inserted takes over font id 'pict' (replacement).</summary>
        public bool TerSetFontId(int pict)
        {
            if (PictOf(pict) == null) return false;
            nextPictFont = pict;
            return true;
        }

        public bool TerPictLinkName(int pict, bool get, ref string name)
        {
            FontRec fr = PictOf(pict);
            if (fr == null) return false;
            if (get) name = fr.LinkName ?? "";
            else fr.LinkName = name ?? "";
            return true;
        }

        public bool TerPictAltInfo(int pict, bool get, ref string alt)
        {
            FontRec fr = PictOf(pict);
            if (fr == null) return false;
            if (get) alt = fr.AltText;
            else fr.AltText = alt;
            return true;
        }

        public bool TerSavePict(int pict, string file, ImageFormat fmt)
        {
            FontRec fr = PictOf(pict);
            if (fr == null || fr.Image == null) return false;
            try { fr.Image.Save(file, fmt); }
            catch (Exception) { return false; }
            return true;
        }

        public bool TerSavePict2(int pict, string file, ImageFormat fmt, bool x)
        {
            return TerSavePict(pict, file, fmt);
        }

        public int TerGetBkPictId() { return PictOf(bkPictId) != null ? bkPictId : 0; }

        public bool TerSetBkPictId(int pict, int type, bool repaint)
        {
            if (pict != 0 && PictOf(pict) == null) return false;
            bkPictId = pict;
            if (repaint) Invalidate();
            return true;
        }

        public int TerGetPictMapId(int pict)
        {
            FontRec fr = PictOf(pict);
            return fr != null ? fr.MapId : 0;
        }

        public bool TerSetPictMapId(int pict, int MapId)
        {
            return OnPict(pict, fr => fr.MapId = MapId);
        }

        // ---- controls ----

        public int TerInsertControl(Control ctl, string name, int type, int id, bool repaint)
        {
            if (ctl == null) return 0;
            var fr = new FontRec
            {
                Style = 128, Ctl = ctl, CtlName = name ?? "", CtlType = type, CtlId = id,
                PictWidth = ctl.Width, PictHeight = ctl.Height, Typeface = fonts[0].Typeface, PointSize = fonts[0].PointSize
            };
            int pict = AddPictFont(fr);
            ctl.Visible = false;          // shown where the paint places it
            if (!Controls.Contains(ctl)) Controls.Add(ctl);
            if (repaint) Invalidate();
            return pict;
        }

        public int TerGetControlId(int font)
        {
            FontRec fr = PictOf(font);
            return fr != null && fr.Ctl != null ? fr.CtlId : -1;
        }

        public Control TerXlateControl(int font)
        {
            FontRec fr = PictOf(font);
            return fr != null ? fr.Ctl : null;
        }

        // ---- image maps ----

        internal class AreaRec { internal string Alt = "", Href = "", Target = ""; internal int X1, Y1, X2, Y2; }
        internal class MapRec { internal string Name = ""; internal List<AreaRec> Areas = new List<AreaRec>(); internal int LastHit = -1; }
        internal List<MapRec> maps = new List<MapRec> { null };

        MapRec MapOf(int id) { return id > 0 && id < maps.Count ? maps[id] : null; }

        public int TerCreateImageMap(string name)
        {
            maps.Add(new MapRec { Name = name ?? "" });
            return maps.Count - 1;
        }

        public int TerImageMapNameToId(string name)
        {
            for (int i = maps.Count - 1; i > 0; i--)
                if (string.Equals(maps[i].Name, name, StringComparison.OrdinalIgnoreCase)) return i;
            return 0;
        }

        /// <summary>Adds an area of a map: alt text, href, target and rectangle x1,y1,x2,y2.</summary>
        public bool TerAddImageMapRect(int MapId, string alt, string href, string target, int x1, int y1, int x2, int y2)
        {
            MapRec m = MapOf(MapId);
            if (m == null) return false;
            m.Areas.Add(new AreaRec { Alt = alt ?? "", Href = href ?? "", Target = target ?? "", X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 });
            return true;
        }

        public bool TerGetImageMapInfo(int MapId, out string name, out int count)
        {
            MapRec m = MapOf(MapId);
            name = m != null ? m.Name : "";
            count = m != null ? m.Areas.Count : 0;
            return m != null;
        }

        AreaRec AreaOf(int MapId, int idx)
        {
            MapRec m = MapOf(MapId);
            if (m == null) return null;
            if (idx < 0) idx = m.LastHit;
            return idx >= 0 && idx < m.Areas.Count ? m.Areas[idx] : null;
        }

        public bool TerGetImageMapRectInfo(int MapId, int idx, out string alt, out string href, out string target, out int x1, out int y1, out int x2, out int y2)
        {
            AreaRec a = AreaOf(MapId, idx) ?? new AreaRec();
            alt = a.Alt; href = a.Href; target = a.Target;
            x1 = a.X1; y1 = a.Y1; x2 = a.X2; y2 = a.Y2;
            return AreaOf(MapId, idx) != null;
        }

        public bool TerSetMapRectInfo(int MapId, int idx, string name, string href, string target)
        {
            AreaRec a = AreaOf(MapId, idx);
            if (a == null) return false;
            a.Alt = name ?? ""; a.Href = href ?? ""; a.Target = target ?? "";
            modified = true;
            return true;
        }

        /// <summary>Remembers which area of a picture's map was clicked.</summary>
        void HitMapArea(FontRec fr, int x, int y)
        {
            MapRec m = MapOf(fr.MapId);
            if (m == null) return;
            x -= fr.PaintRect.X;
            y -= fr.PaintRect.Y;
            m.LastHit = -1;
            for (int i = 0; i < m.Areas.Count; i++)
            {
                AreaRec a = m.Areas[i];
                if (x >= Math.Min(a.X1, a.X2) && x <= Math.Max(a.X1, a.X2) && y >= Math.Min(a.Y1, a.Y2) && y <= Math.Max(a.Y1, a.Y2))
                {
                    m.LastHit = i;
                    break;
                }
            }
        }

        // ---- frames (drawing objects holding text) ----

        internal class FrameRec
        {
            internal int Type, X, Y, W, H, BorderWidth, Flags, VertBase = 9999;
            internal Color LineColor = Color.Black, FillColor = Color.White;
            internal bool Fill;
        }

        internal List<FrameRec> frames = new List<FrameRec> { null };
        FrameRec nextFrame;        // dimensions set by TerSetNewFrameDim for the next object

        FrameRec FrameOf(int id) { return id > 0 && id < frames.Count ? frames[id] : null; }

        /// <summary>3 = vertical base (0 page for absolute, 2 paragraph for relative), 8 = y.</summary>
        public int TerGetFrameParam(int fid, int type)
        {
            FrameRec f = FrameOf(fid);
            if (f == null) return 9999;
            if (type == 3) return f.VertBase;
            if (type == 8) return f.Y;
            return 9999;
        }

        public bool TerGetFrameSize(int fid, out int x, out int y, out int width, out int height)
        {
            FrameRec f = FrameOf(fid) ?? new FrameRec();
            x = f.X; y = f.Y; width = f.W; height = f.H;
            return FrameOf(fid) != null;
        }

        /// <summary>Flags 1024 = the object has a border.</summary>
        public bool TerGetDrawObjectInfo(int fid, out int a, out int b, out int BorderWidth, out Color LineColor, out Color FillColor, out int flags)
        {
            FrameRec f = FrameOf(fid) ?? new FrameRec();
            a = f.Type; b = f.Fill ? 1 : 0; BorderWidth = f.BorderWidth;
            LineColor = f.LineColor; FillColor = f.FillColor; flags = f.Flags;
            return FrameOf(fid) != null;
        }

        public bool TerSetNewFrameDim(int x, int y, int w, int h, bool absolute)
        {
            nextFrame = new FrameRec { X = x, Y = y, W = w, H = h, VertBase = absolute ? 0 : 2 };
            return true;
        }

        public int TerInsertDrawObject2(int type, int x, int y, int w, int h, bool repaint)
        {
            FrameRec f = nextFrame ?? new FrameRec { X = x, Y = y, W = w, H = h };
            nextFrame = null;
            f.Type = type;
            frames.Add(f);
            return frames.Count - 1;
        }

        public bool TerSetObjectAttrib(int fid, int type, int width, Color LineColor, bool fill, Color FillColor)
        {
            FrameRec f = FrameOf(fid);
            if (f == null) return false;
            f.BorderWidth = width;
            f.LineColor = LineColor;
            f.Fill = fill;
            f.FillColor = FillColor;
            if (width > 0) f.Flags |= 1024; else f.Flags &= ~1024;
            return true;
        }
    }
}
