/*
 * Converts HTML tag attributes into the editor's formatting state while text is read: inline CSS
 * styles become font settings on the current group, table and cell tags become cells, rows and
 * table borders, and list tags set indents and list flags. The methods work on the group array
 * html.group at html.GroupLevel and on the per-nesting-level table state that GetTablePtr returns.
 * Table building follows a set order: CreateCell closes the previous cell, emits filler cells for
 * pending row spans, reads the cell's properties and gets a cell id, while CloseTableRow and
 * TerminateTable close the last cell and row before the table is finished and its captions
 * appended. PushFontStack and PopFontStack save and restore the font state of a range of groups,
 * and ExpandFields and ExpandForms grow the shared field and form arrays on demand.
 */
using System;
using System.Windows.Forms;
using CalvoTia.TE;
using STRING = System.String;
using System.Drawing;

namespace CalvoTia.HT
{
	using U16 = System.UInt16;

	partial class CIn: COp
	{
		/* only font styles, which do not change paragraph */
		internal bool ReadFontStyles (hc.ClsHtml html)
		{
			// Only the style attribute of html.CtrlArgs is read, and its values are written to the
			// group at html.GroupLevel. Style bits are only OR-ed in and never cleared, so bits
			// the group already has stay on. The method returns true in every case, including when
			// there is no style attribute.
			String sarg;
			hc.ClsHtmlGroup hg = html.group [html.GroupLevel];

			if (ExtractHtmlAttrib (html.CtrlArgs, "style", out sarg)) {
				// Without an inline color, the group's style sheet colour is used when bit 256 of
				// StyPropUsed marks it as set; the background uses bit 512 the same way.
				if (ExtractSpanStyleAttrib (sarg, "color", out e.TempString))
					hg.TextColor = ExtractColor (e.TempString);
				else if (True (hg.StyPropUsed & 256))
					hg.TextColor = hg.StyColor;

				// background is checked before background-color. A background-color of transparent
				// leaves TextBkColor unchanged, and because the key was still found, the style
				// sheet colour is not applied either.
				if (ExtractSpanStyleAttrib (sarg, "background", out e.TempString))
					hg.TextBkColor = ExtractColor (e.TempString);
				else if (ExtractSpanStyleAttrib (sarg, "background-color", out e.TempString)) {
					if (strcmpi (e.TempString, "transparent") != 0)
						hg.TextBkColor = ExtractColor (e.TempString);
				} else if (True (hg.StyPropUsed & 512))
					hg.TextBkColor = hg.StyBkColor;

				if (ExtractSpanStyleAttrib (sarg, "font-family", out e.TempString)) {
					// Face names are cut to 31 characters, so a 40-character family list keeps
					// only its first 31.
					if (e.TempString.Length > 31)
						e.TempString = e.TempString.Substring (0, 31);

					hg.FontFace = e.TempString;
				}

				if (ExtractSpanStyleAttrib (sarg, "font-size", out e.TempString)) {
					// Keywords are relative to the first HtsFont entry. x-large is tested before
					// large because x-large also contains large, and any value containing small,
					// such as x-small, gives two points less.
					int l = e.TempString.Length;
					// A pt value is taken as it is, and a px value is scaled by the screen's
					// vertical resolution: with ScrResY 96, 16px becomes 16 * 72 / 96 = 12 points.
					// Values of two characters or fewer skip both unit branches.
					if (l > 2 && OurCmp (e.TempString.Substring (l - 2), "pt")) {
						e.TempString = e.TempString.Substring (0, l - 2);
						hg.PointSize = ToInt (e.TempString);
					} else if (l > 2 && OurCmp (e.TempString.Substring (l - 2), "px")) {
						e.TempString = e.TempString.Substring (0, l - 2);
                        hg.PointSize = ToInt(e.TempString) * 72 / e.ScrResY;
                    } else if (e.TempString.IndexOf ("x-large") >= 0)
						hg.PointSize = e.HtsFont [0].PointSize + 10;
					else if (e.TempString.IndexOf ("large") >= 0)
						hg.PointSize = e.HtsFont [0].PointSize + 4;
					else if (e.TempString.IndexOf ("small") >= 0)
						hg.PointSize = e.HtsFont [0].PointSize - 2;

					// FontSize is cleared whenever font-size is present, even when no unit or
					// keyword matched and PointSize kept its old value.
					hg.FontSize = 0;
				}

				// Style bits: 1 underline, 2 bold, 4 italic, 8 line-through, 16 superscript, 32
				// subscript.
				if (ExtractSpanStyleAttrib (sarg, "text-decoration", out e.TempString)) {
					if (e.TempString.IndexOf ("underline") >= 0)
						hg.style |= 1;
					if (e.TempString.IndexOf ("line-through") >= 0) hg.style |= 8;
				}
				if (ExtractSpanStyleAttrib (sarg, "font-weight", out e.TempString))
					if (e.TempString.IndexOf ("bold") >= 0) hg.style |= 2;
				if (ExtractSpanStyleAttrib (sarg, "font-style", out e.TempString))
					if (e.TempString.IndexOf ("italic") >= 0)
						hg.style |= 4;
				// superscript and subscript
				if (ExtractSpanStyleAttrib (sarg, "vertical-align", out e.TempString))
					if (e.TempString.IndexOf ("super") >= 0) hg.style |= 16;
					else if (e.TempString.IndexOf ("sub") >= 0) hg.style |= 32;

				// The font shorthand is searched for the same keywords anywhere in its value, then
				// for a point size, then for a quoted family name.
				if (ExtractSpanStyleAttrib (sarg, "font", out e.TempString)) {
					if (e.TempString.IndexOf ("underline") >= 0)
						hg.style |= 1;
					if (e.TempString.IndexOf ("line-through") >= 0) hg.style |= 8;
					if (e.TempString.IndexOf ("bold") >= 0) hg.style |= 2;
					if (e.TempString.IndexOf ("italic") >= 0) hg.style |= 4;
					// superscript and subscript
					if (e.TempString.IndexOf ("super") >= 0) hg.style |= 16;
					else if (e.TempString.IndexOf ("sub") >= 0) hg.style |= 32;
					// first look for font-size
					STRING s;
					char quote;
					int p;

					if (e.TempString.IndexOf ("pt") >= 0) {
						// Extract size in the "...##pt..."
						s = e.TempString;
						p = s.IndexOf ("pt");
						s = s.Substring (0, p);
						int l = s.Length;
						if (l > 0) {
							// Walks back from just before pt over digits and dots to find where
							// the number starts. For bold 12.5pt Arial, s is bold 12.5, the scan
							// stops at the space at index 4, s becomes 12.5, and the cast
							// truncates PointSize to 12.
							for (p = l - 1; p >= 0; p--)
								if ((s [p] < '0' || s [p] > '9') && s [p] != '.')
									break;

							// If the character just before pt is not a digit or a dot, p stays at
							// l - 1 and s becomes empty.
							s = s.Substring (p + 1);
							hg.PointSize = (int) ToDouble (s);
						}
					} else if (e.TempString.IndexOf ("x-large") >= 0)
						hg.PointSize = e.HtsFont [0].PointSize + 10;
					else if (e.TempString.IndexOf ("large") >= 0)
						hg.PointSize = e.HtsFont [0].PointSize + 4;
					else if (e.TempString.IndexOf ("small") >= 0)
						hg.PointSize = e.HtsFont [0].PointSize - 2;

					hg.FontSize = 0;

					// now look for font-family
					quote = '"';
					// The family is the first text in double quotes, or in single quotes when
					// there is no double quote; an unquoted family is not read from the shorthand.
					p = e.TempString.IndexOf (quote);
					if (p < 0) {
						quote = '\'';
						p = e.TempString.IndexOf (quote);
					}

					if (p >= 0) {
						p++;
						s = e.TempString.Substring (p);
						p = s.IndexOf (quote);
						// A name with no closing quote runs to the end of the value.
						if (p >= 0)
							s = s.Substring (0, p);
						if (s.Length > 31)
							s = s.Substring (0, 31);
						hg.FontFace = s;
					}
				}
			}

			return true;
		}

