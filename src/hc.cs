/*
 * Holds the shared constants, bit masks, command ids, static tables and small helpers used by the
 * HTML reading, writing and editing code. It also holds the plain data classes that carry parser
 * state (ClsHtml, ClsHtmlGroup, ClsHtmlTable), writer state (ClsHtmlOut, ClsHtmlTableOut), forms,
 * fields, frames, captions and styles. An hc instance is bound to one Htn through its constructor.
 * SetRef must run afterwards to copy that Htn's component references before any helper that uses
 * them, such as TraceStack, which prints through misc. The unit conversions read the bound Htn's
 * screen resolution, while the static fields (window list, flag words, charset, special-word and
 * cache tables) are shared by every instance. The ReAlloc, CopyArray and AppendArray helpers build
 * and return new arrays, so callers must keep the returned reference.
 */
using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Drawing;
using global::System.Data;
using global::System.Diagnostics;
using global::System.Windows.Forms;
using global::System.IO;
using global::System.Text;
using global::System.Runtime.InteropServices;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	/// <summary>
	/// Public constants can be read without an instance; the instance members need a bound Htn.
	/// Each instance serves the one Htn passed to its constructor.
	/// </summary>
	public class hc
	{
/// <summary>
/// FONT_TEXT through FONT_TT are indexes 0 to 19 into FontDesc, and FONT_TOTAL (20) is the count
/// used to size that array.
/// </summary>
public const int FONT_TEXT = 0; 
public const int FONT_H1 = 1; 
public const int FONT_H2 = 2; 
public const int FONT_H3 = 3; 
public const int FONT_H4 = 4; 
public const int FONT_H5 = 5; 
public const int FONT_H6 = 6; 
public const int FONT_H7 = 7; 
public const int FONT_ADDRESS = 8; 
public const int FONT_QUOTE = 9; 
public const int FONT_MENU = 10; 
public const int FONT_DIR = 11; 
public const int FONT_PRE = 12; 
public const int FONT_EXAMPLE = 13; 
public const int FONT_VAR = 14; 
public const int FONT_KBD = 15; 
public const int FONT_SAMP = 16; 
public const int FONT_TR = 17; 
public const int FONT_HV = 18; 
public const int FONT_TT = 19; 
public const int FONT_TOTAL = 20; 
/// <summary>
/// Selectors for where HTML is read from or written to; they are exclusive codes, not bits.
/// </summary>
public const int HTML_FILE = 0;
public const int HTML_BUF = 1;
public const int HTML_FILE_DLG = 2;
/// <summary>
/// CITE and EMPHASIZE share the value 4, so a style value alone cannot tell them apart; STRONG is
/// 2.
/// </summary>
public const int STRONG = 2;
public const int EMPHASIZE = 4;
public const int CITE = 4;
/// <summary>
/// Picture type codes run 0 to 7 and are compared as whole values, not combined as bits.
/// </summary>
public const int PICT_UNKNOWN = 0; 
public const int PICT_BMP = 1; 
public const int PICT_GIF = 2; 
public const int PICT_WMF = 3; 
public const int PICT_TIFF = 4; 
public const int PICT_JPG = 5; 
public const int PICT_PNG = 6; 
public const int PICT_NONE = 7; 
public const int METHOD_GET = 0;
public const int METHOD_POST = 1;
public const int FTYPE_TEXT = 0;
public const int FTYPE_RADIO = 1;
public const int FTYPE_SUBMIT = 2;
public const int FTYPE_RESET = 3;
public const int FTYPE_TEXTAREA = 4;
public const int FTYPE_CHECKBOX = 5;
public const int FTYPE_HIDDEN = 6;
public const int FTYPE_PASSWORD = 7;
public const int FTYPE_IMAGE = 8;
public const int FTYPE_SELECT = 9;
/// <summary>
/// The list-type codes 0 to 5 are plain values, and PARA_BLOCKQUOTE to PARA_PRE are also sequential
/// codes (0x03 equals 0x01 | 0x02), so they cannot be OR'd together. PARA_FORM, PARA_BEGIN_LI and
/// PARA_DT are single high bits, so they can be combined with one of the low codes and masked back
/// out.
/// </summary>
public const int PARA_LIST_NONE = 0;
public const int PARA_LIST_OL = 1;
public const int PARA_LIST_UL = 2;
public const int PARA_LIST_MENU = 3;
public const int PARA_LIST_DIR = 4;
public const int PARA_LIST_DL = 5;
public const int PARA_BLOCKQUOTE = 0x01;
public const int PARA_ADDRESS = 0x02;
public const int PARA_HR = 0x03;
public const int PARA_PRE = 0x04;
public const int PARA_FORM = 0x1000;
public const int PARA_BEGIN_LI = 0x2000;
public const int PARA_DT = 0x4000;
/// <summary>
/// These are static fields rather than constants because Color is not a compile-time constant type.
/// </summary>
public static Color CLR_WHITE = Color.White;
public static Color CLR_BLACK = Color.Black;
/// <summary>
/// CLR_AUTO has components 1,1,1, so it compares unequal to CLR_BLACK and can be told apart from a
/// real black even though both look black on screen.
/// </summary>
public static Color CLR_AUTO = Color.FromArgb(0xFF, 0x01, 0x01, 0x01);
internal  const int NOT_AVAIL = 99999;
/// <summary>
/// Pairs a display string with one payload. Only the field matching the constructor overload used
/// is set, and the other payload fields keep their defaults (0 or null). ToString returns item, so
/// WinForms list controls show that text.
/// </summary>
internal class ClsBox
{
	internal string item;
    internal int value;
    internal string TextValue;
    internal object ObjectValue;
    public ClsBox(string ArgItem , int ArgValue)
    {
        item = ArgItem;
        value = ArgValue;
    }
    public ClsBox(string ArgItem , string ArgValue)
    {
        item = ArgItem;
        TextValue = ArgValue;
    }
    public ClsBox(string ArgItem , object ArgValue)
    {
        item = ArgItem;
        ObjectValue = ArgValue;
    }
    public override string ToString()   
    {
        return item;
    }
}
/// <summary>
/// U+00AD is the Unicode soft hyphen, which marks an optional hyphenation point rather than a
/// visible character.
/// </summary>
public const char HTML_HYPH_CHAR = (char)0xAD; 
public const int TERM_DT = 1;
public const int TERM_DD = 2;
/// <summary>
/// RFLAG_NO_HDR is a single bit (1), so it can be combined with further option bits in one int.
/// </summary>
public const int RFLAG_NO_HDR = 1;
 //Un-Initialize flag
internal static bool GlbInitDone = false;
internal static IntPtr hHtsInst  = (IntPtr)0;
/// <summary>
/// HFLAG_* values are distinct single bits from 0x1 up to 0x40000000 and fit in one int,
/// HtsGlbFlags. Test them with (HtsGlbFlags &amp; flag) != 0 and clear them with ResetUintFlag.
/// </summary>
public const int HFLAG_OUTPUT_DEF_FONT		  = 0x00000001;
public const int HFLAG_NO_TAG_FONT			  = 0x00000002; 
public const int HFLAG_NO_PICT_PATH		  = 0x00000004; 
public const int HFLAG_NO_DIV				  = 0x00000008; 
public const int HFLAG_SAVE_CELL_WIDTH		  = 0x00000010; 
public const int HFLAG_NO_FORM_SHADING		  = 0x00000020; 
public const int HFLAG_NO_TOGGLE_MSG		  = 0x00000040; 
public const int HFLAG_FIXED_VSCROLL		  = 0x00000080; 
public const int HFLAG_PRESERVE_SPACES		  = 0x00000100; 
public const int HFLAG_SAVE_PICT_AS_WMF	  = 0x00000200; 
public const int HFLAG_NO_SCRIPT			  = 0x00000400; 
public const int HFLAG_ROUND_BULLET		  = 0x00000800; 
public const int HFLAG_NO_SPAN_TAG			  = 0x00001000; 
public const int HFLAG_WRITE_LINK_STYLE	  = 0x00002000; 
public const int HFLAG_NO_INTERNET			  = 0x00004000; 
public const int HFLAG_NO_HEAD				  = 0x00008000; 
public const int HFLAG_NO_BODY				  = 0x00010000; 
public const int HFLAG_NO_FONT				  = 0x00020000; 
public const int HFLAG_NO_STYLE			  = 0x00040000; 
public const int HFLAG_NO_LIST_MARGIN		  = 0x00080000; 
public const int HFLAG_OUTPUT_DEF_FONTSIZE   = 0x00100000; 
public const int HFLAG_OUTPUT_DEF_FONTCOLOR  = 0x00200000; 
public const int HFLAG_NO_XLATE_LINK		  = 0x00400000; 
public const int HFLAG_NO_HTML				  = 0x00800000; 
public const int HFLAG_WELL_FORMED			  = 0x01000000; 
public const int HFLAG_XML					  = 0x02000000; // XML file
public const int HFLAG_NO_CSS				  = 0x04000000; // do not output style sheet
public const int HFLAG_SAVE_CELL_WIDTH_PCT	  = 0x08000000; 
public const int HFLAG_SET_CELL_SPACE		  = 0x10000000; 
public const int HFLAG_COPY_CELL_PCT		  = 0x20000000; 
public const int HFLAG_WRITE_NUM_CHAR_CODE	  = 0x40000000; // use &#8211; instead of &ndash;
/// <summary>
/// HFLAG2_* values restart at low bits and reuse values already taken by HFLAG_* (for example
/// 0x00000001), so they must be tested against HtsGlbFlags2, never HtsGlbFlags.
/// </summary>
public const int HFLAG2_DOCTYPE			  = 0x00000001; // add doctype at start of file
public const int HFLAG2_OLD_HLINK			  = 0x00000020; 
public const int HFLAG2_FLASH_SUPPORT		  = 0x00000040; 
public const int HFLAG2_XLATE_SINGLE_QUOTE	  = 0x00000100; 
public const int HFLAG2_KEEP_ROW_TOGETHER	  = 0x00000200; 
public const int HFLAG2_EXPAND_TEXTBOX		  = 0x00000400; 
public const int HFLAG2_SAVE_PICT_AS_BMP	  = 0x00000800; 
public const int HMETA_HTTP_EQUIV = 1;
public const int HMETA_NAME = 2;
/// <summary>
/// Type codes for ClsTag.type; they are exclusive values from 0 to 5.
/// </summary>
public const int TAG_EMPTY = 0;
public const int TAG_CELL_QFN = 1;
public const int TAG_PICT_SIZE = 2;
public const int TAG_META = 3;
public const int TAG_PICT_USEMAP = 4;
public const int TAG_USER = 5;
/// <summary>
/// Menu and editor command ids are numbered from HTM_FIRST_COMMAND to HTM_LAST_COMMAND.
/// HTM_FIRST_EDIT_COMMAND splits the view and file commands (12096 to 12111) from the editing
/// commands (12112 to 12179). No command uses 12120, yet a range test between the bounds still
/// accepts that value.
/// </summary>
public const int HTM_FIRST_COMMAND = 12096;
public const int HTM_CLOSE = 12096;
public const int HTM_PRINT_OPTIONS = 12097;
public const int HTM_PRINT_PREVIEW = 12098;
public const int HTM_COPY = 12099;
public const int HTM_SAVE = 12100;
public const int HTM_SAVE_AS = 12101;
public const int HTM_NEW = 12102;
public const int HTM_OPEN = 12103;
public const int HTM_EDITOR = 12104;
public const int HTM_VIEWER = 12105;
public const int HTM_SHOW_HIDDEN = 12106;
public const int HTM_SHOW_PARA_MARK = 12107;
public const int HTM_FONTS = 12108;
public const int HTM_LINK = 12109;
public const int HTM_PRINT = 12110;
public const int HTM_REFORMAT = 12111;
public const int HTM_FIRST_EDIT_COMMAND = 12112;
public const int HTM_HDR1 = 12112;
public const int HTM_HDR2 = 12113;
public const int HTM_HDR3 = 12114;
public const int HTM_HDR4 = 12115;
public const int HTM_HDR5 = 12116;
public const int HTM_HDR6 = 12117;
public const int HTM_HDR7 = 12118;
public const int HTM_BLOCKQUOTE = 12119;
public const int HTM_PRE = 12121;
public const int HTM_TT = 12122;
public const int HTM_ADDRESS = 12123;
public const int HTM_PARA_NORMAL = 12124;
public const int HTM_LEFT = 12125;
public const int HTM_RIGHT = 12126;
public const int HTM_CENTER = 12127;
public const int HTM_JUSTIFY = 12128;
public const int HTM_BOLD = 12129;
public const int HTM_ITALIC = 12130;
public const int HTM_ULINE = 12131;
public const int HTM_SUPSCR = 12132;
public const int HTM_SUBSCR = 12133;
public const int HTM_STRIKE = 12134;
public const int HTM_CHAR_NORMAL = 12135;
public const int HTM_LIST_OL = 12136;
public const int HTM_LIST_UL = 12137;
public const int HTM_LIST_LVL1 = 12138;
public const int HTM_LIST_LVL2 = 12139;
public const int HTM_LIST_LVL3 = 12140;
public const int HTM_LIST_LVL4 = 12141;
public const int HTM_LIST_LVL5 = 12142;
public const int HTM_LIST_LVL6 = 12143;
public const int HTM_LIST_LVL7 = 12144;
public const int HTM_NEW_LIST_ITEM = 12145;
public const int HTM_LIST_DT = 12146;
public const int HTM_LIST_DD = 12147;
public const int HTM_EXAMPLE = 12148;
public const int HTM_KBD = 12149;
public const int HTM_SAMP = 12150;
public const int HTM_VAR = 12151;
public const int HTM_CHAR_TYPE_NORMAL = 12152;
public const int HTM_INSERT_RULE = 12153;
public const int HTM_EDIT_RULE = 12154;
public const int HTM_INSERT_PICT = 12155;
public const int HTM_INSERT_LINK = 12156;
public const int HTM_EDIT_FORM_ID = 12157;
public const int HTM_PARA_FORM = 12158;
public const int HTM_SET_FORM_ID = 12159;
public const int HTM_INSERT_TEXT_FIELD = 12160;
public const int HTM_INSERT_BUTTON_FIELD = 12161;
public const int HTM_INSERT_IMAGE_FIELD = 12162;
public const int HTM_INSERT_SELECT_FIELD = 12163;
public const int HTM_ADD_SELECT_ITEM = 12164;
public const int HTM_DEL_SELECT_ITEM = 12165;
public const int HTM_TBL_CREATE = 12166;
public const int HTM_TBL_INSERT_ROW = 12167;
public const int HTM_TBL_APPEND_ROW = 12168;
public const int HTM_TBL_DELETE_ROW = 12169;
public const int HTM_TBL_INSERT_COL = 12170;
public const int HTM_TBL_APPEND_COL = 12171;
public const int HTM_TBL_DELETE_COL = 12172;
public const int HTM_CUT = 12173;
public const int HTM_FONT_COLOR = 12174;
public const int HTM_FONT_SIZE = 12175;
public const int HTM_EDIT_LINK = 12176;
public const int HTM_TBL_CELL_WIDTH_FLAG = 12177;
public const int HTM_PARA_SPACE = 12178;
public const int HTM_TBL_CELL_COLOR = 12179;
public const int HTM_LAST_COMMAND = 12179;
//max HTML groups...
internal  const int MAX_HTML_GROUPS = 100;
//maximum number of combinations of huffman codes (e.g 101, 011 is 2 codes)
internal  const int MAX_HUFF_CODES	= 104;
/// <summary>
/// The smaller count of unique codes sits beside MAX_HUFF_CODES, which counts code combinations.
/// </summary>
internal  const int MAX_HUFF_UNIQUE_CODES = 91;
/// <summary>
/// Fixed capacities for forms and fields; arrays sized from these have no slot past the limit.
/// </summary>
internal  const int MAX_FIELDS_PER_FORM = 100;
internal  const int MAX_FORMS       = 100;
internal  const int MAX_FIELDS      = 200;
internal  const int MAX_LIST_ITEMS  = 50;
internal  const int MAX_OPEN_WINS   = 200; 
internal  const int MAX_COLS        = 300; 
internal  const int MAX_FONT_SIZE   = 7;    // max possible <FONT SIZE="xx"> 
internal  const int MAX_ANIM_GIFS   = 100;  // max number of animated GIF frames
internal static int HtsGlbFlags = 0;
internal static int HtsGlbFlags2 = 0;
/// <summary>
/// Has a fixed 200 slots (MAX_OPEN_WINS), with TotalOpenWins counting the used ones. The array is
/// static, so every instance sees the same list.
/// </summary>
internal static Htn[] OpenHtn = new Htn[MAX_OPEN_WINS]; // list of HTML windows for pass through msgs
/// <summary>
/// MAX_TABLE_LEVELS (19) sizes the table arrays in both ClsHtml and ClsHtmlOut, so table nesting
/// deeper than 19 has no slot in either.
/// </summary>
internal  const int MAX_TABLE_LEVELS = 19;
internal  const int MAX_OUT_TABLE_LEVELS = 20;
internal  const int MAX_LIST_LEVELS = 7;
internal static Color DefBkColor = tc.CLR_AUTO;
internal static int TotalOpenWins = 0;
internal static string DownloadDir = "";
/// <summary>
/// Has one slot per possible FONT SIZE value (MAX_FONT_SIZE = 7).
/// </summary>
internal static int[] FontSize = new int[MAX_FONT_SIZE];
/// <summary>
/// Indexed by the FONT_* constants, so it has FONT_TOTAL (20) entries.
/// </summary>
internal static string[] FontDesc = new string[FONT_TOTAL];
/// <summary>
/// Ids from 3274 to 3286, one per HTS_* name, in consecutive order.
/// </summary>
public const int HTS_TITLE	  = 3274;
public const int HTS_LINK	  = 3275;
public const int HTS_PICTURE  = 3276;
public const int HTS_FORM     = 3277;
public const int HTS_PICT_ID  = 3278;
public const int HTS_BASE     = 3279;
public const int HTS_LINK_URL = 3280;
public const int HTS_LINK_INFO= 3281;
public const int HTS_BK_PICT  = 3282;
public const int HTS_INT_LINK = 3283;
public const int HTS_FRAME_FILE=3284;
public const int HTS_FRAME_NAME=3285;
public const int HTS_SAVE_PICTURE=3286;
internal static string LinkPath;

//**********************************************
internal static bool eval = true;
internal static bool expired = false;
internal static int EvalDaysRemaining = 15;
internal static int EvalDaysUsed = 0;
internal static string LicenseKey = "XXXXX-XXXXX-XXXXX";
internal static int EvalCounter = 0;
/// <summary>
/// Sizes the static cache array; TotalCache counts how many of its entries are filled.
/// </summary>
internal  const int MAX_CACHE = 1000;
/// <summary>
/// HtmlCharSet and WinCharSet are parallel arrays that share an index, and TotalCharSets counts the
/// filled pairs. MAX_CHARSETS is declared a few lines below, which is allowed because const values
/// are resolved at compile time, not in field order.
/// </summary>
internal static string[] HtmlCharSet = new string[MAX_CHARSETS]; 
internal static int[] WinCharSet = new int[MAX_CHARSETS];
internal  const int MAX_CHARSETS = 20; 
internal  const int MAX_SPC_WORDS = 300; // special words list; e.g. &nbsp; or &#156;
internal  const int MAX_ELE_NAME_LEN = 30; 
internal static int TotalCharSets; 
/// <summary>
/// SpcWord and SpcVal are parallel arrays: entry i of SpcWord pairs with entry i of SpcVal.
/// TotalSpcWords counts the filled pairs, up to MAX_SPC_WORDS.
/// </summary>
internal static string[] SpcWord = new string[MAX_SPC_WORDS];
internal static int[] SpcVal = new int[MAX_SPC_WORDS];
internal static int TotalSpcWords = 0;
/// <summary>
/// StrCache is a struct, so all 1000 entries exist at once with null strings. TotalCache, not a
/// null test, marks which ones are filled.
/// </summary>
internal static StrCache[] cache  = new StrCache[MAX_CACHE];
internal static int TotalCache = 0;
/// <summary>
/// The last element is a terminator rather than a property name, so the name count is Length minus
/// one. The same layout is used in DocProps and NavigatorProps.
/// </summary>
internal static string[] WindowProps = 
{
	"closed",
	"defaultStatus",
	"document",
	"frames",
	"history",
	"length",
	"location",
	"name",
	"offscreenBuffering",
	"opener",
	"parent",
	"self",
	"status",
	"top",
	"window",
	"ssFrameNames",
	""
};
internal static string[] DocProps = 
{
	"alinkColor",
	"anchor",
	"anchors",
	"applet",
	"applets",
	"area",
	"bgColor",
	"cookie",
	"domain",
	"embeds",
	"fgColor",
	"form",
	"forms",
	"image",
	"images",
	"lastModified",
	"link",
	"links",
	"linkColor",
	"plugin",
	"plugins",
	"referrer",
	"title",
	"URL",
	"vlinkColor",
	"ssFormNames",
	"ssFormCount",
	""
};
internal static string[] NavigatorProps = 
{
	"appCodeName",
	"AppMinorVersion",
	"appName",
	"appVersion",
	"browserLanguage",
	"ConnectionSpeed",
	"cookieEnabled",
	"cpuClass",
	"onLine",
	"Language",
	"mimeTypes",
	"platform",
	"plugins",
	"systemLanguage",
	"userAgent",
	"userLanguage",
	"userProfile",
	""
};
//****************************************



internal hc(Htn Htn)
{
    // Only e is set here. The component references below stay null until SetRef copies them from
    // this Htn.
    e = Htn;
}
/****************************************/
internal  const int MAX_INIT_TAGS = 50;
/// <summary>
/// HTML_END_FILE and HTML_SYNTAX_ERROR are exclusive status codes; HTML_END_FILE shares the value 1
/// with other code sets in this class, such as HTML_BEGIN.
/// </summary>
internal  const int HTML_END_FILE	= 1;
internal  const int HTML_SYNTAX_ERROR = 2;
internal  const int UCHAR	= 1;
internal  const int FONT_BASE = 100;
internal  const int DEF_BORDER_WIDTH = 15;
internal  const double PI = 3.1415926535;
/// <summary>
/// These LIST_* values are the same numbers as PARA_LIST_OL to PARA_LIST_DL, so a value from either
/// set maps to the other without translation.
/// </summary>
internal  const int LIST_OL = 1;
internal  const int LIST_UL = 2;
internal  const int LIST_MENU = 3;
internal  const int LIST_DIR = 4;
internal  const int LIST_DL = 5;
/// <summary>
/// The prefix and suffix strings bracket a name inside a larger string, so text between them can be
/// located by searching for both.
/// </summary>
internal  const string NAME_PREFIX = "NAME=";
internal  const string NAME_SUFFIX = "ENDNAME";
internal  const char TAB = '\t';
internal  const char QUOTE = '"';
internal  const int FORM_SHADING = 5000;
/// <summary>
/// ELE_A, ELE_FONT and ELE_FONT_IN_A index the EleLevel arrays in ClsHtml and ClsHtmlOut, and
/// ELE_COUNT (3) is their length.
/// </summary>
internal  const int ELE_A = 0;
internal  const int ELE_FONT = 1;
internal  const int ELE_FONT_IN_A = 2;
internal  const int ELE_COUNT = 3;
/// <summary>
/// This is the Htn this instance serves. The component fields after it are shortcuts to that Htn's
/// own objects and are filled by SetRef.
/// </summary>
internal Htn e = null;
internal CalvoTia.TE.Tern tern = null;
internal COp op = null;
internal CEdit edit = null;
internal CInit init = null;
internal CMisc misc = null;
internal CScr scr = null;
internal CIn inp = null;
internal COut outp = null;
internal CMnu mnu = null;
internal CImg img = null;
/// <summary>
/// Copies each component reference from e, except op, which SetRef does not assign. It must run
/// after the Htn has created those components, or the fields receive nulls. It always returns true.
/// </summary>
internal bool SetRef()
{
	tern = e.tern;
	edit = e.edit;
	init = e.init;
	misc = e.misc;
	scr = e.scr;
	inp = e.inp;
	outp = e.outp;
	mnu = e.mnu;
	img = e.img;
	return true;
}
internal  const int JSCRIPT = 1;
/*  Image scaling convenience functions  */

internal int PointsToScrX(int x){return(MulDiv(x,e.ScrResX, 72));}
/// <summary>
/// Points are 72 per inch, and e.ScrResX and e.ScrResY are pixels per inch, so each conversion is
/// one MulDiv with rounding. For example, PointsToScrX(11) at 96 is 1056 / 72, which is 14
/// remainder 48 and rounds up to 15.
/// </summary>
internal int ScrToPointsX(int x){return(MulDiv(x,72 ,e.ScrResX));}
internal int PointsToScrY(int x){return(MulDiv(x, e.ScrResY, 72));}
internal int ScrToPointsY(int x){return(MulDiv(x, 72 ,e.ScrResY));}
/// <summary>
/// Twips are 1440 per inch, so TwipsToScrX(1440) at a resolution of 96 returns 96 pixels, and
/// ScrToTwipsX(96) returns 1440.
/// </summary>
internal int TwipsToScrX(int x){return(MulDiv(x,e.ScrResX, 1440));}
internal int ScrToTwipsX(int x){return(MulDiv(x,1440,e.ScrResX));}
internal int TwipsToScrY(int x){return(MulDiv(x, e.ScrResY, 1440));}
internal int ScrToTwipsY(int x){return(MulDiv(x, 1440, e.ScrResY));}
/// <summary>
/// There are 635 EMU per twip. The integer division truncates, so EmuToTwips(1000) is 1 and
/// TwipsToEmu(1) is 635.
/// </summary>
internal int EmuToTwips(int x){return(x / 635);}
internal int TwipsToEmu(int x){return(x * 635);}
internal float TwipsToInches(int x){return((float)(x) / (float)(1440));}
/// <summary>
/// The value is truncated to int before it is returned as a float, so InchesToTwips(1.0005) yields
/// 1440 rather than 1440.72.
/// </summary>
internal float InchesToTwips(double x){return (int)(x * 1440);}
/// <summary>
/// TwipsToCm(1440) gives 1440 × 254 / 144000 = 2.54. CmToTwips(1.0) gives 1440 × 100 / 254 ≈ 566.9,
/// truncated to 566.
/// </summary>
internal float TwipsToCm(int x){return(x * 254f / 144000f);}
internal int CmToTwips(double x){return((int)(x * 1440 * 100.0 / 254)) ;}
internal float PointsToInches(int x){return ((float)x / 72f);}
/// <summary>
/// The cast truncates, so InchesToPoints(0.5) is 36 and InchesToPoints(0.51) is 36 rather than 37.
/// </summary>
internal int InchesToPoints(float x){return((int)((float)(x) * 72f));}
internal float TwipsToPoints(int x){return ((float)x / 20.0f);}
/// <summary>
/// There are 20 twips per point. PointsToTwips(10.5) is 210, and TwipsToPoints(210) returns 10.5.
/// </summary>
internal int PointsToTwips(float x){ return ((int)((float)x * 20.0f));}
internal float MmToInches(int x){return (x / 25.4f);}
internal float InchesToMm(float x){ return ((float)x * 25.4f);}
internal float CmToInches(float x){ return ((float)x / 2.54f);}
internal float InchesToCm(float x){ return((float)x * 2.54f);}
/* Macro to reset a uint flag */
internal  static int ResetUintFlag(ref int  flags, int flag){ return flags = (int)(flags & ~flag);}
/* Macro to reset a long flag  */
internal  static int ResetLongFlag(ref int flags, int flag){ return flags = (int)(flags & ~flag);}
/* Macro to reset a short flag  */
internal static int ResetFlag( int flags, int flag){ return flags = (int)(flags & ~flag);}
/* Macro to make a WORD  */
internal UInt16 MakeWord(byte x, byte y){ return (UInt16)((x << 8) | y) ; }
/* Macro to determine if lower case char is alpha  */
internal bool IsLcChar(char x){return ((x >= 'a') && (x <= 'z')) ;}
/* Macro to determine if expression is TRUE  */
internal bool True(int x){return (bool)(x != 0) ;}
/// <summary>
/// Each True/False pair treats zero, false, null or a zero IntPtr as false. For the string
/// overload, any non-null string, even one of length zero, counts as True.
/// </summary>
internal bool False(int x){return (bool)(x == 0) ;}
internal bool True(bool x){return (bool)(x == true) ;}
internal bool False(bool x){return (bool)(x == false) ;}
internal bool True(string x){return (bool)(x != null) ;}
internal bool False(string x){return (bool)(x == null) ;}
internal bool True(ClsFrame x){return (bool)(x != null) ;}
internal bool False(ClsFrame x){return (bool)(x == null) ;}
internal bool True(Graphics x){return (bool)(x != null) ;}
internal bool False(Graphics x){return (bool)(x == null) ;}
internal bool True(Bitmap x){return (bool)(x != null) ;}
internal bool False(Bitmap x){return (bool)(x == null) ;}
internal bool True(Pen x){return (bool)(x != null) ;}
internal bool False(Pen x){return (bool)(x == null) ;}
internal bool True(Brush x){return (bool)(x != null) ;}
internal bool False(Brush x){return (bool)(x == null) ;}
internal bool True(Cursor x){return (bool)(x != null) ;}
internal bool False(Cursor x){return (bool)(x == null) ;}
internal bool True(Control x){return (bool)(x != null) ;}
internal bool False(Control x){return (bool)(x == null) ;}
internal bool True(Region x){return (bool)(x != null) ;}
internal bool False(Region x){return (bool)(x == null) ;}
internal bool True(Font x){return (bool)(x != null) ;}
internal bool False(Font x){return (bool)(x == null) ;}
internal bool True(InputLanguage x){return (bool)(x != null) ;}
internal bool False(InputLanguage x){return (bool)(x == null) ;}
internal bool True(char[] x){return (bool)(x != null) ;}
internal bool False(char[] x){return (bool)(x == null) ;}
internal bool True(byte[] x){return (bool)(x != null) ;}
internal bool False(byte[] x){return (bool)(x == null) ;}
internal bool True(int[] x){return (bool)(x != null) ;}
internal bool False(int[] x){return (bool)(x == null) ;}
internal bool True(ushort[] x){return (bool)(x != null) ;}
internal bool False(ushort[] x){return (bool)(x == null) ;}
/// <summary>
/// Compares against a zero handle, so True means a handle value has been set.
/// </summary>
internal bool True(IntPtr x){return (bool)(x != (IntPtr) 0) ;}
internal bool False(IntPtr x){return (bool)(x == (IntPtr) 0) ;}
internal bool True(ClsCaption x){return (bool)(x != null) ;}
internal bool False(ClsCaption x){return (bool)(x == null) ;}

/* Multiply two numbers and divide by a third, rounding the result */
internal int MulDiv(int x, int y, int z)
{
	// The product is formed in int before dividing, and z must be non-zero or the division throws
	// DivideByZeroException.
	int product = x * y;
	int result = product / z;
	int remainder = product % z;
	// Rounds up when the remainder reaches half of z (z >> 1). MulDiv(11, 96, 72) gives 14
	// remainder 48, and 48 ≥ 36, so the result is 15. For a negative product the remainder is zero
	// or negative, so the quotient stays truncated toward zero: MulDiv(-11, 96, 72) is -14.
	if (remainder >= (z >> 1)) result++;
	return result;
}
/* Round a value to the nearest multiple of step */
internal int RoundInt(int val, int step)
{
	// Works on the absolute value and restores the sign afterwards, so rounding is symmetric
	// around zero. RoundInt(8, 5) gives (8 + 2) / 5 × 5 = 10, and RoundInt(-7, 5) gives -5. A step
	// of 0 throws DivideByZeroException.
	bool negative = false;
	if (val < 0)
	{
		val = -val;
		negative = true;
	}
	int result = step * ((val + step / 2) / step);
	return negative ? -result : result;
}
/// <summary>
/// Scans until it meets a zero character, so InStr must contain '\0'. Without one, the loop runs
/// past the end and throws IndexOutOfRangeException.
/// </summary>
internal bool lstrchr(char[] InStr, char chr)
{
	for (int i = 0; InStr[i] != 0; i++)
	{
		if (InStr[i] == chr) return true;
	}
	return false;
}
/// <summary>
/// Swaps the two referenced variables in place and always returns true.
/// </summary>
internal bool SwapInts(ref int pVal1, ref int pVal2)
{
	int temp = pVal1;
	pVal1 = pVal2;
	pVal2 = temp;
	return true;
}
/// <summary>
/// Converts width and height to edge coordinates: X = 10 with Width = 5 gives left = 10 and right =
/// 15.
/// </summary>
internal COp.RECT ToRect(Rectangle rect)
{
	COp.RECT OurRect = new COp.RECT();
	OurRect.left = rect.X;
	OurRect.top = rect.Y;
	OurRect.right = rect.X + rect.Width;
	OurRect.bottom = rect.Y + rect.Height;
	return OurRect;
}
/// <summary>
/// FromRect and ToRectangle perform the same conversion back from edges to a Rectangle.
/// </summary>
internal Rectangle FromRect(COp.RECT OurRect)
{
	return Rectangle.FromLTRB(OurRect.left, OurRect.top, OurRect.right, OurRect.bottom);
}
internal Rectangle ToRectangle(COp.RECT OurRect)
{
	return Rectangle.FromLTRB(OurRect.left, OurRect.top, OurRect.right, OurRect.bottom);
}
/// <summary>
/// Every field is assigned here, which the out parameter requires before the method returns.
/// </summary>
internal void SetRect(out COp.RECT OurRect, int x, int y, int right, int bottom)
{
	OurRect.left = x;
	OurRect.top = y;
	OurRect.right = right;
	OurRect.bottom = bottom;
}
/// <summary>
/// Returns the count of characters before the first '\0', or the whole array length if there is
/// none. A null array returns 0.
/// </summary>
internal int lstrlen(char[] str)
{
	if (False(str)) return 0;
	int len = str.Length;
	int i = 0;
	while (i < len && str[i] != 0) i++;
	return i;
}
/// <summary>
/// Writes a terminating '\0' at str1[len], so str1 needs at least len + 1 slots. An empty or null
/// source just leaves str1 as an empty C-style string.
/// </summary>
internal void lstrcpy(char[] str1, char[] str2)
{
	int len = lstrlen(str2);
	if (len > 0)
	{
		int i;
		for (i = 0; i < len; i++) str1[i] = str2[i];
		str1[i] = '\0';
	}
	else str1[0] = '\0';
}
/// <summary>
/// Appends at str1's current terminator and writes a new '\0' after the copied text, so str1 needs
/// room for both lengths plus one. An empty or null source leaves str1 unchanged.
/// </summary>
internal void lstrcat(char[] str1, char[] str2)
{
	int len = lstrlen(str2);
	if (len > 0)
	{
		int start = lstrlen(str1);
		int i;
		for (i = 0; i < len; i++) str1[start + i] = str2[i];
		str1[start + i] = '\0';
	}
}
/// <summary>
/// Builds a one-character string from a character code, so ToStr(65) is "A". The cast to char keeps
/// only the low 16 bits of val.
/// </summary>
internal string ToStr(int val)
{
	return new string((char)val, 1);
}
/// <summary>
/// Copies count elements from index 0 of src to index 0 of dest, front to back.
/// </summary>
internal void FarMove(int[] src, int[] dest, int count)
{
	for (int i = 0; i < count; i++) dest[i] = src[i];
}
internal void FarMove(char[] src, char[] dest, int count)
{
	for (int i = 0; i < count; i++) dest[i] = src[i];
}
/// <summary>
/// Copies front to back. When the source and destination ranges overlap inside one array, use
/// FarMoveOl instead.
/// </summary>
internal void FarMove(char[] src, int SrcIdx, char[] dest, int DestIdx, int count)
{
	for (int i = 0; i < count; i++) dest[DestIdx + i] = src[SrcIdx + i];
}
internal void FarMove(ushort[] src, int SrcIdx, ushort[] dest, int DestIdx, int count)
{
	for (int i = 0; i < count; i++) dest[DestIdx + i] = src[SrcIdx + i];
}
/* Move overlapping elements within the same array */
internal void FarMoveOl(char[] ele, int SrcIdx, int DestIdx, int count)
{
	// When the destination lies to the right, the copy runs from the last element backward so no
	// source element is overwritten before it is read. With SrcIdx 0, DestIdx 2 and count 3, it
	// writes slot 4 from 2, then 3 from 1, then 2 from 0.
	if (DestIdx > SrcIdx)
	{
		for (int i = count - 1; i >= 0; i--) ele[DestIdx + i] = ele[SrcIdx + i];
	}
	else
	{
		for (int i = 0; i < count; i++) ele[DestIdx + i] = ele[SrcIdx + i];
	}
}
internal void FarMoveOl(ushort[] ele, int SrcIdx, int DestIdx, int count)
{
	if (DestIdx > SrcIdx)
	{
		for (int i = count - 1; i >= 0; i--) ele[DestIdx + i] = ele[SrcIdx + i];
	}
	else
	{
		for (int i = 0; i < count; i++) ele[DestIdx + i] = ele[SrcIdx + i];
	}
}
/// <summary>
/// Copies through a temporary array of count elements, so the result is correct even when src and
/// dest are the same array with overlapping ranges, at the cost of one allocation.
/// </summary>
internal void FarMoveOl(char[] src, int SrcIdx, char[] dest, int DestIdx, int count)
{
	char[] temp = new char[count];
	for (int i = 0; i < count; i++) temp[i] = src[SrcIdx + i];
	for (int i = 0; i < count; i++) dest[DestIdx + i] = temp[i];
}
internal void FarMoveOl(ushort[] src, int SrcIdx, ushort[] dest, int DestIdx, int count)
{
	ushort[] temp = new ushort[count];
	for (int i = 0; i < count; i++) temp[i] = src[SrcIdx + i];
	for (int i = 0; i < count; i++) dest[DestIdx + i] = temp[i];
}
/// <summary>
/// Fills the half-open range [start, start + len) with val; a len of 0 changes nothing.
/// </summary>
internal void FarMemSet(ushort[] obj, ushort val, int start, int len)
{
	for (int i = start; i < start + len; i++) obj[i] = val;
}
/// <summary>
/// Returns a new array of length count holding the first min(count, OldObj.Length) elements.
/// Growing leaves the new slots at zero, and shrinking drops the tail. OldObj is not resized, so
/// callers must store the returned array.
/// </summary>
internal byte[] ReAlloc(byte[] OldObj, int count)
{
	byte[] NewObj = new byte[count];
	for (int i = 0; i < count && i < OldObj.Length; i++) NewObj[i] = OldObj[i];
	return NewObj;
}
internal ushort[] ReAlloc(ushort[] OldObj, int count)
{
	ushort[] NewObj = new ushort[count];
	for (int i = 0; i < count && i < OldObj.Length; i++) NewObj[i] = OldObj[i];
	return NewObj;
}
internal int[] ReAlloc(int[] OldObj, int count)
{
	int[] NewObj = new int[count];
	for (int i = 0; i < count && i < OldObj.Length; i++) NewObj[i] = OldObj[i];
	return NewObj;
}
internal char[] ReAlloc(char[] OldObj, int count)
{
	char[] NewObj = new char[count];
	for (int i = 0; i < count && i < OldObj.Length; i++) NewObj[i] = OldObj[i];
	return NewObj;
}
/// <summary>
/// Like the value-type versions, but slots past the old length receive new empty objects, so a
/// grown array never holds nulls. Growing from 3 to 5 creates new items at 4 and 5, and shrinking
/// skips the second loop.
/// </summary>
internal ClsSelectItem[] ReAlloc(ClsSelectItem[] OldObj, int count)
{
	ClsSelectItem[] NewObj = new ClsSelectItem[count];
	for (int i = 0; i < count && i < OldObj.Length; i++) NewObj[i] = OldObj[i];
	for (int i = OldObj.Length; i < count; i++) NewObj[i] = new ClsSelectItem();
	return NewObj;
}
internal ClsField[] ReAlloc(ClsField[] OldObj, int count)
{
	ClsField[] NewObj = new ClsField[count];
	for (int i = 0; i < count && i < OldObj.Length; i++) NewObj[i] = OldObj[i];
	for (int i = OldObj.Length; i < count; i++) NewObj[i] = new ClsField();
	return NewObj;
}
internal ClsForm[] ReAlloc(ClsForm[] OldObj, int count)
{
	ClsForm[] NewObj = new ClsForm[count];
	for (int i = 0; i < count && i < OldObj.Length; i++) NewObj[i] = OldObj[i];
	for (int i = OldObj.Length; i < count; i++) NewObj[i] = new ClsForm();
	return NewObj;
}
internal ClsFrame[] ReAlloc(ClsFrame[] OldObj, int count)
{
	ClsFrame[] NewObj = new ClsFrame[count];
	for (int i = 0; i < count && i < OldObj.Length; i++) NewObj[i] = OldObj[i];
	for (int i = OldObj.Length; i < count; i++) NewObj[i] = new ClsFrame();
	return NewObj;
}
internal ClsTag[] ReAlloc(ClsTag[] OldObj, int count)
{
	ClsTag[] NewObj = new ClsTag[count];
	for (int i = 0; i < count && i < OldObj.Length; i++) NewObj[i] = OldObj[i];
	for (int i = OldObj.Length; i < count; i++) NewObj[i] = new ClsTag();
	return NewObj;
}
internal ClsHtsStyle[] ReAlloc(ClsHtsStyle[] OldObj, int count)
{
	ClsHtsStyle[] NewObj = new ClsHtsStyle[count];
	for (int i = 0; i < count && i < OldObj.Length; i++) NewObj[i] = OldObj[i];
	for (int i = OldObj.Length; i < count; i++) NewObj[i] = new ClsHtsStyle();
	return NewObj;
}
/// <summary>
/// Returns the tail of ar starting at idx. An idx equal to ar.Length yields an empty array, and idx
/// must not exceed ar.Length.
/// </summary>
internal ushort[] CopyArray(ushort[] ar, int idx)
{
	int len = ar.Length;
	ushort[] result = new ushort[len - idx];
	for (int i = idx; i < len; i++) result[i - idx] = ar[i];
	return result;
}
/// <summary>
/// Returns len elements starting at idx, so ar must hold at least idx + len elements.
/// </summary>
internal ushort[] CopyArray(ushort[] ar, int idx, int len)
{
	ushort[] result = new ushort[len];
	for (int i = 0; i < len; i++) result[i] = ar[i + idx];
	return result;
}
internal char[] CopyArray(char[] ar, int idx)
{
	int len = ar.Length;
	char[] result = new char[len - idx];
	for (int i = idx; i < len; i++) result[i - idx] = ar[i];
	return result;
}
internal char[] CopyArray(char[] ar, int idx, int len)
{
	char[] result = new char[len];
	for (int i = 0; i < len; i++) result[i] = ar[i + idx];
	return result;
}
/// <summary>
/// Grows dest by len and appends src[idx] to src[idx + len - 1] after all of dest's existing
/// elements, not after a '\0'. A dest of length 4 with len 3 gives a length-7 result whose slots 4
/// to 6 hold the copied elements.
/// </summary>
internal char[] AppendArray(char[] src, int idx, int len, char[] dest)
{
	int DestLen = dest.Length;
	char[] result = ReAlloc(dest, DestLen + len);
	for (int i = 0; i < len; i++) result[DestLen + i] = src[i + idx];
	return result;
}
/* print the names of the calling methods */
internal void TraceStack()
{
	// Frame 0 is TraceStack itself, so the loop starts at 1 and the printed count is FrameCount -
	// 1. Because it prints through misc, SetRef must have run first.
	StackTrace trace = new StackTrace();
	int FrameCount = trace.FrameCount;
	misc.OurPrintf(new object[] { "***************************" });
	misc.OurPrintf(new object[] { "Frame Count:", FrameCount - 1 });
	for (int i = 1; i < FrameCount; i++)
	{
		StackFrame frame = trace.GetFrame(i);
		System.Reflection.MethodBase method = frame.GetMethod();
		misc.OurPrintf(new object[] { "  Method:", method.Name });
	}
}

/// <summary>
/// Error codes 1 to 15, one per failure kind; 0 is not among them.
/// </summary>
public const int HERR_MEM = 	1;
public const int HERR_INIT =	2;
public const int HERR_EOF =		3;
public const int HERR_SYNTAX = 4;
public const int HERR_IO =		5;
public const int HERR_OPEN =	6;
public const int HERR_GIF =		7;
public const int HERR_LZW =		8;
public const int HERR_WMF =		9;
public const int HERR_TIFF =	10;
public const int HERR_VERSION= 11;
public const int HERR_PICT =	12;
public const int HERR_FORM = 	13;
public const int HERR_JPEG =	14;
public const int HERR_SCRIPT = 15;
/// <summary>
/// WM_USER (0x0400) is the Windows base for private message ids.
/// </summary>
internal  const int WM_USER	= 0x0400;
/// <summary>
/// These HFLAG_IN_* bits belong to the flags field of ClsHtml, not to HtsGlbFlags, even though the
/// same values appear there with other meanings.
/// </summary>
internal  const int HFLAG_IN_CAPTION = 0x00000002;
internal  const int HFLAG_IN_SCRIPT  = 0x00000004;
internal  const int HFLAG_IN_STYLE	 = 0x00000008;
/// <summary>
/// HTML_BUF_LEN gives the read buffer size in characters, and HTML_LINE_LEN gives a line length in
/// characters.
/// </summary>
internal  const int HTML_BUF_LEN = 4096;
internal  const int HTML_LINE_LEN = 80;
/// <summary>
/// These are exclusive codes from 1 to 6, compared as whole values.
/// </summary>
internal  const int HTML_BEGIN		= 1;
internal  const int HTML_END			= 2;
internal  const int HTML_CONTROL		= 3;
internal  const int HTML_TEXT			= 4;
internal  const int HTML_PICT			= 5;
internal  const int HTML_FIELD		= 6;
/// <summary>
/// Shares the value 1 with HTML_BEGIN and HTML_END_FILE, so each value has meaning only within its
/// own set.
/// </summary>
internal  const int HTML_FILE_INCOMPLETE	= 1;
/* Table and Cell alignement */
public const int HALIGN_LEFT = 3;
public const int HALIGN_RIGHT = 4;
/* unhandled Structure flags*/
public const int USF_TABLE_LEVEL_2	= 1;/* table level > 2 */
/// <summary>
/// The USF_* values are distinct bits (1, 2, 4, 8, 16), so several can be reported together in one
/// int and tested with a mask.
/// </summary>
public const int USF_TABLE_LEVEL_N	= 2;/* table level > 3 */
public const int USF_MULTIPLE_FRAMESETS = 4;/* more than one frameset (other than nested) */
public const int USF_FRAMESET_AND_TEXT = 8;
public const int USF_SCRIPT = 16;// unhandled script; i.e. visual basic;
/// <summary>
/// TIF_BYTE to TIF_DOUBLE are the TIFF field-type codes 1 to 12, and the constants after them are
/// TIFF tag numbers from 256 upward.
/// </summary>
internal  const int TIF_BYTE           =  1;
internal  const int TIF_ASCII          =  2;
internal  const int TIF_SHORT          =  3;
internal  const int TIF_LONG           =  4;
internal  const int TIF_RATIONAL       =  5;
internal  const int TIF_SBYTE          =  6;
internal  const int TIF_UNDEFINED      =  7;
internal  const int TIF_SSHORT         =  8;
internal  const int TIF_SLONG          =  9;
internal  const int TIF_SRATIONAL      = 10;
internal  const int TIF_FLOAT          = 11;
internal  const int TIF_DOUBLE         = 12;
internal  const int TIF_BITS_PER_SAMPLE    =   258;
internal  const int TIF_COLOR_MAP            =   320;
internal  const int TIF_COMPRESSION          =   259;
internal  const int TIF_HEIGHT               =   257;
internal  const int TIF_WIDTH                =   256;
internal  const int TIF_PHOTO_INTERPRET      =   262;
internal  const int TIF_RESOLUTION           =   296;
internal  const int TIF_ROWS_PER_STRIP       =   278;
internal  const int TIF_SAMPLES_PER_PIXEL    =   277;
internal  const int TIF_STRIP_BYTE_COUNTS    =   279;
internal  const int TIF_STRIP_OFFSETS        =   273;
/// <summary>
/// TIFF compression codes: 1 is none, 2 is Huffman, 5 is LZW, and 32773 is PackBits.
/// </summary>
internal  const int TIF_CMP_NONE         = 1;
internal  const int TIF_CMP_HUFFMAN      = 2;
internal  const int TIF_CMP_LZW          = 5;
internal  const int TIF_CMP_PACKBITS     = 32773;
internal  const int TIF_MAX_IN_BUF_SIZE	 = 320000;
/// <summary>
/// Run states for a bilevel decoder: no run, a white run, or a black run.
/// </summary>
internal  const int RUN_NONE  = 0;
internal  const int RUN_WHITE = 1;	
internal  const int RUN_BLACK = 2;
/// <summary>
/// Field widths in bits; three bits hold values 0 to 7, and PARA_BITS_EXTRA's four bits hold values
/// 0 to 15.
/// </summary>
internal  const int PARA_BITS_LIST_LEVEL = 3;
internal  const int PARA_BITS_LIST_TYPE  = 3;
internal  const int PARA_BITS_HDR        = 3;
internal  const int PARA_BITS_MISC       = 3;
internal  const int PARA_BITS_EXTRA      = 4;
internal  const int PARA_SPACE_AFTER   = 270;
internal  const int PARA_SPACE_BEFORE  = 135;
internal  const int DEF_TAB_WIDTH      = 260;
internal  const int HTS_HIT_ENTER	   = 0x3E8;
internal  const int HTS_HIT_SPACE		   = 0x3EA;
internal  const int HTS_LBUTTONDOWN		   = 0x3EB;
/// <summary>
/// FIRST_FIELD_ID is the first id in the field numbering, which starts at 2000.
/// </summary>
internal  const int FIRST_FIELD_ID       = 2000;
/// <summary>
/// HFFLAG_* values are distinct bits from 0x01 to 0x40, so they combine in one int.
/// </summary>
internal  const int HFFLAG_BORDER = 0x01;
internal  const int HFFLAG_ROW    = 0x02;
internal  const int HFFLAG_COL    = 0x04;
internal  const int HFFLAG_REL    = 0x08;
internal  const int HFFLAG_PCT    = 0x10;
internal  const int HFFLAG_NORESIZE = 0x20;
internal  const int HFFLAG_NOSCROLL = 0x40;
/* frame margins (width bewteen frames) */
internal  const int HFRAME_MARGIN = 0;
/// <summary>
/// A single bit, 0x0001, tested with a mask.
/// </summary>
internal  const int HOFLAG_IN_REFORMAT = 0x0001;
/* the editor's marker characters: line break, page break, end of row, end of cell */
internal  const char VT  = (char)15;
internal  const char FF  = (char)12;
internal  const char DC2 = (char)18;
internal  const char DC3 = (char)19;
internal  const int HCF_IN_CELL = 0x10;					// html.flags bit beside HFLAG_IN_*
internal  const int HT_FLAG_PARA_STARTED = 0x00400000;	// paragraph flag while an li's first paragraph is open
internal  const int F_SENDPAR_PENDING = 0x00800000;		// group style bit
internal  const int HT_BULLET = 23;						// list number type of a bulleted list
internal  const int HT_BLOCKQUOTE_IND = 520;			// twips indent of one blockquote level
internal  const int MISC_NO_P = 5;						// misc paragraph types beside PARA_*
internal  const int MISC_MENU = 6;
/// <summary>
/// SPROP_* values are 28 distinct bits from 0x1 to 0x08000000, one per style property, so one int
/// records which properties are set. The SPROP2_* values restart at bit 0 and must go in a second
/// word.
/// </summary>
internal  const int SPROP_LEFT_INDENT			= 0x00000001;
internal  const int SPROP_RIGHT_INDENT			= 0x00000002;
internal  const int SPROP_INIT_INDENT			= 0x00000004;
internal  const int SPROP_ITALIC				= 0x00000008;
internal  const int SPROP_SCAPS					= 0x00000010;
internal  const int SPROP_BOLD					= 0x00000020;
internal  const int SPROP_TWIPS_SIZE			= 0x00000040;
internal  const int SPROP_TYPE_FACE				= 0x00000080;
internal  const int SPROP_COLOR					= 0x00000100;
internal  const int SPROP_BK_COLOR				= 0x00000200;
internal  const int SPROP_ULINE					= 0x00000400;
internal  const int SPROP_STRIKE				= 0x00000800;
internal  const int SPROP_VALIGN				= 0x00001000;
internal  const int SPROP_SUPSCR				= 0x00002000;
internal  const int SPROP_SUBSCR				= 0x00004000;
internal  const int SPROP_CAPS					= 0x00008000;
internal  const int SPROP_TEXT_ALIGN			= 0x00010000;
internal  const int SPROP_WIDTH					= 0x00020000;
internal  const int SPROP_HEIGHT				= 0x00040000;
internal  const int SPROP_RIGHT_JUSTIFY			= 0x00080000;
internal  const int SPROP_SPACE_BEF				= 0x00100000;
internal  const int SPROP_SPACE_AFT				= 0x00200000;
internal  const int SPROP_BORDER_WIDTH			= 0x00400000;
internal  const int SPROP_BORDER_COLOR			= 0x00800000;
internal  const int SPROP_HIDDEN				= 0x01000000;
internal  const int SPROP_PAGE_BREAK_BEF		= 0x02000000;
internal  const int SPROP_PAGE_BREAK_AFT		= 0x04000000;
internal  const int SPROP_EXPAND				= 0x08000000;
internal  const int SPROP2_BRDR_TOP_WIDTH		= 0x00000001;
internal  const int SPROP2_BRDR_TOP_COLOR		= 0x00000002;
internal  const int SPROP2_BRDR_BOT_WIDTH		= 0x00000004;
internal  const int SPROP2_BRDR_BOT_COLOR		= 0x00000008;
internal  const int SPROP2_BRDR_LEFT_WIDTH		= 0x00000010;
internal  const int SPROP2_BRDR_LEFT_COLOR		= 0x00000020;
internal  const int SPROP2_BRDR_RIGHT_WIDTH		= 0x00000040;
internal  const int SPROP2_BRDR_RIGHT_COLOR		= 0x00000080;
internal  const int SPROP2_PADDING_LEFT			= 0x00000100;
internal  const int SPROP2_PADDING_RIGHT		= 0x00000200;
internal  const int SPROP2_PADDING_TOP			= 0x00000400;
internal  const int SPROP2_PADDING_BOT			= 0x00000800;
internal  const int SPROP2_BORDERS_OFF			= 0x00001000;
/// <summary>
/// Vertical alignment codes 0 to 4 are exclusive values, not bits.
/// </summary>
internal  const int VALIGN_NONE = 0;
internal  const int VALIGN_TOP = 1 ;
internal  const int VALIGN_BOT = 2 ;
internal  const int VALIGN_MIDDLE = 3 ;
internal  const int VALIGN_BASELINE = 4 ;

/// <summary>
/// init only returns this, so it can be chained after construction without changing the item.
/// </summary>
internal class ClsSelectItem
{
	internal bool selected;
	internal string pValue;
	internal string pText;
	internal ClsSelectItem init()
	{
		return this;
	}
	public ClsSelectItem()
	{
	}
}
/// <summary>
/// As a struct, the default value has delay set to null. Calling init on the variable itself
/// allocates MAX_ANIM_GIFS (100) delay slots.
/// </summary>
internal struct StrAnim
{
	internal int AnimLoops;
	internal int AnimPicts;
	internal int[] delay;
	internal int InitDelay;
	internal StrAnim init()
	{
		delay = new int[MAX_ANIM_GIFS];
		return this;
	}
}
/// <summary>
/// Holds one saved font state, including the group level it belongs to, for ClsHtml.StackFont.
/// </summary>
internal struct StrStackFont
{
	internal Color TextColor;
	internal Color TextBkColor;
	internal int FontSize;
	internal int PointSize;
	internal string FontFace;
	internal int GroupLevel;
	internal int style;
	internal StrStackFont init()
	{
		return this;
	}
}
/// <summary>
/// init changes nothing and only returns the struct's current value.
/// </summary>
internal struct StrFont
{
	internal bool InUse;
	internal int FontId;
	internal string typeface;
	internal int PointSize;
	internal int style;
	internal Color TextColor;
	internal Color TextBkColor;
	internal StrFont init()
	{
		return this;
	}
}
/// <summary>
/// All fields are value types or strings, so the shallow MemberwiseClone in Copy yields a fully
/// independent style.
/// </summary>
internal class ClsHtsStyle
{
	internal string element;
	internal string parent;
	internal string EleClass;
	internal string ParentClass;
	internal string EleId;
	internal int PropUsed;
	internal int Prop2Used;
	internal string TypeFace;
	internal int TwipsSize;
	internal int FontStyles;
	internal int expand;
	internal int SpaceBefore;
	internal int SpaceAfter;
	internal int SpaceBetween;
	internal int LeftIndent;
	internal int FirstIndent;
	internal int RightIndent;
	internal int InitIndent;
	internal int shading;
	internal int ParaFlags;
	internal int ParaFlags1;
	internal int valign;
	internal Color color;
	internal Color BkColor;
	internal int width;
	internal int height;
	internal int BorderWidth;
	internal Color BorderColor;
	internal int BrdrTopWidth;
	internal int BrdrBotWidth;
	internal int BrdrLeftWidth;
	internal int BrdrRightWidth;
	internal Color BrdrTopColor;
	internal Color BrdrBotColor;
	internal Color BrdrLeftColor;
	internal Color BrdrRightColor;
	internal int PaddingLeft;
	internal int PaddingRight;
	internal int PaddingTop;
	internal int PaddingBot;
	internal ClsHtsStyle Copy()
	{
		return (ClsHtsStyle)this.MemberwiseClone();
	}
	public ClsHtsStyle()
	{
	}
}
/// <summary>
/// Records a form's name, method, action and field count, plus whether it is the default form.
/// </summary>
internal class ClsForm
{
	internal string name;
	internal int method;
	internal int FieldCount;
	internal string action;
	internal bool IsDefForm;
	internal ClsForm init()
	{
		return this;
	}
	public ClsForm()
	{
	}
}
/// <summary>
/// pItem holds the choices of a select field; it can be grown with ReAlloc(ClsSelectItem[]), which
/// fills new slots with empty items.
/// </summary>
internal class ClsField
{
	internal int type;
	internal string name;
	internal int FormId;
	internal int FieldNo;
	internal int iData;
	internal string pData;
	internal ClsSelectItem[] pItem;
	internal string OnClick;
	internal string OnChange;
	internal int size;
	internal int MaxLength;
	internal int CtlId;
	internal Control ctl;
	internal string CtlName;
	internal int rows;
	internal int cols;
	internal int x;
	internal int y;
	internal bool multiple;
	internal int MaxItems;
	internal int pict;
	internal ClsField init()
	{
		return this;
	}
	public ClsField()
	{
	}
}
/// <summary>
/// Frames form a tree: child holds up to MaxFrames entries, of which TotalFrames are used, and
/// parent points back up.
/// </summary>
public class ClsFrame
{
	internal bool IsFrameSet;
	internal int TotalFrames;
	internal int MaxFrames;
	internal ClsFrame[] child;
	internal ClsFrame parent;
	internal int size;
	internal int x;
	internal int y;
	internal int height;
	internal int width;
	internal Htn htn;
	internal string name;
	internal string src;
	internal string target;
	internal int flags;
	internal ClsFrame init()
	{
		return this;
	}
	public ClsFrame()
	{
	}
}
/// <summary>
/// type holds one of the TAG_* codes; int1, int2, data1 and data2 carry that tag's data.
/// </summary>
internal class ClsTag
{
	internal int type;
	internal int id;
	internal int int1;
	internal int int2;
	internal string data1;
	internal string data2;
	public ClsTag()
	{
	}
}
/// <summary>
/// A singly linked list node chained through pNext; ClsHtmlTable keeps its first and last nodes in
/// pCapFirst and pCapLast.
/// </summary>
internal class ClsCaption
{
	internal string pText;
	internal int FontId;
	internal int ParaId;
	internal ClsCaption pNext;
	public ClsCaption()
	{
	}
}
/// <summary>
/// Read-side parser state for one document: input buffer, current token, group stack, font stack,
/// forms and per-level table state.
/// </summary>
internal class ClsHtml
{
	internal FileStream hFile;
	internal char[] buf;
	internal int BufLen;
	internal int BufIndex;
	internal string OutBuf;
	internal int OutBufLen;
	internal char[] text;
	internal int TextLen;
	internal int TextIndex;
	internal char CurChar;
	internal char[] stack;
	internal int StackLen;
	internal string CurWord;
	internal string CtrlArgs;
	internal string PrevWord;
	internal int CurCharSet;
	internal int NewCharSet;
	internal bool IsUTF8;
	internal int WordLen;
	internal bool GroupBegin;
	internal bool GroupEnd;
	internal bool IsControlWord;
	internal bool IgnoreText;
	internal bool SubEntry;
	internal bool eof;
	internal bool IgnoreCrLfInControlWord;
	internal string param;
	internal int IntParam;
	internal double DoubleParam;
	internal int GroupLevel;
	internal ClsHtmlGroup[] group;
	internal StrStackFont[] StackFont;
	internal int LastStackFont;
	internal int TotalColors;
	internal bool InBody;
	internal bool ParaEnded;
	internal bool LineBreak;
	internal bool DivEnding;
	internal int CurForm;
	internal int CurField;
	internal int SetParaFlags;
	internal int ResetParaFlags;
	internal bool NonSpaceTextWritten;
	internal bool DelDblSpace;
	internal bool LastBreakDeleted;
	internal int LastPfmt;
	internal int ListCount;
	internal bool TableFound;
	internal bool InTable;
	internal int TableLevel;
	internal ClsHtmlTable[] table;
	internal Color BltColor;
	internal int BltSize;
	internal int BltStyle;
	internal string BltFontFace;
	internal bool IgnoreScript;
	internal int flags;
	internal int FilePos;
	internal string dest;
	internal int[] EleLevel;
	internal int WinWidth;
	internal int MapId;
	internal int FieldId;
	internal string FieldCode;
	internal bool AnchorTextFound;
	internal bool InParaGroup;
	internal int ParaGroupLevel;
	internal bool IsUnicodeFile;
	public ClsHtml()
	{
		// stack and text start at 300 characters each. group and StackFont are not allocated here
		// and stay null until assigned elsewhere.
		stack = new char[300];
		text = new char[300];
		table = new ClsHtmlTable[MAX_TABLE_LEVELS];
		// One ClsHtmlTable per nesting level is created up front, so table[level] is never null
		// for levels 0 to 18.
		for (int i = 0; i < MAX_TABLE_LEVELS; i++) table[i] = new ClsHtmlTable();
		EleLevel = new int[ELE_COUNT];
		for (int i = 0; i < ELE_COUNT; i++) EleLevel[i] = 0;
	}
}
/// <summary>
/// Per-nesting-level table state used while reading. The span arrays have MAX_COLS (300) slots, one
/// per column index.
/// </summary>
internal class ClsHtmlTable
{
	internal bool InCell;
	internal bool SaveCaption;
	internal int RowSpan;
	internal int ColSpan;
	internal int CellId;
	internal bool NewRow;
	internal bool RowOpened;
	internal int[] TblRowSpan;
	internal int[] TblRowSpanWidth;
	internal int[] TblColSpan;
	internal int TableWidth;
	internal int TotalGrpCols;
	internal int TotalCols;
	internal int CurCol;
	internal bool rtl;
	internal Color TableBorderColor;
	internal int TableBorderWidth;
	internal int TableAlign;
	internal int RowHeight;
	internal int RowIndent;
	internal ClsCaption pCapFirst;
	internal ClsCaption pCapLast;
	internal int StyId;
	internal int TblPictId;
	internal StrHtmlCell tbl;
	internal StrHtmlCell[] col;
	internal StrHtmlCell thead;
	internal StrHtmlCell row;
	internal StrHtmlCell cell;
	public ClsHtmlTable()
	{
		TblRowSpan = new int[MAX_COLS];
		TblRowSpanWidth = new int[MAX_COLS];
		TblColSpan = new int[MAX_COLS];
		for (int i = 0; i < MAX_COLS; i++)
		{
			// Chained assignment clears all three span arrays at the same column.
			TblRowSpan[i] = TblRowSpanWidth[i] = TblColSpan[i] = 0;
		}
		// col stays null until per-column cell data is assigned; tbl, thead, row and cell are
		// structs and always exist.
		col = null;
	}
}
/// <summary>
/// Holds the current word, its control arguments and the group and control-word flags, so a token
/// can be stored and put back later.
/// </summary>
internal class ClsSaveHtml
{
	internal string CurWord;
	internal string CtrlArgs;
	internal bool GroupBegin;
	internal bool GroupEnd;
	internal bool IsControlWord;
	public ClsSaveHtml()
	{
	}
}
/// <summary>
/// Formatting and list state for one nesting level of the input; it is copied when a new level
/// opens.
/// </summary>
internal class ClsHtmlGroup
{
	internal ClsHtml html;
	internal string ControlWord;
	internal bool IgnoreText;
	internal int ControlCount;
	internal int InnerObjectLevel;
	internal int font;
	internal int style;
	internal Color TextColor;
	internal Color TextBkColor;
	internal int expand;
	internal int SpaceBefore;
	internal int SpaceAfter;
	internal int SpaceBetween;
	internal int LeftIndent;
	internal int FirstIndent;
	internal int RightIndent;
	internal int InitIndent;
	internal int shading;
	internal int ParaFlags;
	internal int ParaFlags1;
	internal int AuxFlags;
	internal int ParaAux1Id;
	internal int ParaWidth;
	internal int ParaHeight;
	internal int ParaFlow;
	internal Color ParaBkColor;
	internal int GrpStyPropUsed;
	internal int GrpStyProp2Used;
	internal bool InCenterTag;
	internal int ListType;
	internal int ListLevel;
	internal int ListStart;
	internal int ListCounter;
	internal int ListGroupIndex;
	internal int ListNumType;
	internal int ListIndent;
	internal int ListMarginLeft;
	internal int ListMarginLeftAdj;
	internal bool ListTextWritten;
	internal bool ListMargin;
	internal Color BulletColor;
	internal int BltId;
	internal bool InPreFormat;
	internal bool InAnchor;
	internal bool InLinkAnchor;
	internal bool InOpenList;
	internal int ListId;
	internal int ListOrId;
	internal int FontSize;
	internal int PointSize;
	internal string FontFace;
	internal int StyPropUsed;
	internal int StyProp2Used;
	internal Color StyColor;
	internal Color StyBkColor;
	internal int width;
	internal int height;
	internal string EleClass;
	internal string EleName;
	internal int StyId;
	internal bool InTHead;
	internal int IgnoredLevels;
	internal int ParaFID;
	internal ClsFrame FrameSet;
	internal ClsHtsStyle sty;
	internal string CopyCtrlArgs;
	internal ClsHtmlGroup Copy()
	{
		// MemberwiseClone shares every reference field, including html and FrameSet, with the
		// original.
		ClsHtmlGroup copy = (ClsHtmlGroup)this.MemberwiseClone();
		// sty is then replaced with the copy's own instance, so editing the new group's style
		// never changes the original. A null style becomes a fresh empty ClsHtsStyle, so a copied
		// group always has a non-null sty.
		if (sty == null) copy.sty = new ClsHtsStyle();
		else copy.sty = sty.Copy();
		return copy;
	}
	public ClsHtmlGroup()
	{
	}
}
/// <summary>
/// Write-side state for one output pass: destination, buffers, current tag formatting, indentation
/// and list and table nesting.
/// </summary>
internal class ClsHtmlOut
{
	internal int output;
	internal StreamWriter oFile;
	internal char[] buf;
	internal int BufLen;
	internal int BufIndex;
	internal char[] text;
	internal int TextLen;
	internal int MaxTextLen;
	internal bool WritingTag;
	internal bool CheckFlush;
	internal bool NoCrLfOnFlush;
	internal bool NoIndent;
	internal int GroupLevel;
	internal int TagFontId;
	internal int TagCharStyles;
	internal int TagParaStyles;
	internal Color TagTextColor;
	internal Color TagTextBkColor;
	internal bool IgnoreText;
	internal bool InPreformat;
	internal int TableIndent;
	internal int IndentLevel;
	internal int[] EleLevel;
	internal ClsHtmlTableOut[] table;
	internal int[] ListType;
	internal char[] ListNumType;
	internal int[] ListId;
	internal int[] ListLeftIndent;
	internal bool[] ListLiUsesFont;
	internal int ListLevel;
	internal int line;
	internal bool ParaIsEmpty;
	internal bool HasDevWrapper;
	internal bool NoXlateSpace;
	internal bool ForceFontTag;
	internal ClsHtmlOut()
	{
		EleLevel = new int[ELE_COUNT];
		table = new ClsHtmlTableOut[MAX_TABLE_LEVELS];
		// One ClsHtmlTableOut per nesting level is created, so table[level] is never null for
		// levels 0 to 18.
		for (int i = 0; i < MAX_TABLE_LEVELS; i++) table[i] = new ClsHtmlTableOut();
		// The per-list-level arrays have ten slots each; buf and text are not allocated here.
		ListType = new int[10];
		ListId = new int[10];
		ListLeftIndent = new int[10];
		ListLiUsesFont = new bool[10];
		ListNumType = new char[10];
	}
}
/// <summary>
/// Per-nesting-level table settings kept while writing output.
/// </summary>
internal class ClsHtmlTableOut
{
	internal int cellspacing;
	internal int cellpadding;
	internal bool CellIsEmpty;
	internal int TableAlign;
	internal bool InFirstRow;
	internal bool CellInPara;
	public ClsHtmlTableOut()
	{
	}
}
/// <summary>
/// A cache entry pairing a url with a name; see the static cache array and TotalCache.
/// </summary>
internal struct StrCache
{
	internal string url;
	internal string name;
}
/// <summary>
/// A struct, so assigning one StrHtmlCell to another (for example tbl to cell) copies every field,
/// and later edits to one do not affect the other.
/// </summary>
internal struct StrHtmlCell
{
	internal int OrigCellSpacing;
	internal int cellspacing;
	internal int cellpadding;
	internal int CellWidth;
	internal int CellPaddingTop;
	internal int CellPaddingBot;
	internal int CellLeftWidth;
	internal int CellRightWidth;
	internal int CellTopWidth;
	internal int CellBotWidth;
	internal Color CellLeftColor;
	internal Color CellRightColor;
	internal Color CellTopColor;
	internal Color CellBotColor;
	internal int CellMargin;
	internal Color CellBackColor;
	internal int CellVertAlign;
	internal bool Border3D;
	internal int CellAlign;
	internal int PictId;
	internal int SpanHeight;
}
}
}
