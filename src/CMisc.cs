/*
 * Provides the per-instance helper layer behind the Hts* calls: resolving which frame an action
 * targets, building and rebuilding fonts, running dialogs, downloading urls through a shared
 * cache, converting paths, numbers and escaped text, packing paragraph bit fields, writing debug
 * output and keeping a table of tagged strings. Frame state such as the target, title and active
 * window is read and written through GetTopWindowPointer, so every frame of one frameset shares
 * it, while LocateFrameWin and its siblings walk the nested frame tree depth first. Fonts made by
 * RetrieveFont carry an id that encodes the slot plus 0, 20 or 40, and HtsSetFont and
 * HtsSetLinkInfo later find and rebuild fonts by those ids. The download cache and the default
 * background color live in hc, so every instance sees them, whereas tags and flags live on the
 * instance.
 */
using System;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using CalvoTia.TE;


namespace CalvoTia.HT
	{
	internal class CMisc : COp
		{
		internal CMisc(Htn Htn): base(Htn)
			{
			}

		/// <summary>
		/// Picks the instance a navigation or load should act on. TargetFrame, frame and ActiveHtn
		/// are always read from the top instance, so a target set in any frame applies to the whole
		/// frameset. With no top, or with CheckTarget false, the current instance is returned
		/// unchanged.
		/// </summary>
		internal Htn GetWindowPointer(bool CheckTarget)
			{
			Htn Htn = e;

			if (e.TopHtn == null || !CheckTarget)
				return e;

			Htn TopPtr;
			string target;
			Htn NextHtn = null;
			hc.ClsFrame FramePtr;
			Htn ActiveHtn = null;

			// The top instance reads its own settings; a child frame reads them from its top. In
			// both cases IgnoreActiveWnd on that top short-circuits to the current instance.
			if (e == e.TopHtn)
				{
				if (e.IgnoreActiveWnd)
					return e;

				target = e.TargetFrame;
				FramePtr = e.frame;
				ActiveHtn = e.ActiveHtn;
				}
			else
				{
				TopPtr = e.TopHtn;
				if (TopPtr.IgnoreActiveWnd)
					return Htn;
				
				target = TopPtr.TargetFrame;
				FramePtr = TopPtr.frame;
				ActiveHtn = TopPtr.ActiveHtn;
				}
			
			// The names "_top", "_parent" and "_self" are matched without regard to case. Any
			// other name is searched in the top's frame tree, so a target such as "main" finds the
			// frame with that name at any nesting depth. If nothing matches, the code falls
			// through to the active-window rule.
			if (target.Length > 0)
				{
				if (string.Compare(target, "_top", true) == 0)
					NextHtn = e.TopHtn;
				else if (string.Compare(target, "_parent", true) == 0)
					NextHtn = e.FrmParentHtn;
				else if (string.Compare(target, "_self", true) == 0)
					NextHtn = e;
				else
					NextHtn = LocateFrameWin(e.TopHtn, FramePtr, target);

				if (NextHtn != null)
					return NextHtn;

				}

			// Only the top instance redirects to the active window, and only when that window is
			// set and is a different instance; a child frame with no target always acts on itself.
			if (e == e.TopHtn && ActiveHtn!=null && ActiveHtn != e.TopHtn)
				return ActiveHtn;

			return e;
			}

		/// <summary>
		/// Returns the top instance of the frameset, or the current one when it is itself the top
		/// or has no top set.
		/// </summary>
		internal Htn GetTopWindowPointer()
			{
			if (e == e.TopHtn || e.TopHtn == null)
				return e;

			return e.TopHtn;
			}

		// public methods
		public static bool HtsSetBkColor(Color color)
			{
			// Stored in hc, so the new default background applies to every instance, not just this
			// one.
			hc.DefBkColor = color;
			return true;
			}

		// internal methods
		internal bool CallDialogBox(Form dlg)
			{
			// True only for DialogResult.OK; the dialog is disposed either way and focus goes back
			// to the editor control afterwards.
			bool ret = (DialogResult.OK == dlg.ShowDialog());
			dlg.Dispose();
			tern.Focus();
			return ret;
			}

		internal bool StuffListBox(Form form, ListBox box, string text, int val)
			{
			// Each call appends one item pairing the text with its value, so repeated calls with
			// the same text add duplicates.
			box.Items.Add (new hc.ClsBox(text, val));
			return true;
			}

		internal bool  CenterDlgBox (Form dlg)
			{
			int			X, Y;
			Point		TopLeft;

			// Centers the dialog over the editor control in screen coordinates. For a control
			// whose origin is at screen (100,50), sized 800 by 600, and a 400 by 300 dialog, X =
			// 100 + 200 = 300 and Y = 50 + 150 = 200. A dialog larger than the control gets a
			// negative offset and sits up and left of the origin.
			TopLeft = tern.PointToScreen(new Point(0,0));
			X		= TopLeft.X + (tern.Width  - dlg.Width)  / 2;
			Y		= TopLeft.Y + (tern.Height - dlg.Height) / 2;
			dlg.Left = X;
			dlg.Top = Y;
			return true;
			}


		#pragma warning disable 168
		internal int  GetFileLength (string FlName)
			{
			StreamReader	readStream;
			Stream			st;
			int				FileLength = -1;

			// Returns -1 when the file cannot be opened for any reason; otherwise seeking to the
			// end yields the byte length.
			try	{ readStream = new StreamReader(FlName); }
			catch (Exception) { return FileLength; }

			st = readStream.BaseStream;
			FileLength = (int) st.Seek(0, SeekOrigin.End);
			readStream.Close();
			return FileLength;
			}
		#pragma warning restore 168
		
		public string HtsGetFileName ()
			{
			return e.FileName;
			}
			
		public int HtsSetFlags (bool set, int flags)
			{
			// Setting ORs the bits in, clearing hands them to ResetUintFlag; either way the
			// resulting flag word is returned.
			if (set)
				e.HtsFlags |= flags;
			else 
				e.HtsFlags = hc.ResetUintFlag(ref e.HtsFlags, flags);

			return e.HtsFlags;
			}

		public int  HtsSetFlags2(bool set, int flags)
				{
			if (set)
				e.HtsFlags2 |= flags;
			else 
				e.HtsFlags2 = hc.ResetUintFlag(ref e.HtsFlags2, flags);

			return e.HtsFlags2;
			}

		
		// If style/color, etc. same as the base font, dup the base font. Otherwise, create a custom font.
		// In order not to tie-up too many fonts and/or create cache overflow, create only one extra font
		// per hyper-document.  If another mismatch style is requested, toss the current custom font 
		// and create a new one.
		//
		// Note that old style paint code tied up too many fonts which sometimes resulted in Windows GDI errors, 
		// especially if style and/or colors are changed.

		internal int RetrieveFont(int font, int style, 
					Color TextColor, Color TextBkColor, bool InAnchor,
					int size, int PointSize, string FontFace, 
					int CurCharSet, int expand)
			{
			// Returns a font id for drawing text in slot font. The slot's base font is created at
			// most once, until HtsSetFont marks it unused, and is reused whenever the request adds
			// nothing to it; any difference creates a separate font whose id encodes the slot.
			int typeflags;

			// get basic font if we don't have it already
			if (!e.HtsFont[font].InUse)
				{
				// The base font is built from the slot's stored typeface, size, style and colors,
				// with the slot number as its id.
				e.HtsFont[font].FontId =
					tern.TerCreateFont3(-1, true,
						e.HtsFont[font].typeface,
						e.HtsFont[font].PointSize,
						e.HtsFont[font].style,
						e.HtsFont[font].TextColor,
						e.HtsFont[font].TextBkColor,
						0, font, 1, 0, 0, e.DocWinCharSet);

				// Returns 0 when the base font cannot be created; InUse stays false, so the next
				// call tries again.
				if (e.HtsFont[font].FontId < 0)
					return 0;
				e.HtsFont[font].InUse = true;
				}

			// if the font attributes are same, return the basic font id
			if ((style & e.HtsFont[font].style) == style
				&& 
				( IsSameColor(e.HtsFont[font].TextColor, TextColor) || 
				  IsSameColor(TextColor, Color.Black)
				)
				&& 
				( IsSameColor(e.HtsFont[font].TextBkColor, TextBkColor) || 
				  IsSameColor(TextBkColor, Color.White)
				)
				&& !InAnchor  
				&& False(size) && False(PointSize) 
				&& 
				((FontFace == null || FontFace.Length <=0)? true : false)
				&& CurCharSet == e.DocWinCharSet 
				&& False(expand))
				{
				// Reached only when the requested style bits are already in the slot's style and
				// nothing else differs. Black text and a white background count as "no override",
				// so a request for black text on a slot whose color is blue still gets the base
				// font.
				return e.HtsFont[font].FontId;
				}

			// otherwise, we have to create a custom font.
			style |= e.HtsFont[font].style;   // always add base style


			// The id tells later code what kind of font this is. For slot 3, an underlined request
			// gets id 23 and a plain anchor gets 43. The underline bit wins, so an underlined
			// anchor gets 23, not 43.
			typeflags = font;
			if (True(style & 0x4000))
				typeflags += 20;     // turned on underline
				
			else if (InAnchor)
				typeflags += 40;		// normal anchor color
				
			
			int UsePointSize;

			// An explicit PointSize overrides the HTML size, so size 5 with PointSize 14 yields 14
			// pt.
			UsePointSize = SizeToPointSize(size, e.HtsFont[font].PointSize, font);
			if (True(PointSize))
				UsePointSize = PointSize;

			// Black text and a white background fall back to the slot's own colors, so the custom
			// font differs from the base font only in what the request actually asked for.
			return tern.TerCreateFont3(-1, true,
					(FontFace == null || FontFace.Length <= 0)? 
						e.HtsFont[font].typeface : FontFace,
					UsePointSize,
					style,
					
					IsSameColor(TextColor, Color.Black)? 
						e.HtsFont[font].TextColor : TextColor,

					IsSameColor(TextBkColor, Color.White)? 
						e.HtsFont[font].TextBkColor:TextBkColor,

					0, typeflags,
					1, 0, expand, CurCharSet);
			}

		//
		// if size is out of range, size will be adjusted (e.g. - 1->1, 7->7, 10->7)
		//
		internal int SizeToPointSize(int size, int PointSize, int font)
			{
			bool bBigFontSize = false;

			if (size == 0)
				return PointSize; // use base size
				
			// The raw size, before the adjustment below, is stored with the next font. HtsSetFont
			// reads it back through TerGetFontAux1Id and passes it here again, so a rebuilt font
			// repeats the same computation, for example 103 stays an absolute size.
			tern.TerSetNextFontAux1Id (size);

			// Sizes above 100 are absolute: 103 becomes size 3 and maps straight to FontSize[2]
			// without shifting by the slot's size. PointSizeToSize produces this encoding.
			if (size > 100)
				{
				size -= 100;
				bBigFontSize = true;
				}

			if (size > 7)
				size = 7;
			if (size < 1)
				size = 1;


			// Relative sizes shift the slot's point size by the table step between the requested
			// size and the document base size. For example, base 3, size 5 and a 12 pt slot give
			// 12 + FontSize[5-1] - FontSize[3-1]. Both branches index the table by size-1.
			if (bBigFontSize || font < 1 || font > 7)
				return hc.FontSize[size-1];
			else
				return PointSize + hc.FontSize[size-1] - hc.FontSize[e.BaseFontSize-1];

			}
		
		internal int PointSizeToSize(int PointSize, int font)
			{
			// With bit 64 of HtsFlags2 set, the point size is scaled by ScrResY over 72 through
			// MulDiv, so 12 pt with ScrResY 96 gives 16, and no size code is produced.
			if (True(e.HtsFlags2 & 64) )
				return MulDiv (PointSize, e.ScrResY, 72);

			if (font < 0) 
				font = 0;
			// A point size equal to a slot's own size returns 0, the code SizeToPointSize reads as
			// "use base size". While InRtfToHtml is set this shortcut is skipped and an explicit
			// size is always produced.
			if (font < 20)
				{
				int i = e.HtsFont[font].PointSize;
				if (PointSize == i && !e.InRtfToHtml)
					return 0;
				}

			// Takes the highest table index k whose entry is at most PointSize and returns
			// 100+k+1, the absolute form decoded by SizeToPointSize; 0 if PointSize is below every
			// entry checked.
			for (int k=6; k >= 0; k--)
				if (PointSize >= hc.FontSize[k])
					return 100+k+1;

			return 0;
			}


		// public methods
		public bool HtsSetFontDlg (int font)
			{
			// Any slot outside 0 to 19 first opens the slot picker, whose choice comes back in
			// DlgResult.
			if (font < 0 || font >= 20)	// -1 to 19
				{
				CallDialogBox (new htsdlg_select_font_ele(e));	// local dialog, not com
				font = e.DlgResult;
				}

			// -1 means nothing was picked; this counts as success, not failure.
			if (font == -1)
				return true;

			// involve an outside dialog; the slot keeps its old style until HtsSetFont swaps it
			string typeface = e.HtsFont[font].typeface;
			int PointSize = e.HtsFont[font].PointSize, style = e.HtsFont[font].style;
			Color TextColor = e.HtsFont[font].TextColor;
			// The font dialog starts from the slot's current values; a cancel there returns false
			// and leaves the slot unchanged.
			if (!ChooseFont (ref typeface, ref PointSize, ref style, ref TextColor))
				return false;

			e.HtsSetFont (font, typeface,
					PointSize, style,
					TextColor, e.HtsFont[font].TextBkColor, 
					true);
			return true;
			}

	
		public bool HtsSetFont (int font, string typeface, int PointSize, int style, 
					Color TextColor, Color TextBkColor, bool repaint)
			{
			if (font < 0 || font >= 20)	// -1 to 19
				return false;

			tc.StrTerField td;
			if (!tern.GetTerFields (out td))
				return false;
			int TotalFonts = td.TotalFonts;
			int id, pos;
			Color Color1, Color2;
			int flags;
			int nstyle;
			// Taken before the slot is updated, so it clears exactly the bits the old slot style
			// contributed.
			int StyleMask = ~e.HtsFont[font].style;  // original style mask
			int StyleBits;
			string fieldCode;
			int FieldId;
			Rectangle r = new Rectangle();
			int	DrawFlags;

			
			// Walks every font in the editor's table and rebuilds those belonging to this slot in
			// place, so text already shown picks up the new face and size. Fonts whose color or
			// info cannot be read, or that have bit 128 set, are skipped.
			for (pos = 0; pos < TotalFonts; pos++)
				{
				if (!tern.TerGetTextColor(pos, out Color1, out Color2))
					continue;
				
				if (!tern.TerGetPictInfo (pos, out flags, out r, out DrawFlags, out id))
					continue;

				if (True(flags & 128))
					continue;
			
				// Only the slot's base font (id font), its underlined variants (font+20) and its
				// anchor variants (font+40) are rebuilt.
				if (id!=font && id!=font+20 && id!=font+40)
					continue;
			
				// for custom built fonts, keep the original style and color
				if (id >= 20 && id < 40)
					{
					// Underlined variants keep their full current style and text color, so link
					// styling set by HtsSetLinkInfo survives a slot change.
					StyleBits = flags;
					}
				else
					{
					// For example, old slot style 2, new style 4 and stored bits 3 give 3 & ~2 =
					// 1, then 4 | 1 = 5: the old slot bit goes, the new one is added and the
					// font's own extra bit stays.
					nstyle = flags & StyleMask;  // turn off old style bits
					StyleBits = style | nstyle;	// turn on new style bits
					Color1 = TextColor;
					}

				// The stored raw HTML size is run through SizeToPointSize against the new base
				// size, so relative sizes keep their offset from the new slot size.
				int aux1 = tern.TerGetFontAux1Id(pos);
				int newPointSize = SizeToPointSize (aux1, PointSize, font);

				// The field id and code are read before the rebuild and set again afterwards
				// whenever the id is positive.
				FieldId = tern.TerGetFontFieldId (pos);
				tern.TerGetFontFieldCode (pos, out fieldCode);

				tern.TerCreateFont3(pos, false, typeface,
					 newPointSize, StyleBits, Color1, TextBkColor,
					 0, id, 1, 0 , 0, e.DocWinCharSet);

				if (FieldId > 0)
					tern.TerSetFontField (pos, FieldId, fieldCode);

				}

			// state the new info.
			e.HtsFont[font].typeface	= typeface;
			e.HtsFont[font].PointSize	= PointSize;
			e.HtsFont[font].style		= style;
			e.HtsFont[font].TextColor	= TextColor;
			e.HtsFont[font].TextBkColor	= TextBkColor;
			// Clearing InUse makes the next RetrieveFont call create the base font again from the
			// new values.
			e.HtsFont[font].InUse		= false;	// not yet, no one else is using it
			if (repaint)
				tern.DeselectTerText(true);

			return true;
			}


		// consider only pure hts/hypertext links, not anchor or inline links

		public bool HtsSetLinkInfo (int style, System.Drawing.Color TextColor)
			{
			tc.StrTerField td;
			if (!tern.GetTerFields (out td))
				return false;

			int TotalFonts = td.TotalFonts;
			int id, pos, flags, dummy;
			Color color1, color2;
			string Typeface, FieldCode;
			int PointSize, FieldId;
			Rectangle r = new Rectangle();
			
			// Restyles the underlined variant fonts, ids 20 to 39 as made by RetrieveFont. Each
			// keeps its typeface, size and background, but its style becomes the given style plus
			// bit 0x4000 and its text color becomes TextColor.
			for (pos = 0; pos < TotalFonts; pos++)
				{
				if (!tern.GetFontInfo (pos, out Typeface, out PointSize, out flags))
					continue;

				if (!tern.TerGetTextColor(pos, out color1, out color2))
					continue;

				if (!tern.TerGetPictInfo (pos, out dummy, out r, out dummy, out id))
					continue;


				if (True(flags & 128))
					continue;

				if (id < 20)
					continue;

				if (id >= 40)
					continue;

				FieldId = tern.TerGetFontFieldId(pos);
				tern.TerGetFontFieldCode(pos, out FieldCode);

				tern.TerCreateFont3(pos, false, Typeface, PointSize, 
						style | 0x4000, TextColor, color2, 0, id, 1, 0, 0, e.DocWinCharSet);

				if (FieldId > 0)
					tern.TerSetFontField (pos, FieldId, FieldCode);
				}

			e.LinkStyle = style;
			e.LinkColor = TextColor;

			// The field block is read again and written back after the loop, and the text is
			// redrawn through DeselectTerText. If the second read fails, false is returned
			// although the fonts were already rebuilt.
			if (!tern.GetTerFields (out td))
				return false;
			tern.SetTerFields(td);
		
			tern.DeselectTerText(true);
			return true;
			}


		public bool HtsSetLinkInfoDlg()
			{
			// A cancelled dialog returns true and changes nothing; on OK the chosen style and
			// color come back in DlgInt1 and DlgColor1.
			if (!CallDialogBox (new htsdlg_select_link_attrib(e)))
				return true;

			return HtsSetLinkInfo(e.DlgInt1, e.DlgColor1);
			}


		internal bool ChooseFont (ref string typeface, ref int PointSize, 
					ref int style, ref System.Drawing.Color color)
			{
			FontDialog dlg = new FontDialog();

			// The style word uses bit 1 for underline, 2 for bold, 4 for italic and 8 for
			// strikeout; the same mapping is applied in reverse after the dialog.
			FontStyle newstyle = 0;
			if (True(style & 2))
				newstyle |= FontStyle.Bold;

			if (True(style & 4))
				newstyle |= FontStyle.Italic;

			if (True(style & 1))
				newstyle |= FontStyle.Underline;

			if (True(style & 8))
				newstyle |= FontStyle.Strikeout;

			Font theFont = new Font (typeface, PointSize, newstyle);
			dlg.Font = theFont;
			dlg.Color	= color;
			dlg.FontMustExist =  true;
			dlg.ShowColor	= true;			

			if (DialogResult.Cancel == dlg.ShowDialog())
				{
				theFont.Dispose();
				dlg.Dispose();
				return false;
				}

			Font InitFont = theFont;
			theFont = dlg.Font;
			
			// Fractional sizes are cut off, so 10.5 pt becomes 10.
			PointSize = (int) theFont.SizeInPoints;
			style = 0;
			if (theFont.Bold)
				style = style | 2;
			if (theFont.Italic)
				style = style | 4;
			if (theFont.Underline)
				style = style | 1;
			if (theFont.Strikeout)
				style = style | 8;
			typeface = theFont.Name;
			color = dlg.Color;


			// Both the font built for the dialog and the font it returned are disposed; only the
			// name, size, style and color are kept.
			theFont.Dispose();
			InitFont.Dispose();
			dlg.Dispose();

			return true;
			}
		

		internal Color DlgEditColor (Control parent, Color InColor, bool FullOpen)
			{
			ColorDialog dlg = new ColorDialog();
			int[] CustColors = new int[16];

			// Left true unless the dialog ends with OK, so callers can tell a cancel from a choice
			// of the same color.
			e.DlgCancel = true;
			int i, j;
			float st = 255.0F/16.0F;

			// Fills the sixteen custom colors with a gray ramp: step 255/16 = 15.9375, so j = 0
			// gives 15 on each channel and j = 15 gives 255, white.
			for (j=0; j < 16; j++)
				{
				i = (byte) ( (j+1) * st);
				CustColors[j] = (i << 16) + (i << 8) + i;
				}

			dlg.Color  = InColor;
			// Only the dialog's starting color changes; a cancel still returns the original
			// InColor, including the auto color.
			if (dlg.Color == hc.CLR_AUTO)			// if color is auto, open dialog with white
				dlg.Color = hc.CLR_WHITE;				
			dlg.CustomColors = CustColors;
			dlg.AllowFullOpen = FullOpen;


			bool ret = (DialogResult.OK == dlg.ShowDialog());
			parent.Focus();
			if (ret)
				{
				e.DlgCancel = false;
				return dlg.Color;
				}

			return InColor;    // cancel, return back the original color.
			}


		internal bool MakeHttpPath (string FileBase, string file, out string path)
			{
			path = FileBase;
			
			int i = path.Length - 1;
			// Cuts FileBase at its last '/'. If that leaves only "http:/" or "https:/", the base
			// was a bare host, so the whole base is kept. A path with no '/' after its first
			// character becomes empty.
			for (; i > 0; i--)
				if (path[i] == '/')
					break;

			path = path.Substring (0, i);

			if (string.Compare (path, "http:/", true) == 0 || string.Compare (path, "https:/", true) == 0)
				path = FileBase;

			path += "/";
			path += file;

			return true;
			}

		
		public bool HtsInternetGet(string url, string OutFile, bool GetFromCache)
			{
			int i, pos;
			// The hash code of the current thread goes into the temp file name, so files
			// downloaded by different threads get different names.
			int id = Thread.CurrentThread.GetHashCode();

			// Bit 16384 of HtsFlags blocks all downloads, cached or not.
			if (True(e.HtsFlags & 16384))
				return false;
	

			// locate url and if we already got the file, then return the cached copy.
			for (i=0; i < hc.TotalCache; i++)
				{
				// Urls are matched without regard to case. The first match whose file still exists
				// is used.
				if (hc.cache[i].url != null && string.Compare(hc.cache[i].url, url, true) == 0)
					{
					// maybe the user/system deleted the file from Temporary Internet dir.
					if (File.Exists(hc.cache[i].name))
						break;
					// A stale entry is blanked and the search goes on; the blanked slot is not
					// reused, since new entries are only added at TotalCache.
					hc.cache[i].url = null;		// make it as unused
					}
				}

			// if not found, read the url and cache it.

			if (i == hc.TotalCache || !GetFromCache)
				{
				// An empty download directory falls back to ProjectDir. Either directory needs its
				// trailing separator, which HtsSetDownloadDir adds, because the file name is
				// appended directly.
				string path = hc.DownloadDir;
				if (path.Length == 0)
					path = e.ProjectDir;

				pos = path.Length;
				// For thread hash 12 and slot 3 the file is named "HTS_12_3.tmp".
				path = path + "HTS_" + id.ToString() + "_" + i.ToString() +
						".tmp";

				if (!tern.TerInternetGet (url, path))
					return false;
      
				// A new entry is appended only after a successful download; a failure leaves the
				// cache unchanged. A forced download of a cached url takes the new file.
				if (i == hc.TotalCache)
					{
					hc.TotalCache++;
					hc.cache[i].url = url;
					hc.cache[i].name = path;
					}
				else
					hc.cache[i].name = path;
				}


			// copy the cached copy

			File.Copy (hc.cache[i].name, OutFile, true);
			
			return true;
			}


		// this is used in com
		internal int ToInt(TextBox item)
			{
			return ToInt(item.Text);
			}


		internal int ToInt (string txt)
			{
			bool error;
			return ToInt(txt, out error);
			}


	#pragma warning disable 168
		/// <summary>
		/// Any parse failure, such as "12a" or a value out of int range, returns 0 with error set.
		/// The text is parsed with the current culture.
		/// </summary>
		internal int ToInt (string txt, out bool error)
			{
			error = false;
			
			try 
				{
				return Convert.ToInt32 (txt);
				}
			catch (Exception err) 
				{
				error = true;
				return 0;
				}

			}
	#pragma warning restore 168


		internal bool CheckDlgValue (Form form, char type, 
					TextBox tb, float BeginRange, float EndRange)
			{
			float value;

			if (type == 'I')
				{
				bool error;
				value = ToInt(tb.Text, out error);
				if (error)
					goto WRONG;
				}	
			else
			try 
				{
				value = (float) Convert.ToDouble(tb.Text);	// if not entered, 0.0
				}
			catch (Exception) 
				{
				goto WRONG;
				}

			// Both ends of the range are inclusive. Any failure shows one message box and puts
			// focus back on the offending box.
			if (value < BeginRange || value > EndRange)
				goto WRONG;

			return true;

		WRONG:
			MessageBox.Show("Invalid value or value out of range", "", MessageBoxButtons.OK);
			tb.Focus();
			return false;
			}


		internal double  ToDouble(TextBox item, bool DoCmToInches)
			{
			double i = ToDouble(item.Text);

			// The text is read as centimeters and converted to inches.
			if (DoCmToInches)
				i = CmToInches((float) i);

			return i;
			}

		
		internal double  ToDouble(TextBox item)
			{
			return ToDouble(item.Text);
			}
			


		internal double  ToDouble(string txt)
			{
			bool error;
			return ToDouble(txt, out error);
			}


		internal double ToDouble (string txt, out bool error)
			{
				error = false;
			
				// Numbers in HTML and CSS use '.' whatever the system's culture.
				try 
					{
					return Convert.ToDouble (txt, System.Globalization.CultureInfo.InvariantCulture);
					}
				catch (Exception) 
					{
					error = true;
					return 0;
					}

			}


		public bool HtsSetDownloadDir(string path)
			{
			// Adds a separator unless the path already ends with a backslash, slash or colon, so
			// "c:\dl" gains one and "c:\dl\" does not. An empty path stays empty, which makes
			// HtsInternetGet fall back to ProjectDir.
			hc.DownloadDir = path;
		
			int i = path.Length;
			if (i > 0 && path[i-1] != '\\' && path[i-1] != '/'
				&& path[i-1] != ':')
				hc.DownloadDir += Path.DirectorySeparatorChar;
           
           return true;
			}
		

		public bool HtsIsHttpFile (string path)
			{
			// The prefix test is case-sensitive, so a path starting with "HTTP:" returns false.
			if (path.StartsWith("http:"))
				return true;
			else if (path.StartsWith("https:"))
				return true;
			else
				return false;
			}
	
		
		public bool HtsIsLocalFile (string path)
			{
            // A drive letter in position 2, any backslash, or a rooted path where '/' is the
            // separator counts as local. A plain file name does not.
            if (path.Length >= 2 && path[1] == ':')     // point to drive?
                return true;
            if (Path.IsPathRooted(path) && Path.DirectorySeparatorChar == '/')
                return true;

			int i, len = path.Length;
			for (i=0; i < len; i++)
				{
				if (path[i] == '\\')
					return true;
				}
			return false;
			}

            
		internal bool IsSameFile (string path1, string path2)
			{

			string dir1, dir2;
			string file1, file2;
			
			// File names are compared without regard to case first. If either path has no
			// directory part, a name match alone counts as the same file, so "a\b.htm" and "B.HTM"
			// match.
			SplitPath(path1, out dir1, out file1);
			SplitPath(path2, out dir2, out file2);
			if (string.Compare(file1,file2,true)!=0)		// files are the same?
				return false;

			if (dir1.Length == 0 || dir2.Length == 0)		// relative directories?
				return true;

			return string.Compare (dir1, dir2, true)==0;
			}


#pragma warning disable 168
		// to be pc and non-pc path compatible

		internal bool SplitPath (string path, out string pDir, out string  pFile)
			{
			pFile = pDir = "";

			int i, j;
			j = path.Length;

			i = j - 1;
			// Splits after the last '\', '/' or ':'. The directory keeps
			// its trailing separator, e.g. "c:\a\b.htm" gives "c:\a\" and "b.htm".
			for (; i >= 0; i--)
				if (path[i] == '\\' || path[i] == '/' || path[i] == ':')
					break;

			if (i >= 0)
				{
				pDir = path;
				pDir = path.Substring(0, i+1);
				pFile = path.Substring(i+1);
				}
			else
				{
				pFile = path;
				pDir = "";
				}

			return true;
			}
#pragma warning restore 168

		
		// ons manual will stuff \\n's for \r\n's
		internal bool XlateCrLf (ref string str, bool CrLfToN)
			{
			int i, len;
			// Each replacement swaps two characters for two, so the string keeps its length.
			// "a\r\nb" becomes the text a, backslash, n, b, and the reverse direction turns it
			// back.
			if (False(str))
				return true;

			char[] chars = str.ToCharArray();
			len = str.Length;
			if (len < 2)
				return true;

			for (i=0; i < len-1; i++)
				{
				if (CrLfToN && chars[i] == '\r' && chars[i+1] == '\n')
					{
					chars[i] = '\\';
					chars[i+1] = 'n';

					}

				if (!CrLfToN && chars[i] == '\\' 
					&& chars[i+1] == 'n' )
					{
					chars[i] = '\r';
					chars[i+1] = '\n';
					}
				}

			str = new string(chars);
			return true;
			
			}


		internal bool XlateHexChars (ref string str)
			{
			int i, len, bytes;
			// Decodes %XX escapes in place: "a%20b" becomes "a b". The result is never longer than
			// the input, so twice the input length is always enough buffer.
			char[] chars31 = new char[ str.Length*2];

			if (False(str))
				return true;

			len	= str.Length;
			if (len == 0)
				return true;
			
			i = bytes =0;
			for (; i < len; i++, bytes++)
				{
				// A '%' needs two characters after it; one nearer the end is copied as it is.
				if (i+2 < len && str[i] == '%')
					{
					int res = HexStrToDec (str.Substring (i+1, 2), 2);
					chars31[bytes] = (char) res;
					i += 2;		// we moved two additional bytes
					}
				else
					chars31[bytes] = str[i];
				}
			// Only the first bytes characters form the new string; the terminator written here is
			// not part of it.
			chars31[bytes] = '\0';
			str = new string (chars31, 0, bytes);

			return true;
			}


		internal int HexStrToDec (string str, int len)
			{
			int	num = 0, digit = 1;
			int i;
			
			str = str.ToUpper();  // make it work with lower case also
			// Reads len characters from the right, each worth 16 times the one after it: "2f"
			// becomes "2F", 15 + 2*16 = 47. A character that is not a hex digit adds nothing but
			// still takes up a place.
			for (i = len-1; i >= 0; i--)
				{
				int ch = str[i];
				if (ch >= '0' && ch <= '9')
					num += digit * (ch - '0');
				if (ch >= 'A' && ch <= 'F')
					num += digit * (ch - 'A' + 10);
				digit *= 16;
				}
			return num;
			}

		
		//; HtsGetUsfList: get association Usf list
		//; Results:
		//;	Returns the UsfList value.
		
		public int  HtsGetUsfList()
			{
			return e.UsfList;
			}


		public bool HtsSetDocTitle(string title)
			{
			// The title is stored on the top instance, so every frame of a frameset shares one
			// title.
			Htn Htn = GetTopWindowPointer();

			if (True(title))
				Htn.DocTitle = title;
			else
				Htn.DocTitle = "";

			return true;
			}


		internal bool SetFrameTop (Htn e, Htn TopHtn)
			{
			// The parameter e hides the field of the same name here, so the given instance is
			// updated, not the current one; SetFrameParent and SetTopHtn work the same way.
			e.TopHtn = TopHtn;
			return true;
			}
	

		internal bool SetFrameParent (Htn e, Htn PrntHtn)
			{
			e.FrmParentHtn = PrntHtn;
			return true;
			}

		
		public bool HtsSetTarget(string target)
			{
			// Stored on the top instance, where GetWindowPointer and HtsGetTarget read it.
			Htn Htn = GetTopWindowPointer();
			if (True(target))
				Htn.TargetFrame = target;
			else
				Htn.TargetFrame = "";

			return true;
			}


		public bool HtsGetTarget(out string target)
			{
			Htn Htn = GetTopWindowPointer();
			target = Htn.TargetFrame;
			return true;
			}
		

		public bool HtsSetFrameName(string name)
			{
			// A null name is stored as an empty string, so later case-insensitive lookups never
			// compare against null.
			if (name != null)
				e.FrameName = name;
			else
				e.FrameName = "";

			return true;
			}


		public bool HtsSetDefaultTarget(string target)
			{
			if (True(target))
				e.DefTarget = target;
			else
				e.DefTarget = "";

			return true;
			}


		internal hc.ClsFrame GetFramePtr(Htn htn)
			{
			// When htn is this instance's frame parent, the instance's own frame record is
			// returned; otherwise the frame tree is searched.
			Htn PrntHtn = e.FrmParentHtn;

			if (PrntHtn == htn)  		// top level and no nested frames?
				return e.frame;

			if (e.frame.TotalFrames == 0)
				return null;

			return GetFramePtrII(e.frame, htn);
			}
		

		internal hc.ClsFrame GetFramePtrII(hc.ClsFrame FrameSet, Htn htn)
			{
			if (FrameSet.TotalFrames == 0)
				return null;

			int i;
			
			// Depth first: a nested frameset is searched fully before its later siblings, and the
			// first leaf frame owned by htn wins.
			for (i = 0; i < FrameSet.TotalFrames; i++)
				{
				hc.ClsFrame FrmPtr = FrameSet.child[i];

				if (FrmPtr.IsFrameSet)			// nested frame?
					{
					hc.ClsFrame fptr = GetFramePtrII(FrmPtr, htn);
					if (fptr != null)
						return fptr;
					}
				else
					{
					if (FrmPtr.htn == htn)
						return FrmPtr;
					}
				}

			return null;
			}

		public bool HtsGetCurPath(out string path)
			{
			path = e.FileName;
			int i, j;
			j = path.Length;
			i = j - 1;
			for (; i >= 0; i--)
				if (path[i] == '\\' || path[i] == '/' || path[i] == ':')
					break;

			// Unlike SplitPath, the separator is dropped: "c:\a\b.htm" gives "c:\a", and a name
			// without any separator gives "".
			if (i >= 0)
				path = path.Substring(0, i);
			else
				path = "";

			return true;
			}

		public bool HtsGetFrameName(out string name)
			{
			// The name returned is always FrameName.
			name = e.FrameName;
			hc.ClsFrame FramePtr = GetFramePtr(e);
			if (FramePtr != null)
				{
				if (FramePtr.name == name)
					FramePtr.name = name;
				}

			return true;
			}

		public bool HtsSetActiveWnd (Htn NewHtn)
			{
			// Stored on the top instance, where GetWindowPointer reads it when no target matches.
			Htn Htn = GetTopWindowPointer();
			Htn.ActiveHtn = NewHtn;
			return true;
			}

		public Htn HtsGetActiveWnd()
			{
			Htn Htn = GetTopWindowPointer();
			return Htn.ActiveHtn;
			}

		public Htn HtsGetActiveWnd2(string name)
			{
			// Searches from this instance's own frameset, not from the top, so only frames nested
			// below it are found.
			return LocateFrameWin(e, e.frame, name);
			}

		// locate frame by its name or target and return it's Htn pointer.
		// TopHtn is the top level Htn.

		internal Htn LocateFrameWin(Htn e, hc.ClsFrame FrameSet, string target)
			{
			// The parameter e hides the field of the same name and is only passed along. Returns
			// null for an empty frameset or when no frame has the name.
			if (FrameSet.TotalFrames == 0)
				return null;

			Htn Htn;
			int i;
			
			for (i = 0; i < FrameSet.TotalFrames; i++)
				{
				hc.ClsFrame FrmPtr = FrameSet.child[i];

				if (FrmPtr.IsFrameSet)			// nested frame?
					{
					Htn = LocateFrameWin(e, FrmPtr, target);
					if (Htn != null)
						return Htn;
					}
				else
					{
					// Frame names are compared without regard to case. A leaf frame whose instance
					// itself holds a frameset is searched as well, so names inside nested
					// documents are found too.
					if (string.Compare(FrmPtr.name, target, true) == 0)
						return FrmPtr.htn;

					if (FrmPtr.htn!=null && FrmPtr.htn.frame.TotalFrames > 0)
						{
						Htn = LocateFrameWin(FrmPtr.htn, FrmPtr.htn.frame, target);
						if (Htn != null)
							return Htn;
						}
					}
				}

			return null;
			}
		

		internal bool SetTopHtn (Htn e, Htn TopPtr)
			{
			e.TopHtn = TopPtr;
			return true;
			}

		internal bool IsFrameTop (Htn htn)
			{
			// True only for the top instance, and only when it actually holds frames.
			return htn == e.TopHtn && e.frame.TotalFrames > 0;
			}


		public bool HtsInViewMode()
			{
			return e.InViewMode;
			}

		
		public bool HtsModified()
			{
			// A frameset is modified if any of its frames is; otherwise the editor's own flag is
			// used, or false when the fields cannot be read.
			if (IsFrameTop(e))
				return FrameModified (e.frame);
			else
				{
				tc.StrTerField FlSt;
				if (tern.GetTerFields (out FlSt))
					return FlSt.modified;
				return false;
				}
			}

		internal bool FrameModified (hc.ClsFrame FrameSet)
			{
			tc.StrTerField FlSt;
			int i;
			
			// Stops at the first modified frame found, depth first.
			for (i = 0; i < FrameSet.TotalFrames; i++)
				{
				hc.ClsFrame FrmPtr = FrameSet.child[i];

				if (FrmPtr.IsFrameSet)			// nested frame?
					{
					if (FrameModified(FrmPtr))
						return true;
					}
				else
					{
					if (FrmPtr.htn.tern.GetTerFields(out FlSt))
						{
						if (FlSt.modified)
							return true;
						}
					}
				}

			return false;
			}


		public bool HtsSetReadOnly (bool ReadOnly)
			{
			e.InViewMode = ReadOnly;
			// The top of a frameset sets every frame and is itself always made read-only, whatever
			// ReadOnly is.
			if (IsFrameTop(e))
				{
				FrameSetReadOnly(e.frame, ReadOnly);
				return tern.TerSetReadOnly (true);
				}
			else
				return tern.TerSetReadOnly (ReadOnly);

			}


		public bool FrameSetReadOnly (hc.ClsFrame FrameSet, bool ReadOnly)
			{
			int i;
			for (i = 0; i < FrameSet.TotalFrames; i++)
				{
				hc.ClsFrame FrmPtr = FrameSet.child[i];

				if (FrmPtr.IsFrameSet)
					{
					if (FrameSetReadOnly (FrmPtr, ReadOnly))
						return true;
					}
				else
					FrmPtr.htn.tern.TerSetReadOnly (ReadOnly);

				}

			return false;
			}



		internal int  GetFlagListLevel (int flag)
			{
			// The paragraph flag word holds four 3-bit fields: list level in bits 0 to 2, list
			// type in 3 to 5, header in 6 to 8 and misc in 9 to 11.
			int bitoffset = 0;
			int bitcount = 3;

			return GetParaFlag (flag, bitoffset, bitcount);
			}
		

		internal int  GetFlagListType (int flag)
			{
			int bitoffset = 3;
			int bitcount = 3;

			return GetParaFlag (flag, bitoffset, bitcount);
			}

		internal int  GetFlagHdr (int flag)
			{
			int bitoffset = 6;
			int bitcount = 3;

			return GetParaFlag (flag, bitoffset, bitcount);
			}

		internal int  GetFlagMisc (int flag)
			{
			int bitoffset = 9;
			int bitcount = 3;

			return GetParaFlag (flag, bitoffset, bitcount);
			}


		internal bool SetFlagListLevel (ref int flag, int value)
			{
			int bitoffset = 0;
			int bitcount = 3;

			flag = SetParaFlag (flag, bitoffset, bitcount, value);

			return true;
			}


		internal bool SetFlagListType (ref int flag, int value)
			{
			int bitoffset = 3;
			int bitcount = 3;

			flag = SetParaFlag (flag, bitoffset, bitcount, value);

			return true;
			}


		internal bool SetFlagHdr (ref int flag, int value)
			{
			int bitoffset = 6;
			int bitcount = 3;

			flag = SetParaFlag (flag, bitoffset, bitcount, value);

			return true;
			}


		internal bool SetFlagMisc (ref int flag, int value)
			{
			int bitoffset = 9;
			int bitcount = 3;

			flag = SetParaFlag (flag, bitoffset, bitcount, value);

			return true;
			}



		internal int SetParaFlag (int flag, int BitOffset, int BitCount, int value)
			{
		  
			// For example, setting field offset 3 to 5 in 0x1FF: mask 7<<3 = 0x38, value 5<<3 =
			// 0x28, 0x1FF & ~0x38 = 0x1C7, result 0x1EF. Values wider than the field lose their
			// high bits, so 9 is stored as 1.
			int i, mask = 1;
			for (i=1; i < BitCount; i++)    // create only that many bits you wanted
				mask = mask * 2 + 1;            // all bits

			mask <<= BitOffset;             // shift the bits
			value <<= BitOffset;            // multiple to the bit position

			value &= mask;                  // mask out the bits

			flag &= ~mask;					// clear the bits
			return flag | value;			// insert the new value
			}


		internal int GetParaFlag (int flag, int BitOffset, int BitCount)
			{
			int i, mask = 1;
			for (i=1; i < BitCount; i++)    // create only that many bits you wanted
				mask = mask * 2 + 1;            // all bits

			mask <<= BitOffset;             // shift the bits

			// Reading offset 3 from 0x1EF gives 0x1EF & 0x38 = 0x28, shifted down to 5.
			int value = flag & mask;

			return value >> BitOffset;
			}


		internal int strcmpi (string str1, string str2)
			{
			// Negative, zero or positive as in string.Compare, ignoring case.
			return string.Compare(str1, str2, true);
			}

		//
		// shared methods can be called by derieved class also.
		public bool OurPrintf(params object[] msg)
			{
			// Items are joined with single spaces and a null item becomes "null object". An item
			// that converts to an empty string while the text is still empty adds no space, so
			// ("", "a") gives "a".
			string str1 = "";
			foreach (object o in msg)
				{
				if (str1.Length > 0)
					str1 += " ";

				if (o != null)
					str1 += o.ToString();
				else
					str1 += "null object";
				}

			// This calls the static two-argument overload, not this params method again, because a
			// normal-form match beats an expanded params form.
			return OurPrintf (str1, false);

			}
		
		
		public bool LogPrintf(params object[ ] msg)
			{
			string str1 = "";
			foreach (object o in msg)
				{
				if (str1.Length > 0)
					str1 += " ";

				if (o != null)
					str1 += o.ToString();
				else
					str1 += "null object";
				}

			return OurPrintf (str1, true);

			}

		public static bool StcPrintf (params object[] msg)
			{
			string str1 = "";
			foreach (object o in msg)
				{
				if (str1.Length > 0)
					str1 += " ";

				if (o != null)
					str1 += o.ToString();
				else
					str1 += "null object";
				}

			return OurPrintf (str1, false);

			}

		static bool OurPrintf (object msg, bool LogIt)
			{
		    string buffer;
			IntPtr hwndFindWindow = new IntPtr(0);
			IntPtr hwndEditControl;
			const string LogFile = @"c:\temp\ter.log";

			// Sends text either to a log file or to a debug viewer window. The window branch
			// returns true even when no such window is found.
			buffer = msg.ToString();

			// Each entry is appended in ASCII as the local time, an arrow and the text; if the
			// file cannot be opened, nothing is written and false is returned.
			if (LogIt)
				{
				StreamWriter LogFl = null;
				try
					{
					LogFl = new StreamWriter(LogFile, true, System.Text.Encoding.ASCII);
					}
				catch (Exception /*ex*/ )
					{
					return false;
					}

				// output a date also
				DateTime now = DateTime.Now;
				string strnow = now.ToString();
				
				LogFl.Write (strnow);
				LogFl.Write (" --> ");
				LogFl.WriteLine(buffer);
				LogFl.Close();
				}	
			else
                {
				    // find DebugView and send to that program
				hwndFindWindow = COp.Win32.FindWindow("DBWin", null);
				// The window is found by class name and its first child is taken as the edit
				// control that receives the text.
				if (hwndFindWindow != new IntPtr(0))
					{
					hwndEditControl = COp.Win32.GetWindow(hwndFindWindow, /*GW_CHILD*/5);
					if (hwndEditControl != new IntPtr(0))
						{
						bool	HasCtrlCodes = false;
						int		Length = buffer.Length;
						int		i;
						for (i=0; i < Length; i++)
							{
							if (buffer[i] < ' ')
								{
								HasCtrlCodes = true;
								break;
								}
							}

						// Text without control characters gets its line end appended here; text
						// with them is sent as it is and ends with a separate line end below, so
						// every message finishes its own line.
						if (!HasCtrlCodes)
							buffer= buffer + "\r\n";
               
						// 177 - EM_SETSEL
						// 194 - EM_REPLACESEL
						// 183 - EM_SCROLLCARET
             
						COp.Win32.SendMessage (hwndEditControl, 177, (IntPtr) 32767, (IntPtr) 32767);
						COp.Win32.SendMessage (hwndEditControl, 194, (IntPtr) 0, buffer);
						COp.Win32.SendMessage (hwndEditControl, 183, (IntPtr) 0, (IntPtr) 0);

						// add a trailing 0xod 0x0a
						if (HasCtrlCodes)
							{
							buffer = "\r\n"; // just end the line
							COp.Win32.SendMessage (hwndEditControl, 177, (IntPtr) 32767, (IntPtr) 32767);
							COp.Win32.SendMessage (hwndEditControl, 194, (IntPtr) 0, buffer);
							COp.Win32.SendMessage (hwndEditControl, 183, (IntPtr) 0, (IntPtr) 0);
							}	
						}
					}
				}

			return true;
			}


		internal bool DrawEval()
			{
			// Does nothing unless hc.eval is set. While the session has not expired, the message
			// appears only on every sixth call: calls one to five return at once, and the sixth
			// resets the counter and shows it.
			if (!hc.eval)
				return true;

			// prevent recursive DrawEval threads to cause exception system to hang
			// do not use lock() thread method since the 2nd thread will lock forever
			// until the first one exits.
			if (e.InDrawEval)
				return true;

			if (!hc.expired)
				{
				hc.EvalCounter++;
				if (hc.EvalCounter < 6)
					return true;

				hc.EvalCounter = 0;
				}

		
			e.InDrawEval = true;
			string str = "";
			str += "License key not set! HTML Add-on (v10) is now running in the demo mode.\n\n";
			str += "Please visit our web site: www.vendor.example to purchase the product.\n";
			str += "\n";
			str += "If you have already purchased a license for this product, please set the license \n";
			str += "using the HtsSetLicenseKey method.  Your license key is available in a \n";
			str += "distribution file called key.txt.";
			str += "\n";
			str += "\n";
			str += "\n";
			str += "Thank you.";
			ShowMessage(str, hc.expired? "Evaluation Session Expired!" : "Evaluation Message", MessageBoxButtons.OK);
		

			e.InDrawEval = false;
			// False only once the evaluation has expired, telling the caller to stop drawing.
			return !hc.expired;
			}


		internal DialogResult ShowMessage(string msg1, string msg2, MessageBoxButtons buttons)
			{
			// preserve focus
			bool Focused = tern.Focused;

			// Focus goes back to the editor afterwards only if it had focus before the box was
			// shown.
			DialogResult  result = MessageBox.Show (msg1, msg2, buttons);

			
			if (Focused)
				tern.Focus();
			
			return result;
			}



		internal bool PrintError(string desc, int code)
			{
			// Always returns false, so a caller can return its result directly as a failure.
			e.LastError = code;

			ShowMessage(desc, "Error", MessageBoxButtons.OK);

			return false;
			}


		public bool HtsSetUserTag (int id, string str)
			{
			int TagNum;
			// User tags are table entries of type 5; only the first entry with this id is found
			// and freed.
			for (TagNum = 0; TagNum < e.TotalTags; TagNum++)
				{
				if (e.TagTbl[TagNum].type == 5 && e.TagTbl[TagNum].id == id)
					break;
				}


			// An existing tag is freed before anything else, so passing an empty string deletes
			// the tag.
			if (TagNum < e.TotalTags)
         		ResetOneTag (TagNum);

			if (False(str) || str.Length == 0)
				return true;

			int RetCode;

			if (SaveTag (5, id, str)<0)
				RetCode = 0;	// failure
			else
				RetCode = 1;	// ok

			return RetCode > 0;

			}
		

		public bool HtsGetUserTag(int id, out string str)
			{
			string str2;
			int int1;
			// Returns false, with str empty, when no user tag has this id.
			int result = HtsGetTagData (5, id, 0, out int1, out int1, out str, out str2);

			return result >= 0;
			}




         
		public int HtsGetTagData (int type, int id, int start, out int int1, out int int2, 
					out string str1, out string str2)
			{
			int1 = int2 = 0;
			str1 = str2 = "";

			// The search starts at index start, so passing the returned index plus one finds the
			// next entry with the same type and id. Outputs stay 0 and "" when nothing is found.
			int i=start;
			for (; i < e.TotalTags; i++)
				{
				if (e.TagTbl[i].type == type && e.TagTbl[i].id == id)
					break;
				}

			if (i >= e.TotalTags)
				return -1;

			int1 = e.TagTbl[i].int1;
			int2 = e.TagTbl[i].int2;

			if (True(e.TagTbl[i].data1))
				str1 = e.TagTbl[i].data1;
			else
				str1 = "";

			if (True(e.TagTbl[i].data2))
				str2 = e.TagTbl[i].data2;
			else
				str2 = "";

			return i;

			}


		internal int SaveTag(int type, int id, string data1)
			{
			int i;
			// The first free entry (type 0) is reused; only when none is free does the table grow.
			for (i = 0;i < e.TotalTags; i++)
				{
				if (e.TagTbl[i].type == 0)		// reuse available
					break;
				}


			if (i == e.TotalTags)
				{
				// The table starts at 50 entries and grows by 50 at a time. With 50 entries all in
				// use, it grows to 100, TotalTags becomes 51 and slot 50 is written.
				if (e.TotalTags >= e.MaxTags)
					{
					if (e.MaxTags == 0)
						{
						e.TagTbl = new hc.ClsTag[50];
						for (int j = 0; j < 50; j++)
							e.TagTbl[j] = new hc.ClsTag();

						e.MaxTags = 50;
						}
					else
						{
						e.TagTbl = ReAlloc (e.TagTbl, e.MaxTags + 50);
						e.MaxTags += 50;
						}
					}
				// The new count makes slot i, which equals the old count, part of the table.
				if (e.MaxTags > e.TotalTags)  // do we have any new unused tags?
					e.TotalTags++;
				}

			if (i == e.TotalTags)			// no room?
				return -1;

			// always overwrite all fields
			e.TagTbl[i].type = type;
			e.TagTbl[i].id = id;
			e.TagTbl[i].data1 = data1;
			e.TagTbl[i].data2 = null;
			return i;
			}



		internal bool ResetTags()
			{
			int i;

			// Frees every entry and drops the table, so the next SaveTag starts over with a fresh
			// 50 entries.
			for (i = 0; i < e.TotalTags; i++)
				ResetOneTag (i);

			e.TagTbl = null;
			e.TotalTags = e.MaxTags = 0;

			return true;
			}
		

		internal bool ResetOneTag (int tag)
			{
			// Type 0 marks a free entry, which SaveTag reuses; freeing an entry that is already
			// free does nothing.
			if (e.TagTbl[tag].type == 0)
				return true;

			e.TagTbl[tag].data1 = e.TagTbl[tag].data2 = null;
			e.TagTbl[tag].type = 0;

			return true;
			}

		///////////////////////////////

		}
	}