		internal bool ExpandFields ()
		{
			int i;

			// The first call creates 201 slots (MaxFields 200 plus one), and each later call grows
			// MaxFields by 50, giving 200, 250, 300 and so on; the array length is kept at
			// MaxFields + 1.
			if (e.MaxFields == 0) {
				e.MaxFields = 200;
				e.InField = new hc.ClsField [e.MaxFields + 1];

				for (i = 0; i < e.MaxFields + 1; i++)
					e.InField [i] = new hc.ClsField ().init ();
			} else {
				int tmp = e.MaxFields;
				e.MaxFields = e.MaxFields + 50;
				e.InField = ReAlloc (e.InField, e.MaxFields + 1);

				// Filling starts at the old MaxFields index and runs to the new last index, and
				// each of those slots gets a freshly initialized object.
				for (i = tmp; i < e.MaxFields + 1; i++)
					e.InField [i] = new hc.ClsField ().init ();
			}

			return true;
		}

		internal bool ExpandForms ()
		{
			int i;

			// Same growth scheme as ExpandFields, for forms: 101 slots on the first call, then 50
			// more per call.
			if (e.MaxForms == 0) {
				e.MaxForms = 100;
				e.form = new hc.ClsForm [e.MaxForms + 1];

				for (i = 0; i < e.MaxForms + 1; i++)
					e.form [i] = new hc.ClsForm ().init ();
			} else {
				int tmp = e.MaxForms;
				e.MaxForms = e.MaxForms + 50;
				e.form = ReAlloc (e.form, e.MaxForms + 1);

				for (i = tmp; i < e.MaxForms + 1; i++)
					e.form [i] = new hc.ClsForm ().init ();
			}

			return true;
		}

		internal bool PushFontStack (hc.ClsHtml html)
		{
			int i;
			hc.ClsHtmlGroup hg;
			hc.StrStackFont [] StackFont = html.StackFont;

			hg = html.group [html.GroupLevel];
			// The counter is raised before the bound check. Past 100 entries, pushes are counted
			// but not stored, and the matching pops leave the groups unchanged until the count
			// falls back below 100.
			html.LastStackFont++;
			i = html.LastStackFont;
			if (i >= 0 && i < 100) {
				StackFont [i].FontFace = hg.FontFace;
				StackFont [i].FontSize = hg.FontSize;
				StackFont [i].PointSize = hg.PointSize;
				StackFont [i].TextColor = hg.TextColor;
				StackFont [i].TextBkColor = hg.TextBkColor;
				StackFont [i].style = hg.style;
				// The group level is saved so that PopFontStack knows from which group upward to
				// restore.
				StackFont [i].GroupLevel = html.GroupLevel;
			}

			return true;
		}

