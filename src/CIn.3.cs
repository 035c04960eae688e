/*
 * Turns one token of parsed HTML into editor content and reader state. A tag is matched by name in
 * a long if/else chain; text inside script or style elements goes to the script or style buffers,
 * and other text is collected in html.OutBuf. Tag branches read attributes with ExtractHtmlAttrib
 * and inline CSS with ExtractSpanStyleAttrib, write formatting into the group entry at
 * html.GroupLevel, and push text and control markers to the editor through SendHtmlText,
 * SendMarker and TerminatePrevLine. Tables, forms, fields, lists and image maps keep state between
 * calls in html, in the record from GetTablePtr and in the form and field arrays on e, so each
 * opening tag must be handled before its items and its closing tag. Many branches lower
 * html.GroupLevel by one, both for tags that hold no content and at closing tags.
 */
namespace CalvoTia.HT
{
	using System;
	using CalvoTia.TE;
	/// <summary>
	/// Summary description for TerHtmlIn.
	/// </summary>
	internal partial class CIn : COp
	{
		/// <summary>
		/// html carries the current token (CurWord, with CtrlArgs, GroupBegin and GroupEnd for a
		/// tag) together with the reader state, and group is the per-level formatting stack indexed
		/// by html.GroupLevel. Returns 0 normally, 1 when flushing text, sending a marker or ending
		/// a line fails, and 2 when ImportHtmlData fails for a field or picture.
		/// </summary>
		internal int ProcessHtmlControl( hc.ClsHtml html, hc.ClsHtmlGroup[] group,
			 hc.StrStackFont[] StackFont )
		{
			int n; int y; int x;
			int py; int ph; int pw; int ix; int iy;
			int iList; int ListGroupIdx;
			bool Found;
			bool AbsLeftX; bool AbsRightX;
			int InTableAbs; int AbsFID;
			string s;
			System.Drawing.Color BordColor;
			bool HasBorder; bool HasBorderColor;
			System.Drawing.Color FrameColor;
			int w; int ii;
			int SpanFlags;
			int pt; int iSize1;
			int MarkerStart;
			int ItemLeft; int ItemRight; int ItemIndent;

			hc.ClsHtmlTable tbl, ParentTbl;
			int pict;
			char[] in_Renamed;
			int inLen;
			int DocCharSet;
			int tempInt;
			CalvoTia.TE.tc.StrTerField tf; int WinWidth;
			int Off;
			string sign;
			Boolean IsTableWidthRelative = false;
			hc.ClsHtmlGroup g;
			int ResetPara;
			int PrevInParaGroup;
			char LastChar;
			Boolean CharSetChanged;

			// tempInt caches the current group index. Several branches reload it after they lower
			// GroupLevel, so that later writes land on the level that is now current.
			tempInt = html.GroupLevel;
			// A control word is a tag; everything else is text, which goes to the script or style
			// buffers or to OutBuf in the branches at the end.
			if ( html.IsControlWord )
			{
				// Buffered body text is flushed before every tag except p, br, ssprebr and div.
				// Those four leave the text in place for their own handlers, which inspect
				// OutBufLen or strip a trailing break before ending the paragraph. A failed flush
				// returns 1.
				if ( 0 != String.Compare( html.CurWord, "p", true )
					&& 0 != String.Compare( html.CurWord, "br", true )
					&& 0 != String.Compare( html.CurWord, "ssprebr", true )
					&& 0 != String.Compare( html.CurWord, "div", true )
					&& (html.InBody && !( SendHtmlText( html ) ) ) 
					)
				    goto err_getout;

				// Closes an open p implicitly. This happens when a closing tag arrives at the p
				// group's own level, no unknown tags are pending there and the tag is not p
				// itself. The level is dropped and tempInt reloaded, so the rest of this call
				// works on the enclosing group.
				if ( html.GroupEnd && html.InParaGroup
					&& html.GroupLevel == html.ParaGroupLevel
					&& ( group[tempInt].IgnoredLevels == 0 ) 
					&& ( html.GroupLevel > 0 )
					&& !(OurCmp( html.CurWord, "p" )) )
				{
					html.GroupLevel--;
					tempInt = html.GroupLevel;
					html.InParaGroup = false;
				}

				// Style-sheet info is applied at the start of every group except the list tags,
				// which call SetStyleInfo themselves after ending the previous line. The
				// surrounding commas make the lookup match whole names only, so a tag such as "l"
				// does not match inside ",ol,".
				if ( html.GroupBegin )
				if ( ",ol,ul,li,menu,dl,dir,".IndexOf( "," + html.CurWord.ToLower() + "," ) < 0 ) 
					SetStyleInfo( html, tempInt );

				// InBody follows GroupEnd, so text after the closing head tag counts as body text,
				// and anything buffered inside head is thrown away.
				if ( OurCmp( html.CurWord, "head" ) )
				{
					html.InBody = html.GroupEnd; 
					html.OutBuf = ""; 
					html.OutBufLen = 0; 
				}
				else if ( OurCmp( html.CurWord, "title" ) )
				{
					// At the closing title tag the buffered text becomes DocTitle. The file-title
					// event fires only when this reader's e is its own TopHtn.
					if ( html.GroupEnd )
					{
						if ( e == e.TopHtn )						
							e.FireFileTitle(html.OutBuf);
						e.DocTitle = html.OutBuf; 
						if ( html.GroupLevel > 0 ) 
							html.GroupLevel--; 
					}
					html.OutBuf = ""; 
					html.OutBufLen = 0; 
					html.InBody = html.GroupEnd; 
				}
				else if ( OurCmp( html.CurWord, "base" ) && html.GroupBegin )
				{
					// The base HREF is both reported through an event and stored as the page-base
					// document info in the editor.
					if (ExtractHtmlAttrib (html.CtrlArgs, "HREF", out e.TempString ) )
					{
						e.FireDocBase( e.TempString );
						tern.TerSetRtfDocInfo((int)tc.TWI_PAGE_BASE, e.TempString );
					}
					if ( html.GroupLevel > 0 ) html.GroupLevel--;
				}
				else if ( OurCmp( html.CurWord, "basefont" ) && html.GroupBegin )
				{
					// The basefont size becomes the base for relative font sizes: a font tag with
					// "+n" or "-n" on a group whose FontSize is still 0 starts from this value.
					ExtractHtmlAttrib( html.CtrlArgs, "size", out e.TempString );
					e.BaseFontSize = ToInt( e.TempString );
					if ( html.GroupLevel > 0 ) html.GroupLevel--;
				}
				else if ( OurCmp( html.CurWord, "meta" ) && html.GroupBegin )
				{
					// x is the TagTbl index returned by SaveTag, or -1 when the meta tag has
					// neither http-equiv nor name; content is stored only for a saved tag.
					x = - 1;
					if (ExtractHtmlAttrib (html.CtrlArgs, "http-equiv", out e.TempString ) )
						x = SaveTag( hc.TAG_META, hc.HMETA_HTTP_EQUIV, e.TempString );
					else
						if (ExtractHtmlAttrib( html.CtrlArgs, "name", out e.TempString ) )
						x = SaveTag( hc.TAG_META, hc.HMETA_NAME, e.TempString );
					if (x >= 0 &&
						ExtractHtmlAttrib( html.CtrlArgs, "content", out e.TempString ) )
					{
						e.TagTbl[x].data2 = e.TempString;
						// After SetCharSet has read the content value, both NewCharSet and
						// CurCharSet take DocWinCharSet, so the text that follows is not treated
						// as a character-set change.
						SetCharSet( html, e.TagTbl[x].data2 );
						html.NewCharSet = html.CurCharSet = e.DocWinCharSet;
					}
					// A UserTagId paired with UserTagData is passed on to HtsSetUserTag; an id
					// without data is ignored.
					if (ExtractHtmlAttrib( html.CtrlArgs, "UserTagId", out e.TempString ) )
					{
						x = ToInt( e.TempString );
						if (ExtractHtmlAttrib( html.CtrlArgs, "UserTagData", out e.TempString ) )
							e.HtsSetUserTag( x, e.TempString );
					}
				}
				else if ( OurCmp( html.CurWord, "body" ) )
				{
					// A body tag met while already in the body first ends the open paragraph with
					// ParaChar and flushes the buffer.
					if ( html.InBody )
					{
						if ( !( html.ParaEnded ) ) 
						{ html.OutBuf = html.OutBuf + e.ParaChar; html.OutBufLen++; }
						if ( !( SendHtmlText( html ) ) ) goto err_getout;
					}
					if ( html.GroupBegin )
					{
						// A BACKGROUND image becomes the page background only when InsertHtmlPict
						// returns a positive picture id; the file name is kept in BkndPictFile.
						if (ExtractHtmlAttrib (html.CtrlArgs, "BACKGROUND", out s ) )
						{
							e.FireBkPict();
							pict = InsertHtmlPict( s, 0 );
							if ( pict > 0 )
							{
								tern.TerSetBkPictId( pict, tc.TYP_HR_PAGE, false );
								e.BkndPictFile = s;
							}
						}
						// The bgcolor attribute takes precedence over a style-sheet background
						// color. Either one sets BkColorSet, which later also feeds the default
						// background of top-level tables.
						if (ExtractHtmlAttrib (html.CtrlArgs, "bgcolor", out e.TempString ) )
						{
							e.NewWinBkColor = ExtractColor( e.TempString );
							e.BkColorSet = true;
						}
						else
						if ( True( group[tempInt].StyPropUsed & hc.SPROP_BK_COLOR ) )
						{
							e.NewWinBkColor = group[tempInt].StyBkColor;
							e.BkColorSet = true;
						}
						if ( e.BkColorSet )
						{
							tern.TerSetPageBkColor( e.NewWinBkColor );
						}
						// The text attribute is used first, then a style-sheet color; the result
						// is kept in CurTextColor with TextColorSet raised.
						if (ExtractHtmlAttrib (html.CtrlArgs, "text", out e.TempString ) )
						{
							e.CurTextColor = ExtractColor( e.TempString );
							e.TextColorSet = true;
						}
						else
						if ( True( group[tempInt].StyPropUsed & hc.SPROP_COLOR ) )
						{
							e.CurTextColor = group[tempInt].StyColor;
							e.TextColorSet = true;
						}
						// Fonts are read from the body's style, then the reader enters the body
						// with the paragraph marked as ended, so the first text starts a fresh
						// paragraph.
						ReadFontStyles( html );
						html.InBody = true;
						html.ParaEnded = true;
					}
					if ( html.GroupEnd && html.GroupLevel > 0 ) html.GroupLevel--;
				}
				else if ( OurCmp( html.CurWord, "script" ) )
				{
					// USF_SCRIPT records in UsfList that a script was met. Script content is
					// routed to BuildScript only when LANGUAGE names JavaScript or JScript; a
					// missing or other language leaves IgnoreScript set and ScriptLang 0.
					e.UsfList |= hc.USF_SCRIPT;
					if ( html.GroupBegin )
					{
						html.flags |= hc.HFLAG_IN_SCRIPT;
						html.IgnoreText = true;
						html.IgnoreScript = true;
						if ( ExtractHtmlAttrib( html.CtrlArgs, "LANGUAGE", out s ) )
							if ( OurCmp( s, "JavaScript" ) || OurCmp( s, "JScript" ) )
							html.IgnoreScript = false;
						if ( html.IgnoreScript ) e.ScriptLang = 0;
					}
					else
					{
						// At the closing script tag LoadScript runs on what BuildScript collected,
						// and normal text handling resumes.
						LoadScript(); hc.ResetUintFlag( ref html.flags, hc.HFLAG_IN_SCRIPT );
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
						html.IgnoreText = false;
					}
				}
				else if ( OurCmp( html.CurWord, "style" ) )
				{
					// While HFLAG_IN_STYLE is set, the element's text goes to BuildStyleBuf rather
					// than the document, and LoadStyle parses the collected buffer at the closing
					// tag.
					if ( html.GroupBegin )
					{
						html.flags |= hc.HFLAG_IN_STYLE;
						html.IgnoreText = true;
					}
					else
					{
						LoadStyle( html ); hc.ResetUintFlag( ref html.flags, hc.HFLAG_IN_STYLE );
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
						html.IgnoreText = false;
					}
				}
				else if ( OurCmp( html.CurWord, "link" ) )
				{
					if ( html.GroupBegin )
					{
						// Only a link with rel="stylesheet" and an href is loaded. LocatePicture
						// resolves the path in place, and the file is read into a char array.
						if (ExtractHtmlAttrib( html.CtrlArgs, "rel", out s ) &&
							String.Compare( s, "stylesheet", true ) == 0 &&
							ExtractHtmlAttrib( html.CtrlArgs, "href", out s ) )
						{
							inLen = 0;
							in_Renamed = null;
							if ( LocatePicture( ref s ) )
								in_Renamed = tern.TerFileToMem( s, out inLen );
							if ( in_Renamed != null )
							{
								// Newlines, carriage returns and tabs become spaces, so the whole
								// sheet reaches LoadStyle as one line in e.pStyleBuf.
								for ( n = 0; n < inLen; n++ )
									if ( in_Renamed[n] == '\n' || in_Renamed[n] == '\r' 
										|| in_Renamed[n] == '\t')
										in_Renamed[n] = ' ';
								e.pStyleBuf = new string( in_Renamed, 0, inLen );
								LoadStyle( html );
							}
						}
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
				}
				else
				{
					// Outside the body all remaining tags are skipped: an opening tag gives back
					// its level and the call returns 0.
					if ( !( html.InBody ) )
					{
						if ( html.GroupBegin && html.GroupLevel > 0 )
							html.GroupLevel--;
						return 0;
					}

					if ( OurCmp( html.CurWord, "p" ) || OurCmp( html.CurWord, "div" ) )
					{
						// Opening p or div: an open p may be closed, pending text is ended as a
						// paragraph, and then alignment, direction, indents and CSS properties are
						// built for the new group.
						if ( html.GroupBegin )
						{
							Boolean ParaTermed;
							ParaTermed = false;
							// A new p closes an open p by dropping one level. It does not do so
							// when the group has an InnerObjectLevel (set for textarea) at or
							// above GroupLevel - 1, which keeps a textarea's level in place.
							if ( html.InParaGroup
								&& OurCmp( html.CurWord, "p" ) 
								&&
								( ( group[tempInt].InnerObjectLevel == -1 
								|| html.GroupLevel - 1 > group[tempInt].InnerObjectLevel ) ) )
							{
								if ( html.GroupLevel > 0 ) html.GroupLevel--;
								html.InParaGroup = false;
							}
							// Pending text outside pre is ended with a paragraph marker. A
							// trailing line break is removed first so that no empty line is left.
							// DivEnding tells SendMarker the break comes from a div.
							if ( !(html.ParaEnded) && 
								!( group[tempInt].InPreFormat ) )
							{
								if ( html.LineBreak )
							 		DelLastBreak( html, (char)hc.VT );
								if ( OurCmp( html.CurWord, "div" ) )
									html.DivEnding = true;
								if ( !( SendMarker( html, e.ParaChar, true ) ) ) goto err_getout;
								ParaTermed = true;
								tempInt = html.GroupLevel;
								// Indents are cleared only outside lists; list groups keep the
								// indents that the list and li handlers computed.
								if ( group[tempInt].ListType == hc.PARA_LIST_NONE )
								{
									group[tempInt].LeftIndent = group[tempInt].RightIndent =
										group[tempInt].FirstIndent = 0;
								}
								group[tempInt].ParaFlags
									= hc.ResetUintFlag( ref group[tempInt].ParaFlags, tc.PARA_LEFT | tc.PARA_RIGHT | tc.PARA_CENTER | tc.PARA_JUSTIFY );
								group[tempInt].ParaFlags |= tc.PARA_LEFT;
							}
							tempInt = html.GroupLevel;
							// PARA_BEGIN_LI is dropped once a paragraph marker has just been sent,
							// so it does not carry into the paragraph this tag opens.
							if ( ParaTermed && True(group[tempInt].AuxFlags & hc.PARA_BEGIN_LI) )
								group[tempInt].AuxFlags = hc.ResetUintFlag( ref group[tempInt].AuxFlags, hc.PARA_BEGIN_LI );

							// Alignment is rebuilt from scratch. Inside a table it starts from the
							// cell's CellAlign, then the ALIGN attribute ORs in one flag. "middle"
							// counts as center and any other value as left. Without ALIGN outside
							// a table, no alignment bit is set.
							group[tempInt].ParaFlags = hc.ResetUintFlag( ref group[tempInt].ParaFlags, tc.PARA_LEFT | tc.PARA_RIGHT | tc.PARA_CENTER | tc.PARA_JUSTIFY );
							if (html.InTable )
							{
								tbl = GetTablePtr( html );
								if ( tbl != null )
									group[tempInt].ParaFlags = tbl.cell.CellAlign;
							}
							if (ExtractHtmlAttrib (html.CtrlArgs, "ALIGN", out e.TempString ) )
							if ( OurCmp( e.TempString, "right" ) )
								group[tempInt].ParaFlags |= tc.PARA_RIGHT;
							else
								if ( OurCmp( e.TempString, "center" ) )
								group[tempInt].ParaFlags |= tc.PARA_CENTER;
							else if ( OurCmp( e.TempString, "middle" ) ) // For Mozilla
								group[tempInt].ParaFlags |= tc.PARA_CENTER;
							else if ( OurCmp( e.TempString, "justify" ) ) 
								group[tempInt].ParaFlags |= tc.PARA_JUSTIFY;
							else 
							group[tempInt].ParaFlags |= tc.PARA_LEFT;
							// dir="rtl" switches the paragraph flow; other values leave ParaFlow
							// as it was.
							if ( ExtractHtmlAttrib( html.CtrlArgs, "dir", out e.TempString ) )
								if ( OurCmp( e.TempString, "rtl" ) )
								group[tempInt].ParaFlow = tc.FLOW_RIGHT;
							if ( ExtractHtmlAttrib (html.CtrlArgs, "style", out s ) )
							{
								// Inline indents replace the group's left, right and first-line
								// indents; the fourth output is not used here.
								ExtractHtmlIndent( html, s, out group[tempInt].LeftIndent,
									out group[tempInt].RightIndent,
									out group[tempInt].FirstIndent,
									out Off );

								// A nonzero first-line indent cannot apply after a pending line
								// break, so LineBreakToPara turns that break into a paragraph
								// break.
								if (group[tempInt].FirstIndent != 0 && html.LineBreak)
									LineBreakToPara(html);

								// CSS text-align uses the same mapping as ALIGN but is ORed on top
								// of it, so both flags can end up set.
								if ( ExtractSpanStyleAttrib( s, "text-align", out e.TempString ) )
									if ( OurCmp( e.TempString, "right" ) ) 
									group[tempInt].ParaFlags |= tc.PARA_RIGHT;
								else
									if ( OurCmp( e.TempString, "center" ) ) 
									group[tempInt].ParaFlags |= tc.PARA_CENTER;
								else if ( OurCmp( e.TempString, "justify" ) ) 
									group[tempInt].ParaFlags |= tc.PARA_JUSTIFY;
								else 
								group[tempInt].ParaFlags |= tc.PARA_LEFT;
								if ( ExtractSpanStyleAttrib( s, "line-height", out e.TempString ) )
									group[tempInt].SpaceBetween = SizeToTwips( e.TempString, true, true, ref IsTableWidthRelative );
								// "background" is checked before "background-color". The value
								// "transparent" leaves ParaBkColor unchanged for background-color,
								// but not for background.
								if ( ExtractSpanStyleAttrib( s, "background", out e.TempString ) )
									group[tempInt].ParaBkColor = ExtractColor( e.TempString );
								else
								if ( ExtractSpanStyleAttrib( s, "background-color", out e.TempString ) )
									if ( String.Compare( e.TempString, "transparent", true ) != 0 )
									group[tempInt].ParaBkColor = ExtractColor( e.TempString );
								if ( ExtractSpanStyleAttrib( s, "visibility", out e.TempString ) )
									if ( OurCmp( e.TempString, "hidden" ) )
									group[tempInt].style |= tc.TF_PICT_NOT_PRINTABLE_TOO;
								// A page break is requested by page-break-before, or by
								// page-break-after when before is absent, and only for the value
								// "always"; it is sent as an FF marker.
								if ( ExtractHtmlAttrib( html.CtrlArgs, "style", out s ) )
								{
									if (ExtractSpanStyleAttrib(s, "page-break-before", out e.TempString) ||
										ExtractSpanStyleAttrib(s, "page-break-after", out e.TempString))
									if (String.Compare(e.TempString, "always", true) ==0 ) 
									if (!SendMarker(html, (char)hc.FF, true)) 
										goto err_getout;
								}
								if (ExtractSpanStyleAttrib(s, "height", out e.TempString ) )
									group[tempInt].ParaHeight = SizeToTwips( e.TempString, true, true, ref IsTableWidthRelative );
								// An absolutely or relatively positioned block outside a table
								// becomes a frame draw object. It is created only when both the
								// style width and the ParaHeight already set are positive; left
								// and top default to 0.
								if (!html.InTable &&
									ExtractSpanStyleAttrib(s, "position", out e.TempString ) )
								{
									AbsLeftX = OurCmp( e.TempString, "absolute" );
									AbsRightX = OurCmp( e.TempString, "relative" );
									if (AbsLeftX || AbsRightX )
									{																		
										pw = 0; 
										ix = 0; 
										iy = 0; 
										ph = group[tempInt].ParaHeight;

										if ( ExtractSpanStyleAttrib( s, "width", out e.TempString ) )
											pw = SizeToTwips( e.TempString, true, true, ref IsTableWidthRelative );
										if (ExtractSpanStyleAttrib( s, "left", out e.TempString ) )
											ix = SizeToTwips( e.TempString, true, true, ref IsTableWidthRelative );
										if ( ExtractSpanStyleAttrib( s, "top", out e.TempString ) )
											iy = SizeToTwips( e.TempString, true, true, ref IsTableWidthRelative );
										if ( pw > 0 && ph > 0 )
										{
											// AbsLeftX is true only for "absolute", and that is
											// what TerSetNewFrameDim receives as its last
											// argument.
											tern.TerSetNewFrameDim( ix, iy, pw, ph, AbsLeftX );
											AbsFID = tern.TerInsertDrawObject2( (int)tc.IMAGE_WIN, ix, iy, pw, ph, false );
											if ( AbsFID > 0)
											{
												// GetStyBorder reuses pw for the border width. The
												// frame gets a border only when one is found, in
												// black unless a border color was given.
												if ( ExtractSpanStyleAttrib( s, "border", out sign ) )
												{
													GetStyBorder( html, sign, out HasBorder, out pw, out HasBorderColor, out FrameColor );
													if ( HasBorder )
														tern.TerSetObjectAttrib( AbsFID, 1, pw, 
														( HasBorderColor ? FrameColor : tc.CLR_BLACK ), 
														false, tc.CLR_WHITE );
												}
												group[tempInt].ParaFID = AbsFID;
											}
										}
									}
								}
							}

							// Style info is applied again after the attributes. A style-sheet
							// background color then overrides any ParaBkColor set from inline CSS
							// above.
							SetStyleInfo( html, tempInt );
							ReadFontStyles( html );
							if ( True( group[tempInt].StyPropUsed & hc.SPROP_BK_COLOR ) )
								group[tempInt].ParaBkColor = group[tempInt].StyBkColor;
							// Only p, not div, opens a paragraph group. Its level is recorded for
							// the implicit closing at the start of this method and for the
							// nested-p check.
							if ( OurCmp( html.CurWord, "p" ) )
							{
								html.InParaGroup = true;
								html.ParaGroupLevel = tempInt;
							}
						}
						else
						{
							// Closing p or div ends the paragraph when text is pending or
							// buffered. A closing div always ends it. The same indent and
							// alignment reset as the opening tag follows, then the level is
							// dropped.
							if ( !html.ParaEnded
								|| OurCmp( html.CurWord, "div" ) || html.OutBufLen > 0 )
							{
								if ( OurCmp( html.CurWord, "div" ) )
									html.DivEnding = true;
								if ( html.LineBreak )
							 		DelLastBreak( html, (char)hc.VT );
								if ( !( SendMarker( html, e.ParaChar, true ) ) ) goto err_getout;
								if ( True(group[tempInt].AuxFlags & hc.PARA_BEGIN_LI) )
									group[tempInt].AuxFlags = hc.ResetUintFlag( ref group[tempInt].AuxFlags, hc.PARA_BEGIN_LI );
								group[tempInt].ParaFlags 
									= hc.ResetUintFlag( ref group[tempInt].ParaFlags, tc.PARA_CENTER | 
									tc.PARA_RIGHT | tc.PARA_JUSTIFY );
								tempInt = html.GroupLevel;
								if ( group[tempInt].ListType == hc.PARA_LIST_NONE )
								{
									group[tempInt].LeftIndent = group[tempInt].RightIndent =
										group[tempInt].FirstIndent = 0;
								}
								group[tempInt].ParaFlags 
									= hc.ResetUintFlag( ref group[tempInt].ParaFlags, tc.PARA_LEFT | tc.PARA_RIGHT | tc.PARA_CENTER | tc.PARA_JUSTIFY );
								group[tempInt].ParaFlags |= tc.PARA_LEFT;
							}
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
							if ( OurCmp( html.CurWord, "p" ) ) html.InParaGroup = false;
						}
					}
					else if ( ( OurCmp( html.CurWord, "br" ) 
						|| OurCmp( html.CurWord, "br/" ) || OurCmp( html.CurWord, "ssprebr" ) )
						&& html.GroupBegin )
					{
						// A br whose style asks for page-break-before or page-break-after "always"
						// becomes an FF page break instead of a line break.
						Found = false;
						if (ExtractHtmlAttrib(html.CtrlArgs, "style", out s ) )
							if (ExtractSpanStyleAttrib(s, "page-break-before", out e.TempString ) ||
								ExtractSpanStyleAttrib(s, "page-break-after", out e.TempString ) )
							if (String.Compare(e.TempString, "always", true) ==0 ) 
							{
								if (!SendMarker(html, (char)hc.FF, true)) 
									goto err_getout;
								Found = true;
							}
						// A br with a clear attribute sends nothing. Otherwise a VT line-break
						// marker is sent.
						if ( !Found && !( ExtractHtmlAttrib( html.CtrlArgs, "clear", out e.TempString ) ) )
						{
							if ( !( SendMarker( html, (char)hc.VT, true ) ) ) goto err_getout;

							// After the break from ssprebr, LineBreak is cleared, so a later
							// paragraph end does not remove this break through DelLastBreak.
							if ( OurCmp( html.CurWord, "ssprebr" ) )
								html.LineBreak = false;
						}
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "map" ) )
					{
						// MapId is nonzero while inside a map and names the editor image map that
						// area tags add rectangles to; the closing tag resets it to 0.
						if ( html.GroupBegin )
						{
							if (ExtractHtmlAttrib( html.CtrlArgs, "name", out e.TempString ) )
								html.MapId = tern.TerCreateImageMap( e.TempString );
						}
						else
						{
							html.MapId = 0;
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
						}
					}
					else if ( OurCmp( html.CurWord, "area" ) )
					{
						// area tags outside a map are ignored. coords is read as up to four
						// comma-separated integers into ix, iy, pw, ph, and missing ones stay 0.
						if ( html.MapId > 0 )
						{
							ix = 0; iy = 0; pw = 0; ph = 0;
							if (ExtractHtmlAttrib( html.CtrlArgs, "coords", out e.TempString ) )
							{
								py = 0;
								// InTableAbs is reused to hold the length of the coords string.
								// Example "10,20,30,40": the first scan stops at index 2, giving
								// ix 10 and py 3; the next scans give iy 20 and pw 30; the last
								// runs to the end and gives ph 40. "5,6" leaves pw and ph at 0.
								InTableAbs = e.TempString.Length;
								for ( n = py; n < InTableAbs; n++ )
									if ( e.TempString[n] == ',' ) break;
								ix = ToInt( e.TempString.Substring( py, n - py ) );
								py = n + 1;

								if ( py < InTableAbs)
								{
									for ( n = py; n < InTableAbs; n++ )
										if ( e.TempString[n] == ',' ) break;
									iy = ToInt( e.TempString.Substring( py, n - py ) );
									py = n + 1;
								}

								if ( py < InTableAbs)
								{
									for ( n = py; n < InTableAbs; n++ )
										if ( e.TempString[n] == ',' ) break;
									pw = ToInt( e.TempString.Substring( py, n - py ) );
									py = n + 1;
								}

								if ( py < InTableAbs)
								{
									for ( n = py; n < InTableAbs; n++ )
										if ( e.TempString[n] == ',' ) break;
									ph = ToInt( e.TempString.Substring( py, n - py ) );
									py = n + 1;
								}
							}
							// The alt, href and target values are passed to TerAddImageMapRect as
							// returned by the extraction calls, whether or not each attribute was
							// found.
							ExtractHtmlAttrib( html.CtrlArgs, "alt", out sign ); 
							ExtractHtmlAttrib( html.CtrlArgs, "href", out s ); 
							ExtractHtmlAttrib( html.CtrlArgs, "target", out e.TempString ); 
							tern.TerAddImageMapRect( html.MapId, sign, s, e.TempString, ix, iy, pw, ph );
						}
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "frameset" ) )
					{
						// frameset ends the previous line on both its opening and closing tags;
						// its group stays open until the closing tag.
						if ( !( TerminatePrevLine( html, true ) ) )
							goto err_getout;
						if ( html.GroupBegin )
							BuildFrameSet( html, group[tempInt] );
						else
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "frame" ) )
					{
						if ( html.GroupBegin )
							AddFrame( html, group[tempInt] );
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "noframes" ) )
					{
						// noframes content is suppressed through the group's IgnoreText for as
						// long as that group is open.
						if ( html.GroupBegin )
							group[tempInt].IgnoreText = true;
						else
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "table" ) )
					{
						if ( html.GroupEnd ) TerminateTable( html );
						else
						{
							ParentTbl = null;
							// A table starts on a new line: an unfinished paragraph is ended, with
							// a trailing line break removed first.
							if ( !( html.ParaEnded ) )
							{
								if ( html.LineBreak )
									DelLastBreak( html, (char)hc.VT );
								if ( !( TerminatePrevLine( html, true ) ) ) goto err_getout;
							}
							// ParentTbl is read before TableLevel is raised. It supplies the
							// inherited background and border colors below, and it is null for a
							// top-level table.
							if ( html.InTable )
								ParentTbl = GetTablePtr( html );
							// TableLevel counts nesting from 0 at the outermost table. At
							// hc.MAX_TABLE_LEVELS and beyond, the table is flagged as unsupported
							// and only its bgcolor is applied to the current cell.
							if ( html.InTable ) html.TableLevel++;
							else html.TableLevel = 0;
							if ( html.TableLevel >= hc.MAX_TABLE_LEVELS ) e.UsfList |= hc.USF_TABLE_LEVEL_N;
							if ( html.TableLevel < hc.MAX_TABLE_LEVELS )
							{
								// The new table's record is reset to defaults: spans 1, no cell
								// yet, new row pending, zero border widths, CellMargin -1 meaning
								// no padding given, and a white background. IgnoreText drops text
								// that sits between table and tr, until a row or caption turns it
								// back on.
								tbl = GetTablePtr( html );
								html.InTable = true;
								html.TableFound = true;
								html.IgnoreText = true;
								tbl.RowSpan = tbl.ColSpan = 1;
								tbl.CellId = 0;
								tbl.NewRow = true;
								tbl.InCell = false;
								tbl.TotalCols = tbl.CurCol = 0;
								tbl.TableAlign = 0;
								tbl.rtl = false;
								tbl.tbl.CellWidth
									= tbl.tbl.CellLeftWidth
									= tbl.tbl.CellRightWidth
									= tbl.tbl.CellTopWidth 
									= tbl.tbl.CellBotWidth = 0;
								tbl.RowHeight = 0;
								tbl.TableBorderWidth = 0;
								tbl.SaveCaption = false;
								tbl.pCapFirst = tbl.pCapLast = null;
								tbl.tbl.CellMargin = -1;
								tbl.tbl.CellBackColor = hc.CLR_WHITE;

								tbl.tbl.CellAlign = 0;
								tbl.RowIndent = 0;
								tbl.tbl.OrigCellSpacing = 
									tbl.tbl.cellspacing = tbl.tbl.cellpadding = 0;

								tbl.StyId = group[tempInt].StyId;
								tbl.TotalGrpCols = 0;
								tbl.col = null;
								tbl.TblPictId = 0;
								group[tempInt].FirstIndent = group[tempInt].RightIndent = group[tempInt].LeftIndent = 0;
								// Any BORDER value other than "0" gives all four cell sides a
								// 15-twip border and turns on Border3D.
								if ( ExtractHtmlAttrib( html.CtrlArgs, "BORDER", out e.TempString ) )
								if ( String.Compare( e.TempString, "0", true ) != 0 )
								{
									tbl.tbl.CellBotWidth = tbl.tbl.CellLeftWidth = tbl.tbl.CellRightWidth = tbl.tbl.CellTopWidth = 15;
									tbl.tbl.Border3D = true;
								}
								// Width comes from the WIDTH attribute, else from a style-sheet
								// width, else 0; a style width later in this branch overrides
								// both.
								if (ExtractHtmlAttrib( html.CtrlArgs, "WIDTH", out e.TempString ) )
									tbl.TableWidth = SizeToTwips(e.TempString, true, true, ref IsTableWidthRelative);
								else
								if ( True(group[tempInt].StyPropUsed & hc.SPROP_WIDTH ) )
									tbl.TableWidth = group[tempInt].width;
								else
									tbl.TableWidth = 0;
									
								// ALIGN values are ORed into TableAlign. Without ALIGN, a table in
								// a centered or right-aligned paragraph takes that alignment.
								if (ExtractHtmlAttrib( html.CtrlArgs, "ALIGN", out e.TempString ) )
								{
									if ( OurCmp( e.TempString, "center" ) ) tbl.TableAlign |= tc.PARA_CENTER;
									if ( OurCmp( e.TempString, "middle" ) ) tbl.TableAlign |= tc.PARA_CENTER; // For Mozilla
									if ( OurCmp( e.TempString, "right" ) ) tbl.TableAlign |= tc.PARA_RIGHT;
									if ( OurCmp( e.TempString, "justify" ) ) tbl.TableAlign |= tc.PARA_JUSTIFY;
									if ( OurCmp( e.TempString, "left" ) ) tbl.TableAlign |= tc.PARA_LEFT;
								}
								else
								if ( True( group[tempInt].ParaFlags & tc.PARA_CENTER ) )
									tbl.TableAlign |= tc.PARA_CENTER;
								else
								if ( True( group[tempInt].ParaFlags & tc.PARA_RIGHT ) )
									tbl.TableAlign |= tc.PARA_RIGHT;
								// For dir="rtl", left and right alignment are swapped only when
								// TableAlign equals exactly one of them; 0 or center stays as it
								// is.
								if (ExtractHtmlAttrib( html.CtrlArgs, "dir", out e.TempString ) )
								if ( OurCmp( e.TempString, "rtl" ) )
								{
									tbl.rtl = true;
									if ( tbl.TableAlign == tc.PARA_LEFT )
										tbl.TableAlign = tc.PARA_RIGHT;
									else
									if ( tbl.TableAlign == tc.PARA_RIGHT )
										tbl.TableAlign = tc.PARA_LEFT;
								}
								group[tempInt].FirstIndent = 0;

								// A table inside a blockquote moves the blockquote indent onto
								// RowIndent and clears the group's quote font, misc flags and left
								// indent, so the indent reaches the rows instead of the paragraph.
								if ( group[tempInt].font == hc.FONT_QUOTE )
								{
									tbl.RowIndent = hc.HT_BLOCKQUOTE_IND;
									group[tempInt].font = 0;
									SetFlagMisc( ref group[tempInt].AuxFlags, 0 );
									group[tempInt].LeftIndent = 0;
								}

								// cellpadding keeps the raw screen value and stores its twip
								// conversion, from ScrToTwipsX, in CellMargin.
								if ( ExtractHtmlAttrib( html.CtrlArgs, "cellpadding", out e.TempString ) )
								{
									tbl.tbl.CellMargin = tbl.tbl.cellpadding = ToInt( e.TempString );
									tbl.tbl.CellMargin = ScrToTwipsX( tbl.tbl.CellMargin );
								}
								// Zero cellspacing turns off the 3D border. When there is no
								// padding but spacing is nonzero, the spacing is used as padding
								// instead. Example: cellspacing="2" without cellpadding gives
								// cellpadding 2, CellMargin ScrToTwipsX(2), cellspacing 0, with
								// OrigCellSpacing keeping 2.
								if ( ExtractHtmlAttrib( html.CtrlArgs, "cellspacing", out e.TempString ) )
								{
									tbl.tbl.OrigCellSpacing = tbl.tbl.cellspacing = ToInt( e.TempString );
									if ( tbl.tbl.cellspacing == 0 )
										tbl.tbl.Border3D = false;
									if ( tbl.tbl.cellpadding == 0 && tbl.tbl.cellspacing != 0 )
									{
										tbl.tbl.CellMargin = tbl.tbl.cellpadding = ToInt( e.TempString );
										tbl.tbl.CellMargin = ScrToTwipsX( tbl.tbl.CellMargin );
										tbl.tbl.cellspacing = 0;
									}
								}

								// Background color precedence: bgcolor attribute, style-sheet
								// background, parent table's cell color, page background, then
								// white. An explicit white is stored as CLR_WHITE_FORCE so it is
								// told apart from the default.
								if ( ExtractHtmlAttrib( html.CtrlArgs, "bgcolor", out e.TempString ) )
								{
									tbl.tbl.CellBackColor = ExtractColor( e.TempString );
									if ( IsSameColor( tbl.tbl.CellBackColor, tc.CLR_WHITE ) )
										tbl.tbl.CellBackColor = tc.CLR_WHITE_FORCE;
								}
								else if ( True( group[tempInt].StyPropUsed & hc.SPROP_BK_COLOR ) )
									tbl.tbl.CellBackColor = group[tempInt].StyBkColor;
								else if ( ParentTbl != null )
									tbl.tbl.CellBackColor = ParentTbl.cell.CellBackColor;
								else if ( e.BkColorSet )
									tbl.tbl.CellBackColor = e.NewWinBkColor;
								else
									tbl.tbl.CellBackColor = hc.CLR_WHITE;

								// A background image is inserted as a picture, and its id is kept
								// in TblPictId.
								if (ExtractHtmlAttrib( html.CtrlArgs, "background", out e.TempString ) )
								{
									s = e.TempString;
									tbl.TblPictId = InsertHtmlPict( s, 0 );
								}

								// Border color comes from the attribute, else from the parent
								// table, else CLR_AUTO.
								if ( ExtractHtmlAttrib( html.CtrlArgs, "bordercolor", out e.TempString ) )
									tbl.TableBorderColor = ExtractColor( e.TempString );
								else if ( ParentTbl != null )
									tbl.TableBorderColor = ParentTbl.TableBorderColor;
								else
									tbl.TableBorderColor = hc.CLR_AUTO;

								// Inline CSS has the last word on background, width, border width
								// and border color. A background value containing "url" leaves the
								// color unchanged, and a resulting white is again forced.
								if ( ExtractHtmlAttrib( html.CtrlArgs, "style", out s ) )
								{
									if ( ExtractSpanStyleAttrib( s, "background-color", out sign ) )
									{
										if ( String.Compare( sign, "transparent", true ) != 0 )
											tbl.tbl.CellBackColor = ExtractColor( sign );
										if ( IsSameColor( tbl.tbl.CellBackColor, tc.CLR_WHITE ) )
											tbl.tbl.CellBackColor = tc.CLR_WHITE_FORCE;
									}
									if ( ExtractSpanStyleAttrib( s, "background", out sign ) )
									{
										if ( String.Compare( sign, "transparent", true ) != 0
											&& sign.IndexOf( "url" ) < 0)
											tbl.tbl.CellBackColor = ExtractColor( sign );
										if ( IsSameColor( tbl.tbl.CellBackColor, tc.CLR_WHITE ) )
											tbl.tbl.CellBackColor = tc.CLR_WHITE_FORCE;
									}
									if ( ExtractSpanStyleAttrib( s, "width", out e.TempString ) )
										tbl.TableWidth = SizeToTwips( e.TempString, true, true, ref IsTableWidthRelative );
									if ( ExtractSpanStyleAttrib( s, "border-width", out e.TempString ) )
										tbl.TableBorderWidth = SizeToTwips( e.TempString, true, true, ref IsTableWidthRelative );
									if ( ExtractSpanStyleAttrib( s, "border-color", out e.TempString ) )
										tbl.TableBorderColor = ExtractColor( e.TempString );
								}

								ReadFontStyles( html );

								// Cell, row and thead settings all start from the table defaults;
								// tr, thead and td later overlay their own attributes.
								tbl.cell = tbl.row = tbl.thead = tbl.tbl;
							}
							else
							{
								// This is the over-deep case. Its bgcolor reaches the editor only
								// when a cell of the enclosing table is open (CellId > 0).
								if ( ExtractHtmlAttrib( html.CtrlArgs, "bgcolor", out e.TempString ) )
								{
									BordColor = ExtractColor( e.TempString );
									tbl = GetTablePtr( html );
									if ( tbl.CellId > 0 )
										tern.TerSetCellInfo( tbl.CellId, BordColor, -1 );
								}
							}
						}
					}
					else if ( OurCmp( html.CurWord, "colgroup" ) && html.InTable )
					{
						// Opening colgroup allocates a new col array, replacing any col settings
						// collected earlier in this table.
						if ( html.TableLevel < hc.MAX_TABLE_LEVELS )
						{
							tbl = GetTablePtr( html );
							if ( html.GroupBegin )
								tbl.col = new hc.StrHtmlCell[hc.MAX_COLS + 1];
							else if ( html.GroupLevel > 0 )
								html.GroupLevel--;
						}
					}
					else if ( OurCmp( html.CurWord, "col" ) && html.InTable )
					{
						if ( html.TableLevel < hc.MAX_TABLE_LEVELS )
						{
							tbl = GetTablePtr( html );
							if ( html.GroupBegin )
							{
								// Column settings are limited to hc.MAX_COLS - 1 entries; extra
								// col tags are ignored.
								if ( tbl.TotalGrpCols + 1 < hc.MAX_COLS )
								{
									// Each col entry starts from the table defaults and is
									// overlaid with the tag's attributes. The array is created
									// here when no colgroup came first.
									x = tbl.TotalGrpCols;
									tbl.TotalGrpCols++;
									if ( tbl.col == null ) 
										tbl.col = new hc.StrHtmlCell [hc.MAX_COLS];
									tbl.col[x] = tbl.tbl;
									GetCellProps( html, ref tbl.col[x]);
								}
								if ( html.GroupLevel > 0 ) html.GroupLevel--;
							}
						}
						else
						{
							if ( html.GroupBegin && html.GroupLevel > 0 ) html.GroupLevel--;
						}
					}
					else if ( OurCmp( html.CurWord, "thead" ) && html.InTable )
					{
						// thead settings come from the table defaults plus the tag's attributes,
						// and each tr copies them into its row. At the closing thead they revert
						// to the table defaults, so body rows do not inherit the header's
						// properties.
						if ( html.TableLevel < hc.MAX_TABLE_LEVELS )
						{
							tbl = GetTablePtr( html );
							if ( html.GroupBegin )
							{
								tbl.thead = tbl.tbl;
								group[tempInt].InTHead = true;
								GetCellProps( html, ref tbl.thead );
								ReadFontStyles( html );
								tbl.cell = tbl.row = tbl.thead;
							}
							else
							{
								tbl.cell = tbl.row = tbl.thead = tbl.tbl;
								if ( html.GroupLevel > 0 ) html.GroupLevel--;
							}
						}
					}
					else if ( OurCmp(html.CurWord,"tr" ) && html.InTable )	
					{
						if ( html.TableLevel < hc.MAX_TABLE_LEVELS )
						{
							tbl = GetTablePtr( html );
							if ( html.GroupBegin )
							{
								// A new tr closes an open row. If a cell exists, an open cell is
								// ended first with DC3, dropping a trailing paragraph mark and the
								// cell's level, and then DC2 ends the row; cell end must precede
								// row end.
								if ( tbl.RowOpened ) CloseTableRow( html );
								if ( tbl.CellId > 0 )
								{
									if ( tbl.InCell )
									{
										if ( html.ParaEnded ) 
											DelLastBreak( html, e.ParaChar );
										if ( !( SendMarker( html, (char)hc.DC3, true ) ) ) 
											goto err_getout;
										if ( html.GroupLevel > 0 ) 
											html.GroupLevel--;
									}
									if ( !( SendMarker( html, (char)hc.DC2, true ) ) ) 
										goto err_getout;
								}
								// Row state restarts at column 0. Row properties are the thead
								// settings plus this tag's attributes, and text is accepted again
								// inside the row.
								tbl.NewRow = true;
								tbl.RowOpened = true;
								tbl.CurCol = 0;
								tbl.RowHeight = 0;
								tbl.row = tbl.thead;
								GetCellProps( html, ref tbl.row );
								ReadFontStyles( html );
								html.IgnoreText = false;
								tbl.cell = tbl.row;
							}
							else
							{
								CloseTableRow( html );
								if ( html.GroupLevel > 0 ) html.GroupLevel--;
							}
						}
						else
						{
							// Inside an over-deep table, rows become plain lines: the closing tr
							// ends the line and text is ignored until the next row opens.
							if ( html.GroupEnd )
								if ( !( TerminatePrevLine( html, false ) ) )
								goto err_getout;
							if ( html.GroupBegin && html.GroupLevel > 0 )
								html.GroupLevel--;
							html.IgnoreText = html.GroupEnd;
						}
					}
					else if (OurCmp(html.CurWord, "td" ) || OurCmp( html.CurWord, "th" ) )
					{
						if ( html.InTable )
						{
							if ( html.TableLevel < hc.MAX_TABLE_LEVELS )
							{
								if ( html.GroupBegin )
								{
									// CreateCell opens the cell in the editor; th also makes the
									// group bold.
									CreateCell( html );
									if ( OurCmp(html.CurWord, "th" ) )
										group[tempInt].style |= tc.TF_BOLD;
								}
								else
								{
									// Closing a cell clears any pending field. An open cell is
									// ended with the DC3 marker after a trailing paragraph mark is
									// removed.
									tbl = GetTablePtr( html );
									html.FieldId = 0;
									html.FieldCode = "";
									if ( tbl.InCell )
									{
										if ( html.ParaEnded ) 
											DelLastBreak( html, e.ParaChar );
										if ( !( SendMarker( html, (char)hc.DC3, true ) ) ) 
											goto err_getout;
									}
									if ( html.GroupLevel > 0 ) html.GroupLevel--;
								}
							}
							else
							{
								// In an over-deep table, each closing cell appends a space and
								// flushes, so cells come out as space-separated text; text between
								// cells is ignored.
								if ( html.GroupEnd )
								{
									html.OutBuf = html.OutBuf + ' '; html.OutBufLen++;
									if ( !( SendHtmlText( html ) ) ) 
										goto err_getout;
								}
								if ( html.GroupBegin && html.GroupLevel > 0 ) 
									html.GroupLevel--;
								html.IgnoreText = html.GroupEnd;

							}
						}
						else
						{
							// Do not process TD TH tags if outside a table
							if ( html.GroupBegin && html.GroupLevel > 0 )
								html.GroupLevel--;
						}
					}
					else if ( OurCmp( html.CurWord, "caption" ) && html.InTable &&
						html.TableLevel < hc.MAX_TABLE_LEVELS )
					{
						if ( html.GroupBegin )
						{
							// A caption with a style attribute takes its fonts from that style;
							// without one it is centered and bold.
							if ( ExtractHtmlAttrib( html.CtrlArgs, "style", out s ) )
							{
								ReadFontStyles( html );
							}
							else
							{
								group[tempInt].ParaFlags |= tc.PARA_CENTER;
								group[tempInt].style |= tc.TF_BOLD;
							}																						

							html.flags |= hc.HFLAG_IN_CAPTION;
							// ALIGN="bottom" sets SaveCaption on the current table so the caption
							// is held back rather than written in place.
							if ( ExtractHtmlAttrib( html.CtrlArgs, "ALIGN", out e.TempString ) )
								if ( OurCmp( e.TempString, "bottom" ) )
								GetTablePtr( html ).SaveCaption = true;

							html.IgnoreText = false;
						}
						else
						{
							// At the closing caption the line is ended and the caption flag and
							// SaveCaption are cleared. IgnoreText goes back on, restoring the
							// state between rows.
							if ( !( TerminatePrevLine( html, true ) ) ) 
								goto err_getout;
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
							hc.ResetUintFlag( ref html.flags, hc.HFLAG_IN_CAPTION );
							GetTablePtr( html ).SaveCaption = false;
							html.IgnoreText = true;
						}
					}
					else if ( OurCmp( html.CurWord, "center" ) )
					{
						// Opening center ends the previous line and requests centering through
						// SetParaFlags. The closing tag requests its removal through
						// ResetParaFlags; when the paragraph has already ended, centering is
						// removed from the group and SetParaFlags at once.
						if ( html.GroupBegin )
						{
							if ( !( TerminatePrevLine( html, true ) ) ) goto err_getout;
							html.SetParaFlags |= tc.PARA_CENTER;
							group[tempInt].InCenterTag = true;
						}
						else
						{
							html.ResetParaFlags |= tc.PARA_CENTER;
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
							tempInt = html.GroupLevel;
							if ( html.ParaEnded )
							{
								group[tempInt].ParaFlags = hc.ResetUintFlag( ref group[tempInt].ParaFlags, tc.PARA_CENTER );
								html.SetParaFlags = hc.ResetUintFlag( ref html.SetParaFlags, tc.PARA_CENTER );
							}
						}
					}
					else if ( OurCmp( html.CurWord, "pre" ) )
					{
						// pre ends the previous line on both tags. InPreFormat follows GroupBegin,
						// and while it is set, opening p or div does not end the paragraph.
						if ( !( TerminatePrevLine( html, true ) ) ) goto err_getout;
						group[tempInt].InPreFormat = html.GroupBegin;
						if ( html.GroupBegin )
						{
							html.LineBreak = true;	// a line end right after pre is dropped
							group[tempInt].font = hc.FONT_PRE; // pre font index
							group[tempInt].ParaFlags1 |= tc.PFLAG_NO_SPELL_CHK;
							SetFlagMisc( ref group[tempInt].AuxFlags, hc.PARA_PRE );
							ReadFontStyles( html );
						}
						else if ( html.GroupEnd && html.GroupLevel > 0 ) 
							html.GroupLevel--;
					}
					else if ( ( OurCmp( html.CurWord, "hr" )
						|| OurCmp( html.CurWord, "hr/" ) ) && html.GroupBegin )
					{
						// Defaults: 100 percent width and center alignment; ph holds the alignment
						// here and pw the rule's size in twips.
						w = 100; ph = (int)tc.PARA_CENTER;
						g = group[tempInt];
						if ( !( TerminatePrevLine( html, true ) ) ) 
							goto err_getout;
						if ( ExtractHtmlAttrib( html.CtrlArgs, "size", out e.TempString ) )
							pw = SizeToTwips( e.TempString, true, false, ref IsTableWidthRelative );
						else
							pw = 0;
						if ( ExtractHtmlAttrib( html.CtrlArgs, "width", out e.TempString ) )
						{
							py = e.TempString.Length;
							tern.GetTerFields( out tf );
							// A width ending in '%' is clamped to 0..100, so "150%" gives 100.
							// Other widths are converted to twips, capped at the window width and
							// negated, so a negative w marks an absolute width.
							if ( py > 0 && e.TempString[py - 1] == '%' )
							{
								e.TempString = e.TempString.Substring( 0, py - 1 );
								w = ToInt( e.TempString );
								if ( w < 0 ) w = 0;
								if ( w > 100 ) w = 100;
							}
							else
							{
								w = SizeToTwips( e.TempString, false, false, ref IsTableWidthRelative );
								WinWidth = ScrToTwipsX( tf.TerWinRect.Width );
								if ( w < 0 ) w = 0;
								if ( w > WinWidth ) w = WinWidth;
								w = -w;
							}
						}
						if ( ExtractHtmlAttrib( html.CtrlArgs, "align", out e.TempString ) )
						if ( OurCmp( e.TempString, "left" ) ) ph = (int)tc.PARA_LEFT;
						else if ( OurCmp( e.TempString, "right" ) ) ph = (int)tc.PARA_RIGHT;
						// SetRuleParam fills the paragraph's indents, spacing, shading and flags
						// for the rule through g, from the width, size and alignment computed
						// above.
						SetRuleParam( w, pw, ph, ref g.LeftIndent, ref g.RightIndent, ref g.FirstIndent, ref g.SpaceBefore, ref g.SpaceAfter, ref g.SpaceBetween, ref g.shading, ref g.ParaFlags );
						SetFlagMisc( ref group[tempInt].AuxFlags, hc.PARA_HR );
						g.ParaAux1Id = 0;
						// ParaAux1Id packs the width in the low 16 bits (percent, or negated screen
						// units for an absolute width) and the alignment in the bits from 16 up. Left
						// alignment adds nothing.
						if ( w >= 0 ) g.ParaAux1Id |= w;
						else g.ParaAux1Id |= TwipsToScrX( w ) & 0xFFFF;
						// Example: width="50%" with align="right" gives ParaAux1Id = 50 |
						// (PARA_RIGHT << 16).
						if ( ph == (int)tc.PARA_CENTER || ph == (int)tc.PARA_RIGHT ) g.ParaAux1Id |= ph << 16;
						// The rule is written as its own paragraph by appending a paragraph mark
						// and flushing at once.
						html.OutBuf = html.OutBuf + e.ParaChar;
						html.OutBufLen++;
						if ( !( SendHtmlText( html ) ) ) goto err_getout;
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "h1" ) || OurCmp( html.CurWord, "h2" )
						|| OurCmp( html.CurWord, "h3" ) || OurCmp( html.CurWord, "h4" )
						|| OurCmp( html.CurWord, "h5" ) || OurCmp( html.CurWord, "h6" )
						|| OurCmp( html.CurWord, "h7" ) )
					{
						// The level is the tag's second character, so "h3" gives 3; only h1 to h7
						// reach this branch.
						ii = html.CurWord[1] - '0';
						if ( ii <= 0 ) ii = 0;
						if ( ii > 7 ) ii = 7;

						// Opening and closing heading tags both end the line, clear the group's
						// character style and paragraph flags, and set the header level in
						// AuxFlags.
						if ( !( TerminatePrevLine( html, true ) ) ) goto err_getout;
						group[tempInt].style = 0;
						group[tempInt].ParaFlags = 0;
						SetFlagHdr( ref group[tempInt].AuxFlags, ii );
						if ( html.GroupBegin )
						{
							// Each level selects its own heading font slot. ALIGN is mapped the
							// same way as for p, with "middle" counting as center.
							if ( ii == 1 ) group[tempInt].font = hc.FONT_H1;
							else if ( ii == 2 ) group[tempInt].font = hc.FONT_H2;
							else if ( ii == 3 ) group[tempInt].font = hc.FONT_H3;
							else if ( ii == 4 ) group[tempInt].font = hc.FONT_H4;
							else if ( ii == 5 ) group[tempInt].font = hc.FONT_H5;
							else if ( ii == 6 ) group[tempInt].font = hc.FONT_H6;
							else if ( ii == 7 ) group[tempInt].font = hc.FONT_H7;
							if ( ExtractHtmlAttrib( html.CtrlArgs, "ALIGN", out e.TempString ) )
							{
								tempInt = html.GroupLevel;
								group[tempInt].ParaFlags = hc.ResetUintFlag( ref group[tempInt].ParaFlags, tc.PARA_LEFT | tc.PARA_RIGHT | tc.PARA_CENTER | tc.PARA_JUSTIFY );
								if ( OurCmp( e.TempString, "right" ) ) group[tempInt].ParaFlags |= tc.PARA_RIGHT;
								else if ( OurCmp( e.TempString, "center" ) ) group[tempInt].ParaFlags |= tc.PARA_CENTER;
								else if ( OurCmp( e.TempString, "middle" ) ) group[tempInt].ParaFlags |= tc.PARA_CENTER; // For Mozilla
								else if ( OurCmp( e.TempString, "justify" ) ) group[tempInt].ParaFlags |= tc.PARA_JUSTIFY;
								else group[tempInt].ParaFlags |= tc.PARA_LEFT;
							}
							if (ExtractHtmlAttrib(html.CtrlArgs, "style", out s ) )
								ExtractHtmlIndent(html, s, out group[tempInt].LeftIndent,
									out group[tempInt].RightIndent,
									out group[tempInt].FirstIndent,
									out Off
									);
						}
						else
						{
							// At the closing heading tag the level is dropped and alignment is
							// cleared on the group that is now current.
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
							tempInt = html.GroupLevel;
							group[tempInt].ParaFlags = hc.ResetUintFlag( ref group[tempInt].ParaFlags, tc.PARA_LEFT | tc.PARA_RIGHT | tc.PARA_CENTER | tc.PARA_JUSTIFY );
						}
					}
					else if ( OurCmp(html.CurWord, "a" ) )
					{
						if ( html.GroupBegin )
						{
							// Pending text is flushed before the anchor starts. An anchor opened
							// while the group is still inside one closes the earlier anchor first.
							if ( !( SendHtmlText( html ) ) ) goto err_getout;
							if ( group[tempInt].InAnchor)
							{
								// An anchor that produced no text is given a single U+001C
								// character, which is sent in its place. The same happens at the
								// closing tag below.
								if ( !html.AnchorTextFound )
								{
									html.OutBuf = html.OutBuf + '\u001C'; html.OutBufLen++;
									if ( !SendHtmlText( html ) ) goto err_getout;

								}
								if (html.EleLevel[0] > 0)
									html.EleLevel[0]--;
								if ( html.GroupLevel > 0 ) 
									html.GroupLevel--;
								tempInt = html.GroupLevel;
							}
							// The HREF has its hex escapes translated unless HFLAG_NO_XLATE_LINK
							// is set, and it is reported through FireLinkUrl.
							Found = ExtractHtmlAttrib (html.CtrlArgs, "HREF", out e.TempString );
							if ( Found )
							{
								if ( 0 == (e.HtsFlags & hc.HFLAG_NO_XLATE_LINK ) )
									XlateHexChars(ref e.TempString);
								e.FireLinkUrl( e.TempString );
							}
							// Field 14 is opened with the whole tag text as its code, even without
							// HREF. Only an HREF gives the text the link color and style.
							html.FieldId = 14; html.FieldCode = html.CtrlArgs;
							if ( Found )
							{
								group[tempInt].TextColor = e.LinkColor;
								group[tempInt].style |= 16384 | e.LinkStyle;
								group[tempInt].InLinkAnchor = true;
							}
							group[tempInt].InAnchor = true;
							html.AnchorTextFound = false;
							html.EleLevel[0]++;
						}
						// The closing tag is acted on only when an anchor is open (EleLevel[0] >
						// 0). It then drops the anchor's level and clears the field.
						if ( html.GroupEnd && html.EleLevel[0] > 0 && html.GroupLevel > 0 )
						{
							if ( !( html.AnchorTextFound ) )
							{
								html.OutBuf = html.OutBuf + '\u001C'; html.OutBufLen++;
								if ( !( SendHtmlText( html ) ) ) goto err_getout;
							}
							html.GroupLevel--;
							html.EleLevel[0]--;
							html.FieldId = 0; html.FieldCode = "";
						}
					}
					else if ( OurCmp( html.CurWord, "font" ) )
					{
						// Font attributes are written to the current group after PushFontStack
						// saves the font state. The closing tag restores that state with
						// PopFontStack.
						g = group[html.GroupLevel];											
						if ( html.GroupBegin )
						{
							PushFontStack( html );

							SetStyleInfo( html, html.GroupLevel );
							if (ExtractHtmlAttrib (html.CtrlArgs, "color", out e.TempString ) )
								g.TextColor = ExtractColor( e.TempString );
							else
								if ( True( g.StyPropUsed & hc.SPROP_COLOR ) )
								g.TextColor = g.StyColor;
							// Only the first family of a list is kept, so "Arial, Helvetica" gives
							// "Arial". A value starting with a comma is kept whole because x must
							// be above 0.
							if (ExtractHtmlAttrib (html.CtrlArgs, "face", out e.TempString ) )
							{
								x = e.TempString.IndexOf( ',' );
								if ( x > 0 ) e.TempString = e.TempString.Substring( 0, x );
								g.FontFace = e.TempString;
							}
							if (ExtractHtmlAttrib (html.CtrlArgs, "size", out e.TempString ) && e.TempString.Length > 0 )
							{
								// "+n" or "-n" adjusts the size. On a group with FontSize 0 it
								// starts from BaseFontSize. Values above 100 stay at least 101:
								// FontSize 103 with "-5" gives 98, raised to 101. Other sizes just
								// add n, and a nonzero change never leaves them below 1.
								if ( ( e.TempString[0] == '-' ) || ( e.TempString[0] == '+' ) )
								{
									iSize1 = ToInt ( e.TempString.Substring( 1 ) );
									if ( e.TempString[0] == '-' ) iSize1 = - iSize1;
									if ( g.FontSize == 0 ) g.FontSize = e.BaseFontSize + iSize1;
									else
									if ( g.FontSize > 100 )
									{
										g.FontSize += iSize1;
										if ( g.FontSize <= 100 ) g.FontSize = 101;
									}
									else g.FontSize += iSize1;
									if ( g.FontSize < 1 )
										if ( System.Math.Abs( iSize1 ) > 0 ) g.FontSize = 1;
								}
								else
								{
									// An absolute size n is stored as 100 + n, so "3" gives 103; 0
									// or negative values give 101.
									g.FontSize = 100 + ToInt( e.TempString );
									if ( g.FontSize <= 100 ) g.FontSize = 101;
								}
								// PointSize is cleared so the size just computed in FontSize is
								// the one that applies.
								g.PointSize = 0;
							}
							ReadFontStyles( html );
						}
						else
						{
							PopFontStack( html );
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
						}
					}
					else if ( OurCmp(html.CurWord, "span" ) )
					{
						g = group[html.GroupLevel];											
						if ( html.GroupBegin )
						{
							// SpanFlags is reused to hold a style height in twips. A positive
							// height is applied to the enclosing group's ParaHeight, and only when
							// the span is not at level 0.
							SpanFlags = 0;
							if ( ExtractHtmlAttrib( html.CtrlArgs, "style", out s )
								&& ExtractSpanStyleAttrib( s, "height", out sign ) )
								SpanFlags = SizeToTwips( sign, true, true, ref IsTableWidthRelative ); 
							if ( SpanFlags > 0 && tempInt > 0 )
								group[tempInt-1].ParaHeight = SpanFlags;

							PushFontStack( html );
							SetStyleInfo( html, html.GroupLevel );
							ReadFontStyles( html );
						}
						else
						{
							PopFontStack( html );
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
						}
					}
					else if ( OurCmp( html.CurWord, "form" ) && !e.InRtfToHtml)
					{
						// Forms are skipped when InRtfToHtml is set. The forms array grows when
						// full, and the new form's index goes into html.CurForm.
						if ( html.GroupBegin )
						{
							if ( !( TerminatePrevLine( html, true ) ) ) goto err_getout;
							if ( e.TotalForms >= e.MaxForms )
								ExpandForms();
							html.CurForm = e.TotalForms;
							e.TotalForms++;
							e.form[html.CurForm] = new hc.ClsForm().init();
							// The else binds to the inner if: METHOD="GET" gives GET, any other
							// METHOD gives POST, and no METHOD keeps the default from init.
							if (ExtractHtmlAttrib( html.CtrlArgs, "METHOD", out e.TempString ) )
								if ( OurCmp( e.TempString, "GET" ) ) 
								e.form[html.CurForm].method = hc.METHOD_GET;
							else
								e.form[html.CurForm].method = hc.METHOD_POST;

							if (ExtractHtmlAttrib(html.CtrlArgs, "ACTION", out e.TempString) )
								e.form[html.CurForm].action = e.TempString;
							e.form[html.CurForm].name = null;
							// An empty NAME leaves the form name null.
							if (ExtractHtmlAttrib( html.CtrlArgs, "NAME", out e.TempString ) )
								if  ( e.TempString.Length > 0)
								e.form[html.CurForm].name = e.TempString; 
							group[tempInt].AuxFlags |= hc.PARA_FORM;
						}
						else
						{
							// At the closing form tag, pending text is flushed and the line ended.
							// A script object is told about the form, then CurForm and CurField
							// are cleared.
							if ( !( SendHtmlText( html ) ) ) goto err_getout;
							if ( !( TerminatePrevLine( html, true ) ) ) goto err_getout;
							if ( e.ScriptObject != 0 )
								AddFormToScript( html.CurForm );
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
							html.CurForm = - 1;
							html.CurField = -1;
						}
					}
					else if ( OurCmp( html.CurWord, "input" )
						&& html.GroupBegin && !e.InRtfToHtml)
					{
						// A field outside any form goes into a default form. The first form marked
						// IsDefForm is reused, or a new one is created and marked.
						if ( html.CurForm < 0 )
						{
							for ( n = 0; n < e.TotalForms; n++ )
								if ( e.form[n].IsDefForm ) break;
							if ( n < e.TotalForms )
								html.CurForm = n;
							else
							{
								if ( e.TotalForms >= e.MaxForms ) ExpandForms();
								html.CurForm = e.TotalForms;
								e.TotalForms++;
								e.form[html.CurForm] = new hc.ClsForm().init();
								e.form[html.CurForm].name = null;
								e.form[html.CurForm].IsDefForm = true;
							}
						}

						// A field is created only if there is room after ExpandFields. Its CtlId
						// is taken from NextFieldId, and FieldNo is its position within the form.
						if ( e.TotalFields >= e.MaxFields )
							ExpandFields();
						if ( e.TotalFields < e.MaxFields )
						{
							html.CurField = e.TotalFields;
							e.TotalFields++;
							e.InField[html.CurField] = new hc.ClsField().init();
							e.InField[html.CurField].FormId = html.CurForm;
							e.InField[html.CurField].CtlId = e.NextFieldId;
							e.InField[html.CurField].FieldNo = 
								e.form[html.CurForm].FieldCount;
							e.form[html.CurForm].FieldCount++;
							e.NextFieldId++;
							// BUTTON and SUBMIT both map to FTYPE_SUBMIT. An unknown or missing
							// TYPE keeps the type set by init.
							if (ExtractHtmlAttrib(html.CtrlArgs, "TYPE", out e.TempString ) )
								if ( OurCmp( e.TempString, "TEXT" ) ) e.InField[html.CurField].type = hc.FTYPE_TEXT;
							else if ( OurCmp( e.TempString, "CHECKBOX" ) ) e.InField[html.CurField].type = hc.FTYPE_CHECKBOX;
							else if ( OurCmp( e.TempString, "RADIO" ) ) e.InField[html.CurField].type = hc.FTYPE_RADIO;
							else if ( OurCmp( e.TempString, "BUTTON" ) ) e.InField[html.CurField].type = hc.FTYPE_SUBMIT;
							else if ( OurCmp( e.TempString, "SUBMIT" ) ) e.InField[html.CurField].type = hc.FTYPE_SUBMIT;
							else if ( OurCmp( e.TempString, "RESET" ) ) e.InField[html.CurField].type = hc.FTYPE_RESET;
							else if ( OurCmp( e.TempString, "HIDDEN" ) ) e.InField[html.CurField].type = hc.FTYPE_HIDDEN;
							else if ( OurCmp( e.TempString, "PASSWORD" ) ) e.InField[html.CurField].type = hc.FTYPE_PASSWORD;
							else if ( OurCmp( e.TempString, "IMAGE" ) ) e.InField[html.CurField].type = hc.FTYPE_IMAGE;
							if ( ExtractHtmlAttrib( html.CtrlArgs, "NAME", out e.TempString ) )
								e.InField[html.CurField].name = e.TempString;
							if ( ExtractHtmlAttrib( html.CtrlArgs, "VALUE", out e.TempString ) )
							{
								sign = e.TempString;
								XlateInputValue( html, ref sign );
								e.InField[html.CurField].pData = sign;
							}
							// SIZE defaults to 40 and MAXLENGTH to 0. CHECKED with any value
							// except "no" or "false", compared without case, checks the field.
							if ( ExtractHtmlAttrib( html.CtrlArgs, "SIZE", out e.TempString ) )
								e.InField[html.CurField].size  = ToInt( e.TempString );
							else
								e.InField[html.CurField].size = 40;
							if ( ExtractHtmlAttrib( html.CtrlArgs, "MAXLENGTH", out e.TempString ) )
								e.InField[html.CurField].MaxLength  = ToInt( e.TempString );
							else
								e.InField[html.CurField].MaxLength = 0;
							if ( ExtractHtmlAttrib( html.CtrlArgs, "CHECKED", out e.TempString ) )
								if ( String.Compare( e.TempString, "no",true )  != 0 
								&& String.Compare( e.TempString, "false",true ) != 0  )
								e.InField[html.CurField].iData = 1;
							if (ExtractHtmlAttrib( html.CtrlArgs, "ONCLICK", out e.TempString ) )
								e.InField[html.CurField].OnClick = e.TempString;
							if (ExtractHtmlAttrib( html.CtrlArgs, "ONCHANGE", out e.TempString ) )
								e.InField[html.CurField].OnChange = e.TempString;

							// Hidden fields neither flush text before insertion nor clear
							// ParaEnded afterwards, so they do not count as paragraph content.
							if ( e.InField[html.CurField].type != hc.FTYPE_HIDDEN )
								if ( !( SendHtmlText( html ) ) ) goto err_getout;
						
							// ImportHtmlData inserts the field into the document; a failure
							// returns 2.
							if ( !( ImportHtmlData( (int)hc.HTML_FIELD, group[tempInt], group[tempInt], null ) ) )
								goto err_return;
							if ( e.InField[html.CurField].type != hc.FTYPE_HIDDEN )
								html.ParaEnded = false;
							html.CurField = -1;
						}

						// After a stray field, CurForm is cleared again, so the default form stays
						// attached only for the duration of each field.
						if ( e.form[html.CurForm].IsDefForm )
							html.CurForm = -1;
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "textarea" ) && !e.InRtfToHtml)
					{
						if ( html.GroupBegin )
						{
							// Marking the group as an inner object stops an opening p inside the
							// textarea from dropping levels.
							group[tempInt].InnerObjectLevel = tempInt;
							if ( !( SendHtmlText( html ) ) ) goto err_getout;

							if ( html.CurForm < 0 )
							{
								for ( n = 0; n < e.TotalForms; n++ )
									if ( e.form[n].IsDefForm ) break;
								if ( n < e.TotalForms )
									html.CurForm = n;
								else
								{
									if ( e.TotalForms >= e.MaxForms ) ExpandForms();
									html.CurForm = e.TotalForms;
									e.TotalForms++;
									e.form[html.CurForm] = new hc.ClsForm().init();
									e.form[html.CurForm].name = null;
									e.form[html.CurForm].IsDefForm = true;
								}
							}

							if ( e.TotalFields >= e.MaxFields )
								ExpandFields();
							if ( e.TotalFields < e.MaxFields )
							{
								html.CurField = e.TotalFields;
								e.TotalFields++;
								e.InField[html.CurField] = new hc.ClsField().init();
								e.InField[html.CurField].FormId = html.CurForm;
								e.InField[html.CurField].CtlId = e.NextFieldId;
								e.InField[html.CurField].type = hc.FTYPE_TEXTAREA;
								e.NextFieldId++;

								if ( ExtractHtmlAttrib( html.CtrlArgs, "NAME", out e.TempString ) )
									e.InField[html.CurField].name = e.TempString;
								if ( ExtractHtmlAttrib( html.CtrlArgs, "ROWS", out e.TempString ) )
									e.InField[html.CurField].rows  = ToInt( e.TempString );
								else
									e.InField[html.CurField].rows = 3;
								if ( ExtractHtmlAttrib( html.CtrlArgs, "COLS", out e.TempString ) )
									e.InField[html.CurField].cols  = ToInt( e.TempString );
								else
									e.InField[html.CurField].cols  = 40;
								// MaxLength is rows * cols + 1, so the defaults of 3 rows and 40
								// columns give 121.
								e.InField[html.CurField].MaxLength 
									= e.InField[html.CurField].rows*e.InField[html.CurField].cols+1;
								e.InField[html.CurField].pData = "";
								if (ExtractHtmlAttrib( html.CtrlArgs, "ONCLICK", out e.TempString ) )
									e.InField[html.CurField].OnClick = e.TempString;
								if (ExtractHtmlAttrib( html.CtrlArgs, "ONCHANGE", out e.TempString ) )
									e.InField[html.CurField].OnChange = e.TempString;
							}
							group[tempInt].CopyCtrlArgs = html.CtrlArgs;
							PushHtmlGroup( html );
							group[html.GroupLevel].InnerObjectLevel = html.GroupLevel;
						}
						else
						{
							// The closing tag flushes pending text, drops the pushed level,
							// restores the saved arguments and inserts the field, then adjusts its
							// height. A second level is dropped at the common line below.
							if (html.CurForm >= 0 )
							{
								if ( !( SendHtmlText( html ) ) ) goto err_getout;
								if ( html.GroupLevel > 0 ) html.GroupLevel--;
								tempInt = html.GroupLevel;
								html.CtrlArgs = group[tempInt].CopyCtrlArgs;
								if ( !( ImportHtmlData( (int)hc.HTML_FIELD, group[tempInt], group[tempInt], null ) ) ) 
									goto err_return;
								AdjustTextBoxHeight( html, e.InField[html.CurField] );
								html.CurField = -1;
							}
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
						}
					}
					else if ( OurCmp( html.CurWord, "select" ) && !e.InRtfToHtml)
					{
						if ( html.GroupBegin )
						{
							if ( html.CurForm < 0 )
							{
								for ( n = 0; n < e.TotalForms; n++ )
									if ( e.form[n].IsDefForm ) break;
								if ( n < e.TotalForms )
									html.CurForm = n;
								else
								{
									if ( e.TotalForms >= e.MaxForms ) 
										ExpandForms();
									html.CurForm = e.TotalForms;
									e.TotalForms++;
									e.form[html.CurForm] = new hc.ClsForm().init();
									e.form[html.CurForm].name = null;
									e.form[html.CurForm].IsDefForm = true;
								}
							}

							if ( e.TotalFields >= e.MaxFields )
								ExpandFields();
							if ( e.TotalFields < e.MaxFields )
							{
								// Pending text is flushed only when a field slot was obtained.
								if ( !( SendHtmlText( html ) ) ) goto err_getout;
								html.CurField = e.TotalFields;
								e.TotalFields++;
								e.InField[html.CurField] = new hc.ClsField().init();
								e.InField[html.CurField].FormId = html.CurForm;
								e.InField[html.CurField].CtlId = e.NextFieldId;
								e.InField[html.CurField].type= hc.FTYPE_SELECT;
								// iData starts at -1 and is raised by each option, so it ends as
								// the index of the last item; the item array has one spare slot
								// beyond MaxItems.
								e.InField[html.CurField].iData = -1;
								e.NextFieldId++;
								e.InField[html.CurField].pItem 
									= new hc.ClsSelectItem[hc.MAX_LIST_ITEMS+1];
								e.InField[html.CurField].MaxItems = hc.MAX_LIST_ITEMS;

								if ( ExtractHtmlAttrib( html.CtrlArgs, "NAME", out e.TempString ) )
									e.InField[html.CurField].name = e.TempString;
								if ( ExtractHtmlAttrib( html.CtrlArgs, "MULTIPLE", out e.TempString ) )
									e.InField[html.CurField].multiple = true;
								// SIZE defaults to 5 for a multiple-selection list and 1
								// otherwise.
								if ( ExtractHtmlAttrib( html.CtrlArgs, "SIZE", out e.TempString ) )
									e.InField[html.CurField].size  = ToInt( e.TempString );
								else
									if ( e.InField[html.CurField].multiple )
									e.InField[html.CurField].size = 5;
								else
									e.InField[html.CurField].size = 1;
								if (ExtractHtmlAttrib( html.CtrlArgs, "ONCLICK", out e.TempString ) )
									e.InField[html.CurField].OnClick = e.TempString;
								if (ExtractHtmlAttrib( html.CtrlArgs, "ONCHANGE", out e.TempString ) )
									e.InField[html.CurField].OnChange = e.TempString;
							}
						}
						else
						{
							// At the closing select the field is inserted with ImportHtmlData,
							// returning 2 on failure, and CurField is cleared.
							if (html.CurForm >= 0 )
							{
								if ( !( SendHtmlText( html ) ) ) goto err_getout;
								if ( !( ImportHtmlData( (int)hc.HTML_FIELD, group[tempInt], group[tempInt], null ) ) ) goto err_return;
								html.CurField = -1;
							}
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
						}
					}
					else if ( OurCmp( html.CurWord, "option" )  && html.GroupBegin
						&& !e.InRtfToHtml)
					{
						// Options are taken only inside an open select (CurField >= 0). Text
						// pending before an option is flushed first.
						if (html.CurForm >= 0 && html.CurField >= 0)
						{
							if ( e.TotalFields >= e.MaxFields )
								ExpandFields();
							if ( e.TotalFields < e.MaxFields )
							{
								if ( !( SendHtmlText( html ) ) ) goto err_getout;

								e.InField[html.CurField].iData++;
								// When the next index reaches MaxItems, the array grows by
								// MAX_LIST_ITEMS plus a spare slot. With MaxItems M, the option
								// that would get index M raises MaxItems to 2M and reallocates to
								// 2M + 1 entries.
								if ( e.InField[html.CurField].iData
									>= e.InField[html.CurField].MaxItems )
								{
									e.InField[html.CurField].MaxItems += 
										hc.MAX_LIST_ITEMS;
									e.InField[html.CurField].pItem =
										ReAlloc( e.InField[html.CurField].pItem,
										e.InField[html.CurField].MaxItems+1 );
								}
								e.InField[html.CurField].pItem[
									e.InField[html.CurField].iData ] = 
									new hc.ClsSelectItem().init();

								e.InField[html.CurField].pItem[
									e.InField[html.CurField].iData ].pText = "";
								if ( ExtractHtmlAttrib( html.CtrlArgs, "SELECTED", out e.TempString ) )
									e.InField[html.CurField].pItem[
										e.InField[html.CurField].iData
										].selected = true;
								if ( ExtractHtmlAttrib( html.CtrlArgs, "value", out e.TempString ) )
									e.InField[html.CurField].pItem[
										e.InField[html.CurField].iData
										].pValue = e.TempString;
							}
						}
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "img" ) 
						&& html.GroupBegin )
					{
						// Pictures are inserted by ImportHtmlData; a failure returns 2.
						if ( !( ImportHtmlData( (int)hc.HTML_PICT, group[tempInt], group[tempInt], null ) ) ) goto err_return;
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "ol" ) 
						|| OurCmp( html.CurWord, "ul" ) || OurCmp( html.CurWord, "menu" )
						|| OurCmp( html.CurWord, "dl" ) || OurCmp( html.CurWord, "dir" ) )
					{
						if ( html.GroupBegin )
						{
							bool ExtractedMarginFromStyle;
							bool ExtractedIndentFromStyle;
							bool HasCompoundLists;
							bool WantTerminationForStyledMargins;

							ExtractedMarginFromStyle   = false;
							ExtractedIndentFromStyle   = false;
							// A list nested in another list does not ask for the extra spacing at
							// its start. Neither does a list whose style gives margin-top a value
							// of zero twips.
							HasCompoundLists           = ( (tempInt > 0) && (group[tempInt].ListType > hc.PARA_LIST_NONE) );
							WantTerminationForStyledMargins     = !(HasCompoundLists);

							if ( ExtractHtmlAttrib( html.CtrlArgs, "style", out s ) )
							{
								if (ExtractSpanStyleAttrib( s, "margin-top", out sign ) )
								{
									n = SizeToTwips( sign, true, true, ref ExtractedMarginFromStyle );
									if (0==n)
									{
										WantTerminationForStyledMargins = false;
									}
								}
							}

							group[tempInt].ListMargin = WantTerminationForStyledMargins;
							// TerminatePrevLine ends the previous line, with the spacing choice
							// just stored in ListMargin.
							if ( !( TerminatePrevLine( html, WantTerminationForStyledMargins ) ) ) 
								goto err_getout;
							SetStyleInfo( html, tempInt ); 
							if ( OurCmp( html.CurWord, "ol" ) ) iList = hc.PARA_LIST_OL;
							else if ( OurCmp( html.CurWord, "ul" ) ) iList = hc.PARA_LIST_UL;
							else if ( OurCmp( html.CurWord, "menu" ) ) iList = hc.PARA_LIST_MENU;
							else if ( OurCmp( html.CurWord, "dl" ) ) iList = hc.PARA_LIST_DL;
							else iList = hc.PARA_LIST_DIR;
							if ( iList == hc.PARA_LIST_OL )
								SetFlagListType( ref group[tempInt].AuxFlags, hc.PARA_LIST_OL );
							else if ( iList == hc.PARA_LIST_UL ) 
								SetFlagListType( ref group[tempInt].AuxFlags, hc.PARA_LIST_UL );
							else if ( iList == hc.PARA_LIST_MENU ) 
								SetFlagListType( ref group[tempInt].AuxFlags, hc.PARA_LIST_MENU );
							else if ( iList == hc.PARA_LIST_DL ) 
								SetFlagListType( ref group[tempInt].AuxFlags, hc.PARA_LIST_DL );
							else if ( iList == hc.PARA_LIST_DIR ) 
								SetFlagListType( ref group[tempInt].AuxFlags, hc.PARA_LIST_DIR );

							// A style with text-indent supplies all indents, which skips the
							// computed list indent below. Bullet font, size, style and color come
							// from the style, else from the style sheet.
							if ( ExtractHtmlAttrib( html.CtrlArgs, "style", out s ) )
							{
								if ( ExtractSpanStyleAttrib( s, "text-indent", out e.TempString ) )
								{
									ExtractHtmlIndent( html, s, out group[tempInt].LeftIndent,
										out group[tempInt].RightIndent, out group[tempInt].FirstIndent, out Off );
									ExtractedIndentFromStyle = true;
								}
								if ( ExtractSpanStyleAttrib( s, "text-align", out e.TempString ) )
									if ( OurCmp( e.TempString, "right" ) ) group[tempInt].ParaFlags |= tc.PARA_RIGHT;
								else
									if ( OurCmp( e.TempString, "center" ) )
									group[tempInt].ParaFlags |= tc.PARA_CENTER;
								else if( OurCmp( e.TempString, "justify" ) )
									group[tempInt].ParaFlags  |= tc.PARA_JUSTIFY;
								else 
								group[tempInt].ParaFlags  |= tc.PARA_LEFT;
								if ( ExtractSpanStyleAttrib( s, "font-family", out e.TempString ) )
									html.BltFontFace = e.TempString;
								else
									if ( True( group[tempInt].StyPropUsed & hc.SPROP_TYPE_FACE ) )
									html.BltFontFace = group[tempInt].FontFace;

								// Only sizes given in points are used: "12pt" gives a bullet size
								// of 12, and other units leave BltSize unchanged.
								if ( ExtractSpanStyleAttrib( s, "font-size", out e.TempString ) )
								{
									pt = e.TempString.Length;
									if ( pt > 1 && OurCmp( e.TempString.Substring( pt - 2 ), "pt" ) )
									{
										e.TempString = e.TempString.Substring( 0, pt - 2 );
										html.BltSize = ToInt( e.TempString );
									}
								}
								else
									if ( True( group[tempInt].StyPropUsed & hc.SPROP_TYPE_FACE ) )
									html.BltSize = group[tempInt].PointSize;

								if ( ExtractSpanStyleAttrib( s, "font-style", out e.TempString ) 
									&& OurCmp( e.TempString, "italic" ) ) html.BltStyle |= tc.TF_ITALIC;
								if ( ExtractSpanStyleAttrib( s, "font-weight", out e.TempString ) 
									&& OurCmp( e.TempString, "bold" ) ) html.BltStyle |= tc.TF_BOLD;
								if ( ExtractSpanStyleAttrib( s, "font-decoration", out e.TempString ) 
									&& OurCmp( e.TempString, "underline" ) ) html.BltStyle |= tc.TF_UNDERLINE;
								if ( ExtractSpanStyleAttrib( s, "color", out e.TempString ) )
								{
									group[tempInt].BulletColor = ExtractColor( e.TempString );
								}
								else
									if ( True( group[tempInt].StyPropUsed & hc.SPROP_COLOR ) )
									group[tempInt].BulletColor = group[tempInt].StyColor;
							}
							group[tempInt].ListType = iList;
							// ListGroupIndex points li, dt, dd and the closing tag at the group
							// that holds this list's counters.
							group[tempInt].ListCounter = 1;
							group[tempInt].ListGroupIndex = html.GroupLevel;
							if ( iList == hc.PARA_LIST_MENU ) group[tempInt].font = hc.FONT_MENU;
							else if ( iList == hc.PARA_LIST_DIR ) group[tempInt].font = hc.FONT_DIR;
							else group[tempInt].font = 0;
							// Ordered lists number with type 0 unless type is "A", "a", "I" or
							// "i", which give 3, 4, 1 and 2. Other lists use the bullet type.
							// start sets the first number of an ordered list.
							group[tempInt].ListNumType = ( iList == hc.PARA_LIST_OL ? 0 : hc.HT_BULLET );
							if ( iList == hc.PARA_LIST_OL )
								if (ExtractHtmlAttrib(html.CtrlArgs, "type", out sign ) )
								{
									if ( sign == "A" ) group[tempInt].ListNumType = 3;
									else if ( sign == "a" ) group[tempInt].ListNumType = 4;
									else if ( sign == "I" ) group[tempInt].ListNumType = 1;
									else if ( sign == "i" ) group[tempInt].ListNumType = 2;
								}
							group[tempInt].ListStart = 1;
							if ( iList == hc.PARA_LIST_OL )
								if (ExtractHtmlAttrib(html.CtrlArgs, "start", out sign ) )
									group[tempInt].ListStart = ToInt(sign);
							// ListLevel is capped at hc.MAX_LIST_LEVELS. Only the first level of
							// ordered and bullet lists creates a new editor list and override.
							group[tempInt].ListLevel++;
							if ( group[tempInt].ListLevel > hc.MAX_LIST_LEVELS )
								group[tempInt].ListLevel = 
									hc.MAX_LIST_LEVELS;
							if ( iList == hc.PARA_LIST_OL || iList == hc.PARA_LIST_UL )
							{
								// An editor list named "HTML-List" plus the running count is
								// created, so the third such list is "HTML-List3", together with
								// its list override.
								if ( group[tempInt].ListLevel == 1 )
								{ html.ListCount++; GetNewListName( html.ListCount, out sign );
									sign = "HTML-List"+html.ListCount.ToString(); group[tempInt].ListId = 
										tern.TerEditList( true, 0, false, sign, true, 0 );
									group[tempInt].ListOrId = 
										tern.TerEditListOr( true, 0, false, group[tempInt].ListId, false, 0 );
								}
							}

							group[tempInt].BltId = 0;
							// Without a style indent, LeftIndent is 260 per level plus InitIndent,
							// plus 260 more for lists other than dl. InitIndent is captured at
							// level 1. With InitIndent 0, a level-1 ul gives 520 and a level-1 dl
							// gives 260.
							if (!ExtractedIndentFromStyle)
							{
								group[tempInt].FirstIndent = 0;
								if ( group[tempInt].ListLevel == 1 )
									group[tempInt].InitIndent = group[tempInt].LeftIndent;
								group[tempInt].LeftIndent = 260 * group[tempInt].ListLevel + group[tempInt].InitIndent;
								if ( iList != hc.PARA_LIST_DL ) group[tempInt].LeftIndent += 260;
							}

							group[tempInt].ListIndent = group[tempInt].LeftIndent;

							// Marker positions start at 260 and step by 520 per level, plus the
							// adjustment an li stored on the parent. A level-2 list under a
							// level-1 list with no adjustment gets 780.
							if ( group[tempInt].ListLevel == 1 || tempInt == 0 )
								group[tempInt].ListMarginLeft = 260;
							else
								group[tempInt].ListMarginLeft = 
									group[tempInt-1].ListMarginLeft + group[tempInt-1].ListMarginLeftAdj + 520;
							group[tempInt].ListMarginLeftAdj = 0;
							SetFlagListLevel( ref group[tempInt].AuxFlags, group[tempInt].ListLevel );
						}
						else
						{
							// An item without written list text is treated as an unfinished
							// paragraph by clearing ParaEnded, then the line is ended and the
							// list's level dropped.
							n = group[tempInt].ListGroupIndex;
							if ( !( group[n].ListTextWritten ) )
								html.ParaEnded = false;
							if ( !( TerminatePrevLine( html, false ) ) ) goto err_getout;
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
						}
					}
					else if ( OurCmp( html.CurWord, "li" ) && html.GroupBegin )
					{
						ListGroupIdx = group[tempInt].ListGroupIndex;
						// PrevInParaGroup holds the list type here; it is PARA_LIST_NONE when the
						// li is outside any list.
						PrevInParaGroup = group[tempInt].ListType;
						// ParaEnded is cleared only from the second item on, when the previous
						// item wrote no list text.
						if ( !( group[ListGroupIdx].ListTextWritten ) && 
							group[ListGroupIdx].ListCounter > 1 )
							html.ParaEnded = false;
						if ( !( TerminatePrevLine( html, false ) ) ) goto err_getout;
						SetStyleInfo( html, tempInt );
						group[tempInt].AuxFlags |= hc.PARA_BEGIN_LI;
						group[tempInt].BulletColor = tc.CLR_BLACK;
						html.SetParaFlags |= hc.HT_FLAG_PARA_STARTED;
						html.ResetParaFlags |= hc.HT_FLAG_PARA_STARTED;
						// The bullet starts with the item's text color, size, style and face, and
						// the style properties below may override them.
						html.BltColor = group[tempInt].TextColor;
						html.BltSize = SizeToPointSize( group[tempInt].FontSize, group[tempInt].PointSize, 0 );
						html.BltStyle = group[tempInt].style;
						html.BltFontFace = group[tempInt].FontFace;

						#region Extract CSS Properties

						ItemLeft = 0;
						ItemIndent = 0;
						ItemRight = 0;

						if ( ExtractHtmlAttrib( html.CtrlArgs, "style", out s ) )
						{

							// The first, second and fourth outputs of ExtractHtmlIndent go to
							// ItemLeft, ItemRight and ItemIndent; the third lands in Off.
							ExtractHtmlIndent( html, s, out ItemLeft, out ItemRight, out Off, out ItemIndent );
							if ( ExtractSpanStyleAttrib( s, "text-align", out e.TempString ) )
							{
								if ( OurCmp( e.TempString, "right" ) ) group[tempInt].ParaFlags |= tc.PARA_RIGHT;
								else if ( OurCmp( e.TempString, "center" ) ) group[tempInt].ParaFlags |= tc.PARA_CENTER;
								else if ( OurCmp( e.TempString, "justify" ) ) group[tempInt].ParaFlags |= tc.PARA_JUSTIFY;
								else group[tempInt].ParaFlags |= tc.PARA_LEFT;
							}

							if ( ExtractSpanStyleAttrib( s, "font-family", out e.TempString ) )
								html.BltFontFace = e.TempString;
							else
								if ( True( group[tempInt].StyPropUsed & hc.SPROP_TYPE_FACE ) )
								html.BltFontFace = group[tempInt].FontFace;

							if ( ExtractSpanStyleAttrib( s, "font-size", out e.TempString ) )
							{
								pt = e.TempString.Length;
								if ( pt > 1 && OurCmp( e.TempString.Substring( pt - 2 ), "pt" ) )
								{
									e.TempString = e.TempString.Substring( 0, pt - 2 );
									html.BltSize = ToInt( e.TempString );
								}
							}
							else
								if ( True( group[tempInt].StyPropUsed & hc.SPROP_TYPE_FACE ) )
								html.BltSize = group[tempInt].PointSize;
																																		
							if ( ExtractSpanStyleAttrib( s, "font-style", out e.TempString ) 
								&& OurCmp( e.TempString, "italic" ) ) html.BltStyle |= tc.TF_ITALIC;
							if ( ExtractSpanStyleAttrib( s, "font-weight", out e.TempString ) 
								&& OurCmp( e.TempString, "bold" ) ) html.BltStyle |= tc.TF_BOLD;
							if ( ExtractSpanStyleAttrib( s, "font-decoration", out e.TempString ) 
								&& OurCmp( e.TempString, "underline" ) ) html.BltStyle |= tc.TF_UNDERLINE;
							if ( ExtractSpanStyleAttrib( s, "color", out e.TempString ) )
							{
								group[tempInt].BulletColor = ExtractColor( e.TempString );
							}
							else
								if ( True( group[tempInt].StyPropUsed & hc.SPROP_COLOR ) )
								group[tempInt].BulletColor = group[tempInt].StyColor;

						}
						#endregion

						if ( PrevInParaGroup > hc.PARA_LIST_NONE )
						{
							MarkerStart = group[tempInt].ListMarginLeft;
							ResetPara = 360;
							// ItemLeft is stored on the parent group, where nested lists add it
							// into their ListMarginLeft.
							if (tempInt > 0) group[tempInt-1].ListMarginLeftAdj = ItemLeft;
							
							for ( n = ListGroupIdx; n <= tempInt; n++ )
							{
								// Without style indents, each group from the list's group to the
								// current one gets the list indent with a hanging first line of
								// -325. Otherwise LeftIndent = ItemLeft + MarkerStart + ItemIndent
								// + 360. Example: ItemLeft 100, ItemIndent 0, MarkerStart 260 give
								// LeftIndent 720 and FirstIndent -360.
								if ( ItemLeft == 0 && ItemIndent == 0 )
								{
									group[n].LeftIndent = group[ListGroupIdx].ListIndent;
									group[n].FirstIndent = -325 - ItemIndent;
								}																																				
								else
								{
									group[n].LeftIndent  = ItemLeft + MarkerStart + (ItemIndent + ResetPara);
									group[n].FirstIndent = - (ItemIndent + ResetPara);
								}																																					

								group[n].RightIndent = ItemRight;
								group[n].AuxFlags = group[tempInt].AuxFlags;
								group[n].BulletColor = group[tempInt].BulletColor;
								group[n].ParaFlags = group[tempInt].ParaFlags;
							}
							group[ListGroupIdx].ListCounter++;
							group[ListGroupIdx].ListTextWritten = false;
						}
						if ( html.GroupLevel > 0 ) html.GroupLevel--;

						// An li outside any list opens a list through SetOpenList. In both cases
						// the paragraph is marked as ended for the item's text.
						if ( PrevInParaGroup == hc.PARA_LIST_NONE ) SetOpenList( html, 2, false );
						html.ParaEnded = true;
					}
					else if ( OurCmp( html.CurWord, "dt" ) && html.GroupBegin )
					{
						ListGroupIdx = group[tempInt].ListGroupIndex;
						y = group[tempInt].ListType;
						if ( !( TerminatePrevLine( html, false ) ) ) goto err_getout;
						group[tempInt].AuxFlags |=
							hc.PARA_BEGIN_LI | hc.PARA_DT;

						// Inside a list, a term hangs back 260 twips and is bold at every level
						// from the list's group to the current one. Outside a list SetOpenList is
						// called instead.
						if ( y > 0 )
							for ( n = ListGroupIdx; n <= tempInt; n++ )
						{
							group[n].FirstIndent = -260;
							group[n].style |= tc.TF_BOLD;
							group[n].AuxFlags = group[tempInt].AuxFlags;
						}
					
						group[ListGroupIdx].ListCounter++;
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
						if ( y == 0 ) SetOpenList( html, 5, true );
					}
					else if ( OurCmp( html.CurWord, "dd" ) && html.GroupBegin )
					{
						ListGroupIdx = group[tempInt].ListGroupIndex;
						y = group[tempInt].ListType;
					
						if ( !( TerminatePrevLine( html, false ) ) ) goto err_getout;
						group[tempInt].AuxFlags = hc.ResetUintFlag( ref group[tempInt].AuxFlags, hc.PARA_DT );
						group[tempInt].AuxFlags |= hc.PARA_BEGIN_LI;

						// A dd clears the term flag, removes the hanging indent and the bold style
						// on the same levels, and counts as another list item.
						if ( y > 0 )
							for ( n = ListGroupIdx; n <= tempInt; n++ )
						{
							group[n].FirstIndent = 0;
							group[n].style = hc.ResetUintFlag( ref group[n].style, tc.TF_BOLD );
							group[n].AuxFlags = group[tempInt].AuxFlags;
						}
					
						group[ListGroupIdx].ListCounter++;
						if ( html.GroupLevel > 0 ) html.GroupLevel--;
						if ( y == 0 ) SetOpenList( html, 5, false );
					}
					else if ( OurCmp( html.CurWord, "em" ) ) SetCharStyle( html, tc.TF_ITALIC );
					else if ( OurCmp( html.CurWord, "u" ) ) SetCharStyle( html, tc.TF_UNDERLINE );
					else if ( OurCmp( html.CurWord, "strong" ) ) SetCharStyle( html, tc.TF_BOLD );
					else if ( OurCmp( html.CurWord, "i" ) ) SetCharStyle( html, tc.TF_ITALIC );
					else if ( OurCmp( html.CurWord, "b" ) ) SetCharStyle( html, tc.TF_BOLD );
					else if ( OurCmp( html.CurWord, "sup" ) ) SetCharStyle( html, tc.TF_SUPERSCRIPT );
					else if ( OurCmp( html.CurWord, "sub" ) ) SetCharStyle( html, tc.TF_SUBSCRIPT );
					else if ( OurCmp( html.CurWord, "strike" ) || OurCmp( html.CurWord, "s" ) ) SetCharStyle( html, tc.TF_STRIKEOUT );
					else if ( OurCmp( html.CurWord, "cite" ) ) SetCharStyle( html, tc.TF_ITALIC );
					else if ( OurCmp( html.CurWord, "tt" ) )
					{
						// These tags only pick a font slot for their group; the closing tag drops
						// the level.
						if ( html.GroupBegin) group[tempInt].font = hc.FONT_TT;
						else if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "dfn" ) ) SetCharStyle( html, tc.TF_BOLD );
					else if ( OurCmp( html.CurWord, "code" ) )
					{
						if ( html.GroupBegin ) group[tempInt].font = hc.FONT_EXAMPLE;
						else if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "var" ) )
					{
						if ( html.GroupBegin ) group[tempInt].font = hc.FONT_VAR;
						else if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "kbd" ) )
					{
						if ( html.GroupBegin ) group[tempInt].font = hc.FONT_KBD;
						else if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "samp" ) )
					{
						if ( html.GroupBegin ) group[tempInt].font = hc.FONT_SAMP;
						else if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "hv" ) )
					{
						if ( html.GroupBegin ) group[tempInt].font = hc.FONT_HV;
						else if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "blockquote" ) )
					{
						// blockquote ends the line on both tags. Its indent adds to the current
						// LeftIndent, so nested quotes indent further, and a table inside moves it
						// to RowIndent.
						if ( !( TerminatePrevLine( html, true ) ) ) goto err_getout;
						if ( html.GroupBegin )
						{
							group[tempInt].font = hc.FONT_QUOTE;
							group[tempInt].LeftIndent += hc.HT_BLOCKQUOTE_IND;
							SetFlagMisc( ref group[tempInt].AuxFlags, hc.PARA_BLOCKQUOTE );
						}
						else
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else if ( OurCmp( html.CurWord, "address" ) )
					{
						if ( !( TerminatePrevLine( html, true ) ) ) goto err_getout;
						if ( html.GroupBegin )
						{
							group[tempInt].font = hc.FONT_ADDRESS;
							SetFlagMisc( ref group[tempInt].AuxFlags, hc.PARA_ADDRESS );
						}
						else
							if ( html.GroupLevel > 0 ) html.GroupLevel--;
					}
					else
					{
						// An unknown opening tag gives back its level and counts an ignored level
						// on the now-current group; the closing tag counts it down. While the
						// count is nonzero, a closing tag does not implicitly close an open p.
						if ( html.GroupBegin && html.GroupLevel > 0 )
						{
							html.GroupLevel--; tempInt = html.GroupLevel;
							group[tempInt].IgnoredLevels++;
						}
						if ( html.GroupEnd ) 
							group[tempInt].IgnoredLevels--;
					}
				}
			}
			else if ( True( html.flags & hc.HFLAG_IN_SCRIPT ) )
			{
				// Script text is collected only for JavaScript or JScript.
				if ( !( html.IgnoreScript ) )
					BuildScript( html.CurWord, false );
			}
			else if ( True( html.flags & hc.HFLAG_IN_STYLE ) )
			{	
				// Style text is collected unless CSS handling is switched off with HFLAG_NO_CSS.
				if ( 0 == ( e.HtsFlags & hc.HFLAG_NO_CSS ) ) 
					BuildStyleBuf( html, html.CurWord );
			}
			else if ( html.WordLen > 0 && !( html.IgnoreText ) )
			{
				// Character sets 1 and 0 are treated as the same set, so switching between them
				// does not force a flush.
				DocCharSet = html.NewCharSet;
				w = html.CurCharSet;
				LastChar = '\0';
				html.LineBreak = false;
				if ( DocCharSet == 1 ) DocCharSet = 0;
				if ( w == 1 ) w = 0;
				CharSetChanged = DocCharSet != w;
				if ( html.OutBufLen > 0 ) LastChar = html.OutBuf[html.OutBufLen-1];
				// With DelDblSpace set and the buffer ending in a space or U+000E, a word that
				// also starts with one removes the buffer's last character, so "abc " followed by
				// " def" becomes "abc def". The flag stays set while the buffer does not end in
				// such a character.
				if ( html.DelDblSpace )
					if ( LastChar == ' ' || LastChar == '\u000E' )
					{
						if ( html.CurWord[0] == ' ' || html.CurWord[0] == '\u000E' )
						{
							html.OutBufLen--; if ( html.OutBuf.Length > 0 )
								html.OutBuf = html.OutBuf.Substring( 0, html.OutBuf.Length-1 );
						}
						html.DelDblSpace = false;
					}

				// The buffer is flushed before a word that would take it past 80 characters or
				// that uses another character set, but only inside the body. Example: 75 buffered
				// plus a 10-character word gives 85, so it flushes first.
				if ( ( html.OutBufLen + html.WordLen > 80 || CharSetChanged )
					&& ( html.InBody && !( SendHtmlText( html ) ) ) ) 
					goto err_getout;

				// The word is appended after any flush and the new character set becomes current,
				// so the next change is measured against it.
				html.OutBuf = html.OutBuf + html.CurWord; html.OutBufLen += html.WordLen;
				html.CurCharSet = html.NewCharSet;
			}

			return 0;
err_getout:
			return 1;
err_return:
			return 2;
		}
	}
}
