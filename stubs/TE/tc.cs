// Stand-in for the editor control Tern (CalvoTia.TE), an outside editor engine that cannot be had.
// This file holds the constants class tc, its structs and the hyperlink event delegate.
// The document itself is kept in memory by class Tern (Tern*.cs).
using System.Drawing;

namespace CalvoTia.TE
{
    /// <summary>Hyperlink click: raised by Tern with the clicked link's field code.</summary>
    public delegate void HypertextEvent(object sender, ref tc.StrHyperlink link);

    public static class tc
    {
        // Colours
        public static readonly Color CLR_WHITE = Color.White;
        public static readonly Color CLR_BLACK = Color.Black;
        public static readonly Color CLR_AUTO = Color.FromArgb(255, 1, 1, 1);          // 'automatic' marker
        public static readonly Color CLR_WHITE_FORCE = Color.FromArgb(255, 255, 255, 254); // explicit white

        // Character style bits
        public const int TF_UNDERLINE = 1;
        public const int TF_BOLD = 2;
        public const int TF_ITALIC = 4;
        public const int TF_STRIKEOUT = 8;
        public const int TF_SUPERSCRIPT = 16;
        public const int TF_SUBSCRIPT = 32;
        public const int TF_PICT_NOT_PRINTABLE_TOO = 0x400000;

        // Paragraph flag bits (ParaFlags of a paragraph id)
        public const int PARA_CENTER = 1;
        public const int PARA_RIGHT = 2;
        public const int PARA_LEFT = 1024;
        public const int PARA_JUSTIFY = 2048;
        public const int PFLAG_BORDER_TOP = 16;        // line flag 512 on the paragraph's first line
        public const int PFLAG_BORDER_BOTTOM = 32;     // line flag 1024 on its last line
        public const int PFLAG_BORDER_LEFT = 64;
        public const int PFLAG_BORDER_RIGHT = 128;
        public const int TCF_SPACE_BEFORE = 0x100000;  // HTML automatic spacing before/after
        public const int TCF_SPACE_AFTER = 0x200000;
        public const int PFLAG_NO_SPELL_CHK = 0x100;   // bit of the pflags word

        // Cell flag bits (TerCreateCellId / TerGetCellInfo)
        public const int TCF_CELL_BOLD_NO_ALIGN = 128; // header cell (th)
        public const int TCF_CELL_JUS_CENTER = 0x40000;
        public const int TCF_CELL_JUS_AUTO = 0x80000;
        public const int TCF_CELL_ETCHED = 0x100000;
        public const int TCF_LPAD_ALL = 0x400000;

        // Row flags, cell parameter types, document info, object types, text flow
        public const int SRF_RTL_TABLE = 65536;
        public const int TXP_HTML_CELL_PICT_ID = 1;
        public const int TXP_HTML_CELL_TBLPICT_ID = 2;
        public const int TWI_PAGE_BASE = 1;
        public const int TYP_HR_PAGE = 2;             // tiled page background picture
        public const int IMAGE_WIN = 5;               // drawing object holding text (frame)
        public const int FLOW_RIGHT = 2;              // right-to-left text flow

        /// <summary>Snapshot of the editor state (GetTerFields / GetTerFieldsAlt).</summary>
        public struct StrTerField
        {
            public int TotalLines;
            public int TotalFonts;
            public int CurLine;
            public int CurCol;
            public int LineLen;
            public string text;
            public int[] font;
            public int pfmt;
            public bool modified;
            public int HilightType;
            public int HilightBegRow;
            public int HilightBegCol;
            public int HilightEndRow;
            public int HilightEndCol;
            public int ParaLeftIndent;
            public int ParaRightIndent;
            public int ParaFirstIndent;
            public int ParaFlags;
            public int ParaSpaceBefore;
            public int ParaSpaceAfter;
            public int ParaSpaceBetween;
            public int ParaCellId;
            public int ParaAuxId;
            public Rectangle TerWinRect;
            public int MouseX;
            public int MouseY;
            public Color LinkColor;
            public int LinkStyle;
            public bool ShowHiddenText;
            public bool ShowParaMark;
        }

        /// <summary>Hyperlink event data: the clicked link's field code.</summary>
        public struct StrHyperlink
        {
            public string code;
        }
    }
}