		internal bool PopFontStack (hc.ClsHtml html)
		{
			int i, start;
			int level, fgroup;
			hc.StrStackFont [] StackFont = html.StackFont;
			hc.ClsHtmlGroup hg;

			// An empty stack, with LastStackFont below zero, makes the pop a no-op.
			if (html.LastStackFont < 0)
				return true;

			fgroup = html.LastStackFont;
			if (fgroup >= 0 && fgroup < 100) {
				// find the range we must fill in
				level = html.GroupLevel;
				// Each group from the level saved at push time up to the current level gets the
				// saved values. Pushed at level 2 and popped at level 4, groups 2, 3 and 4 are
				// reset. If the current level is below the saved one, start is clamped so that
				// only the current group is reset.
				start = StackFont [fgroup].GroupLevel;
				if (start < 0)
					start = 0;
				if (start > level)
					start = level;

				// fill in groups with values found in the Font tag
				for (i = start; i <= level; i++) {
					hg = html.group [i];
					hg.FontFace = StackFont [fgroup].FontFace;
					hg.FontSize = StackFont [fgroup].FontSize;
					hg.PointSize = StackFont [fgroup].PointSize;
					hg.TextColor = StackFont [fgroup].TextColor;
					hg.TextBkColor = StackFont [fgroup].TextBkColor;
					hg.style = StackFont [fgroup].style;
				}
			}

			html.LastStackFont--;

			return true;
		}

		internal bool TerminateTable (hc.ClsHtml html)
		{
			// Outside a table there is nothing to close, and the levels are left as they are.
			if (!html.InTable)
				return true;

			// 19 is MAX_TABLE_LEVELS, past the last slot of GetTablePtr. At deeper nesting, the table is not finished here
			// and only the levels are unwound.
			if (html.TableLevel < 19) {
				hc.ClsCaption cap, cnext;
				int stid;
				hc.ClsHtmlTable t = GetTablePtr (html);
				// terminate the open row and the cell if a row is open
				if (t.RowOpened) CloseTableRow (html);
				if (t.CellId > 0) {
					if (t.InCell) {
						if (html.ParaEnded) DelLastBreak (html, e.ParaChar);
						if (!SendMarker (html, '\u0013', true)) return false;
						if (html.GroupLevel > 0) html.GroupLevel--;
					}
					// A SendMarker failure ends the method with false before TableLevel and
					// GroupLevel are lowered.
					if (!SendMarker (html, '\u0012', true)) return false;
				}

				// set the number of cells in the row
				tern.TerEquateHtmlTable (t.CellId, t.TotalCols);

				// check if the table produces a table border
				stid = t.StyId;
				// Border precedence: an explicit table border width comes first. Next is a style
				// sheet border (PropUsed bit 4194304), using its colour when bit 8388608 is set
				// and black otherwise. Last come per-side widths from Prop2Used.
				if (t.TableBorderWidth > 0)
					tern.TerTableOutlineBorder (t.CellId, t.TableBorderWidth, t.TableBorderColor, false);
				else if (stid >= 0 && True (e.HtsStyle [stid].PropUsed & 4194304)) {
					int width = e.HtsStyle [stid].BorderWidth;
					System.Drawing.Color color = True (e.HtsStyle [stid].PropUsed & 8388608) ? e.HtsStyle [stid].BorderColor : hc.CLR_BLACK;
					tern.TerTableOutlineBorder (t.CellId, width, color, false);
				} else if (stid >= 0 && True (e.HtsStyle [stid].Prop2Used & 85)) {
					// 85 is 1 + 4 + 16 + 64, the top, bottom, left and right width bits; a side
					// whose bit is clear is passed with width -1.
					int wTop = -1, wBot = -1, wLeft = -1, wRight = -1;
					if (True (e.HtsStyle [stid].Prop2Used & 1)) wTop = e.HtsStyle [stid].BrdrTopWidth;
					if (True (e.HtsStyle [stid].Prop2Used & 4)) wBot = e.HtsStyle [stid].BrdrBotWidth;
					if (True (e.HtsStyle [stid].Prop2Used & 16)) wLeft = e.HtsStyle [stid].BrdrLeftWidth;
					if (True (e.HtsStyle [stid].Prop2Used & 64)) wRight = e.HtsStyle [stid].BrdrRightWidth;
					tern.TerTableOutlineBorder2 (t.CellId, wTop, e.HtsStyle [stid].BrdrTopColor,
						wBot, e.HtsStyle [stid].BrdrBotColor,
						wLeft, e.HtsStyle [stid].BrdrLeftColor,
						wRight, e.HtsStyle [stid].BrdrRightColor, false);
				}

				// Captions collected while the table was read are appended after it as separate
				// text, using the current group's ParaFID.
				for (cap = t.pCapFirst; cap != null; cap = cnext) {
					tern.TerAppendTextEx (cap.pText, cap.FontId, cap.ParaId, 0, html.group [html.GroupLevel].ParaFID, false);
					cnext = cap.pNext;
				}

				// Clearing these fields leaves the slot that GetTablePtr returns for this nesting
				// level empty for the next table there.
				t.CellId = 0;
				t.SaveCaption = false;
				t.pCapFirst = t.pCapLast = null;
				t.TotalGrpCols = 0;
				t.col = null;

				// InTable is cleared only when the outermost table ends. This check runs before
				// TableLevel is lowered below.
				if (html.TableLevel == 0)
					html.InTable = false;
				html.IgnoreText = false;
			}

			// The levels are lowered at any depth, including 19 and above, where the table body
			// was not finished.
			if (html.TableLevel > 0)
				html.TableLevel--;
			if (html.GroupLevel > 0)
				html.GroupLevel--;

			return true;
		}
		
