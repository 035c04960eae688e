/*
 * Loads HTML or RTF into the editor held in tern and, during an HTML read, turns each parsed group
 * into editor text, paragraph ids, pictures and embedded WinForms form controls. HtsOpenFile and
 * HtsReadFromTer are entry points that end in HtsRead. ImportHtmlData dispatches by action code to
 * prepare the editor, finish the import, or hand a text run, image or form field to its importer.
 * The importers share state through the html parse object, the Htn fields in e (InField, TagTbl,
 * colour flags) and the editor. The control event handlers find their field by a linear search of
 * e.InField and apply radio-group, reset and submit behaviour per form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using tc = CalvoTia.TE.tc;

namespace CalvoTia.HT
 {

internal partial class CIn : COp
 {
 /// <summary>
 /// Fixes the slot count of the two parallel attribute arrays below; they are allocated once per
 /// instance at this size.
 /// </summary>
 internal const int MaxArgStrings    = 30;  //initial number tags/attribs

 internal string AttrArgs      = "";            //argument string (for dbg)
 /// <summary>
 /// AttrString and AttrValue are parallel: slot i of each belongs to the same attribute.
 /// </summary>
 internal string[] AttrString    = new string[MaxArgStrings];
 internal string[] AttrValue     = new string[MaxArgStrings];
 internal char  AttrAssignChar = ' ',
                    AttrDelim      = ' ';
 internal int AttrCount          = 0;
 
/// <summary>
/// Adds no setup of its own; the Htn is handed to COp.
/// </summary>
internal CIn(Htn Htn) : base(Htn)
 {

 }

//***********************************************************************
internal bool OurCmp (string x, string y)
//***********************************************************************
 {
 // String.Compare with ignoreCase uses current-culture rules, so OurCmp("middle", "MIDDLE") is
 // true; used for attribute values and radio group names.
 return (String.Compare(x,y,true) == 0);  //*ignore*case*
 }
		//***********************************************************************
public bool HtsReadFromTer (bool FromFile, string InFile, string data, string key)
//***********************************************************************
 {
 bool Top, rc;
 int OrigLinkStyle = 0;
 Color OrigLinkColor = Color.Blue;

 // The licence key is applied only when a non-empty key is passed; null or "" leaves the current
 // one.
 if (key != null && key.Length > 0)
		  Htn.HtsSetLicenseKey (key);

	Top = false;
 if (Top)
  {
  HtsInit (false, null, null, null, 0);
  e.HtsSetFlags (true, 16);
  e.InRtfToHtml = true;
  }
 else
  {
  // The Htn link style and colour are saved and replaced by the editor's own values for the read,
  // with bit 128 cleared from the style; they are put back once HtsRead returns, whether or not it
  // succeeded.
  OrigLinkStyle = e.LinkStyle;
		  OrigLinkColor = e.LinkColor;

  tc.StrTerField F;
  tern.GetTerFields (out F);
  e.LinkStyle = F.LinkStyle;
  hc.ResetUintFlag (ref e.LinkStyle, 128);
  e.LinkColor = F.LinkColor;
  }

 // FromFile true passes mode 0 so InFile is read; false passes mode 1 so the data string is read
 // instead.
 rc = HtsRead ((FromFile ? 0 : 1), InFile, data, null);

 if (Top)
  TernClosing();
 else
  {
		   e.LinkColor = OrigLinkColor;
		   e.LinkStyle = OrigLinkStyle;
  }

 // Only a successful read clears the modified flag, so a freshly loaded document does not prompt
 // to be saved.
 if (rc)
  tern.TerSetModify(false);

 return (rc);
 }

//***********************************************************************
public bool HtsNewFile()
//***********************************************************************
 {
 // In view mode the save prompt is skipped and the window is cleared at once.
 if (!e.HtsInViewMode())
  {
  tc.StrTerField F;
  tern.GetTerFields (out F);
  if (F.modified)
   {  string msgstr;
   DialogResult Response;
   // Cancel, or a Yes whose HtsSave fails, returns false and leaves the document and FileName
   // untouched; No discards the edits.
   Response = ShowMessage("File Modified. Do You Wish to Save the Modifications?", "", MessageBoxButtons.YesNoCancel);
   if (Response == DialogResult.Cancel)
    return (false);
   else if (DialogResult.Yes == Response)
    {
    if (!e.HtsSave(0, e.FileName, out msgstr))
     return (false);
    }
   }
  }
	
 // FileName is emptied before clearing, so the result is that of HtsClearWindow.
 e.FileName = "";
 return (e.HtsClearWindow());
 }

 //***********************************************************************
public bool HtsOpenFile()
//***********************************************************************
 {
 string pFile = "";
 int ftype;

 int rc;

 // A return of 0 means the dialog was cancelled; any other value is kept as the file type, where 2
 // (the second filter entry, RTF) takes the RTF path.
 rc = GetFileName (true, ref pFile, "htm", "HTML Format(*.HTM)|*.HTM|Rich Text Format(*.RTF)|*.RTF|");
 if (0 == rc)
  return (false);
 else if (pFile.Length > 256)
  return (PrintError("File name too int!", 6));

 ftype = rc;

 // HtsNewFile may ask to save; if it returns false the open stops before FileName changes.
 if (!HtsNewFile())
  return (false);

 e.FileName = pFile;

 if (2 == ftype)
  {
  // RTF is read straight into the editor, then HtsRtfToHtmlEx with mode 1 converts it; a failed
  // ReadTerFile returns false without converting.
  e.IsHtmlFile = false;
  bool rc3 = tern.ReadTerFile (pFile);
  if (rc3)
   return (rc3 = e.HtsRtfToHtmlEx (pFile, 1));

  else return (rc3);
  }

 else return (HtsRead (0, pFile, "", null));
 }

//***********************************************************************
internal bool ImportHtmlData (int action,
                              hc.ClsHtmlGroup CurGroup, hc.ClsHtmlGroup NextGroup,
				                          string data)
//***********************************************************************
 {
 hc.ClsHtml html = null;

 // Action 1 prepares the editor, 2 finishes the import, 4, 5 and 6 import text, a picture and a
 // form field; any other code does nothing and returns true.
 switch (action)
  {
  case 1:
			html = CurGroup.html;
   tc.StrTerField F;
   tern.GetTerFields (out F);
   // A document made of a single one-character line is reset to an empty line so imported text
   // does not follow leftover content.
   if (F.TotalLines == 1 && F.LineLen == 1)
    tern.TerSetLine  (0, "", null);

   // The colour flags are cleared here so that action 2 can tell whether the import set a text or
   // background colour.
   e.NewWinBkColor = e.TextDefBkColor;
   e.BkColorSet = false;
   e.TextColorSet = false;
   // Flag 65536 is set for the whole import and cleared again at the end of action 2.
   tern.TerSetFlags3 (true, 65536);
   // Only the top Htn shows the wait cursor; action 2 restores the arrow for the same case.
   if (e == e.TopHtn)
    tern.Cursor = Cursors.WaitCursor;
   break;

  case 2:
   html = CurGroup.html;
   e.HtsSetTarget("");
   // Table layout is adjusted only when the parse found a table, and before repagination.
   if (html.TableFound)
    tern.TerAdjustHtmlTable();
   e.IsHtmlFile = true;
   tern.TerRepaginate (false);
   // A named destination, if any, is scrolled to after repagination so positions are final.
   if (True(html.dest) && html.dest.Length > 0)
    e.HtsPositionName (html.dest);
   tern.TerSetModify(false);

   // The default text colour is the colour set during import, else black, and is copied back to
   // CurTextColor.
   Color TerDefTextColor = (e.TextColorSet ? e.CurTextColor : Color.Black);
   tern.TerSetDefTextColor (TerDefTextColor, false);
   e.CurTextColor = TerDefTextColor;
   // The page background changes when the import set a colour explicitly or the new colour differs
   // from the current one.
   if (e.BkColorSet ||
	        e.NewWinBkColor != e.CurWinBkColor)
	    {
	    e.CurWinBkColor = e.NewWinBkColor;
	    tern.TerSetPageBkColor (e.CurWinBkColor);
	    }
   tern.TerRepaint(true);
   // Frames are built only when there are frames and the editor uses a window; sizes are computed
   // before creation and the document is made read-only.
   if (e.frame.TotalFrames > 0 &&
	        tern.UseWindow)
    {
    CalcFrameSizes (e.frame);
    CreateFrames (e.frame);
    tern.TerSetReadOnly (true);
    }

   if (e == e.TopHtn)
    tern.Cursor = Cursors.Arrow;
   // Flag 32768 is turned on unless HtsFlags bit 128 is set.
   if (!True(e.HtsFlags & 128))
    tern.TerSetFlags (true, 32768);
   tern.TerSetFlags3 (false, 65536);
   break;
  case 4:                //start of text section
   return (ImportHtmlTextLine(CurGroup, data));

  case 5:
   return (ImportHtmlPict (CurGroup));

  case 6:
   return (ImportHtmlField (CurGroup, true, false));
  }

 return (true);
 }

//***********************************************************************
internal bool ImportHtmlTextLine (hc.ClsHtmlGroup group, string text)
//***********************************************************************
 {

 int TextFont, ParaId;

 int GroupFont;
 int BulletId;

 hc.ClsHtml html = group.html;
 bool TerAccept = tern.TerGetReadOnly();
 int _CellId;
 int level;
 hc.ClsHtmlTable table = GetTablePtr(html);

 ParaId = 0;

 BulletId = 0;
 GroupFont = group.font;
 // RetrieveFont folds the group's character attributes into one font id; inside a field that id is
 // mapped again through TerGetFieldFont.
 TextFont = RetrieveFont (GroupFont, group.style,
		       group.TextColor, group.TextBkColor,
		       group.InAnchor,
		       group.FontSize, group.PointSize, group.FontFace,
		       html.CurCharSet, group.expand);

 if (html.FieldId > 0)
		  TextFont = tern.TerGetFieldFont ((int)TextFont, (int)html.FieldId, html.FieldCode);

 if (group.InAnchor)
  html.AnchorTextFound = true;

 // Marks the list-owning group as having text, whichever group this run belongs to.
 html.group[group.ListGroupIndex].ListTextWritten = true;

 // Runs for the first text of a list item whose bullet is not yet made. ListType 1 gives a
 // numbered level text such as "~2~." for level 2; otherwise level 1 uses a private-use code point
 // in the Symbol face, level 2 "o" in the text font's own face, deeper levels a private-use code
 // point in Wingdings.
 if (group.ListId != 0 && group.BltId == 0)
  {  string bltString="", BltFace="";
  int BltSystemFont, BltSystemScaleX, BltSystemScaleY;
  Color BltSystemForeColor, BltSystemBackColor;
		  int BltSystemBold;
  BltSystemBold = 1;
  tern.GetFontInfo (TextFont, out BltFace, out BltSystemScaleX, out BltSystemScaleY);
  tern.TerGetTextColor (TextFont, out BltSystemForeColor, out BltSystemBackColor);
  if (1 == group.ListType)
   bltString = "~" + group.ListLevel + "~.";
  else
   {
   if (1 == group.ListLevel)
    {
    BltFace = "Symbol";
    bltString = '\uF0B7'.ToString();
    }

   else if (2 == group.ListLevel) bltString = "o";
   else
    {
    BltFace = "Wingdings";
    bltString = '\uF0A7'.ToString();
    }
   }

  // The bullet font takes the text font's scale and colours, bold set to 1.
  BltSystemFont = tern.TerCreateFont3 (-1, true, BltFace,
				        BltSystemScaleX, BltSystemScaleY,
				        BltSystemForeColor, BltSystemBackColor,
				        0,0,0,0,
				        0,
				        BltSystemBold); //special system font

  // Group list levels count from 1, the editor's from 0, hence ListLevel-1.
  tern.TerEditListLevel (true, group.ListId, group.ListLevel-1,  group.ListStart,
				 group.ListNumType, 0, bltString,
				 BltSystemFont, 0);

  // Storing the id in group.BltId makes later runs of the same group skip this block.
  BulletId =
	    group.BltId =
	    tern.TerCreateListBulletId2 (group.ListOrId, group.ListLevel-1, -1);

 }

 // The bullet id is used only when AuxFlags bit 8192 is set; otherwise it is 0 here even though
 // group.BltId keeps the created id.
 BulletId = (True(group.AuxFlags & 8192)) ? group.BltId : 0;

 int LeftIndent = group.LeftIndent;
 // Font 9 inside a table loses the blockquote indent; the result is clamped so it never goes
 // negative.
 if (group.font == 9 && html.InTable)
  LeftIndent -= hc.HT_BLOCKQUOTE_IND;
 if (LeftIndent < 0)
  LeftIndent = 0;

 // After DelLastBreak removed a trailing break, the run reuses that paragraph's format so it joins
 // the same paragraph. Otherwise a paragraph id is created only when some paragraph property is
 // set; with none, ParaId stays 0.
 if (html.LastBreakDeleted)
		  ParaId = html.LastPfmt;
 else if (True(group.SpaceBefore) ||
     True(group.SpaceAfter) ||
     True(group.SpaceBetween) ||
     True(group.FirstIndent)  ||
     True(LeftIndent)  ||
     True(group.RightIndent)  ||
     True(group.shading)  ||
     True(group.ParaFlags)  ||
     html.InTable ||
     True(group.ParaFlags1) ||
     True(group.AuxFlags) ||
     BulletId > 0 ||
     True(group.ParaAux1Id) ||
     (group.ListId != 0) ||
     group.ParaWidth > 0 ||
     group.ParaHeight > 0 ||
     group.ParaFlow != 0)
  {
  // The aux id is handed to the editor for the next paragraph and then cleared on the group so it
  // is used once.
  if (True(group.ParaAux1Id))
   tern.TerSetNextParaAux1Id (group.ParaAux1Id);

  group.ParaAux1Id = 0;

  // When AuxFlags bit 4096 is set, the editor is not read-only and HtsFlags bit 32 is clear,
  // FORM_SHADING replaces the group's shading.
  ParaId = tern.TerCreateParaIdEx (-1, true, LeftIndent, //indent
				      group.RightIndent, group.FirstIndent,  //others
				      0,                            //other parms
				      0,                            //right tab
				      group.AuxFlags,               //aux flags
				      (True(group.AuxFlags & 4096) && !TerAccept &&
						  !True(e.HtsFlags & 32)) ?
						     FORM_SHADING : group.shading,	//shading
				      group.ParaFlags1, //alt bkcolor, newspaper stuff
				      group.SpaceBefore, //space before para
				      group.SpaceAfter,  //space after para
				      group.SpaceBetween, //space between lines
				      group.ParaFlags, //flags
				      BulletId, //bullet id
				      group.ParaBkColor); //background color
  // Width/height and text flow each return a new id, so ParaId is replaced in turn.
  if (group.ParaWidth > 0 || group.ParaHeight > 0)
   ParaId = tern.TerSetParaIdWidthHeight (ParaId, group.ParaWidth, group.ParaHeight);

  if (group.ParaFlow != 0)
   ParaId = tern.TerSetParaIdTextFlow (ParaId, group.ParaFlow);
  }

		// Caption text inside a table is not appended; it is queued on the table's caption list
		// (pCapFirst head, pCapLast tail) with its font and paragraph ids.
		if (html.InTable && table.SaveCaption)
		{
			hc.ClsCaption pCaption;
			pCaption = new hc.ClsCaption();
			pCaption.pText = text;
			pCaption.FontId = (int)TextFont;
			pCaption.ParaId = (int)ParaId;
			pCaption.pNext = null;
			if (True(table.pCapFirst))
				table.pCapLast.pNext = pCaption;
			else
				table.pCapFirst = pCaption;
			table.pCapLast = pCaption;
		}
		else
		{
			_CellId = 0;
			// The cell comes from the table stack: the level is capped at 18, stepped back one
			// when html.flags bit 2 is set inside a table, and a negative level leaves cell 0.
			level = html.TableLevel;
			if (level >= 19)
				level = 18;

			if (True(html.flags & 2) && html.InTable)
				level--;

			if (level >= 0)
				_CellId = html.table[level].CellId;

			tern.TerAppendTextEx(text, TextFont, ParaId, _CellId, group.ParaFID, false);
		}

 return (true);
 }

//***********************************************************************
internal bool DelLastBreak (hc.ClsHtml html, char BreakChar)
//***********************************************************************
 {
 tc.StrTerField F;
 int line, tmpLineLen;
 string tmpLine;
 int[] tmpLineChgBar = null;

 tern.GetTerFields(out F);
 // An empty document has nothing to remove.
 line = F.TotalLines - 1;
 if (line < 0)
  return (true);
 tern.GetTerFieldsAlt(out F, line);

 // For break char 21 in a table, removal happens only when the last line belongs to the current
 // cell and its ParaSpaceBetween is not negative.
 if (BreakChar == 21 && html.InTable)
  {
  hc.ClsHtmlTable table = GetTablePtr (html);
  if (F.ParaCellId != table.CellId)
   return (true);
  if (F.ParaSpaceBetween < 0)
   return (true);
  }

 tmpLineLen = tern.TerGetLine (line,
		      out tmpLine,
		      out tmpLineChgBar);
 if (tmpLineLen == 0) return (true);
 // Only a trailing BreakChar is removed. The flag and pfmt recorded here let ImportHtmlTextLine
 // continue the same paragraph.
 if (tmpLine[tmpLineLen-1] == BreakChar)
  {
  tmpLine = tmpLine.Substring(0, tmpLineLen-1);
  tern.TerSetLine   (line, tmpLine, null);
  html.LastBreakDeleted = true;
  html.LastPfmt = F.pfmt;
  }

 // For char 15 the LineBreak flag is cleared even when nothing was removed.
 if (BreakChar == 15)
  html.LineBreak = false;

 return (true);
 }

//***********************************************************************
internal bool LineBreakToPara (hc.ClsHtml html)  //converts a line break to a para mark
//***********************************************************************
 {
 tc.StrTerField F;

 tern.GetTerFields (out F);
 int line = F.TotalLines - 1;
 if (line < 0)
  return (true);

 tern.GetTerFieldsAlt (out F, line);

 string tmpLine;
 int tmpLineLen;
 int[] tmpLineChgBar;
 tmpLineLen = tern.TerGetLine (line, out tmpLine, out tmpLineChgBar);
 if (tmpLineLen == 0) return (true);
 // Only a trailing char 15 is swapped for char 21; LineBreak is cleared either way.
 if (tmpLine[tmpLineLen -1] == (char) 15)
  {
  tmpLine = tmpLine.Substring(0, tmpLineLen-1);
  tmpLine += ((char)21);                 //convert to para mark
  tern.TerSetLine (line, tmpLine, null);
  }
 html.LineBreak = false;
 return (true);
 }

//***********************************************************************
internal bool ImportHtmlPict (hc.ClsHtmlGroup group)
//***********************************************************************
 {

 hc.ClsHtml html;
 string alt, styleVal;

 string pFile;
 int mode;
 int pict, pictWidth, pictHeight;
 int frame, SaveTagIndex;
 bool ismap, PctWidth;
 int _CellId,
  TmapId;

 html = group.html;

 html.ParaEnded = false;
 _CellId = 0;
 // Cell id from the current table level, as with text runs.
 if (html.InTable)
  _CellId = html.table[html.TableLevel].CellId;

 html.LineBreak = false;

 mode = 0;
 pictWidth = 0;  pictHeight = -1;
 PctWidth = false;
 int frame_done = 0;

 // MIDDLE maps to mode 1, BOTTOM to 0 and TOP to 2. LEFT and RIGHT keep mode 0 and set frame_done
 // to 1 or 2, applied later through TerSetPictFrame.
 if (ExtractHtmlAttrib (html.CtrlArgs, "ALIGN", out alt))
  {
  if (OurCmp(alt, "MIDDLE"))
		   mode = 1;
  else if (OurCmp(alt, "BOTTOM"))
		   mode = 0;
  else if (OurCmp(alt, "TOP"))
		   mode = 2;
  else if (OurCmp(alt, "LEFT"))                    //change to true alignment
		   frame_done = 1;
  else if (OurCmp(alt, "RIGHT"))
		   frame_done = 2;
  }

 // Only a positive width is converted to screen units; a negative result is kept and later passed
 // on as a percentage, e.g. -50 becomes TerSetPictPctWidth(50).
 if (ExtractHtmlAttrib (html.CtrlArgs, "WIDTH", out alt))
  {
  pictWidth = SizeToTwips (alt, true, true, ref PctWidth);
  if (pictWidth > 0)
   pictWidth = TwipsToScrX (pictWidth);
  }

 // pictHeight starts at -1 meaning no height was given; a given HEIGHT is always converted.
 if (ExtractHtmlAttrib (html.CtrlArgs, "HEIGHT", out alt))
  {
  pictHeight = SizeToTwips (alt, false, false, ref PctWidth);
  pictHeight = TwipsToScrY (pictHeight);
  }

 ismap = ExtractHtmlAttrib (html.CtrlArgs, "ISMAP", out alt);
 TmapId = 0;
 // A leading '#' is dropped, so "#nav" looks up the image map named "nav".
 if (ExtractHtmlAttrib (html.CtrlArgs, "usemap", out alt))
  {
  int i0 = 0;
  if (alt.Length > 0 && alt[i0] == '#')
   i0++;
  TmapId = tern.TerImageMapNameToId (alt.Substring(i0));
  }

 // Style width and height override the WIDTH and HEIGHT attributes; style width replaces the
 // attribute only when positive.
 if (ExtractHtmlAttrib (html.CtrlArgs, "style", out styleVal))
  {
  if (ExtractSpanStyleAttrib (styleVal, "width", out e.TempString))
   {
   int pictWidth2 = SizeToTwips (e.TempString, true, true, ref PctWidth);
   if (pictWidth2 > 0)
    pictWidth = TwipsToScrX (pictWidth2);
   }
  if (ExtractSpanStyleAttrib (styleVal, "height", out e.TempString))
   {
   int pictHeight2 = SizeToTwips (e.TempString, true, true, ref PctWidth);
   pictHeight = TwipsToScrY (pictHeight2);
   }
  } //styles

 if (ExtractHtmlAttrib (html.CtrlArgs, "SRC", out alt))
  {
  //backward compatability with old <img file://...> form
  if (alt.Length > 7)
   {
   string tmpStr = alt.Substring(0,7);
   if (0 == strcmpi (tmpStr, "file://"))
    alt = alt.Substring(7);
   }
  XlateHexChars (ref alt);
  pFile = alt;

  // InsertHtmlPict returns 0 on failure, which skips to the ALT-text fallback at the end.
  if ((pict = InsertHtmlPict (pFile, mode)) != 0)
   {
   tern.TerPictLinkName (pict, false, ref pFile);
   if (ExtractHtmlAttrib (html.CtrlArgs, "ALT", out alt))
    tern.TerPictAltInfo (pict, false, ref alt);
   // A type 2 tag keeps the requested width and height in int1/int2; HtsSetPicture reads them back
   // when a picture is replaced.
   if (pictWidth != 0 || pictHeight > 0)
    if ((SaveTagIndex = SaveTag (2, pict, "")) >= 0)
		  {
     e.TagTbl[SaveTagIndex].int1 = pictWidth;
     e.TagTbl[SaveTagIndex].int2 = pictHeight;
     }

   if (ExtractHtmlAttrib (html.CtrlArgs, "USEMAP", out pFile) )
    SaveTag (4, pict, pFile);

   // Frame flag 128 is always set; 16384 is added for a link anchor or ISMAP.
   frame = 128;
   if (group.InLinkAnchor)
    frame |= 16384;
   if (group.InAnchor)
    html.AnchorTextFound = true;
   int FormType = 0;
   if (ismap)
    {
			  FormType = 1;
    frame |= 16384;
    }

			  // FormType is 0 for a plain image, 1 for ISMAP, and 2 plus the field index when the
			  // current field is an image field (type 8), e.g. field 3 gives 5.
			  if (html.CurField >= 0 && e.InField[html.CurField].type == 8)
			  {
				  FormType = (int)(2 + html.CurField);
			  }

   tern.TerSetPictInfo (pict, frame, mode, FormType);
   if (pictWidth > 0 || pictHeight > 0)
    tern.TerSetPictSize (pict, pictWidth, pictHeight);

   //Table Row id below
   if (pictHeight < 0 && html.InTable)
    {
    hc.ClsHtmlTable table = GetTablePtr (html);
    if (table.RowHeight > 0)
     {
     int pictHeight2 = tern.TerGetFontParam (pict, 4);
     if (pictHeight2 > table.RowHeight)
      {
      pictHeight = TwipsToScrX (table.RowHeight);   //scale down to table row height
      tern.TerSetPictSize (pict, pictWidth, pictHeight);
      }
     }
    }

   if (pictWidth < 0)
    tern.TerSetPictPctWidth (pict, -pictWidth);

   if (frame_done != 0)  //left or right
    tern.TerSetPictFrame (pict, frame_done, false);

   if (TmapId > 0)
    tern.TerSetPictMapId (pict, TmapId);

   // Inside a field the picture id is mapped like a text font id.
   if (html.FieldId > 0)
    pict = tern.TerGetFieldFont (pict, (int)html.FieldId, html.FieldCode);

   alt = new string('\u0018', 1);
   tern.TerAppendTextEx (alt, pict, -1, _CellId, group.ParaFID, false);

   e.FirePictId ((int)pict);

   return (true);
   }
  }

 // Reached when SRC is absent or insertion failed: the ALT text goes to the output buffer, with
 // OutBufLen kept in step.
 if (ExtractHtmlAttrib (html.CtrlArgs, "ALT", out alt))
  {
  html.OutBuf += alt;
  html.OutBufLen += alt.Length;
  }

 return (true);
 }

//***********************************************************************
internal int InsertHtmlPict (string pFile, int align)
//***********************************************************************
 {

 int pict = 7;
 int picts = 0;
 string path;

 path = pFile;

 // FirePicture may change path; a result of 7 skips the picture, 0 or any HTTP source makes
 // LocatePicture resolve or download it.
 pict = e.FirePicture (ref path);

 if (pict == 7)
  return (0);

 if (pict == 0 ||
     e.HtsIsHttpFile (path) ||
     e.HtsIsHttpFile (e.FileName))
  {
  if (!LocatePicture (ref path))
   return (0);
  }

 if ((picts = tern.TerInsertPictureFile (path, false, align, false)) == 0)
  return (0);

 return (picts);
 }

//***********************************************************************
internal bool LocatePicture (ref string path)
//***********************************************************************
 {
 string pictDir, Ext;

 string tmpFName;
 // The thread hash code goes into temp file names so concurrent threads write to different files.
 int tid = Thread.CurrentThread.GetHashCode();

 pictDir = path;
 pictDir.ToUpper();

 int i, slen;
 slen = pictDir.Length;
 // The extension is kept only when the last '.' is at most four characters from the end: "a.gif"
 // gives ".gif", "pic.jpeg" gives "". One holding '/' becomes ".unk".
 for (i = slen-1; i >= 0; i--)
  {
  if (pictDir[i] == '.')
   break;
  }
 Ext = "";
 if (i > 0 && i+4 >= slen)
  Ext = pictDir.Substring(i);

 if (Ext.IndexOf ("/") >= 0)
  Ext = ".unk";

 // An HTTP picture is downloaded to ProjectDir/hts_tmp<thread><ext>, or DefBasePictFile + "tmp" +
 // thread + ext, and path is replaced by that file.
 if (e.HtsIsHttpFile (path))
	{
	if (e.ProjectDir.Length > 0)
   tmpFName = e.ProjectDir + Path.DirectorySeparatorChar + "hts_";
  else
			 tmpFName = e.DefBasePictFile;
	tmpFName += "tmp";
	 tmpFName += tid.ToString();
   tmpFName += Ext;
   if (!e.HtsInternetGet(path, tmpFName, true))
    return (false);
  path = tmpFName;
  return (true);
  }
 else
  {
		  //check if HttpFile relative
		  pictDir = path.ToUpper();
		  // The comparison runs on the upper-cased copy, so "//localhost/img/a.gif" becomes
		  // "img/a.gif".
		  if (pictDir.IndexOf ("//LOCALHOST") == 0)
		  {
			  pictDir = path;
			  path = pictDir.Substring("//LOCALHOST/".Length);
		  }


  // For a document loaded over HTTP, a non-local picture path is made absolute against the
  // document URL and downloaded to the same temp name.
  if (e.HtsIsHttpFile (e.FileName) &&
		    !e.HtsIsLocalFile (path))
		  {
		  MakeHttpPath (e.FileName, path, out pictDir);
		  if (e.ProjectDir.Length > 0)
			    tmpFName = e.ProjectDir + Path.DirectorySeparatorChar + "hts_";
		  else
				  tmpFName = e.DefBasePictFile;
      tmpFName += "tmp";
      tmpFName += tid.ToString();
      tmpFName += Ext;
    if (!e.HtsInternetGet(pictDir, tmpFName, true))
	 	     return (false);
    path = tmpFName;
    return (true);
    }

  // The directory counts as full only if rooted on a '/' platform or containing ':' or "//";
  // anything else is treated as relative.
  pictDir = "";
  tern.TerGetDir (path, out pictDir);
  if (pictDir.Length > 0)
	  {
	  bool full_path = Path.IsPathRooted(pictDir) && Path.DirectorySeparatorChar == '/';
	  slen = pictDir.Length;
	  for (i=slen-1; i>=0; i--)
	   {
	   if (pictDir[i] == ':') full_path = true;
	   if (pictDir[i] == '/' && i > 0 && pictDir[i-1] == '/') full_path = true;
	   if (full_path) break;
	   }
	  if (!full_path)
	    pictDir = "";
	  }
 
  // A relative path is joined to the document's directory; failing that to ProjectDir, adding a
  // separator unless the path starts with '\\'. With both empty the path stays as given.
  if (pictDir.Length == 0 && path.Length > 0)
	  {  //if not full path imbed in html file path

    tern.TerGetDir (e.FileName, out pictDir);  //try same dir
	  if (pictDir.Length > 0)
	    {
	    pictDir += path;
	    path = pictDir;
	    }
    else		    	    //else assume relative to base
		{
			if (e.ProjectDir.Length > 0)
				if (path[0] == '\\')
					path = e.ProjectDir + path;
				else
					path = e.ProjectDir + Path.DirectorySeparatorChar + path;
		}
	  }

  // A local picture succeeds only if the resolved file exists.
  if (!File.Exists(path))
   return (false);

  return (true);
  }

 }

 //***********************************************************************
public bool HtsSetPicture (int pict, int PictType, string PictFile)
 //***********************************************************************
 {
int nextTagIndex, frame, align, oleType, pictWidth, pictHeight;
System.Drawing.Rectangle Rect;

// The old picture's frame, alignment and type are read first so the new one can take them over.
if (!tern.TerGetPictInfo (pict, out frame, out Rect, out align, out oleType))
    return (false);

if (!tern.TerSetFontId (pict))
    return (false);

if (0 == (pict = tern.TerInsertPictureFile (PictFile, false, align, false)))
    return (false);

  // Looks for a type 2 tag whose id matches the id returned by the insert; a match restores the
  // stored size, with negative values taken from the old picture's rectangle.
  for (nextTagIndex=0; nextTagIndex < e.TotalTags; nextTagIndex++)
  if (e.TagTbl[nextTagIndex].type == 2 && (int)e.TagTbl[nextTagIndex].id == pict)
  break;

if (nextTagIndex < e.TotalTags) //restore
  {
  pictWidth = e.TagTbl[nextTagIndex].int1;
  pictHeight = e.TagTbl[nextTagIndex].int2;

  if (pictWidth < 0)
    pictWidth = Rect.Width;
  if (pictHeight < 0)
    pictHeight = Rect.Height;

  tern.TerSetPictSize (pict, pictWidth, pictHeight);
  }

tern.TerSetPictInfo (pict, frame, align, (int)oleType);
tern.TerRepaint (false);

return (true);
}

//***********************************************************************
internal bool AnimatePict (int pict, hc.StrAnim anim, int align)
//***********************************************************************
 {
 // Returns true without doing anything.
 return (true); 
 }

 //***********************************************************************
internal bool ImportHtmlField (hc.ClsHtmlGroup group, bool InHtmlRead, bool repaint)
 //***********************************************************************
 {
 hc.ClsHtml html = group.html;
 hc.ClsField field;

 int pict;
 int styleWidth = -1, styleHeight = -1;
 string style = "", styleVal;
 BorderStyle HtmlParaBorder = BorderStyle.Fixed3D;
 bool pctwidth = false;

 // No current field means nothing to build.
 if (html.CurField < 0)
  return (true);
 field = e.InField[html.CurField];

 pict = 0;
 // Style width/height become screen units. border-top and border-left widths default to 20 and
 // become 0 without a border: both 0 gives None, equal gives FixedSingle, different gives Fixed3D;
 // with no style Fixed3D stays.
 if (ExtractHtmlAttrib (html.CtrlArgs, "style", out style))
  {
  int topBorderWidth = 20;
  int leftBorderWidth = 20;
  if (ExtractSpanStyleAttrib (style, "width", out styleVal))
	   {
    styleWidth = SizeToTwips (styleVal, true, true, ref pctwidth);
    styleWidth = TwipsToScrX (styleWidth);
    }
  if (ExtractSpanStyleAttrib (style, "height", out styleVal))
	   {
    styleHeight = SizeToTwips (styleVal, true, true, ref pctwidth);
    styleHeight = TwipsToScrX (styleHeight);
    }
  if (ExtractSpanStyleAttrib (style, "border-top", out styleVal))
   {
			GetStyBorder (html, styleVal, out bool hasBorder, out int borWidth, out bool RoundSize, out Color TerBorderColor);
	   if (hasBorder)
					topBorderWidth = borWidth;
					else
					topBorderWidth = 0;
   }
  if (ExtractSpanStyleAttrib (style, "border-left", out styleVal))
   {
			GetStyBorder(html, styleVal, out bool hasBorder, out int borWidth, out bool RoundSize, out Color TerBorderColor);
			   if (hasBorder)
					leftBorderWidth = borWidth;
					else
					leftBorderWidth = 0;
	   }
  if (topBorderWidth == 0 && leftBorderWidth == 0)
   HtmlParaBorder = BorderStyle.None;
  else if (topBorderWidth == leftBorderWidth)
   HtmlParaBorder = BorderStyle.FixedSingle;
  else
   HtmlParaBorder = BorderStyle.Fixed3D;
  }

 // Type 0 text box: width from style bit 131072, else (size+3) char widths, e.g. size 20 with an
 // 8-pixel char is 184; a CSS style width overrides. Height from bit 262144, else 7/4 of a char
 // height.
 if (field.type == 0)
  {
  System.Windows.Forms.TextBox tb = new System.Windows.Forms.TextBox();
  field.CtlName = "TextBox";
  field.ctl = tb;

		   if (True(group.StyPropUsed & 131072))
    tb.Width = TwipsToScrX (group.sty.width);
		   else
    tb.Width = e.SysCharWidth * (field.size + 3);
		   if (styleWidth > 0)
    tb.Width = styleWidth;

		   if (True(group.StyPropUsed & 262144))
    tb.Height = TwipsToScrY (group.sty.height);
		   else
    tb.Height = e.SysCharHeight * 7 / 4;
		   if (styleHeight > 0)
    tb.Height = styleHeight;

  // The control is inserted before MaxLength, border and InitControl are applied; a 0 id aborts
  // with false.
  if ((pict = tern.TerInsertControl (field.ctl, field.CtlName,
				    1, field.CtlId, false)) == 0)
    return (false);

  if (field.MaxLength > 0)
   tb.MaxLength = field.MaxLength;

  tb.BorderStyle = HtmlParaBorder;
  InitControl (field);
  }

 else if (field.type == 1)
  {
  int c;

  c = 0;
  // Radio type 1: entries 0 to TotalFields-2 with the same form and a case-insensitive name match
  // are unchecked when both they and this field start checked, so the later one wins.
  while (c < e.TotalFields-1)
   {
   if (e.InField[c].FormId != html.CurForm)
    {
    c++;
    continue;
    }
   if (e.InField[c].type == 1 &&
	      OurCmp(e.InField[c].name, field.name) &&
	      True(field.iData) && True(e.InField[c].iData))
    {
    e.InField[c].iData = 0;
    RadioButton rbut2 = (RadioButton)e.InField[c].ctl;
    rbut2.Checked = True(e.InField[c].iData);
    }
   c++;
   }

  field.CtlName = "RadioButton";

  RadioButton rbut = new RadioButton();
  field.ctl = rbut;
  rbut.Width = e.SysCharHeight;
  rbut.Height = e.SysCharHeight;
  // AutoCheck is off; the Click and CheckedChanged handlers below implement checking and group
  // exclusion by name and form.
  rbut.AutoCheck = false;

  if ((pict = tern.TerInsertControl (field.ctl, field.CtlName,
				       1, field.CtlId, false)) == 0)
   return (false);

  InitControl(field);

  //hook up events
  rbut.Click += new EventHandler(RadioButtonClick);
  rbut.CheckedChanged += new EventHandler(RadioButtonCheckedChanged);
  }

 else if (field.type == 5)
  {
  // Check boxes are square, one char height on each side.
  CheckBox cbut = new CheckBox();

  field.CtlName = "CheckBox";
  field.ctl = cbut;
  cbut.Width = e.SysCharHeight;
  cbut.Height = e.SysCharHeight;

  if ((pict = tern.TerInsertControl (field.ctl, field.CtlName,
				       1, field.CtlId, false)) == 0)
   return (false);
  InitControl(field);
  }

 else if (field.type == 3 ||
	  field.type == 2)
  {  int Width = 4;

		// Types 2 and 3 are submit and reset buttons as ButtonClick treats them; width is the
		// label length + 3 chars, e.g. "Submit" gives 9.
		System.Windows.Forms.Button Button1 = new System.Windows.Forms.Button();
  field.ctl = Button1;

  field.CtlName = "Button";
  if (True(field.pData))
   Width = field.pData.Length + 3;
  else if (field.type == 2)
   Width = "Submit".Length + 3;
  else if (field.type == 3)
   Width = "Reset".Length + 3;

  Button1.Width = e.SysCharWidth * Width;
  Button1.Height = e.SysCharHeight * 7 / 4;

  if ((pict = tern.TerInsertControl (field.ctl, field.CtlName,
	        1, field.CtlId, false)) == 0)
	 return (false);

  InitControl(field);

  //hook up events
		  Button1.Click += new EventHandler(ButtonClick);
  }

 else if (field.type == 4)
  {

  // Type 4 multiline box sized (cols+3) by (rows+1) chars unless style sets size; if InitControl
  // changes the height, the editor object is resized to match.
  TextBox tb = new TextBox();
  field.CtlName = "TextBox";
  field.ctl = tb;

		   if (True(group.StyPropUsed & 131072))
    tb.Width = TwipsToScrX (group.sty.width);
		   else
    tb.Width = e.SysCharWidth * (field.cols + 3);
		   if (styleWidth > 0)
    tb.Width = styleWidth;

		   if (True(group.StyPropUsed & 262144))
    tb.Height = TwipsToScrY (group.sty.height);
		   else
    tb.Height = e.SysCharHeight * (field.rows + 1);
		   if (styleHeight > 0)
    tb.Height = styleHeight;

  int height = tb.Height;

  tb.Multiline = true;

  if ((pict = tern.TerInsertControl (field.ctl, field.CtlName,
				       1, field.CtlId, false)) == 0)
   return (false);

  tb.BorderStyle = HtmlParaBorder;
  InitControl (field);

		  if (tb.Height != height)
    tern.TerSetPictSize (pict, tb.Width, tb.Height);

  }

 else if (field.type == 7)
  {
		    // Type 7 masks input with '*' and takes no style sizes.
		    System.Windows.Forms.TextBox tb = new System.Windows.Forms.TextBox();
  field.CtlName = "TextBox";
  field.ctl = tb;
  tb.Width = e.SysCharWidth * (field.size + 3);
  tb.Height = e.SysCharHeight * 7 / 4;
  tb.PasswordChar = '*';

  if ((pict = tern.TerInsertControl (field.ctl, field.CtlName,
				       1, field.CtlId, false)) == 0)
   return (false);

  if (field.MaxLength > 0)
   tb.MaxLength = field.MaxLength;

  tb.BorderStyle = HtmlParaBorder;
  InitControl (field);
  }

 else if (field.type == 8)
  {
  // Type 8 images set InLinkAnchor so the picture gets flag 16384 and a FormType tied to this
  // field.
  group.InLinkAnchor = true;
  if (!ImportHtmlPict (group))
   return (false);
  }

 else if (field.type == 9)
  {
  // Type 9 builds a combo or list box; any other type gets no control.
  pict = CreateListBox (group);
  }

 else //hidden
  return (true);

 // field.pict keeps the editor object id for later use.
 field.pict = pict;

 if (field.type != 8) //all but IMG
  {
  string mystr = new string('\u0018', 1);
  int CellId;
  CellId = 0;
  if (html.InTable)
   CellId = html.table[html.TableLevel].CellId;

  // During an HTML read the placeholder char is appended in the current group level's paragraph;
  // otherwise the object is inserted with TerInsertObjectId and the repaint choice.
  if (InHtmlRead)
   tern.TerAppendTextEx (mystr, pict, -1, CellId,
		       html.group[html.GroupLevel].ParaFID, false);
  else
   tern.TerInsertObjectId (pict, repaint);
  }

 return (true);
 }

 //***********************************************************************
internal void RadioButtonClick (object  sender, EventArgs ev)
 //***********************************************************************
{
// Only checks; unchecking the rest of the group happens in RadioButtonCheckedChanged, which this
// Checked change triggers.
RadioButton Button1 = (RadioButton) sender;
Button1.Checked = true; // make sure clicking twice remains checked.
}

 //***********************************************************************
internal void ButtonClick (object sender, EventArgs ev)
 //***********************************************************************
{
Button Button1 = (Button) sender;
int i;
hc.ClsField field;

  // The field is found by its control; a sender not in InField is ignored.
  for (i=0; i<e.TotalFields; i++)
   if (e.InField[i].ctl == (Control)sender) break;
  if (i==e.TotalFields) return;

  field = e.InField[i];

  // Reset reinitialises every other control of the same form but not reset buttons; submit sends
  // that form's data.
  if (field.type == 3)
   {
   for (i=0; i<e.TotalFields; i++)
    {
    if (e.InField[i].FormId != field.FormId) continue;
    if (e.InField[i].type != 3)
     InitControl(e.InField[i]);
    }
   }
  else if (field.type == 2)
   {
   SendFormData(field.FormId);
   }
}

 //***********************************************************************
internal void RadioButtonCheckedChanged(object sender, System.EventArgs ev)
 //***********************************************************************
{
RadioButton Button1 = (RadioButton) sender;
// Only a button becoming checked acts; unchecking the others fires this again and returns here.
if (Button1.Checked == false) return;

int i, FormId;
string GroupName;

 for (i=0; i<e.TotalFields; i++)
  if (e.InField[i].ctl == (Control)sender) break;
 if (i==e.TotalFields) return;

 GroupName = e.InField[i].name;
 FormId = e.InField[i].FormId;

 for (i=0; i<e.TotalFields; i++)
  {
  if (e.InField[i].ctl == (Control)sender) continue;
  // Here the name must match exactly, case included, plus the same form and radio type.
  if (e.InField[i].name != GroupName) continue;
  if (e.InField[i].FormId != FormId) continue;
  if (e.InField[i].type != 1) continue;
  RadioButton myButton;
  myButton = (RadioButton) e.InField[i].ctl;
  myButton.Checked = false;
  }
}

 //***********************************************************************
internal int CreateListBox (hc.ClsHtmlGroup group)
 //***********************************************************************
 {
 hc.ClsHtml html;
 hc.ClsField field;
 hc.ClsSelectItem[] pItem;

 int itemCnt, i;
 int listbox = 0;
 int lines, iconsiz, maxlen;
 int b;
 bool App1 = true;
ComboBox cb = null;
ListBox lb = null;

 html = group.html;
 field = e.InField[html.CurField];
 pItem = field.pItem;

 // The item count is taken as iData + 1; a size above 1 gives a list box, otherwise a drop-down
 // combo box.
 itemCnt = field.iData+1;
 if (field.size > 1)
  App1 = false;

 i = 0; maxlen = 0;
 // Width follows the longest item text, clamped to 3..60 chars, e.g. 72 becomes 60 giving 63 char
 // widths.
 while (i < itemCnt)
  {
  if (True(pItem[i].pText) && pItem[i].pText.Length > maxlen)
   maxlen = pItem[i].pText.Length;
  i++;
  }
 if (itemCnt == 0)
  maxlen = 15;
		  if (maxlen < 3) maxlen = 3;
		  if (maxlen > 60) maxlen = 60;
 iconsiz = e.SysCharWidth * (maxlen + 3);

 if (App1)
  {
  cb = new ComboBox();
  field.ctl = cb;
  field.CtlName = "ComboBox";
  cb.Width = iconsiz;
  cb.Height = e.SysCharHeight * 8;
  if ((listbox = tern.TerInsertControl (field.ctl, field.CtlName,
				       1, field.CtlId, false)) == 0)
   return (0);

  // Combo items are 5/4 char height; the editor object is that height + 5 with width -1.
  lines = e.SysCharHeight * 5 / 4;
  cb.ItemHeight = lines;
  tern.TerSetPictSize (listbox, -1, lines + 5);
  }

 else
  {
  lb = new System.Windows.Forms.ListBox();
  field.ctl = lb;
  field.CtlName = "ListBox";
  lb.Width = iconsiz;
  // The list box shows size + 2 lines, with extended multi-select when multiple is set.
  lb.Height = e.SysCharHeight * (field.size + 2);
  if (field.multiple)
   lb.SelectionMode = SelectionMode.MultiExtended;

  if ((listbox = tern.TerInsertControl (field.ctl, field.CtlName,
				       1, field.CtlId, false)) == 0)
   return (0);

  tern.TerSetPictSize (listbox, lb.Width, lb.Height);
  }

 i = 0;
 // Items are added in order, then InitControl applies initial state; the editor object id is
 // returned, 0 on failure.
 while (i < itemCnt)
  {
  if (App1)
   b = cb.Items.Add (pItem[i].pText);
  else
   b = lb.Items.Add (pItem[i].pText);
  i++;
  }

 InitControl (field);
 return (listbox);
 }
}
}
