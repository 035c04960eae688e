/*
 * Wraps editing, reading and saving of HTML/TER documents behind one class whose public methods
 * forward each call unchanged to one of eight helper objects and return that helper's result. Each
 * constructor first runs CommonInit to build the helpers, each given this instance, and then calls
 * an initialization method on init, so the helpers exist before any API call reaches them. The
 * many internal fields hold per-document, frame, form, script and dialog state that the helpers
 * can reach through the instance they were given. Fourteen public events keep their handlers in
 * private fields and are raised only through the matching internal Fire methods.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using CalvoTia.TE;

namespace CalvoTia.HT
{
	/// <summary>
	/// HTML/TER editor methods, properties, and events.
	/// </summary>
	public class Htn
	{
		#region Event definitions
		/// <summary>
		/// Delegate signatures for the public events below. The ones with ref string parameters let
		/// a handler replace the string the caller passed in, and EventPicture also returns an int
		/// to the caller.
		/// </summary>
		public delegate void EventPictId(object Sender, int pict);
		public delegate void EventBkPict(object Sender);
		public delegate int EventPicture(object Sender, ref string PictFile);
		public delegate void EventFileTitle(object Sender, string title);
		public delegate void EventDocBase(object Sender, string FileBase);
		public delegate void EventLinkUrl(object Sender, string url);
		public delegate void EventChildFrameName(object Sender, string name);
		public delegate void EventChildFrameFile(object Sender, ref string name);
		public delegate void EventInternalLink(object Sender, string name);
		public delegate void EventLinkInfo(object Sender, string info);
		public delegate void EventLink(object Sender, string url);
		public delegate void EventForm(object Sender, int form);
		public delegate void EventSavePicture(object Sender, ref string FileName);
		public delegate void EventClose(object Sender, string FileName);
		#endregion

		#region Private variable declarations
		/// <summary>
		/// Backing fields for the handler chains of the public events below, one field per event.
		/// Each stays null until a handler is added, and the Fire methods test for that before
		/// invoking.
		/// </summary>
		private event EventPictId c;
		private event EventBkPict d;
		private event EventPicture f;
		private event EventFileTitle g;
		private event EventDocBase h;
		private event EventLinkUrl i;
		private event EventChildFrameName j;
		private event EventChildFrameFile k;
		private event EventInternalLink l;
		private event EventLinkInfo m;
		private event EventLink o;
		private event EventForm p;
		private event EventSavePicture q;
		private event EventClose r;
		#endregion

		#region Constants
		/// <summary>
		/// Default picture file name prefix. It is exposed unchanged through PictureNamePrefix,
		/// whose setter stores any value, null included.
		/// </summary>
		internal string DefBasePictFile = "HTS_";

		/// <summary>
		/// Fixed array of 20 font entries, valid indices 0 to 19; the style counters that follow
		/// start at zero and the style buffer starts null.
		/// </summary>
		internal hc.StrFont[] HtsFont = new hc.StrFont[20];
		internal int TotalStyles = 0;
		internal int MaxStyles = 0;
		internal string pStyleBuf = null;

		/// <summary>
		/// Starts null and is not assigned in this class; HtsSetActiveWnd and HtsGetActiveWnd go
		/// through misc.
		/// </summary>
		internal Htn ActiveHtn = null;
		internal int LastError = 0;
		internal char ParaChar;
		internal char BulletChar;
		internal int ParaSpaceAfter = 0;
		internal int ParaSpaceBefore = 0;
		internal int SysCharWidth;
		internal int SysCharHeight;
		internal int ScrResX;
		internal int ScrResY;
		internal string SrcTagDir;
		internal string ProjectDir;
		internal System.Drawing.Color TextDefBkColor;
		internal System.Drawing.Color CurWinBkColor;
		internal System.Drawing.Color NewWinBkColor;
		internal System.Drawing.Color CurTextColor;
		internal System.Drawing.Color LinkColor;
		internal int LinkStyle;
		internal string LinkBase;

		// Dlg global var for dialogs.
		internal int DlgInt1, DlgInt2, DlgInt3, DlgInt4, DlgInt5;
		internal int DlgResult;
		internal string DlgTypeface;
		internal string DlgString1, DlgString2, DlgString3, DlgString4, DlgString5;
		internal System.Drawing.Color DlgColor1;
		internal bool DlgCancel;

		/// <summary>
		/// Assigned only by CommonInit from the constructor argument, and set back to null by
		/// TernDispose.
		/// </summary>
		internal CalvoTia.TE.Tern tern = null;
		/// <summary>
		/// Each helper is null until CommonInit creates it. Every public forwarding method
		/// dereferences one of them, which is why each constructor runs CommonInit before anything
		/// else.
		/// </summary>
		internal CInit init = null;
		internal CMisc misc = null;
		internal CEdit edit = null;
		internal CScr scr = null;
		internal CIn inp = null;
		internal COut outp = null;
		internal CMnu mnu = null;
		internal CImg img = null;

		/// <summary>
		/// The form and field arrays are not allocated here and stay null until assigned elsewhere;
		/// the Total and Max counters beside them default to zero.
		/// </summary>
		internal hc.ClsForm[] form;
		internal hc.ClsField[] InField;
		internal int TotalForms, TotalFields;
		internal int NextFieldId;
		internal int SentForm, SentField;
		internal int MaxForms, MaxFields;
		internal hc.ClsFrame frame;
		internal string TargetFrame;
		internal string FrameName;
		internal string DefTarget;

		/// <summary>
		/// References to other Htn instances for the top window and frame relationships. None is
		/// set in this class, so each is null right after construction.
		/// </summary>
		internal Htn TopHtn;
		internal Htn FrmParentHtn;
		internal Htn FrmHtn;
		internal bool IgnoreActiveWnd;
		internal int FrameNo;

		// For scripting tags.
		internal hc.ClsTag[] TagTbl;
		/// <summary>
		/// Count and capacity for TagTbl, which, like the other reference fields here, starts null.
		/// </summary>
		internal int TotalTags;
		internal int MaxTags;
		internal int ScriptObject;
		internal int ScriptErrorObject;
		internal string pScript;
		internal int ScriptLen;
		internal string WinPath;
		internal string ParentWinPath;
		internal string ClassSuffix;
		internal int ScriptLang;

		/// <summary>
		/// Per-document state for the loaded file, its title, colours, open tags and option flags.
		/// All of it keeps the language defaults (null, false, 0) until the helpers set it.
		/// </summary>
		internal string FileName;
		internal string BkndPictFile;
		internal string DocTitle;
		internal bool IsHtmlFile;
		internal bool DivForPara;
		internal bool ParaOpened;
		internal int PictCount;
		internal int BaseFontSize;
		internal bool BkColorSet;
		internal bool TextColorSet;
		internal hc.ClsHtsStyle[] HtsStyle = null;
		internal bool InRtfToHtml;
		internal bool FontTagOpen;
		internal bool SpanTagOpen;
		internal int StyleTagOpen;
		internal bool InViewMode;
		internal int HtsFlags;
		internal int HtsFlags2;
		internal int HtsOpFlags;
		internal int UsfList;
		internal string DocHtmlCharSet;
		internal int DocWinCharSet;
		internal char[] DocCharMap;			// Character map to allow translation of HTML
												// charsets, such as iso-8859-8.
		internal bool UseCharMap;

		internal string TempString, TempString1;
		internal hc.StrAnim HtsAnim;
		internal bool InDrawEval;
		internal hc.ClsSaveHtml SaveHtml;

		// Some tag look arrays.
		internal bool[] CellOpen = new bool[20];
		/// <summary>
		/// Like CellOpen, RowOpen and OpenCellIsHdr hold 20 flags each, indices 0 to 19. LiOpen
		/// holds 7, indices 0 to 6. All of them start false.
		/// </summary>
		internal bool[] RowOpen = new bool[20];
		internal bool[] OpenCellIsHdr = new bool[20];
		internal bool[] LiOpen = new bool[7];
		#endregion

		#region Public constructors
		/// <summary>
		/// Same as the two-argument constructor with standalone set to true.
		/// </summary>
		public Htn(CalvoTia.TE.Tern Tern)
		{
			CommonInit(Tern);
			init.HtsInitialize(true);
		}

		/// <summary>
		/// CommonInit must come first, because init is null until it runs. The flag is then passed
		/// straight to HtsInitialize.
		/// </summary>
		public Htn(CalvoTia.TE.Tern Tern, bool standalone)
		{
			CommonInit(Tern);
			init.HtsInitialize(standalone);
		}

		// Constructor used toencapsulate a window for use with scripting objects.
		public Htn(CalvoTia.TE.Tern Tern, string ScriptWinPath, string ScriptParentWinPath,
				string ScriptClassSuffix, int ScriptObj)
		{
			// Builds the helpers as the other constructors do, but initializes through
			// HtsInitialize2 with the script window path, parent path, class suffix and script
			// object instead of a standalone flag.
			CommonInit(Tern);
			init.HtsInitialize2(ScriptWinPath, ScriptParentWinPath, ScriptClassSuffix, ScriptObj);
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Maps to ProjectDir. The setter turns null into an empty string, so the getter never
		/// returns null once a value has been set. Before any set, it returns the field's default
		/// of null.
		/// </summary>
		[CategoryAttribute("Operating Mode")]
		[DescriptionAttribute("Projet Folder Name, Example c:\\inetpub\\wwwroot\\MyProject.")]
		public string ProjectFolder
		{
			get	{ return ProjectDir; }
			set {
				ProjectDir = value;
				if(ProjectDir == null)
					ProjectDir = "";
			}
		}

		/// <summary>
		/// Maps to SrcTagDir with no null check, unlike ProjectFolder, so null is stored and
		/// returned as given.
		/// </summary>
		[CategoryAttribute("Operating Mode")]
		[DescriptionAttribute("Folder name to add to the SRC tag file name.")]
		public string SrcTagFolder
		{
			get {	return SrcTagDir;	}
			set {	SrcTagDir = value;	}
		}

		
		/// <summary>
		/// Reads and writes DefBasePictFile, the same field that holds the default prefix.
		/// </summary>
		[CategoryAttribute("Operating Mode")]
		[DescriptionAttribute("Prefix string to add to the SRC tag file name.")]
		public string PictureNamePrefix
		{
			get {	return DefBasePictFile;	}
			set {	DefBasePictFile = value;	}
		}
		#endregion

		/// <summary>
		/// Creates a new Tern and hands it to the caller, who can then pass it to a constructor;
		/// nothing in this class keeps a reference to the new object.
		/// </summary>
		public static TE.Tern HtnTern()
		{
			Tern Tern = new TE.Tern();			
			return Tern;
		}

		/// <summary>
		/// Disposes the Tern given to the constructor and clears the field, so this instance no
		/// longer holds the object afterwards.
		/// </summary>
		public void TernDispose()
		{
			tern.Dispose();
			tern = null;
		}
			
		#region Private common initialization
		/// <summary>
		/// Builds all eight helpers first and only then calls SetRef on each. The two separate
		/// passes mean that no SetRef call runs while a sibling helper is still null.
		/// </summary>
		private void CommonInit(CalvoTia.TE.Tern Tern)
		{
			tern = Tern;

			init = new CInit(this);
			misc = new CMisc(this);
			edit = new CEdit(this);
			scr = new CScr(this);
			inp = new CIn(this);
			outp = new COut(this);
			mnu = new CMnu(this);
			img = new CImg(this);

			// SetRef is called in the same order the helpers were created: init, misc, edit, scr,
			// inp, outp, mnu, img.
			init.SetRef();
			misc.SetRef();
			edit.SetRef();
			scr.SetRef();
			inp.SetRef();
			outp.SetRef();
			mnu.SetRef();
			img.SetRef();
		}
		#endregion

		#region Protected methods
		protected void Dispose(bool disposing) 
		{

		}
		#endregion

		#region Events

		#region Event PictId
		/// <summary>
		/// The Synchronized option makes the add and remove accessors run one at a time per
		/// instance, so concurrent subscriptions cannot lose an update to field c. This pattern
		/// repeats for every event below.
		/// </summary>
		public event EventPictId PictId
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				c += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				c -= value;
			}
		}

		/// <summary>
		/// Does nothing when no handler is attached; otherwise passes this instance as the sender
		/// along with the picture number.
		/// </summary>
		internal void FirePictId(int pict)
		{
			// Raise the event.
			if (c != null)
				c(this, pict);
		}
		#endregion

		#region Event BkPict
		public event EventBkPict BkPict
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				d += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				d -= value;
			}
		}

		internal void FireBkPict()
		{
			// Raise the event.
			if (d != null)
				d(this);
		}
		#endregion

		#region Event Picture
		public event EventPicture Picture
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				f += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				f -= value;
			}
		}

		/// <summary>
		/// Returns 0 when no handler is attached. With several handlers, the delegate call returns
		/// the last handler's result, and because PictFile is passed by ref, each handler sees any
		/// change made by the one before it.
		/// </summary>
		internal int FirePicture(ref string PictFile)
		{
			// Raise the event.
			if (f != null)
				return f(this, ref PictFile);
			else
				return 0;
		}
		#endregion

		#region Event FileTitle
		public event EventFileTitle FileTitle
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				g += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				g -= value;
			}
		}

		internal void FireFileTitle(string title)
		{
			// Raise the event.
			if (g != null)
				g(this, title);
		}
		#endregion

		#region Event DocBase
		public event EventDocBase DocBase
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				h += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				h -= value;
			}
		}

		internal void FireDocBase(string FileBase)
		{
			// Raise the event.
			if (h != null)
				h(this, FileBase);
		}
		#endregion

		#region Event LinkUrl
		public event EventLinkUrl LinkUrl
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				i += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				i -= value;
			}
		}

		internal void FireLinkUrl(string url)
		{
			// Raise the event.
			if (i != null)
				i(this, url);
		}
		#endregion

		#region Event ChildFrameName
		public event EventChildFrameName ChildFrameName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				j += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				j -= value;
			}
		}

		internal void FireChildFrameName(string name)
		{
			// Raise the event.
			if (j != null)
				j(this, name);
		}
		#endregion

		#region Event ChildFrameFile
		public event EventChildFrameFile ChildFrameFile
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				k += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				k -= value;
			}
		}

		/// <summary>
		/// Passes name by ref, so a handler can change the frame file name the caller goes on to
		/// use. When no handler is attached, name is left as it was.
		/// </summary>
		internal void FireChildFrameFile(ref string name)
		{
			// Raise the event.
			if (k != null)
				k(this, ref name);
		}
		#endregion

		#region Event InternalLink
		public event EventInternalLink InternalLink
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				l += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				l -= value;
			}
		}

		internal void FireInternalLink(string name)
		{
			// Raise the event.
			if (l != null)
				l(this, name);
		}
		#endregion

		#region Event LinkInfo
		public event EventLinkInfo LinkInfo
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				m += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				m -= value;
			}
		}

		internal void FireLinkInfo(string info)
		{
			// Raise the event.
			if (m != null)
				m(this, info);
		}
		#endregion

		#region Event Link
		public event EventLink Link
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				o += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				o -= value;
			}
		}

		internal void FireLink(string url)
		{
			// Raise the event.
			if (o != null)
				o(this, url);
		}
		#endregion

		#region Event Form
		public event EventForm Form
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				p += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				p -= value;
			}
		}

		internal void FireForm(int form)
		{
			// Raise the event.
			if (p != null)
				p(this, form);
		}
		#endregion

		#region Event SavePicture
		public event EventSavePicture SavePicture
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				q += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				q -= value;
			}
		}

		/// <summary>
		/// As with FireChildFrameFile, a handler can rewrite FileName through the ref parameter.
		/// Without handlers, the caller's value is unchanged.
		/// </summary>
		internal void FireSavePicture(ref string FileName)
		{
			// Raise the event.
			if (q != null)
				q(this, ref FileName);

		}
		#endregion

		#region Event Close
		public event EventClose Close
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add
			{
				r += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove
			{
				r -= value;
			}
		}

		/// <summary>
		/// Raises Close with the given file name. Field r stays null until a handler subscribes,
		/// and in that case the call does nothing.
		/// </summary>
		internal void FireClose(string FileName)
		{
			// Raise the event.
			if (r != null)
				r(this, FileName);
		}
		#endregion

		#endregion Events

		#region Public misc methods HtsxMisc.cs
		/// <summary>
		/// The params array is passed to misc.OurPrintf as a single array, so the helper receives
		/// the same arguments in the same order.
		/// </summary>
		public bool OurPrintf(params object[] msg)
		{
			return misc.OurPrintf(msg);
		}
		#endregion

		#region Public menu methods HtsxMnu.cs
		// Build the default menu.
		public MainMenu BuildMenu()
		{
			// MainMenu is the Windows Forms menu type. The menu is whatever mnu.BuildMenu returns.
			return mnu.BuildMenu();
		}
		#endregion

		#region Public other methods
		/// <summary>
		/// Static, so it can be called without an instance or helpers; it forwards to the static
		/// CMisc.StcPrintf.
		/// </summary>
		public static bool StcPrintf(params object[] msg)
		{
			return CMisc.StcPrintf(msg);
		}
		#endregion

		#region Public API methods
		/// <summary>
		/// FromFile selects whether InFile or data is handed on; all four arguments, key included,
		/// go to inp unchanged.
		/// </summary>
		public bool HtsReadFromTer(bool FromFile, string InFile, string data, string key)
		{
			return inp.HtsReadFromTer(FromFile, InFile, data, key);
		}

		public bool HtsSetPicture(int pict, int PictType, string PictFile)
		{
			return inp.HtsSetPicture(pict, PictType, PictFile);
		}

		public bool HtsNewFile()
		{
			return inp.HtsNewFile();
		}

		public bool HtsOpenFile()
		{
			return inp.HtsOpenFile();
		}

		public bool HtsRead(int input, string pInFile, string HtmlData, string dest)
		{
			return inp.HtsRead(input, pInFile, HtmlData, dest);
		}

		/// <summary>
		/// Unlike most API methods, this returns an int, taken as-is from misc.HtsSetFlags; set and
		/// flags are passed through unchanged.
		/// </summary>
		public int HtsSetFlags(bool set, int flags)
		{
			return misc.HtsSetFlags(set, flags);
		}

		/// <summary>
		/// Forwards the given instance to misc. The ActiveHtn field is not written here.
		/// </summary>
		public bool HtsSetActiveWnd(Htn htn)
		{
			return misc.HtsSetActiveWnd(htn);
		}

		public Htn HtsGetActiveWnd()
		{
			return misc.HtsGetActiveWnd();
		}

		public bool HtsInViewMode()
		{
			return misc.HtsInViewMode();
		}

		public bool HtsModified()
		{
			return misc.HtsModified();
		}

		public bool HtsSetReadOnly(bool ReadOnly)
		{
			return misc.HtsSetReadOnly(ReadOnly);
		}

		public bool FrameSetReadOnly(hc.ClsFrame FrameSet, bool ReadOnly)
		{
			return misc.FrameSetReadOnly(FrameSet, ReadOnly);
		}

		public bool HtsClearWindow()
		{
			return init.HtsClearWindow();
		}

		public bool HtsSetTarget(string target)
		{
			return misc.HtsSetTarget(target);
		}

		/// <summary>
		/// Out parameters are filled by the helper. This wrapper adds no default of its own, so the
		/// value is whatever misc.HtsGetTarget assigns.
		/// </summary>
		public bool HtsGetTarget(out string target)
		{
			return misc.HtsGetTarget(out target);
		}

		public bool HtsSetFrameName(string name)
		{
			return misc.HtsSetFrameName(name);
		}

		public bool HtsSetDefaultTarget(string target)
		{
			return misc.HtsSetDefaultTarget(target);
		}

		public bool HtsGetCurPath(out string path)
		{
			return misc.HtsGetCurPath(out path);
		}

		public bool HtsGetFrameName(out string name)
		{
			return misc.HtsGetFrameName(out name);
		}

		/// <summary>
		/// output and OutFile go to outp.HtsSave, and HtmlText comes back through the out parameter
		/// together with the bool result.
		/// </summary>
		public bool HtsSave(int output, string OutFile, out string HtmlText)
		{
			return outp.HtsSave(output, OutFile, out HtmlText);
		}

		public bool HtsRtfToHtml(string BasePictFile)
		{
			return edit.HtsRtfToHtml(BasePictFile);
		}

		public bool HtsRtfToHtmlEx(string BasePictFile, int flags)
		{
			return edit.HtsRtfToHtmlEx(BasePictFile, flags);
		}

		public bool HtsReformat()
		{
			return edit.HtsReformat();
		}

		public bool HtsWrite(int output, string OutFile, out string HtmlText, bool WriteSelection)
		{
			return outp.HtsWrite(output, OutFile, out HtmlText, WriteSelection);
		}

		public bool HtsPositionName(string name)
		{
			return edit.HtsPositionName(name);
		}

		public bool HtsSetUserTag(int id, string str)
		{
			return misc.HtsSetUserTag(id, str);
		}

		/// <summary>
		/// Returns the helper's int and its four out values unchanged. type, id and start are
		/// passed straight to misc.
		/// </summary>
		public int HtsGetTagData(int type, int id, int start, out int int1, out int int2, out string str1, out string str2)
		{
			return misc.HtsGetTagData(type, id, start, out int1, out int2, out str1, out str2);
		}

		public bool HtsGetUserTag(int id, out string str)
		{
			return misc.HtsGetUserTag(id, out str);
		}

		public int HtsGetUsfList()
		{
			return misc.HtsGetUsfList();
		}

		public bool HtsSetDocTitle(string title)
		{
			return misc.HtsSetDocTitle(title);
		}

		public bool HtsIsLocalFile(string path)
		{
			return misc.HtsIsLocalFile(path);
		}

		public bool HtsIsHttpFile(string path)
		{
			return misc.HtsIsHttpFile(path);
		}

		public bool HtsSetDownloadDir(string path)
		{
			return misc.HtsSetDownloadDir(path);
		}

		public bool HtsInternetGet(string url, string OutFile, bool GetFromCache)
		{
			return misc.HtsInternetGet(url, OutFile, GetFromCache);
		}

		public bool HtsCommand(int CmdId)
		{
			return mnu.HtsCommand(CmdId);
		}

		public int HtsGetFormInfo(int FormNo, out string action, out string method)
		{
			return edit.HtsGetFormInfo(FormNo, out action, out method);
		}

		public int HtsGetFieldData(int FormNo, int FieldNo, out string name, out int IntData, out string TextData)
		{
			return edit.HtsGetFieldData(FormNo, FieldNo, out name, out IntData, out TextData);
		}

		/// <summary>
		/// phBuf is assigned by outp.HtsClose. The method also returns outp's bool result.
		/// </summary>
		public bool HtsClose(int output, string OutFile, out string phBuf)
		{
			return outp.HtsClose(output, OutFile, out phBuf);
		}

		public bool HtsSaveFromTer(bool ToFile, string OutFile, out string buf, string key)
		{
			return outp.HtsSaveFromTer(ToFile, OutFile, out buf, key);
		}

		public bool HtsGetParaAttrib(out int HdrLevel, out int ListType, out int ListLevel, out int ParaAuxId, out int MiscType)
		{
			return edit.HtsGetParaAttrib(out HdrLevel, out ListType, out ListLevel, out ParaAuxId, out MiscType);
		}

		public bool HtsGetLinkDataEx(out string LinkHref, out string LinkName, out string LinkTarget)
		{
			return edit.HtsGetLinkDataEx(out LinkHref, out LinkName, out LinkTarget);
		}

		public bool HtsGetLinkData(out string LinkHref, out string LinkName)
		{
			return edit.HtsGetLinkData(out LinkHref, out LinkName);
		}

		public bool HtsUpdateLinkEx(string LinkHref, string LinkName, string LinkTarget, bool repaint)
		{
			return edit.HtsUpdateLinkEx(LinkHref, LinkName, LinkTarget, repaint);
		}

		public bool HtsUpdateLink(string LinkHref, string LinkName, bool repaint)
		{
			return edit.HtsUpdateLink(LinkHref, LinkName, repaint);
		}

		public int HtsEditFormId(bool NewForm, int id, int method, string action, bool ShowDialog)
		{
			return edit.HtsEditFormId(NewForm, id, method, action, ShowDialog);
		}

		public bool HtsSetFormId(int FormId)
		{
			return edit.HtsSetFormId(FormId);
		}

		public bool HtsEditRule(int width, int thickness, int align, bool repaint)
		{
			return edit.HtsEditRule(width, thickness, align, repaint);
		}

		public bool HtsAddSelectionItem(int CtlId, string text, string value, bool selected, bool insert)
		{
			return edit.HtsAddSelectionItem(CtlId, text, value, selected, insert);
		}

		public bool HtsDelSelectionItem(int CtlId)
		{
			return edit.HtsDelSelectionItem(CtlId);
		}

		public bool HtsSetFontDlg(int font)
		{
			return misc.HtsSetFontDlg(font);
		}

		public bool HtsSetFont(int font, string typeface, int PointSize, int style, System.Drawing.Color TextColor, System.Drawing.Color TextBkColor, bool repaint)
		{
			return misc.HtsSetFont(font, typeface, PointSize, style, TextColor, TextBkColor, repaint);
		}

		public bool HtsSetLinkInfoDlg()
		{
			return misc.HtsSetLinkInfoDlg();
		}

		public bool HtsSetLinkInfo(int style, System.Drawing.Color TextColor)
		{
			return misc.HtsSetLinkInfo(style, TextColor);
		}

		public int HtsInsertPicture(string file, int align, bool IsMap, bool IsInput, bool repaint)
		{
			return edit.HtsInsertPicture(file, align, IsMap, IsInput, repaint);
		}

		public bool HtsInsertLink(string LinkText, string LinkPict, string LinkHref, string LinkName, bool IsMap, bool repaint)
		{
			return edit.HtsInsertLink(LinkText, LinkPict, LinkHref, LinkName, IsMap, repaint);
		}

		public bool HtsInsertRule(bool repaint)
		{
			return edit.HtsInsertRule(repaint);
		}

		public int HtsInsertTextField(string name, int type, int NumCols, int MaxCols, int NumRows, string InitText, bool repaint)
		{
			return edit.HtsInsertTextField(name, type, NumCols, MaxCols, NumRows, InitText, repaint);
		}

		public int HtsInsertButtonField(string name, int type, bool IsChecked, string value, bool repaint)
		{
			return edit.HtsInsertButtonField(name, type, IsChecked, value, repaint);
		}

		public int HtsInsertSelectField(string name, bool MultSelect, int NumLines, bool repaint)
		{
			return edit.HtsInsertSelectField(name, MultSelect, NumLines, repaint);
		}

		public bool HtsSetFontSize(int size, bool relative, bool repaint)
		{
			return edit.HtsSetFontSize(size, relative, repaint);
		}

		public int HtsGetFontSize(out bool relative)
		{
			return edit.HtsGetFontSize(out relative);
		}

		public bool HtsParaNormal(bool repaint)
		{
			return edit.HtsParaNormal(repaint);
		}

		public bool HtsSetHeader(int HdrLevel, bool repaint)
		{
			return edit.HtsSetHeader(HdrLevel, repaint);
		}

		public bool HtsSetList(int ListType, int ListLevel, int DtDd, bool repaint)
		{
			return edit.HtsSetList(ListType, ListLevel, DtDd, repaint);
		}

		public bool HtsSetListEx(int ListType, int ListLevel, int DtDd, int nbr, bool repaint)
		{
			return edit.HtsSetListEx(ListType, ListLevel, DtDd, nbr, repaint);
		}

		public bool HtsSetMiscParaType(int type, bool repaint)
		{
			return edit.HtsSetMiscParaType(type, repaint);
		}

		public bool HtsSetForm(bool IsForm, bool repaint)
		{
			return edit.HtsSetForm(IsForm, repaint);
		}

		public bool HtsSetParaSpace(bool space, bool repaint)
		{
			return edit.HtsSetParaSpace(space, repaint);
		}

		/// <summary>
		/// Static, like the other static API methods, so it runs without any Htn instance; it
		/// forwards to CInit.HtsSetLicenseKey.
		/// </summary>
		public static bool HtsSetLicenseKey(string key)
		{
			return CInit.HtsSetLicenseKey(key);
		}

		public string HtsGetFileName()
		{
			return misc.HtsGetFileName();
		}

		public Htn HtsGetTopWin()
		{
			return init.HtsGetTopWin();
		}

		public bool HtsMenuEnable(int MenuId)
		{
			return mnu.HtsMenuEnable(MenuId);
		}

		public bool HtsMenuSelect(int MenuId)
		{
			return mnu.HtsMenuSelect(MenuId);
		}

		/// <summary>
		/// Static, with no instance, so it cannot touch this object's colour fields directly. It
		/// forwards to CMisc.HtsSetBkColor.
		/// </summary>
		public static bool HtsSetBkColor(System.Drawing.Color color)
		{
			return CMisc.HtsSetBkColor(color);
		}

		public bool HtsSetBkPict(string PictFile)
		{
			return edit.HtsSetBkPict(PictFile);
		}

		/// <summary>
		/// Static; the seven sizes are passed in order to CEdit.HtsSetFontSizeTbl as one call.
		/// </summary>
		public static bool HtsSetFontSizeTbl(int size1, int size2, int size3, int size4, int size5, int size6, int size7)
		{
			return CEdit.HtsSetFontSizeTbl(size1, size2, size3, size4, size5, size6, size7);
		}

		public bool HtsSetNewBkColor(System.Drawing.Color color, bool set)
		{
			return edit.HtsSetNewBkColor(color, set);
		}

		public bool HtsSetNewTextColor(System.Drawing.Color color)
		{
			return edit.HtsSetNewTextColor(color);
		}

		public bool HtsSetPictFileBase(string name)
		{
			return edit.HtsSetPictFileBase(name);
		}

		public bool HtsSetTableWidth(int width, bool repaint)
		{
			return edit.HtsSetTableWidth(width, repaint);
		}

		/// <summary>
		/// Companion to HtsSetFlags for a second flag set; it likewise returns misc's int result
		/// unchanged.
		/// </summary>
		public int HtsSetFlags2(bool set, int flags)
		{
			return misc.HtsSetFlags2(set, flags);
		}
		#endregion


	}
}