		internal bool CloseTableRow (hc.ClsHtml html)
		{
			int level = html.GroupLevel;
			hc.ClsHtmlGroup [] hg = html.group;
			hc.ClsHtmlTable t = GetTablePtr (html);
			// if the new row flag is on, create a cell now
			if (t.NewRow) {
				// A row with no cell yet gets one built from an empty attribute string, so no
				// attributes of the current tag are read for it.
				html.CtrlArgs = "";
				CreateCell (html);
			}

			// discharge the last cell that can be still open
			if (!t.NewRow && t.CellId > 0 && t.InCell) {
				if (html.ParaEnded) DelLastBreak (html, e.ParaChar);
				if (!SendMarker (html, '\u0013', true)) return false;
				if (html.GroupLevel > 0) html.GroupLevel--;
			}

			// discharge the empty column-spanned cells
			CreateColSpanCells (html);

			// level is the GroupLevel read on entry, before the cell close above can lower it. Bit
			// 16 of ParaFlags1, which CreateCell sets for NOWRAP, is cleared in that group.
			hc.ResetUintFlag (ref hg [level].ParaFlags1, 16);

			// Text after the row is ignored until CreateCell clears IgnoreText again.
			html.IgnoreText = true;
			t.RowOpened = false;
			return true;
		}

		/// <summary>
		/// Gives each column that a cell of an earlier row still covers with its row span an empty
		/// cell, flagged as the continuation of that span (cell flag 16, passed with the vertical
		/// alignment), with the spanning cell's width and column span.
		/// </summary>
		internal bool CreateColSpanCells (hc.ClsHtml html)
		{
			hc.ClsHtmlTable t = GetTablePtr (html);
			hc.StrHtmlCell cell = t.cell;
			// RowSpan and ColSpan are saved here and restored once the filler cells are out, so
			// the cell the caller is opening keeps its own spans.
			int RowSpan = t.RowSpan, ColSpan = t.ColSpan;

			// Each pass emits one filler cell for a column still covered by a row span and uses up
			// one row of that span. With TblRowSpan[2] = 1, TblColSpan[2] = 2 and CurCol 2, one
			// cell two columns wide is sent, TblRowSpan[2] becomes 0 and CurCol moves to 4.
			while (t.CurCol < t.TotalCols && t.TblRowSpan [t.CurCol] > 0) {
				t.TblRowSpan [t.CurCol]--;
				t.RowSpan = 1;
				// Columns covered by another cell's column span hold 0 in TblColSpan, so at least
				// one column is taken.
				t.ColSpan = Math.Max (1, t.TblColSpan [t.CurCol]);
				t.cell.CellWidth = t.TblRowSpanWidth [t.CurCol];
				t.cell.CellVertAlign |= 16;
				// On failure the saved RowSpan and ColSpan are not put back.
				if (!SetCellId (html) || !SendMarker (html, '\u0013', true))
					return false;
				// t.cell is set back to the value saved on entry after each filler cell.
				t.cell = cell;
				t.CurCol += t.ColSpan;
			}
			t.RowSpan = RowSpan;
			t.ColSpan = ColSpan;
			return true;
		}

