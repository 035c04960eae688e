/*
 * Edits an HTML-style document held in a text engine reached through tern. It sets paragraph kinds
 * (header level, list type and level, misc type, form membership), restyles fonts and sizes, and
 * inserts pictures, rules, hyperlinks and form fields; it also follows clicked links. Most
 * paragraph commands share one path: GetParaRange finds the paragraphs around the caret or
 * selection, TerGetParaInfo reads each selected one, its aux id is changed through the SetFlag
 * helpers, SetParaSpace recomputes spacing, TerCreateParaId builds a new paragraph id and
 * TerSetParaId applies it. Header, normal and misc commands then call UpdateLineFont to re-font
 * the text. Form fields are kept in e.InField (counted by e.TotalFields) and forms in e.form
 * (counted by e.TotalForms). Commands given empty arguments seed e's Dlg members, show a dialog
 * and read the answers back from the same members.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using static CalvoTia.TE.tc;

namespace CalvoTia.HT
{
	class CEdit : COp
	{
		internal CEdit(Htn Htn) : base(Htn){}
		/// <summary>
		/// Copies the text window rectangle into e.frame; if GetTerFields fails nothing changes.
		/// Frame sizes are computed and then applied, and only when TotalFrames is above zero.
		/// </summary>
		internal void EvResize(object sender, EventArgs ev)
		{
			StrTerField fld;

			if(tern.GetTerFields(out fld)){
				e.frame.x = fld.TerWinRect.X;
				e.frame.y = fld.TerWinRect.Y;
				e.frame.width = fld.TerWinRect.Width;
				e.frame.height = fld.TerWinRect.Height;

				if(e.frame.TotalFrames > 0){
					CalcFrameSizes(e.frame);
					ResizeFrames(e.frame);
				}
			}
		}
		/// <summary>
		/// Passes flags 0, so bit 1 is clear and paragraphs with larger-than-base text may become
		/// headers.
		/// </summary>
		public bool HtsRtfToHtml(String BasePictFile)
		{
			return HtsRtfToHtmlEx(BasePictFile,0);
		}

		/// <summary>
		/// Walks the document one paragraph at a time, averages the size of its visible characters,
		/// derives a LineType aux value (header level from that average, list type and level from
		/// bullet indents, misc 3 for some one-character paragraphs), stores it on paragraphs that
		/// had aux id 0, and finally rebuilds the document through e.HtsReformat, whose result is
		/// returned.
		/// </summary>
		public bool HtsRtfToHtmlEx(String BasePictFile, int flags)
		{
			int Line, BegLine, EndLine;
			int MaxCol, SumCol, NumPts;
			int BulletSize=0;
			int ReformatSize, char_format;
			String text, FontName;
			int[] font= null;
			int col;
			int NumChars = 0;
			int LineType = 0;
			int _base;
			Cursor hold=null;

			// The previous cursor is kept so it can be put back once the scan ends.
			hold = tern.Cursor;
			tern.Cursor = Cursors.WaitCursor;

			int firstindent, line;
			StrTerField fld;

			tern.GetTerFields(out fld);
			// The total line count lets the one-character case below leave the last line's
			// paragraph id alone.
			line = fld.TotalLines;

			EndLine = -1;
			e.PictCount = 0;
			// ReformatSize is the size GetFontInfo reports for font 0; it is the base against
			// which each paragraph's average is compared.
			tern.GetFontInfo(0, out FontName, out ReformatSize, out _base);
			while(GetParaRange(EndLine+1,out BegLine,out EndLine)){

				SumCol = 0;
				NumPts = 0;
				LineType=0;
				// MaxCol holds the font id of the last counted character; -1 forces a font lookup
				// on the first character.
				MaxCol = -1;
				for(Line=BegLine; Line<=EndLine; Line++){

					// Lines with no characters add nothing to the average.
					if((NumChars = tern.TerGetLine(Line, out text, out font))==0)
						continue;
					// A paragraph made of one line holding a single character 20, 22 or 12 is not
					// measured. Unless the next line is a bullet, its character becomes 15 and,
					// when it is not the last line, its paragraph id is set to fld.pfmt.
					if(NumChars == 1 && BegLine == EndLine){
						if(text[0] == 20 ||
								text[0]==22 ||
								text[0]==12){
							if(!LineIsBullet(Line+1)){
								text = (char)15 + text.Substring(1);
								tern.TerSetLine(Line, text, font);
								if((Line+1)<line) tern.TerSetParaId(Line,Line,fld.pfmt);
							}
							continue;
						}
					}

					// These control characters are left out of both the sum and the count.
					for(col=0; col<NumChars; col++){
						if(text[col]==21 || text[col]==15 ||
								text[col]==19 || text[col]==18 ||
								text[col]==20 || text[col]==22 ||
								text[col]==17 || text[col]==16 ||
								text[col]==12)
							continue;

						// A font is looked up only when the font id changes; a run in the same
						// font reuses BulletSize. Example: fonts 5, 5, 7 with sizes 12, 12, 20
						// give SumCol 44 and NumPts 3, so the average is 14 after integer
						// division.
						if(font[col] != MaxCol){
							// If the font cannot be read, the rest of this line is skipped.
							if(!tern.GetFontInfo(font[col],
										out FontName,out char_format,out _base))
								break;
							// Characters whose font has base flag 64 are not counted; MaxCol is
							// not updated, so the next character in that font is looked up again.
							if(True(_base & 64))
								continue;
							MaxCol = font[col];
							BulletSize = char_format;
							SumCol+=BulletSize;
							NumPts++;
						}
						else{
							SumCol+=BulletSize;
							NumPts++;
						}

					} /* for(col=0; ... */
				} /* for(Line=BegLine; ... */
				// An empty paragraph takes the base size, so it never exceeds the base and never
				// becomes a header.
				if(NumPts==0)
					char_format = ReformatSize;
				else
					char_format = SumCol/NumPts;

				// The average is shifted by the gap between HtsFont[0].PointSize and the base,
				// then the first level from 1 to 7 whose PointSize it reaches wins. Example: base
				// 10, HtsFont[0] 12, average 16 gives 18; with HtsFont[1..3] at 24, 18 and 14 the
				// paragraph becomes header level 2.
				if(char_format > ReformatSize && !True(flags & 1)){
					char_format = char_format + e.HtsFont[0].PointSize - ReformatSize;
					if(char_format >= e.HtsFont[1].PointSize)
						SetFlagHdr(ref LineType,1);
					else if(char_format >= e.HtsFont[2].PointSize)
						SetFlagHdr(ref LineType,2);
					else if(char_format >= e.HtsFont[3].PointSize)
						SetFlagHdr(ref LineType,3);
					else if(char_format >= e.HtsFont[4].PointSize)
						SetFlagHdr(ref LineType,4);
					else if(char_format >= e.HtsFont[5].PointSize)
						SetFlagHdr(ref LineType,5);
					else if(char_format >= e.HtsFont[6].PointSize)
						SetFlagHdr(ref LineType,6);
					else if(char_format >= e.HtsFont[7].PointSize)
						SetFlagHdr(ref LineType,7);
				}

				int leftindent, align, RBflag;

				// align is only a sink for unwanted outputs. char_format now receives the
				// paragraph's existing aux id, which decides below whether LineType is stored; if
				// the call fails it keeps the average size instead.
				if(tern.TerGetParaInfo(EndLine, out leftindent,out align,
					out firstindent,out align, out align, out char_format,
					out align, out align, out align, out align,
					out align, out RBflag)){

					if(True(RBflag & 8) && firstindent<0){
						/* it is the beggining of a bullets-list paragraph */
						bool ord=true;
						// The level comes from the combined left and first indent, one step per
						// 720, clamped to 1..7. Example: left 1440 and first -360 give 1080, so
						// 1080/720+1 = level 2.
						int li = leftindent+firstindent;
						int level = li/720+1;
						if(level<1) level=1;
						if(level>7) level=7;
						int n;
						// An ordered bullet maps to list type 2, otherwise to 1; ord is
						// overwritten by the call.
						tern.TerGetBulletInfo(0, EndLine, out ord, out n, out n,out n, out n);

						SetFlagListType(ref LineType, ord ? 2 : 1);
						SetFlagListLevel(ref LineType, level);
						LineType |= 8192;
					}
					// NumChars here belongs to the paragraph's only line, because BegLine equals
					// EndLine.
					if(True(RBflag & 65776) && BegLine==EndLine && NumChars==1)
						SetFlagMisc(ref LineType,3);
				}

				// Only paragraphs whose aux id was 0 get the derived LineType, so kinds set
				// earlier are kept.
				if(char_format==0)
					tern.TerSetParaAuxId(BegLine,EndLine,LineType);
			} /* while GetParaRange */

			tern.Cursor = hold;
			// The modify flag is cleared before the rebuild; HtsReformat restores it only when it
			// was set on entry.
			tern.TerSetModify(false);
			// InRtfToHtml is true only while the reformat runs and is reset before returning.
			e.InRtfToHtml = true;
			bool reformatted = e.HtsReformat();
			e.InRtfToHtml = false;

			return reformatted;
		}
		/// <summary>
		/// Rebuilds the document by writing it with HtsWrite, clearing the window and reading the
		/// written file back. The order matters: the window may only be cleared once filen holds
		/// the written copy. File name, picture base, modify flag and IgnoreActiveWnd are restored
		/// on the success path.
		/// </summary>
		public bool HtsReformat()
		{
			String filen;
			StrTerField fld;
			String SaveName;
			bool ActWnd = (e == e.HtsGetTopWin());
			bool SaveIgnoreActive = e.IgnoreActiveWnd;

			e.IgnoreActiveWnd = true;
			tern.GetTerFields(out fld);
			SaveName=e.FileName;

			String Save_BasePictFile = e.DefBasePictFile;
			// With no file name, TerDocName supplies one, so the picture base can still be
			// derived.
			if(e.FileName.Length==0) tern.TerDocName(true,ref e.FileName);
			if(e.FileName.Length>0){
				int i;

				e.DefBasePictFile = e.FileName;
				// Scans back over the last path segment and cuts at every '.', so everything from
				// the first dot in that segment is removed. Example: "C:\docs\a.b.htm" becomes
				// "C:\docs\a". The scan stops at '\', '/' or ':' with i at that separator, or at
				// -1.
				for(i=e.DefBasePictFile.Length-1; i>=0; i--){
					if(e.DefBasePictFile[i]=='\\' || e.DefBasePictFile[i]=='/' || e.DefBasePictFile[i]==':') break;
					if(e.DefBasePictFile[i]=='.')
						e.DefBasePictFile=e.DefBasePictFile.Substring(0, i);
				}

				// Keeps at most four characters after the separator before appending "_". Example:
				// "C:\docs\longname" with i = 7 keeps 12 characters, giving "C:\docs\long_"; with
				// no separator, i is -1 and the first four characters are kept.
				e.DefBasePictFile = e.DefBasePictFile.Substring(0, Math.Min(i+5, e.DefBasePictFile.Length));
				e.DefBasePictFile +=  "_";
			}


			// Mode 1 writes the document and reports the file written in filen, which is read back
			// below.
			if(!e.HtsWrite(1,null,out filen,false))
				return false;

			if(!e.HtsClearWindow())
				return false;

			// Bit 1 of HtsOpFlags is set only for the duration of the read.
			e.HtsOpFlags |= 1;
			if(!e.HtsRead(1,null,filen,null))
				return false;
			hc.ResetUintFlag(ref e.HtsOpFlags, 1);

			e.DefBasePictFile =  Save_BasePictFile;
			// fld was captured before the rewrite, so the document is marked modified again only
			// if it was modified on entry.
			if(fld.modified)
				tern.TerSetModify(true);
			e.FileName = SaveName;

			e.IgnoreActiveWnd = SaveIgnoreActive;
			return true;
		}
		/// <summary>
		/// Looks for the anchor name inside hyperlink fields, first wrapped in double quotes and
		/// then in single quotes, with "=" plus the name as the replace text. The first pass that
		/// finds it scrolls that line to the top. If neither pass finds it, the method returns
		/// false.
		/// </summary>
		public bool HtsPositionName(String name)
		{
			int Line =0;
			int Col = 0;

			String search;
			String replace;

			int i;
			const int MAXRUNS = 2;

			for(i=0; i<MAXRUNS; i++){
				String letter;

				if(i==0)
					letter = new String('"',1);
				else
					letter = new String('\'',1);

				search=letter + name + letter;
				replace=new String('=',1)+name;

				// Both passes search from the start of the document.
				Col=0;
				Line=0;
				if(tern.TerFindHlinkField(search, replace, ref Line, ref Col))
					break;
			}

			if(i==MAXRUNS) return false;

			tern.TerPosLineAtTop(Line, true);

			return true;
		}
		/// <summary>
		/// Computes spacing for a paragraph from its aux id. Both outputs stay 0 unless the line's
		/// numcols value is zero, font_flg bits 384 are clear, there is no list type, and the misc
		/// type is neither 4 nor 2. Headers get half again before and half less after. Example:
		/// before 100 and after 60 give 150 and 30. The method returns false only when the line
		/// cannot be read.
		/// </summary>
		internal bool SetParaSpace(int line, int ParaAuxId, out int SpaceBefore, out int SpaceAfter)
		{
			SpaceBefore = 0;
			SpaceAfter = 0;
			int font_flg, numcols, a;

			if(!tern.TerGetLineInfo(line, out a,out numcols,
					out a,out a,out a,out a,out font_flg,out a))
				return false;
			if(numcols==0 && False(font_flg & 384)){
				int ltype = GetFlagListType(ParaAuxId);
				int hlvl = GetFlagHdr(ParaAuxId);
				int misc = GetFlagMisc(ParaAuxId);

				if(ltype==0 && misc!=4 && misc!=2){
					SpaceBefore = e.ParaSpaceBefore;
					if(hlvl>0)
						SpaceBefore += (e.ParaSpaceBefore/2);
					SpaceAfter = e.ParaSpaceAfter;
					if(hlvl>0)
						SpaceAfter -= (e.ParaSpaceAfter/2);
				}
			}
			return true;
		}
		/// <summary>
		/// Re-fonts one line after its paragraph changes kind from PreAuxId to NewAuxId. Each kind
		/// maps to an HtsFont index: header level 1..7 as is, misc 1 to 9, misc 2 to 8, misc 4 to
		/// 12, anything else to 0. The style bits of the old kind are removed from each character
		/// and those of the new kind added, and the colors come from the new entry.
		/// </summary>
		internal bool UpdateLineFont(int line, int PreAuxId, int NewAuxId )
		{
		int numchs, ch, align, li;
		String text;
		int[] font;
		Color c1, c2,new_c1,new_c2;
		int flags, PictFlags;
		int preHdr=0, newHdr=0;
		int bbr, AuxId, FontSize, a;
		String fn = "";
		bool StyleFont;
		Rectangle r = new Rectangle();

			li = GetFlagListType(PreAuxId);
			// List type 5 with bit 0x4000 adds style bit 2 to the old kind, mirroring the same
			// test for the new kind.
			if(li==5 && True(PreAuxId & 0x4000))
				preHdr |= 2;
			align = 0;


			int blevel = GetFlagHdr(PreAuxId);
			if(blevel>0)
				align = blevel;
			else{
			int bm = GetFlagMisc(PreAuxId);
				if(bm==1)
					align = 9;
				else if(bm==2)
					align = 8;
				else if(bm==4)
					align = 12;
			}
			preHdr |= e.HtsFont[align].style;
			// Text in the font of the heading or pre type it leaves takes the new type's font.
			int PreFont = (align>=1 && align<=7) || align==12 ? align : -1;



			li = GetFlagListType(NewAuxId);
			if(li==5 && True(NewAuxId & 0x4000))
				newHdr |= 2;
			align=0;

			blevel = GetFlagHdr(NewAuxId);
			if(blevel>0)
				align = blevel;
			else{
			int bm = GetFlagMisc(NewAuxId);
				if(bm==1)
					align = 9;
				else if(bm==2)
					align = 8;
				else if(bm==4)
					align = 12;
				else if(NewAuxId==0)
					align = 0;
			}

			// StyleFont is true when the new kind is a header or misc 4 (index 12); such text
			// takes the kind's size and face rather than its own.
			StyleFont=!(align<1 || align>7) || align == 12;
			newHdr |= e.HtsFont[align].style;
			int NewFont = align;

			numchs=tern.TerGetLine(line, out text, out font);

			int LastFont=0;
			PictFlags=0;
			bbr=0;
			c1=CLR_BLACK;
			c2=CLR_WHITE;
			AuxId=FontSize=0;

			// Font details are read once per run of one font id; the first character always reads
			// them.
			for(ch=0 ; ch<numchs ; ch++){

				if(font[ch]!=LastFont || ch==0){

					tern.TerGetPictInfo(font[ch],
							out PictFlags,
							out r,
							out a,
							out bbr);
					tern.TerGetTextColor(font[ch],out c1,
													out c2);

					tern.GetFontInfo(font[ch], out fn, out FontSize, out a);
					AuxId = tern.TerGetFontAux1Id(font[ch]);

					LastFont=font[ch];
				}

				// Characters with picture flags 192 are skipped and keep their font.
				if(True(PictFlags & 192))
						continue;

				flags = 0;
				// With PreFont at -1 this is never true. Example: leaving header 2, characters
				// with bbr 2 or 42 match and take NewFont.
				bool InPreFont = bbr<60 && bbr%20 == PreFont;
				if(InPreFont)
					align = NewFont;

				// The entry's own text and background colors replace the character's only when
				// they differ from the defaults, black text and white background.
				if(!IsSameColor(e.HtsFont[align].TextColor,CLR_BLACK))
					new_c1=e.HtsFont[align].TextColor;
				else new_c1=c1;

				if(!IsSameColor(e.HtsFont[align].TextBkColor,CLR_WHITE))
					new_c2=e.HtsFont[align].TextBkColor;
				else new_c2=c2;

				// bbr 20..39 selects link style and color; 0..19 and 40..59 select HtsFont index
				// bbr or bbr-40; 60 and above keep flags 0 and the current align. align is not
				// reset per character, so a link character keeps the index set by the character
				// before it.
				if(bbr >= 20 && bbr<40){
					flags = 16384 | e.LinkStyle;
					new_c1 = e.LinkColor;
				}
				else if(bbr<60){
					int f;
					if(bbr<20) f=bbr; else f=bbr-40;

					int f2 = preHdr | e.HtsFont[f].style;
					flags = PictFlags;
					hc.ResetUintFlag(ref flags,f2);
					flags |= newHdr;
					if(!StyleFont && !InPreFont)
						align = f;
				}

				// For header-style text the aux id, size and face name are cleared so RetrieveFont
				// falls back to the kind's own font.
				if(StyleFont || InPreFont)
					AuxId = FontSize = 0;
				// bbr of 20 or more passes true as the fifth RetrieveFont argument.
				int ifnt = bbr<20 ? 0 : 1;
				font[ch]=RetrieveFont(align,flags,new_c1,new_c2,
						ifnt !=0,
						AuxId, FontSize,
						StyleFont || InPreFont? null : fn,
						e.DocWinCharSet, 0);
			}
			// The font array was changed in place; writing it back applies the new fonts to the
			// line's unchanged text.
			tern.TerSetLine(line, text, font);
			return true;
		}
		/// <summary>
		/// Accepts seven sizes only when they are strictly increasing; any tie or inversion returns
		/// false and leaves hc.FontSize unchanged.
		/// </summary>
		public static bool HtsSetFontSizeTbl(int size1, int size2, 
			int size3, int size4, int size5, int size6, int size7)
		{
			if(size1>=size2) return false;
			if(size2>=size3) return false;
			if(size3>=size4) return false;
			if(size4>=size5) return false;
			if(size5>=size6) return false;
			if(size6>=size7) return false;

			hc.FontSize[0] = size1;
			hc.FontSize[1] = size2;
			hc.FontSize[2] = size3;
			hc.FontSize[3] = size4;
			hc.FontSize[4] = size5;
			hc.FontSize[5] = size6;
			hc.FontSize[6] = size7;

			return true;
		}

		/// <summary>
		/// Sets the size of the selection, or of the typing font when nothing is selected. size is
		/// -7..7 (relative) or 1..7 (absolute); 0 or an out-of-range value opens a dialog seeded
		/// from HtsGetFontSize. Absolute sizes are stored as 100 plus the size, so 4 becomes 104,
		/// while relative results are stored as 1..7.
		/// </summary>
		public bool HtsSetFontSize(int size, bool relative, bool repaint)
		{
			int style = 0;
			int Line, col, NumCols, fornt_sz;
			String text;
			int[] font= null;
			int last_col;
			Color TextColor = CLR_BLACK, TextBkColor = CLR_WHITE;
			int FontId;
			int PointSize = 0;
			int LastFontId;
			int LastFontPaqId=0;
			int LastFontFieldId=0;
			int HdrVal, FormVal=0;
			int ParaAuxId=0;

			String LastFontFamily="";
			String LastFontFieldCode="";
			int IgnoreFirst, IgnoreLast;
			int B=0;
			Rectangle r = new Rectangle();

			if(size == 0 || size < -7 ||
				size > 7){

				size = HtsGetFontSize(out relative);

				// A relative size is reported as BaseFontSize + n; the dialog shows n.
				e.DlgInt1 = relative ? size - e.BaseFontSize : size;
				e.DlgInt2 = relative ? 1: 0;

				if(!CallDialogBox(new htsdlg_font_size(e)))
					return false;

				size = e.DlgInt1;
				relative = True(e.DlgInt2);
			}
			if(size>7)
				size = 7;

			// A relative change of 0 is a no-op that still reports success.
			if(relative){
				if(size<-7)
					size = -7;
				if(size==0)
					return true;
			}
			else{
				if(size<1) size=1;
				size += 100;
			}

			tern.TerNormalizeBlock();

			StrTerField lf;
			if(!tern.GetTerFields(out lf)) return false;
			bool EffectiveRtf = false;
			// Only HilightType 0 (caret only) and 2 are handled; any other type returns false.
			if(lf.HilightType == 2 || lf.HilightType == 0){
				if(lf.HilightType == 0 )
					EffectiveRtf=true;

				int _s, _sc, _e, _ec;

				if(EffectiveRtf){
					_s = _e = lf.CurLine;
					_sc=_ec=lf.CurCol;
				}else if(lf.HilightEndRow >= lf.HilightBegRow){
					_s=lf.HilightBegRow;
					_sc=lf.HilightBegCol;
					_e=lf.HilightEndRow;
					_ec=lf.HilightEndCol;
				}else{
					_s=lf.HilightEndRow;
					_sc=lf.HilightEndCol;
					_e=lf.HilightBegRow;
					_ec=lf.HilightBegCol;
				}

				for(Line=_s; Line<=_e; Line++){

					// A paragraph that cannot be read leaves its line untouched.
					if(!tern.TerGetParaInfo(Line, out fornt_sz, out fornt_sz,
						out fornt_sz, out fornt_sz,
						out fornt_sz, out ParaAuxId,
						out fornt_sz, out fornt_sz, out fornt_sz,
						out fornt_sz, out fornt_sz, out fornt_sz))
						continue;
					// HdrVal maps the paragraph kind to an HtsFont index the same way
					// UpdateLineFont does: header level, or misc 1, 2, 4 to 9, 8, 12, else 0.
					HdrVal=0;
					int h;
					if((h=GetFlagHdr(ParaAuxId))>0)
						HdrVal = h;
					else{
						int m=GetFlagMisc(ParaAuxId);
						if(m>0){
							if(m==1)
								HdrVal = 9;
							else if(m==2)
								HdrVal = 8;
							else if(m==4)
								HdrVal = 12;
						}
					}

					NumCols=tern.TerGetLine(Line, out text, out font);

					// The first line starts at the selection's start column, the last stops before
					// its end column, and lines between are done whole.
					if(Line==_s)
						IgnoreFirst=_sc;
					else
						IgnoreFirst=0;

					if(Line==_e)
						IgnoreLast=_ec;
					else
						IgnoreLast=NumCols;

					last_col=0;
					// With no selection, the loop runs exactly once. It changes only the effective
					// font and leaves through a break, so the line is written back unchanged.
					for(col=IgnoreFirst; col<IgnoreLast || EffectiveRtf; col++){
						if(font[col]!=last_col || col==IgnoreFirst || EffectiveRtf){
							int f;
							if(EffectiveRtf)
								f = tern.TerGetEffectiveFont();
							else
								f = font[col];
							tern.TerGetPictInfo(f, out FormVal, out r,
								out fornt_sz,
								out B);
							tern.TerGetTextColor(f, out TextColor, out TextBkColor);
							tern.GetFontInfo(f, out LastFontFamily, out fornt_sz, out LastFontId);
							LastFontPaqId = tern.TerGetFontAux1Id(f);
							LastFontFieldId = tern.TerGetFontFieldId(f);
							tern.TerGetFontFieldCode(f,out LastFontFieldCode);
							last_col=f;
						}

						// Picture fonts (flags 192) keep their size; as the typing font one ends the loop.
						if(True(FormVal & 192)){
							if(EffectiveRtf) break;
							continue;
						}

						int paq_font_sz = LastFontPaqId;
						// A relative change starts from the character's absolute size when its aux
						// id is above 100, otherwise from BaseFontSize, and the sum is clamped to
						// 1..7. Example: stored 103 with +2 gives 5; stored 0 with BaseFontSize 3
						// and -4 gives 1.
						if(relative){
							if(paq_font_sz > 100){
								paq_font_sz -=100;
								PointSize = paq_font_sz + size;
							}
							else
								PointSize = e.BaseFontSize + size;
							if(PointSize<1) PointSize=1;
							if(PointSize>7) PointSize=7;
						}
						else
							PointSize = size;

						style = 0;

						// Style bits are chosen from B as in UpdateLineFont: 20..39 is link style,
						// below 20 or 40..59 removes that HtsFont entry's style from FormVal.
						if(B >= 20 && B<40)
							style = 16384 | e.LinkStyle;
						else if(B<60){
							int f;
							if(B<20) f=B; else f=B-40;

							int st = e.HtsFont[f].style;
							style = FormVal;
							hc.ResetUintFlag(ref style,st);

						}
						int x = HdrVal;
						int y = style;
						Color c2 = TextColor;
						Color c3 = TextBkColor;
						string facename = LastFontFamily;
						int z;

						if(B<20) z = 0; else z = 1;

						// PointSize goes in the slot where UpdateLineFont passes the aux id, with
						// 0 as size; it is read back through TerGetFontAux1Id above and in
						// HtsGetFontSize.
						FontId=RetrieveFont(x, y, c2, c3,
							z != 0, 
							PointSize, 0, 
							facename, 
							e.DocWinCharSet, 0);

						// A font inside a field is mapped through TerGetFieldFont so it keeps its
						// field id and code.
						if(LastFontFieldId>0)
							FontId = tern.TerGetFieldFont(FontId,LastFontFieldId,
								LastFontFieldCode);
						if(EffectiveRtf){
							tern.TerSetEffectiveFont(FontId);
							break;
						}
						font[col]=FontId;

					} /*for col */

					tern.TerSetLine(Line, text, font);

				} /* for lines */
				// Repaint happens only for a selection; changing the typing font alters no visible
				// text.
				if(repaint && !EffectiveRtf) tern.TerRepaint(false);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Decodes the typing font's aux id. Above 100 is absolute (105 gives 5); 0 is absolute 3;
		/// any other value is returned as relative, raised to at least -7. Every result is capped
		/// at 7.
		/// </summary>
		public int HtsGetFontSize(out bool relative)
		{
		int size;
		int f = tern.TerGetEffectiveFont();
			size=tern.TerGetFontAux1Id(f);
			relative = false;
			if(size >100)
				size-=100;
			else if(size==0)
				size=3;
			else{
				relative = true;
				if(size<-7) size=-7;
			}
			if(size>7) size=7;
			return size;
		}

		/// <summary>
		/// Sets the default text color only when it differs from CurTextColor; TextColorSet stays
		/// true afterwards. The result is always true.
		/// </summary>
		public bool HtsSetNewTextColor(Color color)
		{
			if(!IsSameColor(color, e.CurTextColor)){
				tern.TerSetDefTextColor(color, true);
				e.CurTextColor = color;
				e.TextColorSet = true;
			}

			return true;
		}

		/// <summary>
		/// set false reverts to TextDefBkColor. The page color is changed and the window
		/// invalidated only when the color really changes; BkColorSet records whether the current
		/// color differs from the default.
		/// </summary>
		public bool HtsSetNewBkColor(Color color, bool set)
		{
			if(set)
				e.NewWinBkColor = color;
			else
				e.NewWinBkColor = e.TextDefBkColor;

			if(!IsSameColor(e.NewWinBkColor,e.CurWinBkColor)){
				e.CurWinBkColor = e.NewWinBkColor;
				tern.TerSetPageBkColor(e.CurWinBkColor);
				tern.Invalidate();
			}

			e.BkColorSet = (e.CurWinBkColor != e.TextDefBkColor ? true: false);
			return true;
		}

		/// <summary>
		/// SetPictFileName uses this base when it is given no base of its own.
		/// </summary>
		public bool HtsSetPictFileBase(String name)
		{
			e.DefBasePictFile = name;
			return true;
		}

		/// <summary>
		/// A non-empty name is loaded with InsertHtmlPict; if that returns 0, the background and
		/// BkndPictFile stay as they were. An empty name clears the background picture and the
		/// stored name.
		/// </summary>
		public bool HtsSetBkPict(String PictFile)
		{

			if(True(PictFile) && PictFile.Length>0 ){
				int pict=InsertHtmlPict(PictFile,0);

				if(pict>0) {
					tern.TerSetBkPictId(pict, 2, true);
					e.BkndPictFile = PictFile;
				}
			}
			else{
				tern.TerSetBkPictId(0, 2, true);
				e.BkndPictFile = "";
			}
			return true;
		}

		/// <summary>
		/// Inserts a picture at the caret and returns its id, or 0 on any refusal. It refuses when
		/// an input picture cannot be a field here, when the caret line has flag 256, or when the
		/// caret font has base flag 64 (with a beep). Without a file name a dialog repeats until a
		/// valid picture is chosen or it is cancelled.
		/// </summary>
		public int HtsInsertPicture(String file, int align, bool IsMap,
			bool IsInput, bool repaint)
		{
			int style,line,col,i;
			int ImgId = 0;
			int _base;
			String text,BasePictFile;
			StrTerField fld;
			hc.ClsField field=null;
			hc.ClsHtml html = null;
			hc.ClsHtmlGroup group=null;


			if(IsInput && !CanInsertField(true)) return 0;

			if(!tern.GetTerFields(out fld)) return 0;
			line = fld.CurLine;

			if(!tern.TerGetLineInfo(line, out i,out i,out i,out i,
				out i,out i,out style,out i))
				return 0;
			if(True(style & 256))
				return 0;

			col = fld.font[fld.CurCol];

			tern.GetFontInfo(col, out text, out i, out _base);
			if(True(_base & 64)){
				COp.Win32.MessageBeep(0);
				return 0;
			}

			e.DlgString1="";
			// An empty name is treated like no name, so the dialog is shown.
			if(True(file) && file.Length==0)
				file=null;


			for( ;; ){

				if(file==null){
					e.DlgInt3 = IsInput? 1 : 0;

					if( !CallDialogBox(new htsdlg_picture(e)))
						return 0;

					BasePictFile=e.DlgString1;
					IsMap=True(e.DlgInt1);
					align=e.DlgInt2;
				}else{
					BasePictFile=file;
					// For a given file only alignments 1..4 are kept, anything else becomes 0;
					// InsertHtmlPict itself is passed only 1 or 2.
					switch(align){
					case 1:
					case 2:
					case 3:
					case 4:break;
					default:
						align = 0;
						break;
					}
				}

				int a=align;
				switch(a){
				case 1:
				case 2:break;
				default:
					a=0;
					break;
				}

				if((ImgId=InsertHtmlPict(BasePictFile,a))==0){
					// After a dialog choice fails, the dialog opens again; a name given by the
					// caller fails at once with an error.
					if(file==null) continue;

					PrintError("Invalid Picture File",12);
					return 0;
				}
				break;
			}
			tern.TerPictLinkName(ImgId, false, ref BasePictFile);

			style = 128;


			// Style 16384 is added when the caret font has base 16384, when the picture is an
			// input, or when the previous character's font has base flag 64.
			if(True(_base & 16384) || IsInput) style |= 16384;
			else if(fld.CurCol>0){
				int _f = fld.font[fld.CurCol-1];
				tern.GetFontInfo(_f, out text, out i, out _f);
				if(True(_f & 64)) style |= 16384;
			}

			if(IsInput){
				if(!PreInsertField(out html,out group,out field)) return 0;
				field.type=8;
			}

			int a1 = 0;
			if(IsMap) a1 = 1;
			// An input picture records 2 plus the index of the field PreInsertField just reserved;
			// JumpLink maps such a value back to InField[value-2] when the picture is clicked.
			if(IsInput) a1 = 2 + (e.TotalFields-1);

			tern.TerSetPictInfo(ImgId, style, align, a1);
			// Alignments 3 and 4 place the picture in frame mode 1 or 2.
			if(align==3 ||
				align==4){
				int n = align == 3 ? 1: 2;
				tern.TerSetPictFrame(ImgId, n, false);
			}
			tern.TerInsertObjectId(ImgId, repaint);

			return ImgId;
		}
		/// <summary>
		/// Gives a picture a file name and saves it, unless it already has a link name. The name is
		/// the base (its extension cut from the last segment, then "_") or DefBasePictFile, plus
		/// the running PictCount, plus an extension. Example: base "img\photo.gif" with count 3
		/// gives "img\photo_3.JPG". The method returns false only if the link name cannot be read.
		/// </summary>
		internal bool SetPictFileName(int pict, String BasePictFile)
		{
		String filename="";

			if(!tern.TerPictLinkName(pict, true, ref filename))
				return false;

			if(filename.Length>0)
				return true;

			e.PictCount++;
			// DefBasePictFile is used as is; HtsReformat sets it with a trailing "_".
			if(BasePictFile==null || BasePictFile.Length==0)
				filename=e.DefBasePictFile;
			else{
				int i;
				filename=BasePictFile;
				// This strips the extension from the last path segment only. The scan stops at the
				// first '\', '/' or ':' found from the end.
				for(i=filename.Length-1; i>=0; i--){
					if(filename[i]=='\\' || filename[i]=='/' || filename[i]==':') break;
					if(filename[i]=='.')
						filename=filename.Substring(0, i);
				}
				filename +=  "_";
			}
			filename +=  e.PictCount.ToString();


			// HtsFlags bit 512 selects EMF and HtsFlags2 bit 2048 selects BMP; otherwise JPEG is
			// tried, and PNG is written when TerSavePict2 reports failure.
			if(True(e.HtsFlags & 512)){
				filename +=  ".EMF";
				tern.TerSavePict(pict,filename,ImageFormat.Emf);
			} else if(True(e.HtsFlags2 & 2048)){
				filename +=  ".BMP";
				tern.TerSavePict(pict,filename,ImageFormat.Bmp);
			} else {
				string tmp=filename;
				filename=tmp + ".JPG";
				if(!tern.TerSavePict2(pict,filename,ImageFormat.Jpeg,true)){
					filename=tmp + ".PNG";
					tern.TerSavePict(pict,filename,ImageFormat.Png);
				}
			}

			// Storing the name as the picture's link name makes a later call return early without
			// saving again.
			tern.TerPictLinkName(pict, false, ref filename);
			return true;
		}
		/// <summary>
		/// Inserts a rule paragraph before the caret line, which must have line flag 4. The new
		/// paragraph keeps tabs, style and pflags other than bit 16, drops header and list kinds,
		/// and takes misc type 3; HtsParaNormal, HtsSetMiscParaType, HtsSetListEx and HtsSetHeader
		/// all skip misc 3 paragraphs.
		/// </summary>
		public bool HtsInsertRule(bool repaint)
		{
		int Line, SpaceBefore, SpaceAfter, SpaceBetween, NewStyleId;
		int LeftIndent, RightIndent, FirstIndent, ParaFlags;
		int TabId, StyleId, shading, pflags;
		StrTerField fld;

			if(!tern.GetTerFields(out fld)) return false;
			Line = fld.CurLine;

		int LineFlags, _a, PfmtLineType;

			if(!tern.TerGetLineInfo(Line, out _a,out _a,out _a,
				out _a,out _a,out _a,out LineFlags,out _a))
				return false;
			if(False(LineFlags & 4))
				return false;
			if(!tern.TerGetParaInfo(Line, out LeftIndent, out RightIndent,
				out FirstIndent, out TabId, out StyleId,
				out PfmtLineType, out shading,
				out pflags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags))
				return false;

			SetFlagHdr(ref PfmtLineType, 0);
			SetFlagListType(ref PfmtLineType, 0);
			SetFlagListLevel(ref PfmtLineType, 0);
			SetFlagMisc(ref PfmtLineType, 3);

			pflags=hc.ResetUintFlag(ref pflags,16);

			// Width 100 and thickness 0 give a full-width rule from the first SetRuleParam branch;
			// align 1024 puts all indent on the right.
			SetRuleParam(100, 0, 1024,
					ref LeftIndent, ref RightIndent, ref FirstIndent,
					ref SpaceBefore, ref SpaceAfter,
					ref SpaceBetween, ref shading, ref ParaFlags);

			// The spacing SetRuleParam chose is replaced here by SetParaSpace's result for a misc
			// 3 paragraph.
			SetParaSpace(Line, PfmtLineType, out SpaceBefore, out SpaceAfter);

			NewStyleId=tern.TerCreateParaId(-1,
				true,
				LeftIndent,
				RightIndent,
				FirstIndent,
				TabId,
				StyleId,
				PfmtLineType,
				shading,
				pflags,
				SpaceBefore,
				SpaceAfter,
				SpaceBetween,
				ParaFlags);

			// The caret is moved to column 0 so the inserted break, carrying the new paragraph id,
			// lands before the line's text.
			tern.SetTerCursorPos(Line,0, false);

			tern.TerInsertText("\r\n", 0, NewStyleId, repaint);

			return true;
		}
		/// <summary>
		/// Changes the rule on the caret line, which must have line flag 256. If width or thickness
		/// is not positive, current values are read back from the paragraph and shown in a dialog.
		/// The results are clamped: thickness 0..50, width 1..100, and an align with neither bit 1
		/// nor 2 becomes 1024.
		/// </summary>
		public bool HtsEditRule(int width, int thickness, int align, bool repaint)
		{
		int Line, SpaceBefore, SpaceAfter, SpaceBetween, NewStyleId;
		int LeftIndent, RightIndent, FirstIndent, ParaFlags;
		int TabId, StyleId, shading, pflags;
		StrTerField fld;


			if(!tern.GetTerFields(out fld)) return false;
			Line = fld.CurLine;


			int _a, LineFlags, PfmtLineType;

			if(!tern.TerGetLineInfo(Line, out _a,out _a,out _a,
				out _a,out _a,out _a,out LineFlags,out _a))
				return false;
			if(False(LineFlags & 256))
				return false;
			if(!tern.TerGetParaInfo(Line, out LeftIndent, out RightIndent,
				out FirstIndent, out TabId, out StyleId,
				out PfmtLineType, out shading,
				out pflags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags))
				return false;
			if(width<=0 || thickness<=0){
				if(True(ParaFlags & 16)) thickness=0;
				else{
					// Thickness is taken from the negative line spacing and shown as at least 1,
					// unless ParaFlags bit 16 marks it as 0.
					thickness=(int)TwipsToPoints(-SpaceBetween);
					if(thickness<1) thickness=1;
				}
				if(LeftIndent>0 || RightIndent>0){
				int line_size=fld.TerWinRect.Width;
					// Width is the share of the window left between the indents. Example: window
					// 800, indents converting to 200 give 600, which is 75 percent.
					width=line_size-TwipsToScrX(LeftIndent + RightIndent);
					width=MulDiv(width,100,line_size);
					if(width<0) width=0;
					if(width>100) width=100;
				}
				else
					width=100;

				// Both indents positive reads as align 1, only a left indent as 2, otherwise 1024.
				align = 1024;
				if(LeftIndent>0){
					if(RightIndent>0)
						align = 1;
					else if(RightIndent==0)
						align = 2;
				}
				
				e.DlgInt1=width;
				e.DlgInt2=thickness;
				e.DlgInt3=align;

				if(!CallDialogBox(new htsdlg_rule(e)))
					return false;

				width=e.DlgInt1;
				thickness=e.DlgInt2;
				align = e.DlgInt3;
			}

			if(thickness<0) thickness=0;
			if(thickness>50) thickness=50;
			if(width<1) width=1;
			if(width>100) width=100;
			if(False(align & 3)) align = 1024;


			// Thickness is passed negative so SetRuleParam converts it with PointsToTwips.
			SetRuleParam(width, -thickness, align,
					ref LeftIndent, ref RightIndent, ref FirstIndent,
					ref SpaceBefore, ref SpaceAfter,
					ref SpaceBetween, ref shading, ref ParaFlags);

			SetParaSpace(Line, PfmtLineType, out SpaceBefore, out SpaceAfter);

			// The writer takes the width and the alignment of the rule from the paragraph's aux id.
			tern.TerSetNextParaAux1Id(width | ((align & 3) << 16));
			// Example for the aux id set just above: width 75 with align 2 gives 75 | (2 << 16) =
			// 131147.
			NewStyleId=tern.TerCreateParaId(-1,
				true,
				LeftIndent,
				RightIndent,
				FirstIndent,
				TabId,
				StyleId,
				PfmtLineType,
				shading,
				pflags,
				SpaceBefore,
				SpaceAfter,
				SpaceBetween,
				ParaFlags);

			// -1,-1 applies the new paragraph id at the caret, where the rule line was read.
			tern.TerSetParaId(-1,-1, NewStyleId);

			if(repaint)
				tern.TerRepaint(false);

			return true;
		}
		/// <summary>
		/// Fills the paragraph fields of a rule. A negative thickness is converted with
		/// PointsToTwips; a result of 25 or less picks the first set of values, otherwise the
		/// second, where the line spacing is minus the thickness. Width 0..100 is a percent of the
		/// window; a negative width is an absolute size from ScrToTwipsX, capped to the window.
		/// SpaceAfter is set only in the second branch.
		/// </summary>
		internal bool SetRuleParam(int width, int thickness, int align,
				ref int LeftIndent, ref int RightIndent, ref int FirstIndent,
				ref int SpaceBefore, ref int SpaceAfter,
				ref int SpaceBetween, ref int shading, ref int ParaFlags)
		{

			if(thickness<0) thickness=PointsToTwips(-thickness);

			if(thickness <= 25){
				/* modal rule */
				shading=0;
				ParaFlags=528;
				SpaceBefore=120;
				SpaceBetween=-20;
			}
			else{
				/* box rule */
				shading=8000;
				ParaFlags=160;
				SpaceBefore=0;
				SpaceBetween=-thickness;
				SpaceAfter=0;
			}

			StrTerField fld;
			tern.GetTerFields(out fld);
			int lw, line_size, a;

			if(width>=0){
				if(width > 100)
					width = 100;
				// Each side gets half the unused width. Example: window 800 and width 50 leave
				// 400, so each indent is ScrToTwipsX(200).
				lw=MulDiv(fld.TerWinRect.Width,100-width,100);
				RightIndent = LeftIndent = a = ScrToTwipsX(lw/2);
				FirstIndent = 0;
			}else{
				width = -width;
				line_size = ScrToTwipsX(fld.TerWinRect.Width);
				if(width>line_size) width=line_size;
				RightIndent = LeftIndent = a = (line_size-width)/2;
				FirstIndent = 0;
			}


			// Align 1024 moves all indent to the right, align 2 moves it to the left, and any
			// other value keeps it split evenly.
			if(align == 1024){
				RightIndent += LeftIndent;
				LeftIndent = 0;
			}
			else if(align == 2){
				LeftIndent += RightIndent;
				RightIndent = 0;
			}

			return true;
		}

		/// <summary>
		/// Inserts a hyperlink at the caret, with link text or a picture when no text is given. It
		/// refuses lines with flag 256 and a typing font with picture flags 16448 or field id 14,
		/// beeping for the latter. With neither text nor picture, a dialog supplies text, picture,
		/// href and name.
		/// </summary>
		public bool HtsInsertLink(String LinkText, String LinkPict,
						String LinkHref, String LinkName, bool IsMap,
						bool repaint)
		{
		int line, style;
		String tString="", iString=null, aString="", nString="";

		bool TxtPrsnt=true, ShowDialog=false;
		bool pict_inserted=false;
		int PictId=0, CachedFont;
		StrTerField fld;


			if(!tern.GetTerFields(out fld)) return false;
			line = fld.CurLine;

		int _a;

			if(!tern.TerGetLineInfo(line, out _a,out _a,out _a,
				out _a,out _a,out _a,out style,out _a))
				return false;

			if(True(style & 256))
				return false;

			CachedFont = tern.TerGetEffectiveFont();

		int grphstyle, aux;
		Rectangle rr=new Rectangle();
		int ttt;

			tern.TerGetPictInfo(CachedFont, out grphstyle, out rr, out ttt, out aux);

			if(True(grphstyle & 16448)
					|| tern.TerGetFontFieldId(CachedFont)==14){
				COp.Win32.MessageBeep(0);
				return false;
			}

		Color linkColor, a1;

			tern.TerGetTextColor(CachedFont, out linkColor, out a1);
			if(True(LinkText) && LinkText.Length==0)
				LinkText=null;

			if(True(LinkPict) && LinkPict.Length==0)
				LinkPict=null;

			if(False(LinkText) && False(LinkPict))
				ShowDialog=true;

			e.DlgString3=e.DlgString2=e.DlgString1=e.DlgString4 = "";

			for( ;; ){

				if(ShowDialog){

					if(!CallDialogBox(new htsdlg_link(e)))
						return false;

					IsMap=True(e.DlgInt1);
					tString=e.DlgString1;
					iString=e.DlgString2;
					aString=e.DlgString3;
					nString=e.DlgString4;

				}else{
					if(True(LinkText)) tString = LinkText;
					if(True(LinkPict)) iString = LinkPict;
					if(True(LinkHref)) aString = LinkHref;
					if(True(LinkName)) nString = LinkName;
				}

				if(tString.Length>0) TxtPrsnt=true;
				else TxtPrsnt=false;

				// With no link text, the link is a picture; a failed picture reopens the dialog,
				// or ends with an error when the values came from the caller.
				if(!TxtPrsnt){ /* image link */

					if((PictId=InsertHtmlPict(iString,0))==0){
						if(ShowDialog) continue;

						PrintError("Invalid Picture File",12);
						return false;
					}
					tern.TerPictLinkName(PictId, false, ref iString);
				}
				break;
			}
			String tmp;

			// Builds the attribute text, adding a space only when both parts are present. Example:
			// href "a.htm" and name "top" give href="a.htm" name="top".
			tmp="";
			if(aString.Length>0){
				tmp+="href=";
				tmp+='"';
				tmp+=aString;
				tmp+='"';
				pict_inserted=true;
			}
			if(nString.Length>0){
				if(pict_inserted)
					tmp+=' ';
				tmp+="name=";
				tmp+='"';
				tmp+=nString;
				tmp+='"';
			}

			int new_l;
			new_l = tern.TerInsertHyperlink(tString, tmp, PictId, repaint);
			// TerInsertHyperlink reports failure with a negative value.
			if(new_l<0) return false;

			return true;
		}

		public bool HtsUpdateLink(String LinkHref, String LinkName, bool repaint)
		{
			return HtsUpdateLinkEx(LinkHref, LinkName, null, repaint);
		}

		/// <summary>
		/// Changes href, name and target of the hyperlink at the caret and returns false when the
		/// caret is not in hypertext. With all three empty, a dialog is seeded from the image-map
		/// rectangle (picture with a map id) or from the existing link attributes. A map rectangle
		/// is updated with TerSetMapRectInfo; any other link gets new code text.
		/// </summary>
		public bool HtsUpdateLinkEx(String LinkHref, String LinkName, String LinkTarget, bool repaint)
		{
		int PictId;
		int CachedFont, a, MapId;
		string text=null, code = null;
		StrTerField fld;

		bool ShowDialog=false, UpdateLink=false,
			pict_inserted=false;

		string tString="", aString="", nString="";
		Rectangle r=new Rectangle();

			if(!tern.TerGetHypertextEx(out text,out code,false))
				return false;

			if(!tern.GetTerFields(out fld)) return false;

			CachedFont = fld.font[fld.CurCol];

		Color linkColor, linkBkColor;
			tern.TerGetPictInfo(CachedFont, out PictId, out r, out a, out a);
			MapId=tern.TerGetPictMapId(CachedFont);
			tern.TerGetTextColor(CachedFont, out linkColor, out linkBkColor);

			if(True(LinkHref) && LinkHref.Length==0)
				LinkHref=null;

			if(True(LinkName) && LinkName.Length==0)
				LinkName=null;

			if(True(LinkTarget) && LinkTarget.Length==0)
				LinkTarget=null;

			if(False(LinkHref) && False(LinkName) && False(LinkTarget))
				ShowDialog=true;

			e.DlgString3=e.DlgString4="";

			if(ShowDialog){

				if(MapId>0)
					tern.TerGetImageMapRectInfo(MapId,-1, out e.DlgString4,
						out e.DlgString3,out e.DlgString5, out a,out a,out a,out a);
				else
					HtsGetLinkDataEx(out e.DlgString3,out e.DlgString4, out e.DlgString5);

				// Cancelling the dialog returns false with nothing changed.
				if(!CallDialogBox(new htsdlg_link_data(e)))
					return UpdateLink;

				aString = e.DlgString3;
				nString = e.DlgString4;
				tString = e.DlgString5;

			}else{
				if(True(LinkHref)) aString=LinkHref;
				if(True(LinkName)) nString=LinkName;
				if(True(LinkTarget)) tString=LinkTarget;
			}

			if(MapId>0)
				tern.TerSetMapRectInfo(MapId, -1, nString, aString, tString);
			else{
				// e.TempString collects href, name and target in that order, separated by single
				// spaces. Example: href "a.htm" and target "_top" give href="a.htm" target="_top".
				e.TempString="";
				if(aString.Length>0){
					e.TempString+="href=";
					e.TempString+='"';
					e.TempString+=aString;
					e.TempString+='"';
					pict_inserted=true;
				}
				if(nString.Length>0){
					if(pict_inserted)
						e.TempString+=' ';
					e.TempString+="name=";
					e.TempString+='"';
					e.TempString+=nString;
					e.TempString+='"';
					pict_inserted=true;
				}
				if(tString.Length>0){
					if(pict_inserted)
						e.TempString+=' ';
					e.TempString+="target=";
					e.TempString+='"';
					e.TempString+=tString;
					e.TempString+='"';
				}

				UpdateLink = tern.TerUpdateHyperlinkCode(e.TempString);
			}
			return UpdateLink;
		}

		public bool HtsGetLinkData(out String LinkHref, out String LinkName)
		{
		String a;
			return HtsGetLinkDataEx(out LinkHref, out LinkName, out a);
		}

		/// <summary>
		/// Returns false with all three outputs empty when the caret is not in hypertext; otherwise
		/// they are the HREF, NAME and TARGET values of the link's code.
		/// </summary>
		public bool HtsGetLinkDataEx(out String LinkHref, out String LinkName, out String LinkTarget)
		{
		String text, code;


			LinkName=LinkHref=LinkTarget=code=text="";

			if(!tern.TerGetHypertextEx(out text, out code, false)) return false;

			ExtractHtmlAttrib(code, "HREF",out LinkHref);
			ExtractHtmlAttrib(code, "NAME",out LinkName);
			ExtractHtmlAttrib(code, "TARGET",out LinkTarget);

			return true;
		}
		/// <summary>
		/// Reduces the clicked link's code to its HREF value and resolves its target before calling
		/// JumpLink. Code with no HREF is ignored unless it is empty. An empty target falls back to
		/// DefTarget. Hex escapes in both are translated unless HtsFlags bit 4194304 is set.
		/// </summary>
		internal void EvHypertext(object Sender, ref StrHyperlink link)
		{
		String target;

			e.TempString = link.code;
			if(!ExtractHtmlAttrib(e.TempString, "HREF", out link.code) && e.TempString.Length>0)
				return;

			if(!ExtractHtmlAttrib(e.TempString, "target", out target))
				target="";

			if(target.Length==0) target=e.DefTarget;

			if(False(e.HtsFlags & 4194304)){
			     XlateHexChars(ref link.code);
			     XlateHexChars(ref target);
			}
			JumpLink(link.code, target);
		}
		/// <summary>
		/// Follows a link. When the part before '#' is empty or names the current file, a read-only
		/// document fires an internal link and scrolls to the anchor, while an editable one fires
		/// link info. Other links are prefixed with LinkBase; clicks on map or input pictures add
		/// the click point or submit a form; and the event is fired on the top window.
		/// </summary>
		internal bool JumpLink(String code, String target)
		{
		StrTerField mfld;
		int line,col,fst,i, bx, by;
		Rectangle r;

		bool ReadOnly, LinkBase;
		String tline;
		int[] tfont;
		int ll, ci;
		String aux="";

			ReadOnly = tern.TerGetReadOnly();
			ci=-1;
				line=0;
			// ci ends as the index of the first '#', or -1 when there is none. Example:
			// "page.htm#sec2" gives 8, and HtsPositionName then receives "sec2".
			for(line=0; line< code.Length; line++)
				if(code[line]=='#')
					break;
			ll=line;

			if(ll<code.Length)
				ci=ll;


			LinkBase=false;

			if(ci==0)
				LinkBase=true;
			else if(ci>0 )
				if(IsSameFile(e.FileName, code.Substring(0,ci)))
					LinkBase = true;


			if(LinkBase){

				if(ReadOnly ){
					e.FireInternalLink(code);
					return HtsPositionName(code.Substring(ci+1));
				}
				else{
					e.FireLinkInfo(code);
				}
			}else{

				// A link equal to the current file name, ignoring case, does nothing.
				if(string.Compare(e.FileName, code, true) ==0 && e.FileName.Length>0)
						return true;

				tern.GetTerFields(out mfld);
				line = mfld.CurLine;
				col = mfld.CurCol;
				tern.TerGetLine(line,out tline,out tfont);
				fst = tfont[col];
				int _s;
				tern.TerGetPictInfo(fst, out _s, out r, out bx, out by);
			
				// For a picture with flag 128, the click point is taken relative to the picture
				// and window. Value 1 appends "?x,y" to the link; values of 2 and more record the
				// point in field value-2 as SentField and submit that field's form.
				if(True(_s & 128)){
				int x,y;
					x=mfld.MouseX-r.X-mfld.TerWinRect.X;
					y=mfld.MouseY-r.Y-mfld.TerWinRect.Y;
					if(by==1)
						aux="?"+x.ToString()+","+y.ToString();
					else if(by>=2){
						i=by-2;
						e.InField[i].x = x;
						e.InField[i].y = y;
						e.SentField=i;
						return SendFormData(e.InField[i].FormId);
					}
				}

				hc.LinkPath = e.LinkBase;
				hc.LinkPath +=  code;
				hc.LinkPath +=  aux;
				if(ReadOnly) e.HtsSetTarget(target);

				// In a sub-window with an anchor and a target other than this frame, a link into
				// the top window's own file jumps there recursively; the substring is the full
				// path up to '#'.
				if(ReadOnly && ci>0 && (object)e.TopHtn!=(object)e){
					if(string.Compare(e.FrameName,target,true)!=0){
						Htn Htn = e.TopHtn;
						String s = hc.LinkPath;

						Htn.HtsSetTarget("");
						if(IsSameFile(Htn.FileName, s.Substring(0,e.LinkBase.Length+ci)))
							return Htn.edit.JumpLink(s, Htn.DefTarget);
					}
				}

				if(ReadOnly)
					e.TopHtn.FireLink(hc.LinkPath);
				else
					e.TopHtn.FireLinkInfo(hc.LinkPath);
				return true;
			}

			return true;
		}
		/// <summary>
		/// Turns each selected paragraph into a plain one, skipping misc 3 paragraphs and
		/// unreadable ones. It clears header, list type, level and misc, bits 24576 of the aux id
		/// and pflags bit 16, sets left and first indent to 0, clears ParaFlags bits 2059 and sets
		/// 1024, then re-fonts the line from the old kind.
		/// </summary>
		public bool HtsParaNormal(bool repaint)
		{
		int fst_row, lst_row, row;
		int para_id, TabId, StyleId, NewStyleId;
		int LeftIndent, RightIndent, FirstIndent;
		int SpaceBefore, SpaceAfter, SpaceBetween;
		int ParaFlags, Shading, pflags;

			if(!GetParaRange(-1,out fst_row, out lst_row))
				return false;

			for(row=fst_row; row<=lst_row; row++){

				// The range covers whole paragraphs; only lines the selection marks are changed.
				if(!tern.TerLineSelected(row)) continue;

				if(!tern.TerGetParaInfo(row, out LeftIndent, out RightIndent, out FirstIndent,
					out TabId, out StyleId, out para_id, out Shading,
					out pflags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags))
					continue;

				if(GetFlagMisc(para_id)==3) continue;
				int OldPfmtLineType=para_id;

				SetFlagHdr(ref para_id,0);
				SetFlagListType(ref para_id,0);
				SetFlagListLevel(ref para_id,0);
				SetFlagMisc(ref para_id,0);
				para_id=hc.ResetUintFlag(ref para_id,24576);
				pflags=hc.ResetUintFlag(ref pflags,16);
				tern.TerSetParaAuxId(row, row, para_id);
				LeftIndent = FirstIndent = 0;

				ParaFlags=hc.ResetUintFlag(ref ParaFlags,2059);
				ParaFlags |= 1024;

				SetParaSpace(row, para_id, out SpaceBefore, out SpaceAfter);

				NewStyleId=tern.TerCreateParaId(-1,true,LeftIndent,RightIndent,
							FirstIndent,TabId,StyleId,para_id,Shading,
							pflags,SpaceBefore,SpaceAfter,SpaceBetween,ParaFlags);
				tern.TerSetParaId(row,row, NewStyleId);
				UpdateLineFont(row, OldPfmtLineType, para_id);

			}

			if(repaint)
				tern.TerRepaint(false);
			return true;
		}
		/// <summary>
		/// Works only when the caret paragraph's aux id is 0, as ParaSpaceEnabled requires; true
		/// applies e's spacing and false sets it to zero.
		/// </summary>
		public bool HtsSetParaSpace(bool space, bool repaint)
		{
		int para_id, a;
		StrTerField fld;


			if(!tern.GetTerFields(out fld)) return false;

			tern.TerGetParaInfo(fld.CurLine, out a,out a,out a,out a,out a,
				out para_id, out a,out a,out a,out a,out a,out a);

			if(!ParaSpaceEnabled(para_id)) return false;

			if(space)
				tern.TerSetParaSpacing(e.ParaSpaceBefore, e.ParaSpaceAfter, 0, repaint);
			else
				tern.TerSetParaSpacing(0,0,0,repaint);

			return true;
		}
		/// <summary>
		/// Sets misc type 1, 2 or 4 on selected paragraphs; other types return false. Header and
		/// list kinds and bits 24576 are cleared, and pflags bit 16 is set only for type 4. A
		/// failed paragraph read returns false at once, leaving earlier paragraphs changed and
		/// unrepainted.
		/// </summary>
		public bool HtsSetMiscParaType(int type, bool repaint)
		{

			if(type==1 || type==2 ||
				type==4){

		int fst_row, lst_row, row, para_id, TabId, StyleId, NewStyleId;
		int LeftIndent, RightIndent, FirstIndent;
		int SpaceBefore, SpaceAfter, SpaceBetween;
		int Shading, pflags, ParaFlags;

				if(!GetParaRange(-1,out fst_row,out lst_row))
					return false;

				for(row=fst_row; row<=lst_row; row ++){
				int old_para_id;

					if(!tern.TerLineSelected(row)) continue;

					if(!tern.TerGetParaInfo(row, out LeftIndent, out RightIndent, out FirstIndent,
						out TabId, out StyleId, out para_id, out Shading, out pflags,
						out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags))
						return false;

					old_para_id = para_id;
					if(GetFlagMisc(para_id)==3)	continue;
					SetFlagHdr(ref para_id,0);
					SetFlagListType(ref para_id,0);
					SetFlagListLevel(ref para_id,0);
					para_id=hc.ResetUintFlag(ref para_id,24576);
					SetFlagMisc(ref para_id,type);

					if(type==4)
						pflags |= 16;
					else
						pflags=hc.ResetUintFlag(ref pflags,16);


					SetParaSpace(row, para_id, out SpaceBefore, out SpaceAfter);

					NewStyleId=tern.TerCreateParaId(-1,true,LeftIndent,RightIndent,FirstIndent,
						TabId,StyleId,para_id,Shading,pflags,SpaceBefore,SpaceAfter,
						SpaceBetween,ParaFlags);
					tern.TerSetParaId(row,row, NewStyleId);

					UpdateLineFont(row, old_para_id, para_id);

					}

					if(repaint) tern.TerRepaint(false);
					return true;
			}
			return false;
		}
		public bool HtsSetList(int ListType, int ListLevel, int DtDd, bool repaint)
		{
			return HtsSetListEx(ListType, ListLevel, DtDd, 0, repaint);
		}
		/// <summary>
		/// Makes selected paragraphs list items. ListType is 0, 1, 2 or 5, ListLevel 0..7 and DtDd
		/// 0..2; anything else returns false, and only nbr 1 or 2 survives. Numbered and bulleted
		/// items in one call share a list created for the first item, and later items copy its
		/// bullet id and indents so they line up.
		/// </summary>
		public bool HtsSetListEx(int ListType, int ListLevel, int DtDd, int nbr, bool repaint)
		{
		int BegP, EndP, p;
		int SpaceBefore, SpaceAfter, SpaceBetween;
		int LeftIndent, RightIndent, FirstIndent;
		int para_id, TabId, StyleId, NewParaId;
		int Shading, pflags, ParaFlags;
		int BlevelType, level, BCounter, _t;
		int ListId=0, ListOrId=0, lvl=0, pp=0, lstid=0;

		int FirstListId=0, FirstListOrId=0, FirstBulletId=0;
		int FirstFirstIndent=0, FirstLeftIndent=0;

		bool ResetLevel=false;
		bool IsBullet;

			switch(ListType){
			case 0:
			case 1:
			case 2:
			case 5:
				if(ListLevel<0 || ListLevel>7) return false;

				switch(DtDd){
				case 1:
				case 2:
				case 0:
				// ListType 0 with level 0 resets the level, handled after the paragraph's values
				// are built.
				if(ListType==0 && ListLevel == 0){
					ResetLevel = true;
				}
				if(ListLevel<1)
					ListLevel=1;

				switch(nbr){
				case 1:
				case 2:break;
				default:
					nbr = 0;
					break;
				}

				if(!GetParaRange(-1,out BegP, out EndP))
					return false;

				for(p=BegP;p<=EndP;p++){

					if(!tern.TerLineSelected(p))
						continue;

					if(!tern.TerGetParaInfo(p, out LeftIndent, out RightIndent,
						out FirstIndent, out TabId, out StyleId, out para_id,
						out Shading, out pflags, out SpaceBefore, out SpaceAfter,
						out SpaceBetween, out ParaFlags))
						continue;

					if(GetFlagMisc(para_id)==3)	continue;
					SetFlagMisc(ref para_id, 0);
					pflags = hc.ResetUintFlag(ref pflags,16);
					BlevelType = 0;
					BCounter = 0;

					// An existing bullet counts as type 2. An override list counts as 2 when its
					// level format is 23, otherwise as 1, and other numbering counts as 1. With no
					// bullet info the type comes from the aux id.
					if((BCounter=tern.TerGetBulletInfo2(0, p, out IsBullet, out _t, out lvl,
							out _t, out ListOrId, out _t))!=0){
						if(IsBullet)
							BlevelType = 2;
						else if(ListOrId>0){

							string name;

							tern.TerGetListOrInfo(ListOrId, out ListId, out pp, out _t);
							tern.TerGetListInfo(ListId, out name, out lstid, out _t);

							bool is_Sym = (pp<=lvl);
							string desc;
							int LevelFmt;
							if(tern.TerGetListLevelInfo(is_Sym,is_Sym ? ListId : ListOrId,
							lvl, out _t, out LevelFmt,
							out _t, out desc, out _t, out _t))
								BlevelType= (LevelFmt==23) ? 2 : 1;
						}	
						else
							BlevelType = 1;
					}

					if(BlevelType == 0)
						BlevelType = GetFlagListType(para_id);

					bool toggled = false;
					// pp and lstid are left by the list lookups above and kept across paragraphs.
					// A toggle skips paragraphs with no list or an unknown type; otherwise
					// ListType takes the paragraph's type, and that value stays for later
					// paragraphs.
					if(ListType==0 && pp==0 && lstid==9){ /* toggle */

						if(BlevelType == 0){
							continue;
						}
						if(BlevelType==1 ||
								BlevelType==2 ||
								BlevelType==5){
							ListType = BlevelType;
							toggled = true;
						}
						else
							continue;
					}

					if(!toggled){
						SetFlagListType(ref para_id,ListType);
						// When the kind changes, bit 8192 is set. Type 5 clears ParaFlags bit 8
						// and its bullet counter; other types get a hanging first indent of -260.
						if(BlevelType != ListType){
							if(ListType== 0)
								ListType = BlevelType;

							para_id |= 8192;

							if(ListType==5){
								ParaFlags = hc.ResetUintFlag(ref ParaFlags,8);
								BCounter=0;
							}
							else
								FirstIndent= -260;
						}

						if(ListType == 2 || ListType==1){
							if(FirstListId>0){
								ListId=FirstListId;
								ListOrId=FirstListOrId;
							}
							else{
								string name;
								GetNewListName(0,out name);

								ListId=tern.TerEditList(true, 0,false, name, true, 0);
								ListOrId = tern.TerEditListOr(true,0,false,ListId, false,0);
								}
						}

						if(ListOrId>0)
							level = lvl+1;
						else
							level = GetFlagListLevel(para_id);

						if(level<1 || level>7){
							SetFlagListLevel(ref para_id,1);
							level=1;
						}

						// Type 5 indents 260 per level and other lists one level more. Example: a
						// level 2 bullet gets 780 with first indent -260.
						if(ListType==5)
							LeftIndent = 260 * level;
						else
							LeftIndent = 260 * (level + 1);
					}
					if(ListLevel>0){
						SetFlagListLevel(ref para_id,ListLevel);
						if(ListType==5) LeftIndent = 260 * ListLevel;
						else{
							LeftIndent = 260 * (ListLevel + 1);
							// Only the first paragraph defines the list level. Bullets use format
							// 23 with a fixed bullet character: Symbol face for level 1, 'o' with
							// font 0 for level 2, Wingdings above. Numbers use a format chosen by
							// nbr and a "~level~." description.
							if(FirstListId==0){
								string __dsc="";
								int ListFmt=0;
								__dsc="";
								if(ListType==2){
								string LevFacename="";

									ListFmt = 23;
									if(ListLevel==1){
										LevFacename="Symbol";
										__dsc  = '\uF0B7'.ToString();
									}
									else if(ListLevel==2)
										__dsc = 'o'.ToString();
									else{
										LevFacename = "Wingdings";
										__dsc = '\uF0A7'.ToString();
									}

									int FontId = LevFacename=="" ? 0 :tern.TerCreateFont3(-1,true,LevFacename,
											e.HtsFont[0].PointSize, e.HtsFont[0].style,
											CLR_BLACK, CLR_WHITE, 0,0,0,0,0,1);

									tern.TerEditListLevel(true,ListId,ListLevel-1,1,ListFmt,0,__dsc,
										FontId,0);
								}else if(ListType == 1){
									if(nbr==1) ListFmt = 3;
									else if(nbr==2) ListFmt = 4;
									else if(nbr==3) ListFmt = 1;
									else if(nbr==4) ListFmt = 2;
									else ListFmt = 0;
									__dsc = "~" + ListLevel.ToString() + "~.";
									tern.TerEditListLevel(true, ListId, ListLevel-1, 1, ListFmt, 0,
										__dsc, 0,0);
								}else{
									tern.TerEditListLevel(true, ListId, ListLevel-1, 1, ListFmt, 0,
										__dsc, 0,0);
								}
							}
						}
					}

					// For type 5, DtDd 1 sets bit 16384 with a -260 hanging indent and DtDd 2
					// clears it with no indent.
					if(ListType==5 && DtDd>0){

					if(DtDd==1){
						para_id |= 16384;
						FirstIndent= -260;
					}
					else{
						para_id=hc.ResetUintFlag(ref para_id,16384);
						FirstIndent=0;
					}

				}

				// A reset drops the override list and uses level 1. Otherwise ListLevel is taken
				// from the previous paragraph's bullet level, and that value carries on to later
				// paragraphs.
				if(ResetLevel){
					if(ListOrId>0){
						ListOrId=0;
						level=1;
					}
					else if(p>0 && tern.TerGetBulletInfo2(0, p-1, out IsBullet, out _t, out lvl,
								out _t, out ListOrId, out _t)!=0){
						ListLevel=lvl+1;
					}
				}

				SetParaSpace(p, para_id, out SpaceBefore, out SpaceAfter);

				// Override lists get ParaFlags bit 8 and a bullet id created once for level
				// ListLevel-1; other paragraphs get counter 0.
				if(ListOrId>0){
					ParaFlags |= 8;
					if(FirstBulletId>0)
						BCounter=FirstBulletId;
					else
						BCounter = tern.TerCreateListBulletId(ListOrId, ListLevel-1);
				}
				else
					BCounter=0;

				if(FirstListId>0){
					FirstIndent=FirstFirstIndent;
					LeftIndent=FirstLeftIndent;
				}

				NewParaId = tern.TerCreateParaIdEx(-1, true, LeftIndent, RightIndent, FirstIndent,
					TabId,StyleId,para_id,Shading, pflags,SpaceBefore,SpaceAfter,
					SpaceBetween, ParaFlags, BCounter, CalvoTia.TE.tc.CLR_WHITE);

				tern.TerSetParaId(p,p,NewParaId);

				// The first paragraph's values are saved after they are applied, for the later
				// paragraphs to copy.
				if(FirstListId==0){
					FirstListId=ListId;
					FirstListOrId=ListOrId;
					FirstBulletId=BCounter;
					FirstFirstIndent=FirstIndent;
					FirstLeftIndent=LeftIndent;
				}

				}

				if(repaint)
					tern.TerRepaginate(true);
				return true;
			}
			return false;
			}
			return false;
		}
		/// <summary>
		/// Sets header level 0..7 on selected paragraphs, with 0 clearing it, and clears the misc
		/// type and pflags bit 16; list kinds stay. Misc 3 paragraphs are skipped. A failed read
		/// returns false, leaving earlier paragraphs changed.
		/// </summary>
		public bool HtsSetHeader(int HdrLevel, bool repaint)
		{
			if(HdrLevel<0 || HdrLevel>7) return false;


		int BegP, EndP, p, LeftIndent, RightIndent, FirstIndent;
		int SpaceBefore, SpaceAfter, SpaceBetween, NewStyleId;
		int TabId, StyleId, para_id, Shading, pflags, ParaFlags;

			if(!GetParaRange(-1, out BegP, out EndP))
				return false;

			for(p=BegP;p<=EndP;p++){
				int OldPfmtLineType;

				if(!tern.TerLineSelected(p))
					continue;

				if(!tern.TerGetParaInfo(p, out LeftIndent, out RightIndent, out FirstIndent,
					out TabId, out StyleId, out para_id, out Shading, out pflags,
					out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags))
					return false;

				if(GetFlagMisc(para_id)==3)	continue;

				OldPfmtLineType=para_id;

				SetFlagHdr(ref para_id,HdrLevel);
				SetFlagMisc(ref para_id,0);
				pflags=hc.ResetUintFlag(ref pflags,16);
				SetParaSpace(p, para_id, out SpaceBefore, out SpaceAfter);

				NewStyleId=tern.TerCreateParaId(-1,
					true,
					LeftIndent,
					RightIndent,
					FirstIndent,
					TabId,
					StyleId,
					para_id,
					Shading,
					pflags,
					SpaceBefore,
					SpaceAfter,
					SpaceBetween,
					ParaFlags);
				tern.TerSetParaId(p,p,NewStyleId);

				UpdateLineFont(p, OldPfmtLineType, para_id);

			} /* for(p=BegP; ... */

			if(repaint)
				tern.TerRepaint(false);
			return true;
		}
		/// <summary>
		/// Splits the caret paragraph's aux id into its parts; all outputs are 0 when it cannot be
		/// read.
		/// </summary>
		public bool HtsGetParaAttrib(out int HdrLevel, out int ListType, out int ListLevel,
				out int ParaAuxId, out int MiscType)
		{
		int para;
		StrTerField fld;
		int pfmt;

			ParaAuxId=ListLevel=ListType=HdrLevel=MiscType=0;

			if(!tern.GetTerFields(out fld)) return false;

			if(!tern.TerGetParaInfo(fld.CurLine, out pfmt, out pfmt, out pfmt, out pfmt, out pfmt, out para,
				out pfmt, out pfmt, out pfmt, out pfmt, out pfmt, out pfmt)) return false;

			HdrLevel = GetFlagHdr(para);
			ListType = GetFlagListType(para);
			ListLevel = GetFlagListLevel(para);

			ParaAuxId = para;
			MiscType = GetFlagMisc(para);
			return true;
		}
		internal bool ParaSpaceEnabled(int ParaAuxId)
			{return (ParaAuxId==0);}

		internal bool GetParaRange(int LineNo, out int FirstLine, out int LastLine)
		{
			FirstLine=LastLine=0;

		int i, SelBegRow, SelEndRow, PfmtLineType, a;
		StrTerField fld;


			if(LineNo>=0)
				SelBegRow=SelEndRow=LineNo;
			else{
				if(!tern.GetTerFields(out fld))
					return false;

				if(fld.HilightType==0)
					SelBegRow=SelEndRow=fld.CurLine;

				else if(fld.HilightEndRow >= fld.HilightBegRow){
					SelBegRow = fld.HilightBegRow;
					SelEndRow = fld.HilightEndRow;
					// A forward selection ending at column 0 of a later line leaves that line out.
					if(SelEndRow > SelBegRow && fld.HilightEndCol==0)
						SelEndRow--;
				}
				else{
					SelBegRow = fld.HilightEndRow;
					SelEndRow = fld.HilightBegRow;
				}
			}

			if(SelBegRow==0)
				FirstLine = SelBegRow;
			else{
				for(i=SelBegRow-1; i>=0; i-- ){
					if(!tern.TerGetLineInfo(i,out a, out a,out a,out a,
							out a,out a, out PfmtLineType, out a))
						return false;
					if(True(PfmtLineType & 3))
						break;
				}
				FirstLine = i+1;
			}

			for(i=SelEndRow; ; i++ ){
				if(!tern.TerGetLineInfo(i,out a,out a,out a,out a,
						out a,out a, out PfmtLineType, out a))
					return false;
				if(True(PfmtLineType & 3))
					break;
			}

			LastLine = i;

			return true;
		}
		/// <summary>
		/// Tries names built from counter until TerGetListId reports -1 for one; the counter
		/// advances by two on each try.
		/// </summary>
		internal bool GetNewListName(int counter, out string name)
		{
			name = "";

			for( ;; ){
				name ="HTML-List%d" + counter.ToString();

				if(tern.TerGetListId(name)==-1){
					break;
				}

				counter++;
				counter++;
			};
			return true;
		}

		/// <summary>
		/// Adds selected paragraphs to a form or removes them by setting or clearing aux bit 4096.
		/// In an editable document, and for paragraphs that are not misc 3, form paragraphs get
		/// FORM_SHADING unless HtsFlags bit 32 is set, and others get no shading.
		/// </summary>
		public bool HtsSetForm(bool IsForm, bool repaint)
		{

		int fst_row, lst_row, row, para_id, TabId, StyleId, NewStyleId;
		int LeftIndent, RightIndent, FirstIndent;
		int SpaceBefore, SpaceAfter, SpaceBetween;
		int Shading, pflags, ParaFlags;

		bool ReadOnly;
			if(!GetParaRange(-1, out fst_row, out lst_row))
				return false;

			tern.DeselectTerText(false);

			ReadOnly = tern.TerGetReadOnly();

			for(row=fst_row; row<=lst_row; row++ ){

				if(!tern.TerLineSelected(row)) continue;

				if(!tern.TerGetParaInfo(row, out LeftIndent, out RightIndent, out FirstIndent,
					out TabId, out StyleId, out para_id, out Shading,
					out pflags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags))
					return false;

				if(IsForm)
					para_id |= 4096;
				else
					para_id=hc.ResetUintFlag(ref para_id,4096);

				if(GetFlagMisc(para_id)!=3 && !ReadOnly){
					if(True(para_id & 4096) && False(e.HtsFlags & 32))
						Shading = FORM_SHADING;
						else	
						Shading = 0;
				}
				SetParaSpace(row, para_id, out SpaceBefore, out SpaceAfter);
				NewStyleId=tern.TerCreateParaId(-1,
						true,
						LeftIndent,
						RightIndent,
						FirstIndent,
						TabId,
						StyleId,
						para_id,
						Shading,
						pflags,
						SpaceBefore,
						SpaceAfter,
						SpaceBetween,
						ParaFlags);
			tern.TerSetParaId(row, row, NewStyleId);
			} /* for(row=fst_row; ... */


			if(repaint) tern.TerRepaint(false);

			return true;
		}
		/// <summary>
		/// Inserts a select field and returns its CtlId, or 0. With no name a dialog asks for
		/// multiple selection and line count. NumLines is clamped to 1..20, and one line forces
		/// single selection; HtsAddSelectionItem later treats size 1 as a ComboBox and other sizes
		/// as a ListBox.
		/// </summary>
		public int HtsInsertSelectField(String name, bool MultSelect, int NumLines, bool repaint )
		{
		hc.ClsField field;
		hc.ClsHtml html = null;
		hc.ClsHtmlGroup group = null;
		bool success = false;

			if(!CanInsertField(true)) return 0;

			if(False(name) || name.Length==0){
				e.DlgInt1 = 0;
				MultSelect=false;
				e.DlgInt2 = NumLines = 4;
				e.DlgString1 = "";

				if(!CallDialogBox(new htsdlg_select_field(e)))
					return 0;

				MultSelect = True(e.DlgInt1);
				NumLines = e.DlgInt2;
			}else
				e.DlgString1 = name;

			name = e.DlgString1;

			if(NumLines<1) NumLines = 1;
			if(NumLines > 20) NumLines = 20;
			if(NumLines == 1) MultSelect = false;



			if(!PreInsertField(out html, out group, out field))
				return 0;

			field.type = 9;
			field.name = name;
			field.multiple = MultSelect;
			field.size = NumLines;
			// iData is the index of the last item, so -1 means no items. Fifty items are prepared,
			// and the array has one spare slot that insertion uses when shifting.
			field.iData = -1;

			field.pItem = new hc.ClsSelectItem[51];
			for(int n=0;n<50;n++)
				field.pItem[n] = new hc.ClsSelectItem();
			field.MaxItems = 50;

			success = ImportHtmlField(group, false, repaint);
			if(success) return field.CtlId;
			return 0;
		}

		/// <summary>
		/// Inserts a button-style field and returns its CtlId, or 0. With no name, a dialog picks
		/// type, checked state, name and value. pData holds the value ("" when null) and iData the
		/// checked state as 1 or 0.
		/// </summary>
		public int HtsInsertButtonField(String name, int type, bool IsChecked, String value,
			bool  repaint)
		{
		hc.ClsField field;
		hc.ClsHtml html = null;
		hc.ClsHtmlGroup group = null;
		bool success = false;

			if(!CanInsertField(true)) return 0;

			if(False(name) || name.Length==0){
				e.DlgInt1 = -1;
				e.DlgInt2 = IsChecked ? 1: 0;
				e.DlgString1="";
				e.DlgString2 = "";

				if(!CallDialogBox(new htsdlg_button_field(e)))
					return 0;

				type=e.DlgInt1;
				IsChecked=True(e.DlgInt2);
				name=e.DlgString1;
				value=e.DlgString2;
			}
			else{
				e.DlgString1=name;
				name=e.DlgString1;
				if(True(value)){
					e.DlgString2=value;
					value=e.DlgString2;
				}
			}

			if(!PreInsertField(out html, out group,out field))
				return 0;

			field.type=type;
			field.name=name;
			if(True(value)) field.pData = value; else field.pData = "";
			field.iData = IsChecked ? 1: 0;

			success = ImportHtmlField(group, false, repaint);
			if(success) return field.CtlId;
			return 0;
		}

		/// <summary>
		/// Inserts a text field and returns its CtlId, or 0. At least one column is required, and
		/// type 4 needs two or more rows. Types 0, 7 and 4 are read back through a TextBox in
		/// HtsGetFieldData.
		/// </summary>
		public int HtsInsertTextField(String name, int type, int NumCols, int MaxCols,
							int NumRows, String InitText, bool repaint)
		{
		hc.ClsField field;
		hc.ClsHtml html = null;
		hc.ClsHtmlGroup group=null;
		bool success = false;


			if(!CanInsertField(true)) return 0;

			if(False(name) || name.Length==0){
				e.DlgInt1 = -1;
				e.DlgInt2 = 30;
				e.DlgInt3 = 50;
				e.DlgInt4 = 2;
				e.DlgString1 = "";
				if(!CallDialogBox(new htsdlg_text_field(e)))
					return 0;
				type=e.DlgInt1;
				NumCols=e.DlgInt2;
				MaxCols=e.DlgInt3;
				NumRows=e.DlgInt4;
				name=e.DlgString1;
			}
			else{
				e.DlgString1 = name;
				name = e.DlgString1;
			}

			if(NumCols<1) return 0;
			if(type==4 && NumRows<2) return 0;

			if(!PreInsertField(out html, out group, out field)) return 0;

			field.type=type;
			field.name=name;
			if(True(InitText)) field.pData = InitText; else field.pData = "";
			field.size = field.cols = NumCols;
			field.rows = NumRows;
			field.MaxLength = MaxCols;

			success = ImportHtmlField(group, false, repaint);
			if(success) return field.CtlId;
			return 0;
		}
		/// <summary>
		/// Reserves a field slot for an insert command. The form comes from the first field on the
		/// caret line, or 0. TotalFields is raised and a CtlId taken from NextFieldId here, before
		/// ImportHtmlField runs. Group 0 of a new 100-group html holds the field. The method always
		/// returns true.
		/// </summary>
		private bool PreInsertField(out hc.ClsHtml html, out hc.ClsHtmlGroup group,
				out hc.ClsField fld)
		{
			html = null;
			group = null;
			fld = null;
			StrTerField fdl;
			tern.GetTerFields(out fdl);

			int i=-1,FormId;
			i= FindFirstFormField(fdl.CurLine);
			if(i<0)
				FormId = 0;
			else
				FormId = e.InField[i].FormId;

			html=new hc.ClsHtml();

			html.CurForm = FormId;
			html.group = new hc.ClsHtmlGroup[100];
			for(int n=0;n<100;n++)
				html.group[n] = new hc.ClsHtmlGroup();
			group = html.group[0];
			group.html = html;
			group.TextBkColor = System.Drawing.Color.White;

			group.html = html;

			if(e.TotalFields >= e.MaxFields)
				ExpandFields();

			fld = e.InField[e.TotalFields] = new hc.ClsField();

			html.CurField = e.TotalFields;
			e.TotalFields++;

			fld.FormId = html.CurForm;
			fld.CtlId = e.NextFieldId;
			e.NextFieldId++;
			return true;
		}

		/// <summary>
		/// Moves the first field on the caret line to another form. There must be forms, the
		/// paragraph must carry bit 4096, and the line must hold a field. A negative FormId opens a
		/// dialog whose negative result cancels.
		/// </summary>
		public bool HtsSetFormId(int FormId)
		{
			if(e.TotalForms==0)
				return PrintError("Form Table Empty!", 13);

			StrTerField fld;
			if(!tern.GetTerFields(out fld)) return false;

		int _base, the_form,cfd;

			if(!tern.TerGetParaInfo(fld.CurLine, out cfd,out cfd,out cfd,out cfd,out cfd,
									out _base,out cfd,out cfd,out cfd, out cfd, out cfd, out cfd)) return false;

			if(!True(_base & 4096)) return false;

			the_form=FindFirstFormField(fld.CurLine);
			if(the_form<0)
				return PrintError("Current Form Empty! The e.form must have atleast one field",
						13);
			if(FormId<0){
				e.DlgInt1 = e.InField[the_form].FormId;
				CallDialogBox(new htsdlg_set_form(e));
				FormId = e.DlgResult;
				if(FormId<0) return false;
			}

			e.InField[the_form].FormId=FormId;

			return true;
		}
		/// <summary>
		/// Creates or edits a form and returns its index, or -1. In the dialog path an index at or
		/// past TotalForms means a new form. At most 100 forms are allowed. An empty action is
		/// refused, and any method other than 1 is stored as 0, which HtsGetFormInfo reports as
		/// GET.
		/// </summary>
		public int HtsEditFormId(bool NewForm, int id, int method, String action, bool ShowDialog)
		{
			if(ShowDialog){
				CallDialogBox(new htsdlg_form_list(e));
				id=e.DlgResult;

				if(id == -1) return -1;

				if(id>=e.TotalForms ) NewForm=true;
				else NewForm=false;

				if(NewForm && e.TotalForms >= 100)
					return -1;

				e.DlgInt1 = id;

				if(!CallDialogBox(new htsdlg_form_edit(e)))
					return -1;

				method=e.DlgInt2;
				action = e.DlgString1;
			}

			if(action.Length == 0)
				return -1;

			if(method!=1)
				method=0;

			if(NewForm){
				if(e.TotalForms >= 100)
					return -1;
				if(e.TotalForms>=e.MaxForms )
					ExpandForms();
				id=e.TotalForms;
				e.TotalForms++;
			}

			e.form[id].method=method;
			e.form[id].action = action;

			return id;
		}
		/// <summary>
		/// Fires the form event for form frm and always returns true.
		/// </summary>
		internal bool SendFormData(int frm)
		{

			e.FireForm(frm);

			return true;
		}
		/// <summary>
		/// Adds an item to a select field found by CtlId or, when CtlId is negative, by the focused
		/// control; other field types return false. An empty text opens a dialog. The item is
		/// inserted at the control's selected index or appended at the end. pItem grows by 50 when
		/// full and keeps one spare slot for the shift.
		/// </summary>
		public bool HtsAddSelectionItem(int CtlId, String text, String value,
			bool selected, bool insert)
		{


		int field, i;
		hc.ClsField fld;


			if(CtlId<0){
				field=0;
				for(;field<e.TotalFields;field++ )
					if(e.InField[field].ctl != null &&  e.InField[field].ctl.Focused){
						CtlId=e.InField[field].CtlId;
						break;
					}

			}else{
				field=0;
				for(;field<e.TotalFields;field++ )
					if(e.InField[field].CtlId==CtlId) break;
			}

			if(field==e.TotalFields) return false;
			if(e.InField[field].type!=9) return false;

			fld = e.InField[field];
			if(False(text) || text.Length==0){
				selected = false;
				e.DlgInt1 = 0;
				e.DlgInt2 = 1;
				insert = true;
				e.DlgString1 = "";
				e.DlgString2 = "";
				if(!CallDialogBox(new htsdlg_add_sel_item(e)))
					return false;
				selected = True(e.DlgInt1);
				insert=True(e.DlgInt2);
				value=e.DlgString2;
			}
			else{
				e.DlgString1=text;
				if(True(value)){
					e.DlgString2=value;
					value=e.DlgString2;
				}
			}
			text=e.DlgString1;

			int itemn,tell;
			int qty = fld.iData+1;

			if(qty >= fld.MaxItems){
				hc.ClsSelectItem[] OldItems = fld.pItem;
				fld.MaxItems += 50;
				fld.pItem = new hc.ClsSelectItem[fld.MaxItems+1];
				if(OldItems != null)
					Array.Copy(OldItems, fld.pItem, Math.Min(OldItems.Length, fld.pItem.Length));
			}

			hc.ClsSelectItem[] pitem=fld.pItem;
			ComboBox ComboControl=null;
			ListBox LstBxControl=null;

			if(fld.size==1)
				ComboControl = (ComboBox)fld.ctl;
			else
				LstBxControl = (ListBox)fld.ctl;

			if(insert){

				if(fld.size==1)
					itemn = ComboControl.SelectedIndex;
				else
					itemn = LstBxControl.SelectedIndex;

				// The insert position is clamped to 0..qty-1. Example: with 3 items and index 1
				// selected, items 1 and 2 move to 2 and 3, and the new item takes 1.
				if(itemn>=qty) itemn=qty-1;
				if(itemn<0) itemn=0;

				if(fld.size==1) ComboControl.Items.Insert(itemn,text);
				else LstBxControl.Items.Insert(itemn, text);

				tell=qty-1;
				for(i=tell; i>=itemn; i-- )
					pitem[i+1] = pitem[i];
			}
			else{
				itemn=qty;
				if(fld.size==1) ComboControl.Items.Add(text);
				else LstBxControl.Items.Add(text);
			}

			if(selected){
				 if(fld.size==1) ComboControl.SelectedIndex = itemn;
				 else LstBxControl.SelectedIndex = itemn;
			}

			pitem[itemn] = new hc.ClsSelectItem();
			pitem[itemn].selected = selected;

			pitem[itemn].pText = text;
			if(True(value))
				pitem[itemn].pValue = value;

			qty++;
			// iData is kept as item count minus one, matching the control's item list.
			fld.iData = qty-1;
			tern.TerSetModify(true);
			return true;
		}

		/// <summary>
		/// Removes the selected item, or every selected item of a multi-select list, from both the
		/// control and pItem. With no items it returns false.
		/// </summary>
		public bool HtsDelSelectionItem(int CtlId)
		{

		int field, itemn;
		int _t;


			if(CtlId<0){
				field=0;

				for(;field<e.TotalFields;field++ )
					if(e.InField[field].ctl != null &&  e.InField[field].ctl.Focused){
						CtlId=e.InField[field].CtlId;
						break;
					}
			}else{
				field=0;

				for(;field<e.TotalFields;field++ )
					if(e.InField[field].CtlId==CtlId) break;
			}

			if(field==e.TotalFields) return false;

			if(e.InField[field].type!=9) return false;

		hc.ClsField fld = e.InField[field];

			hc.ClsSelectItem [] pitem = fld.pItem;

			_t = fld.iData+1;
			if(_t<=0) return false;

			ComboBox ComboControl=null;
			ListBox LstBxControl=null;

			if(fld.size==1){
				ComboControl = (ComboBox)fld.ctl;
			}else
				LstBxControl = (ListBox)fld.ctl;

			if(fld.size==1 || fld.multiple==false){
				if(fld.size==1)
					itemn = ComboControl.SelectedIndex;
				else
					itemn = LstBxControl.SelectedIndex;
				if(itemn>=0 && itemn<_t){

					if(fld.size==1)
						ComboControl.Items.RemoveAt(itemn);
					else
						LstBxControl.Items.RemoveAt(itemn);

					field=itemn;

					for(;field<_t-1;field++)
						pitem[field] = pitem[field+1];
					_t--;
				}
			}
			else{

				int qty;
				qty=LstBxControl.SelectedIndices.Count;

				// Selected indices are removed from last to first, so lower indices stay valid
				// while higher items are removed. Example: selecting 1 and 3 removes 3 and then 1.
				for(field=qty-1; field>=0; field--){
					itemn=LstBxControl.SelectedIndices[field];
					LstBxControl.Items.RemoveAt(itemn);

					for(int i=itemn; i<_t-1; i++)
						pitem[i]=pitem[i+1];
					_t--;
				}
			}

			fld.iData = _t-1;

			tern.TerSetModify(true);

			return true;
		}



		/// <summary>
		/// Checks that the caret may hold a new field: line flag 256 clear, paragraph in a form
		/// (bit 4096), and caret font without picture flags 16448. msg controls the error message
		/// or beep. A default form 0 with method 0 and action "empty" is created when none exist,
		/// even if the check then fails.
		/// </summary>
		internal bool CanInsertField(bool msg)
		{
		StrTerField fld;
		int style, font, _base,a;
		Rectangle r =new Rectangle();

			if(e.TotalForms==0){
				if(e.TotalForms>=e.MaxForms )
					ExpandForms();

				e.form[0].method = 0;
				e.form[0].action = "empty";
				e.TotalForms++;
			}

			if(!tern.GetTerFields(out fld)) return false;

			if(!tern.TerGetLineInfo(fld.CurLine,
					out a,out a,out a,out a,out a,out a,out style,out a))
				return false;

			if(True(style & 256))
				return false;

		int _pft;

			if(!tern.TerGetParaInfo(fld.CurLine, out a,out a,out a,
				out a,out a, out _pft ,out a,out a,out a,out a,out a,out a))
				return false;

			if(!True(_pft & 4096)){
				if(msg) PrintError("Must be positioned in a Form",13);
				return false;
			}

			font = fld.font[fld.CurCol];
			tern.TerGetPictInfo(font,out _base,out r,out a,out a);
			if(True(_base & 16448)){

				if(msg)  COp.Win32.MessageBeep(0);

				return false;
			}

			return true;
		}
		/// <summary>
		/// Returns the number of fields in the form, with its action and GET for method 0 or POST
		/// otherwise; an unknown form number gives -1.
		/// </summary>
		public int HtsGetFormInfo(int FormNo, out string action, out string method)
		{
		int i;
		int qty;

			action = method = "";

			if(FormNo<0 || FormNo>=e.TotalForms)
				return -1;

			action = e.form[FormNo].action;
			if(e.form[FormNo].method==0) method = "GET";
			else method = "POST";

			qty=0;
			for(i=0;i<e.TotalFields;i++)
				if(e.InField[i].FormId==FormNo) qty++;
			return qty;
		}

		/// <summary>
		/// Reads a field's current value and returns its type, or -1. A negative FormNo reads
		/// SentField, the field JumpLink recorded. Otherwise FieldNo counts only fields of that
		/// form.
		/// </summary>
		public int HtsGetFieldData(int FormNo, int FieldNo, out string name,
				out int IntData, out string TextData)
		{

			name=TextData="";
			IntData = 0;

			hc.ClsField fld;
		int field, found;

			if(FormNo<0)
				field=e.SentField;
			else{
				if(FormNo<0 || FormNo>=e.TotalForms ) return -1;
				if(FieldNo<0 || FieldNo>=e.TotalFields) return -1;

				found=0;
				field=0;
				for(;field<e.TotalFields;field++)
				if(e.InField[field].FormId==FormNo){
					if(FieldNo==found)
						break;
					found++;
				}
			}
			if(field<0 || field>=e.TotalFields) return -1;

			fld=e.InField[field];

			name=fld.name;

			// Text types read the TextBox. Radio and check boxes give their checked state plus
			// pData, and types 6 and 2 give only pData. Type 8 gives the click point stored by
			// JumpLink as "x,y".
			if(fld.type==0 || fld.type==7
					|| fld.type==4){
				TextBox TxtControl=(TextBox) fld.ctl;
				TextData = TxtControl.Text;
			}
			else if(fld.type==1){
			RadioButton btnctl=(RadioButton) fld.ctl;
				IntData = btnctl.Checked ? 1 :0;
				if(fld.pData != null)
					TextData = fld.pData;

			}
			else if(fld.type==5){
			CheckBox ctrl=(CheckBox) fld.ctl;
				IntData = ctrl.Checked ? 1: 0;
				if(fld.pData != null)
					TextData = fld.pData;
			}
			else if(fld.type== 6 ||
					fld.type == 2){
				if(fld.pData != null)
					TextData = fld.pData;
			}
			else if(fld.type==8)
				TextData =fld.x.ToString() + "," + fld.y.ToString();
			else if(fld.type==9){

			bool singlesel=false;
			hc.ClsSelectItem[] pitem = fld.pItem;
			ComboBox ComboControl;
			ListBox LstBxControl;

				if(fld.size == 1)
					singlesel=true;

				if(singlesel){
					ComboControl=(ComboBox)fld.ctl;
					found=ComboControl.SelectedIndex;
					if(found!=-1){
						if(pitem[found].pValue !=null)
							TextData = pitem[found].pValue;
						else
							TextData = pitem[found].pText;
					}
				}
				else{
					LstBxControl=(ListBox)fld.ctl;
					ListBox.SelectedIndexCollection sel;
					sel=LstBxControl.SelectedIndices;

					found =0;

					for(int j=0;j<sel.Count;j++){
						found=sel[j];
						if(TextData.Length >0)
							TextData = TextData + "|";
						if(pitem[found].pValue !=null)
							TextData = TextData + pitem[found].pValue;
						else
							TextData = TextData + pitem[found].pText;
					}
				}
			}

			return fld.type;
		}
		/// <summary>
		/// A positive width is converted from screen units with ScrToTwipsX, while zero or negative
		/// values pass unchanged. On success the table is adjusted, the document is repaginated and
		/// it is marked modified.
		/// </summary>
		public bool HtsSetTableWidth(int width, bool repaint)
		{
			if(width>0)
				width=ScrToTwipsX(width);

			if(tern.TerSetHtmlTblWidth(-1,width)){
				tern.TerAdjustHtmlTable();
				tern.TerRepaginate(repaint);
				tern.TerSetModify(true);
				return true;
			}
			return false;
		}
	}
}