		internal bool CreateCell (hc.ClsHtml html)
		{
			int level = html.GroupLevel;
			int i;
			hc.ClsHtmlGroup[] hg = html.group;
			hc.ClsHtmlTable t = GetTablePtr (html);

			// close a possibly open cell
			if (!t.NewRow && t.InCell) {
				if (html.ParaEnded) DelLastBreak (html, e.ParaChar);
				if (!SendMarker (html, '\u0013', true)) return false;
				if (html.GroupLevel > 0) html.GroupLevel--;
			}

			// discharge the empty column-spaned cells
			CreateColSpanCells (html);

			// A column template from t.col is used while the column index lies within the column
			// group count. Inside a table head, a white background or zero alignment in that
			// template is taken from the head template instead. Otherwise the row template is
			// used.
			if (t.CurCol < t.TotalGrpCols && t.col != null) {
				t.cell = t.col [t.CurCol];
				if (hg [level].InTHead) {
					if (IsSameColor (t.cell.CellBackColor, hc.CLR_WHITE))
						t.cell.CellBackColor = t.thead.CellBackColor;
					if (t.cell.CellAlign == 0)
						t.cell.CellAlign = t.thead.CellAlign;
				}
			} else
				t.cell = t.row;

			// ROWSPAN
			if (ExtractHtmlAttrib (html.CtrlArgs, "ROWSPAN", out e.TempString)) {
				// Spans are clamped to 1 through 299, so 0 or a negative value gives 1 and 500
				// gives 299.
				t.RowSpan = ToInt (e.TempString);
				if (t.RowSpan >= 300)
					t.RowSpan = 299;
				if (t.RowSpan < 1)
					t.RowSpan = 1;
			} else
				t.RowSpan = 1;
			// TblRowSpan holds the rows still to cover below this one. ROWSPAN=3 stores 2, so
			// CreateColSpanCells emits a filler cell in this column in each of the next two rows.
			t.TblRowSpan [t.CurCol] = t.RowSpan - 1;

			// COLSPAN
			if (ExtractHtmlAttrib (html.CtrlArgs, "COLSPAN", out e.TempString)) {
				t.ColSpan = ToInt (e.TempString);
				if (t.ColSpan >= 300)
					t.ColSpan = 299;
				if (t.ColSpan < 1)
					t.ColSpan = 1;
			} else
				t.ColSpan = 1;

			// Columns covered by this cell's column span are set to 0 in both span arrays.
			t.TblColSpan [t.CurCol] = t.ColSpan;
			for (i = 1; i < t.ColSpan; i++) {
				t.TblColSpan [t.CurCol + i] = 0;
				t.TblRowSpan [t.CurCol + i] = 0;
			}

			// t.cell is passed by reference, so GetCellProps writes straight into the table's own
			// cell.
			GetCellProps (html, ref t.cell);

			// get a new cell and check if we have got it
			if (!SetCellId (html))
				return false;

			// save the cell width for row span processing
			if (t.RowSpan > 1)
				t.TblRowSpanWidth [t.CurCol] = t.cell.CellWidth;

			if (ExtractHtmlAttrib (html.CtrlArgs, "qfn", out e.TempString))
				SaveTag (1, t.CellId, e.TempString);

			// TotalCols records the widest row seen so far, counted in columns including spans.
			t.CurCol += t.ColSpan;
			if (t.CurCol > t.TotalCols)
				t.TotalCols = t.CurCol;

			level = html.GroupLevel;
			// 3075 is 1 + 2 + 1024 + 2048, the center, right, left and justify bits that ALIGN
			// maps to below, so clearing it removes any inherited alignment.
			hg [level].ParaFlags = hc.ResetUintFlag (ref hg [level].ParaFlags, 3075);

			//Set align default		
			if (True (t.cell.CellAlign))
				hg [level].ParaFlags |= t.cell.CellAlign;
			else if (OurCmp (html.CurWord, "th"))
				hg [level].ParaFlags |= 1;

			// A cell alignment overrides ALIGN. With neither, a th cell stays centered from the
			// default above and other cells get no alignment bit.
			if (True (t.cell.CellAlign)) {
				hg [level].ParaFlags = hc.ResetUintFlag (ref hg [level].ParaFlags, 3075);
				hg [level].ParaFlags |= t.cell.CellAlign;
			} else if (ExtractHtmlAttrib (html.CtrlArgs, "ALIGN", out e.TempString)) {
				hg [level].ParaFlags = hc.ResetUintFlag (ref hg [level].ParaFlags, 3075);

				if (OurCmp (e.TempString, "center"))
					hg [level].ParaFlags |= 1;
				if (OurCmp (e.TempString, "middle"))
					hg [level].ParaFlags |= 1;
				if (OurCmp (e.TempString, "right"))
					hg [level].ParaFlags |= 2;
				if (OurCmp (e.TempString, "justify"))
					hg [level].ParaFlags |= 2048;
				if (OurCmp (e.TempString, "left"))
					hg [level].ParaFlags |= 1024;
			}

			// A cell colour other than white also becomes the text background of the cell's group.
			if (!IsSameColor (t.cell.CellBackColor, hc.CLR_WHITE))
				hg [level].TextBkColor = t.cell.CellBackColor;

			// NOWRAP sets bit 16 of ParaFlags1, which CloseTableRow clears when the row ends.
			if (ExtractHtmlAttrib (html.CtrlArgs, "NOWRAP", out e.TempString)) {
				hg [level].ParaFlags1 |= 16;
			} else
				hc.ResetUintFlag (ref hg [level].ParaFlags1, 16);

			t.InCell = true;
			html.IgnoreText = false;
			return true;
		}

		bool GetCellProps (hc.ClsHtml html, ref hc.StrHtmlCell cell)
		{
			// Style sheet values from the group's StyId are applied first, and the inline style
			// attribute further down overrides them.
			int level = html.GroupLevel;
			int pad;
			int stid;
			hc.ClsHtmlGroup[] hg = html.group;
			hc.ClsHtmlTable t = GetTablePtr (html);
			STRING sarg, s;
			bool is_percent = false;

			stid = hg [level].StyId;
			// get padding if defined in a STYle
			pad = 0;
			// Left and right padding are averaged into one margin, so 120 and 240 twips give pad
			// 180. The old cellpadding, kept in screen units, is converted back to twips and taken
			// out of CellMargin before the new value is added, so padding is not counted twice.
			if (True (hg [level].StyProp2Used & 256))
				pad += e.HtsStyle [stid].PaddingLeft;
			if (True (hg [level].StyProp2Used & 512))
				pad += e.HtsStyle [stid].PaddingRight;
			if (pad > 0) {
				pad /= 2;
				// restore default spacing if used
				cell.CellMargin = cell.CellMargin - ScrToTwipsX (cell.cellpadding);
				// use visible margins
				cell.cellpadding = TwipsToScrX (pad);
				// update cell margins
				cell.CellMargin = cell.CellMargin + pad;
			}
			if (True (hg [level].StyProp2Used & 1024))
				cell.CellPaddingTop = TwipsToScrY (e.HtsStyle [stid].PaddingTop);

			if (True (hg [level].StyProp2Used & 2048))
				cell.CellPaddingBot = TwipsToScrY (e.HtsStyle [stid].PaddingBot);

			// ColSpan is kept at 1 or more because the widths below are multiplied by it.
			if (t.ColSpan < 1)
				t.ColSpan = 1;

			// A set width grows by the spacing and padding on both sides of each spanned column:
			// with cellspacing 2, cellpadding 1 and ColSpan 2, ScrToTwipsX(6) * 2 is added. With
			// no width, CellWidth is 0.
			if (True (hg [level].StyPropUsed & 131072)) {
				cell.CellWidth = hg [level].width;
				// first size param must include the intercolumn space
				if (cell.CellWidth > 0) cell.CellWidth = cell.CellWidth + ScrToTwipsX (2 * (cell.cellspacing + cell.cellpadding)) * t.ColSpan;
			} else if (ExtractHtmlAttrib (html.CtrlArgs, "width", out e.TempString)) {
				cell.CellWidth = SizeToTwips (e.TempString, true, true, ref is_percent);
				// first size param must include the intercolumn space
				if (cell.CellWidth > 0)
					cell.CellWidth = cell.CellWidth + ScrToTwipsX (2 * (cell.cellspacing + cell.cellpadding)) * t.ColSpan;
			} else
				cell.CellWidth = 0;

			// A height raises the row height for a single-row cell and is kept as SpanHeight for a
			// cell spanning rows. Attribute heights are screen units converted with the X scale,
			// while style heights are used as stored.
			if (True (hg [level].StyPropUsed & 262144)) {
				int h = hg [level].height;
				if (t.RowSpan == 1 && h > t.RowHeight) t.RowHeight = h;
				if (t.RowSpan > 1 && h > 0) t.cell.SpanHeight = h;
			} else if (ExtractHtmlAttrib (html.CtrlArgs, "height", out e.TempString)) {
				int h = ToInt (e.TempString);
				h = ScrToTwipsX (h);
				if (t.RowSpan == 1 && h > t.RowHeight) t.RowHeight = h;
				if (t.RowSpan > 1 && h > 0) t.cell.SpanHeight = h;
			}

			// cell background
			if (True (hg [level].StyPropUsed & 512))
				cell.CellBackColor = hg [level].StyBkColor;
			// Old backgound
			else if (ExtractHtmlAttrib (html.CtrlArgs, "bgcolor", out e.TempString)) {
				// Explicit white is stored as CLR_WHITE_FORCE, while CreateCell only applies a
				// cell colour that differs from CLR_WHITE.
				cell.CellBackColor = ExtractColor (e.TempString);
				if (IsSameColor (cell.CellBackColor, tc.CLR_WHITE))
					cell.CellBackColor = tc.CLR_WHITE_FORCE;
			} else if (ExtractHtmlAttrib (html.CtrlArgs, "background-color", out e.TempString)
				&& strcmpi (e.TempString, "transparent") != 0) {
				cell.CellBackColor = ExtractColor (e.TempString);
				if (IsSameColor (cell.CellBackColor, tc.CLR_WHITE))
					cell.CellBackColor = tc.CLR_WHITE_FORCE;
			}

			// cell images
			if (ExtractHtmlAttrib (html.CtrlArgs, "background", out e.TempString)) {
                STRING TheString = e.TempString;
                // The background attribute is treated as a picture, and the id from InsertHtmlPict
                // is kept in PictId; without the attribute, PictId is 0.
                cell.PictId = InsertHtmlPict (TheString, 0);
			} else
				cell.PictId = 0;

			// horizontal align
			{
				// horizontal align
				if (True (hg [level].StyPropUsed & 65536)) {
					// With a style sheet alignment (bit 65536), the alignment bits of the group's
					// ParaFlags are copied into CellAlign.
					hc.ResetUintFlag (ref cell.CellAlign, 3075);
					cell.CellAlign = hg [level].ParaFlags & 3075;
				} else if (ExtractHtmlAttrib (html.CtrlArgs, "align", out e.TempString) || ExtractHtmlAttrib (html.CtrlArgs, "text-align", out e.TempString)) {
					hc.ResetUintFlag (ref cell.CellAlign, 3075);

					if (OurCmp (e.TempString, "center"))
						cell.CellAlign |= 1;
					if (OurCmp (e.TempString, "middle"))
						cell.CellAlign |= 1;
					if (OurCmp (e.TempString, "right"))
						cell.CellAlign |= 2;
					if (OurCmp (e.TempString, "justify"))
						cell.CellAlign |= 2048;
					if (OurCmp (e.TempString, "left"))
						cell.CellAlign |= 1024;
				}

				// vertical align
				if (ExtractHtmlAttrib (html.CtrlArgs, "valign", out e.TempString)) {
					// valign center or middle gives 4096, bottom gives 8192, and any other value
					// gives 0.
					if (OurCmp (e.TempString, "center"))
						cell.CellVertAlign = 4096;
					else if (OurCmp (e.TempString, "middle"))
						cell.CellVertAlign = 4096;
					else if (OurCmp (e.TempString, "bottom"))
						cell.CellVertAlign = 8192;
					else
						cell.CellVertAlign = 0;
				} else {
					// Without valign, the value ends as 4096 whatever the row span.
					if (t.RowSpan > 1)
						cell.CellVertAlign = 4096;
					else
						cell.CellVertAlign = 0;
					cell.CellVertAlign = 4096;	// default for cells
				}
			}

			// box borders
			if (True (hg [level].StyProp2Used & 85)) {
				// If the style sheet sets any side width (mask 85), 3D borders are turned off and
				// all widths start at 0, so only the named sides get a border. The colour bits are
				// 2, 8, 32 and 128 for top, bottom, left and right.
				cell.Border3D = false;
				cell.CellRightWidth = cell.CellLeftWidth =
					cell.CellBotWidth = cell.CellTopWidth = 0;
			}

			if (True (hg [level].StyProp2Used & 1))
				cell.CellTopWidth = hg [level].sty.BrdrTopWidth;

			if (True (hg [level].StyProp2Used & 4))
				cell.CellBotWidth = hg [level].sty.BrdrBotWidth;

			if (True (hg [level].StyProp2Used & 16))
				cell.CellLeftWidth = hg [level].sty.BrdrLeftWidth;

			if (True (hg [level].StyProp2Used & 64))
				cell.CellRightWidth = hg [level].sty.BrdrRightWidth;

			if (True (hg [level].StyProp2Used & 2))
				cell.CellTopColor = hg [level].sty.BrdrTopColor;

			if (True (hg [level].StyProp2Used & 8))
				cell.CellBotColor = hg [level].sty.BrdrBotColor;

			if (True (hg [level].StyProp2Used & 32))
				cell.CellLeftColor = hg [level].sty.BrdrLeftColor;

			if (True (hg [level].StyProp2Used & 128))
				cell.CellRightColor = hg [level].sty.BrdrRightColor;

			// inline style ----------------------------------------------------------
			if (ExtractHtmlAttrib (html.CtrlArgs, "style", out sarg)) {
				// get padding if defined in STYle
				pad = 0;
				// Inline padding goes through the same CellMargin steps as the style sheet padding
				// above, so it replaces that padding's effect.
				if (ExtractSpanStyleAttrib (sarg, "padding-left", out s))
					pad += SizeToTwips (s, true, true, ref is_percent);
				if (ExtractSpanStyleAttrib (sarg, "padding-right", out s))
					pad += SizeToTwips (s, true, true, ref is_percent);
				if (pad > 0) {
					pad /= 2;
					// restore default spacing if used
					cell.CellMargin = cell.CellMargin - ScrToTwipsX (cell.cellpadding);
					// use visible margins
					cell.cellpadding = TwipsToScrX (pad);
					// update cell margins
					cell.CellMargin = cell.CellMargin + pad;
				}
				if (ExtractSpanStyleAttrib (sarg, "padding-top", out s))
					cell.CellPaddingTop = TwipsToScrY (SizeToTwips (s, true, true, ref is_percent));
				if (ExtractSpanStyleAttrib (sarg, "padding-bottom", out s))
					cell.CellPaddingBot = TwipsToScrY (SizeToTwips (s, true, true, ref is_percent));

				// An inline width adds only the cell spacing per spanned column, not the padding.
				if (ExtractSpanStyleAttrib (sarg, "width", out s)) {
					cell.CellWidth = SizeToTwips (s, true, true, ref is_percent);
					// first size param must include the intercolumn space
					if (cell.CellWidth > 0)
						cell.CellWidth = cell.CellWidth + ScrToTwipsX (2 * cell.cellspacing) * t.ColSpan;
				}

				if (ExtractSpanStyleAttrib (sarg, "height", out s)) {
					int h = SizeToTwips (s, true, true, ref is_percent);
					if (t.RowSpan == 1 && h > t.RowHeight) t.RowHeight = h;
					if (t.RowSpan > 1 && h > 0) t.cell.SpanHeight = h;
				}

				// area box ------------------------------------
				if (ExtractSpanStyleAttrib (sarg, "border", out STRING Border)) {
					int BorderWidth;
					System.Drawing.Color BorderColor;
                    bool IsWidth, IsColor;

                    GetStyBorder (html, Border, out IsWidth, out BorderWidth,
						out IsColor, out BorderColor);
					if (IsWidth) {
						cell.CellRightWidth = cell.CellLeftWidth =
							cell.CellBotWidth = cell.CellTopWidth = BorderWidth;
						cell.Border3D = false;
					}
					if (IsColor) {
						cell.CellRightColor = cell.CellLeftColor =
							cell.CellBotColor = cell.CellTopColor = BorderColor;
					}
				}
				// border-top
				if (ExtractSpanStyleAttrib (sarg, "border-top", out STRING BorderTop)) {
					int Width;
					System.Drawing.Color Color;
                    bool IsWidth, IsColor;

                    s = BorderTop;
					GetStyBorder (html, s, out IsWidth, out Width,
						out IsColor, out Color);
					if (IsWidth)
						cell.CellTopWidth = Width;
					if (IsColor)
						cell.CellTopColor = Color;
					// Any per-side key turns 3D borders off, even when GetStyBorder finds neither
					// a width nor a colour in it.
					cell.Border3D = false;
				}

				// border-bot
				if (ExtractSpanStyleAttrib (sarg, "border-bottom", out STRING BorderBottom)) {
					int Width;
					System.Drawing.Color Color;
                    bool IsWidth, IsColor;

                    s = BorderBottom;
					GetStyBorder (html, s, out IsWidth, out Width,
						out IsColor, out Color);
					if (IsWidth)
						cell.CellBotWidth = Width;
					if (IsColor)
						cell.CellBotColor = Color;
					cell.Border3D = false;
				}

				// border-left
				if (ExtractSpanStyleAttrib (sarg, "border-left", out STRING BorderLeft)) {
					int Width;
					System.Drawing.Color Color;
                    bool IsWidth, IsColor;

                    s = BorderLeft;
					GetStyBorder (html, s, out IsWidth, out Width,
						out IsColor, out Color);
					if (IsWidth)
						cell.CellLeftWidth = Width;
					if (IsColor)
						cell.CellLeftColor = Color;
					cell.Border3D = false;
				}

				// border-right
				if (ExtractSpanStyleAttrib (sarg, "border-right", out STRING BorderRight)) {
					int Width;
					System.Drawing.Color Color;
					bool IsWidth, IsColor;

					s = BorderRight;
					GetStyBorder (html, s, out IsWidth, out Width,
                        out IsColor, out Color);
					if (IsWidth)
						cell.CellRightWidth = Width;
					if (IsColor)
						cell.CellRightColor = Color;
					cell.Border3D = false;
				}

				// The mso-*-alt keys set widths only, read through ExtractBorderWidth, and come
				// after the border keys, so their widths win.
				if (ExtractSpanStyleAttrib (sarg, "mso-border-alt", out STRING sh)) {
					cell.CellRightWidth = cell.CellLeftWidth =
						cell.CellBotWidth = cell.CellTopWidth =
						ExtractBorderWidth (html, sh);
					cell.Border3D = false;
				}

				if (ExtractSpanStyleAttrib (sarg, "mso-border-top-alt", out sh)) {
					cell.CellTopWidth = ExtractBorderWidth (html, sh);
					cell.Border3D = false;
				}

				if (ExtractSpanStyleAttrib (sarg, "mso-border-bottom-alt", out sh)) {
					cell.CellBotWidth = ExtractBorderWidth (html, sh);
					cell.Border3D = false;
				}

				if (ExtractSpanStyleAttrib (sarg, "mso-border-left-alt", out sh)) {
					cell.CellLeftWidth = ExtractBorderWidth (html, sh);
					cell.Border3D = false;
				}

				if (ExtractSpanStyleAttrib (sarg, "mso-border-right-alt", out sh)) {
					cell.CellRightWidth = ExtractBorderWidth (html, sh);
					cell.Border3D = false;
				}

				// cell background
				if (ExtractSpanStyleAttrib (sarg, "background-color", out STRING val)
					&& strcmpi (val, "transparent") != 0)
					cell.CellBackColor = ExtractColor (val);

				// background is checked after background-color, so it wins when both hold a
				// colour; a value containing url is skipped here.
				if (ExtractSpanStyleAttrib (sarg, "background", out val)
					&& strcmpi (val, "transparent") != 0
					&& val.IndexOf ("url") < 0)
					cell.CellBackColor = ExtractColor (val);

				if (cell.CellWidth == 0 && ExtractSpanStyleAttrib (sarg, "width", out s)) {
					cell.CellWidth = SizeToTwips (s, true, true, ref is_percent);
					if (cell.CellWidth > 0)
						cell.CellWidth = cell.CellWidth +
							ScrToTwipsX (2 * (cell.cellspacing + cell.cellpadding));
				}

				// text align
				if (ExtractSpanStyleAttrib (sarg, "text-align", out e.TempString)) {
					// text-align here overrides the align attribute and the style sheet alignment
					// set above.
					hc.ResetUintFlag (ref cell.CellAlign, 3075);
					if (OurCmp (e.TempString, "center"))
						cell.CellAlign |= 1;
					else if (OurCmp (e.TempString, "middle"))
						cell.CellAlign |= 1;
					else if (OurCmp (e.TempString, "right"))
						cell.CellAlign |= 2;
					else if (OurCmp (e.TempString, "justify"))
						cell.CellAlign |= 2048;
					else if (OurCmp (e.TempString, "left"))
						cell.CellAlign |= 1024;
				}

				// font overrides
				ReadFontStyles (html);
			}

			return true;
		}

		internal bool SetOpenList (hc.ClsHtml html, int ListType, bool IsDt)
		{
			int level;
			hc.ClsHtmlGroup[] hg = html.group;

			// ListType 2 gets a hanging indent: FirstIndent -260 together with LeftIndent raised
			// by 260 starts the first line at the initial indent. With LeftIndent 720, InitIndent
			// becomes 720, LeftIndent 980, and the first line starts at 720.
			level = html.GroupLevel;
			// indicate type of list in group to render it properly
			if (ListType == 2)
				hg [level].FirstIndent = -260;
			else
				hg [level].FirstIndent = 0;

			// increment open list count
			if (!hg [level].InOpenList)
				hg [level].InitIndent = hg [level].LeftIndent;
			else
				hg [level].LeftIndent = hg [level].InitIndent;

			// && binds tighter than ||, so this reads as type 2, or type 5 when not a dt entry.
			// Because a group already in an open list first has LeftIndent reset to InitIndent,
			// repeated calls do not keep adding 260.
			if (ListType == 2 || ListType == 5 && !IsDt)
				hg [level].LeftIndent += 260;

			// set type of paragraph list
			SetFlagListType (ref hg [level].AuxFlags, ListType);

			// set level of paragraph list
			SetFlagListLevel (ref hg [level].AuxFlags, 1);

			// save order of the list
			hg [level].AuxFlags |= 8192;

			// set flag for open list
			hg [level].InOpenList = true;

			return true;
		}

		internal hc.ClsHtmlTable GetTablePtr (hc.ClsHtml html)
		{
			// Slot 0 serves both text outside any table and a table at TableLevel 0.
			int level = 0;

			// Outside a table, slot 0 is used. Nesting at 18 and deeper shares the last slot, 18.
			if (html.InTable) {
				level = html.TableLevel;
				if (level >= 18)
					level = 18;
			}

			return html.table [level];
		}
	}
}
