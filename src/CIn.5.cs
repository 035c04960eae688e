/*
 * Turns parsed HTML state into calls on the text engine: table cells, paragraph and cell markers,
 * buffered text, character styles and frames. Text collects in html.OutBuf. SendMarker appends a
 * marker character and calls SendHtmlText, which flushes the buffer into a textarea field, a
 * select item or ImportHtmlData, and creates a table cell through SetCellId the first time text
 * arrives in a table. For frames, BuildFrameSet and AddFrame grow a tree of ClsFrame rooted at
 * e.frame, and CalcFrameSizes assigns each node its position and size. CreateFrames and
 * ResizeFrames then read those x, y, width and height values, so CalcFrameSizes has to run before
 * them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using CalvoTia.TE;

namespace CalvoTia.HT
{
    internal partial class CIn : COp
    {
        /// <summary>
        /// Flag bit passed to both HtsSetFlags and TerSetFlags3 when a frame's scrolling attribute
        /// is "no" or "0".
        /// </summary>
        private const int FrameNoScrollBar = 128;
        /// <summary>
        /// Set on a frame's Tern just before HtsRead loads the frame's file and cleared right
        /// after, so the flag covers only the load.
        /// </summary>
        private const int FrameNoRecalc = 512;

        /// <summary>
        /// Creates the engine cell for the current table level and then applies its attributes.
        /// SendHtmlText calls it when text arrives in a table whose CellId is still 0. On this path
        /// it always returns true.
        /// </summary>
        internal bool SetCellId(hc.ClsHtml html)
        {
            int flags;
            hc.ClsHtmlGroup pGroup;
            int CellJus;
            int ParentCellId;

            // Get table, row, and cell settings
            hc.ClsHtmlTable pTable = GetTablePtr(html);

            // Create the cell identifier
            pGroup = html.group[html.GroupLevel];
            // A th cell gets bold text and centred justification; any other cell uses automatic
            // justification.
            if (OurCmp(html.CurWord, "th")) flags = tc.TCF_CELL_BOLD_NO_ALIGN | tc.TCF_CELL_JUS_CENTER;
            else flags = tc.TCF_CELL_JUS_AUTO;

            // Non-standard flags

            if (pTable.cell.Border3D)
                flags |= tc.TCF_CELL_ETCHED;

            // The vertical alignment bits are ORed straight into the cell flags, so CellVertAlign
            // must hold values from the same flag space as tc.TCF_*.
            flags |= pTable.cell.CellVertAlign;

            // Justification falls back in order. The table's own alignment comes first, then
            // PARA_CENTER if the pending paragraph flags have it, then PARA_CENTER if the group is
            // inside a center tag, and otherwise 0.
            CellJus = pTable.TableAlign;
            if (CellJus == 0) CellJus = (True(html.SetParaFlags & tc.PARA_CENTER)) ? tc.PARA_CENTER : 0;
            if (CellJus == 0) CellJus = pGroup.InCenterTag ? tc.PARA_CENTER : 0;

            // The new id is chained to the previous CellId in the same table, and NewRow tells the
            // engine whether this cell starts a new row.
            pTable.CellId = tern.TerCreateCellId(pTable.NewRow,		// New row
                pTable.CellId,					// Previous cell id
                CellJus,						// Cell justification
                pTable.RowIndent,				// Cell row indent
                pTable.RowHeight,				// Row height
                pTable.cell.CellWidth,			// Cell width
                0,								// Group
                pTable.cell.CellLeftWidth,		// Left margin border
                pTable.cell.CellRightWidth,		// Right margin border
                pTable.cell.CellTopWidth,		// Top margin border
                pTable.cell.CellBotWidth,		// Bottom margin border
                pTable.RowSpan,					// Cell vertical row span
                pTable.ColSpan,					// Cell horizontal column span
                flags);							// Cell flags

            // Cleared so that the later cells of the same row are appended to it rather than each
            // starting a new row.
            pTable.NewRow = false;

            // Set cell background color if any
            ParentCellId = 0;
            // For a nested table, the parent is the cell currently open in the enclosing table
            // level. At the top level it stays 0.
            if (html.TableLevel > 0) ParentCellId = html.table[html.TableLevel - 1].CellId;


            // CellMargin is the default padding on all four sides and is passed as the padding to
            // TerSetCellInfo2 below.
            int lpad = pTable.cell.CellMargin;


            // Horizontal padding is widened to match any side border wider than the default
            // padding.
            if (!True(flags & tc.TCF_LPAD_ALL)) {

                // Each side starts at the default padding and is raised only when its border is
                // wider. For example, with lpad 60, a left border of 90 and a right border of 40,
                // the result is left 90 and right 60, so the call is made.
                int LeftMargin = lpad, RightMargin = lpad;

                if (pTable.cell.CellLeftWidth > lpad) LeftMargin = pTable.cell.CellLeftWidth;
                if (pTable.cell.CellRightWidth > lpad) RightMargin = pTable.cell.CellRightWidth;

                // When neither border is wider than the default, the engine is not called and
                // keeps lpad on both sides.
                if(LeftMargin!=lpad || RightMargin!=lpad)
                    tern.TerSetHtmlCellPaddingH(pTable.CellId, LeftMargin, RightMargin);
            }


            // Background, default padding and parent cell are set first. The steps that follow add
            // width, border colours, spacing, vertical padding, row flags and pictures. Per-side
            // border colours are used when any side differs from black; otherwise the table border
            // colour is used unless it is CLR_AUTO.
            tern.TerSetCellInfo2(pTable.CellId, pTable.cell.CellBackColor, lpad, ParentCellId);

            // Set cell width if specified
            if (True(pTable.TableWidth))
            {
                // The table width is attached only to the first cell created after it was set.
                tern.TerSetHtmlTblWidth(pTable.CellId, pTable.TableWidth);
                // Resetting to 0 keeps later cells of the same table from setting the width again.
                pTable.TableWidth = 0;
            }

            // Set cell border colors if any
            if (!IsSameColor(pTable.cell.CellTopColor, hc.CLR_BLACK) ||
                    !IsSameColor(pTable.cell.CellBotColor, hc.CLR_BLACK) ||
                    !IsSameColor(pTable.cell.CellLeftColor, hc.CLR_BLACK) ||
                    !IsSameColor(pTable.cell.CellRightColor, hc.CLR_BLACK))
                tern.TerSetCellBorderColor(pTable.CellId,
                    pTable.cell.CellTopColor, pTable.cell.CellBotColor,
                    pTable.cell.CellLeftColor, pTable.cell.CellRightColor);
            else if (pTable.TableBorderColor != CalvoTia.TE.tc.CLR_AUTO)
                tern.TerSetCellBorderColor(pTable.CellId,
                    pTable.TableBorderColor, pTable.TableBorderColor,
                    pTable.TableBorderColor, pTable.TableBorderColor);

            // Spacing and vertical padding are held in screen units and converted to twips with
            // ScrToTwipsX. A zero value makes no call.
            if (pTable.cell.cellspacing > 0) tern.TerSetHtmlTblCellSpacing(pTable.CellId, ScrToTwipsX(pTable.cell.cellspacing));
            if (pTable.cell.CellPaddingTop > 0 || pTable.cell.CellPaddingBot > 0) tern.TerSetHtmlCellPadding(pTable.CellId, ScrToTwipsX(pTable.cell.CellPaddingTop), ScrToTwipsX(pTable.cell.CellPaddingBot));
            // Only the first boolean is true here, so each row created while
            // HFLAG2_KEEP_ROW_TOGETHER is set is marked to keep together.
            if (True(e.HtsFlags2 & hc.HFLAG2_KEEP_ROW_TOGETHER)) tern.TerSetRowKeep(pTable.CellId, true, false);
            // An RTL table marks each of its rows with SRF_RTL_TABLE as the cells are created.
            if (pTable.rtl) tern.TerSetRowFlags(pTable.CellId, tc.SRF_RTL_TABLE, 0, false);

            // Set image content for cell if any
            if (pTable.cell.PictId > 0) tern.TerSetCellParam(-pTable.CellId, tc.TXP_HTML_CELL_PICT_ID, pTable.cell.PictId, false);
            // The table picture id is attached to every cell of the table, not only the first,
            // because TblPictId is not reset here.
            if (pTable.TblPictId > 0) tern.TerSetCellParam(-pTable.CellId, tc.TXP_HTML_CELL_TBLPICT_ID, pTable.TblPictId, false);

            // An explicit span height applies only to a cell that spans more than one row.
            if (pTable.RowSpan > 1 && pTable.cell.SpanHeight > 0) tern.TerSetHtmlCellHeight(pTable.CellId, pTable.cell.SpanHeight);

            // No branch in this method reports failure.
            return true;
        }

        /// <summary>
        /// Writes a single marker character, such as the paragraph character, through SendHtmlText.
        /// Before sending, it settles the group's paragraph spacing. For bullet and numbered lists
        /// it sends the marker in the bullet font, then restores the text font. It returns the
        /// result of the marker's SendHtmlText call.
        /// </summary>
        internal bool SendMarker(hc.ClsHtml html, char MarkerChar, bool UseParaSpacing)
        {
            hc.ClsHtmlGroup pGroup;
            int GroupLevel, ListType;
            int PointSize = 0;
            int AuxFlags = 0;
            string FontFace = null;
            int SpaceBefore, SpaceAfter;
            int ListGroupIndex = 0;
            Color TextColor = tc.CLR_BLACK;
            bool rc;

            hc.ClsHtmlTable table = GetTablePtr(html);

            GroupLevel = html.GroupLevel;
            pGroup = html.group[GroupLevel];

            // The original spacing is saved so that spacing set by a style can override the
            // computed values further down.
            SpaceBefore = pGroup.SpaceBefore;
            SpaceAfter = pGroup.SpaceAfter;

            ListType = GetFlagListType(pGroup.AuxFlags);
            // In a top-level definition list, when the list group's counter is 2 and ListMargin is
            // set, SpaceBefore becomes the base font size times 20. For example, a 10 pt base font
            // gives 200 twips.
            if (ListType == hc.PARA_LIST_DL && pGroup.ListLevel == 1)
            {
                ListGroupIndex = pGroup.ListGroupIndex;
                if (html.group[ListGroupIndex].ListCounter == 2 && pGroup.ListMargin)
                    pGroup.SpaceBefore = e.HtsFont[0].PointSize * 20;
            }

            else if (UseParaSpacing && MarkerChar == e.ParaChar && !html.DivEnding) {
                // Headers split the default spacing unevenly. With ParaSpaceBefore and
                // ParaSpaceAfter both 200, a header gets SpaceBefore 300 and SpaceAfter 100.
                int wSpaceHdr = GetFlagHdr(pGroup.AuxFlags);
                switch (GetFlagMisc(pGroup.AuxFlags)) {
                    // Groups flagged MISC_NO_P or MISC_MENU keep their spacing unchanged.
                    case MISC_NO_P: case MISC_MENU: break;
                    default:
                        // A paragraph that follows a line break gets no spacing before or after.
                        if (html.LineBreak) pGroup.SpaceBefore = pGroup.SpaceAfter = 0;
                        else {
                            // The spacing flags are set so the engine applies the SpaceBefore and
                            // SpaceAfter values filled in below.
                            pGroup.ParaFlags |= tc.TCF_SPACE_BEFORE | tc.TCF_SPACE_AFTER;
                            pGroup.SpaceAfter = e.ParaSpaceAfter;
                            pGroup.SpaceBefore = e.ParaSpaceBefore;

                            if (wSpaceHdr > 0) {
                                pGroup.SpaceBefore += e.ParaSpaceBefore / 2;
                                pGroup.SpaceAfter -= e.ParaSpaceAfter / 2;
                            }

                        }

                        break;
                }
            }
            else if (table.InCell) {
                // This branch runs only when the paragraph-spacing branch did not. A marker inside
                // a table cell then has its spacing and spacing flags cleared.
                hc.ResetUintFlag(ref pGroup.ParaFlags, tc.TCF_SPACE_BEFORE | tc.TCF_SPACE_AFTER);
                pGroup.SpaceBefore = pGroup.SpaceAfter = 0;
            }

            // Spacing set through a style wins over every computed value above. Its flag is
            // removed, so the style's value is kept without the default spacing flag.
            if (True(pGroup.StyPropUsed & hc.SPROP_SPACE_BEF) ||
                True(pGroup.GrpStyPropUsed & hc.SPROP_SPACE_BEF)) {
                pGroup.SpaceBefore = SpaceBefore;
                hc.ResetUintFlag(ref pGroup.ParaFlags, tc.TCF_SPACE_BEFORE);
                }

            if (True(pGroup.StyPropUsed & hc.SPROP_SPACE_AFT) ||
                True(pGroup.GrpStyPropUsed & hc.SPROP_SPACE_AFT)) {
                pGroup.SpaceAfter = SpaceAfter;
                hc.ResetUintFlag(ref pGroup.ParaFlags, tc.TCF_SPACE_AFTER);
                }

            // DivEnding suppresses paragraph spacing for one marker only.
            html.DivEnding = false;
            // Marker character 19 also closes the cell state of the current table.
            if (MarkerChar == (char) 19) GetTablePtr(html).InCell = false;

            // For UL and OL lists, the group's colour, size, style and font are saved and replaced
            // with the bullet settings for the marker alone. The font face is swapped only when a
            // bullet font name is given.
            if (ListType == hc.PARA_LIST_UL || ListType == hc.PARA_LIST_OL) {
                TextColor = pGroup.TextColor;
                PointSize = pGroup.PointSize;
                AuxFlags = pGroup.style;
                FontFace = pGroup.FontFace;
                pGroup.TextColor = pGroup.BulletColor;
                pGroup.PointSize = html.BltSize;
                pGroup.style = html.BltStyle;
                if (html.BltFontFace != null && html.BltFontFace.Length > 0) pGroup.FontFace = html.BltFontFace;
                }

            // White space between tags does not end a paragraph or cell: a trailing space is
            // dropped, and the paragraph keeps the group's format.
            if ((MarkerChar == e.ParaChar || MarkerChar == (char) 19) && !pGroup.InPreFormat) {
                // Before a paragraph or cell marker outside preformatted text, a single trailing
                // space is dropped. If the buffer is empty, DelLastBreak works on text already
                // sent, and LastBreakDeleted is put back to its value from before that call.
                bool BreakDeleted = html.LastBreakDeleted;
                if (html.OutBufLen == 0) { DelLastBreak(html, ' '); html.LastBreakDeleted = BreakDeleted; }
                else if (html.OutBuf[html.OutBufLen - 1] == ' ') html.OutBuf = html.OutBuf.Substring(0, --html.OutBufLen);
                }
            // OutBuf and OutBufLen are kept in step by hand, so every append or trim must update
            // both.
            html.OutBuf += MarkerChar;
            html.OutBufLen++;
            rc = SendHtmlText(html);

            // The text attributes saved above are restored, so bullet formatting never leaks into
            // the item's text.
            if (ListType == hc.PARA_LIST_UL || ListType == hc.PARA_LIST_OL) {
                pGroup.TextColor = TextColor;
                pGroup.PointSize = PointSize;
                pGroup.style = AuxFlags;
                pGroup.FontFace = FontFace;
                }
            // The bullet colour, size and font are reset to defaults after every marker, so a
            // bullet setting applies to one marker only.
            html.BltColor = tc.CLR_BLACK;
            html.BltSize = e.HtsFont[0].PointSize;
            html.BltFontFace = "";

            // Cleared after each marker, so a deletion recorded earlier does not carry over to the
            // next paragraph.
            html.LastBreakDeleted = false;

            // A style page break before the paragraph is sent as its own chunk right after the
            // marker. The flag is then cleared so it fires once.
            if (True(pGroup.StyPropUsed & hc.SPROP_PAGE_BREAK_BEF)) {
                html.OutBuf += hc.FF;
                html.OutBufLen++;
                SendHtmlText(html);
                hc.ResetUintFlag(ref pGroup.StyPropUsed, hc.SPROP_PAGE_BREAK_BEF);
                }

            return rc;
        }

        /// <summary>
        /// Flushes html.OutBuf to the field or document it belongs to, then clears the buffer. It
        /// returns true when there is nothing to send. Otherwise it returns the result of
        /// ImportHtmlData or of SetCellId.
        /// </summary>
        internal bool SendHtmlText(hc.ClsHtml html)
        {
            bool rc = true;
            int GroupLevel;
            hc.ClsHtmlGroup[] pGroup;
            hc.ClsField pField = new hc.ClsField();
            bool InputField = false, SelectField = false;

            GroupLevel = html.GroupLevel;
            pGroup = html.group;
            // Text in a group marked IgnoreText is thrown away, so the empty-buffer return below
            // handles it.
            if (pGroup[GroupLevel].IgnoreText) {
                html.OutBufLen = 0;
                html.OutBuf = "";
                }

            if (html.OutBufLen == 0) return true;

            // The first text inside a table without HCF_IN_CELL and with no cell id creates the
            // cell before anything is written. If creation fails, the text is not sent.
            if (html.InTable && !True(html.flags & HCF_IN_CELL) && GetTablePtr(html).CellId == 0)
                if (!(rc = SetCellId(html))) return false;

            // While a form field is current, text goes into the field rather than the document.
            // This applies to a textarea, or to a select that has a current item.
            if (html.CurForm >= 0 && html.CurField >= 0) {
                pField = e.InField[html.CurField];
                if (pField.type == hc.FTYPE_TEXTAREA) InputField = true;
                else if (pField.type == hc.FTYPE_SELECT && pField.iData >= 0) SelectField = true;
                }

            if (html.InBody)
            {
                char lastc;

                // A textarea accumulates its text in pData. MaxLength grows ahead of the data. For
                // example, with 10 characters stored, 5 buffered and a MaxLength of 12, the check
                // 15 >= 12 raises MaxLength to 115.
                if (InputField)
                {
                    string str = pField.pData;

                    int oldmax = str.Length;
                    if (oldmax + html.OutBufLen >= pField.MaxLength)
                        pField.MaxLength = oldmax + html.OutBufLen + 100;

                    str += html.OutBuf;

                    oldmax = str.Length;
                    // A trailing paragraph character in a textarea becomes CR LF, so the field
                    // holds ordinary line breaks.
                    if (oldmax > 0 && str[oldmax - 1] == e.ParaChar) {
                        str = str.Substring(0, oldmax - 1);
                        str += "\r\n";
                        }



                    pField.pData = str;

                    html.ParaEnded = false;
                    }
                else if (SelectField) {
                    // Option text is appended to the select's current item, chosen by iData.
                    hc.ClsSelectItem pItem = pField.pItem[pField.iData];
                    pItem.pText += html.OutBuf;
                    html.ParaEnded = false;
                    }
                else {
                    // The pending paragraph flags are ORed into the group only for the duration of
                    // the import and removed afterwards. Inside a table, PARA_CENTER is left out
                    // of them.
                    int ParaFlags = html.SetParaFlags;
                    if (html.InTable) ParaFlags = hc.ResetUintFlag(ref ParaFlags, tc.PARA_CENTER);

                    if (True(html.SetParaFlags)) pGroup[GroupLevel].ParaFlags |= ParaFlags;
                    rc = ImportHtmlData(hc.HTML_TEXT, pGroup[GroupLevel], pGroup[GroupLevel], html.OutBuf);
                    if (True(html.SetParaFlags)) pGroup[GroupLevel].ParaFlags = hc.ResetUintFlag(ref pGroup[GroupLevel].ParaFlags, ParaFlags);

                    // The last character sent decides the paragraph state. Characters 19, 18, 12
                    // and the paragraph character end a paragraph unless a paragraph send is still
                    // pending. Character 28 leaves ParaEnded unchanged, and any other character
                    // clears it.
                    lastc = html.OutBuf[html.OutBuf.Length - 1];
                    if ((lastc == e.ParaChar ||
                        lastc == (char) 19 ||
                        lastc == (char) 18 ||
                        lastc == (char) 12) &&
                        !True(pGroup[GroupLevel].style & hc.F_SENDPAR_PENDING)) {
                            html.ParaEnded = true;
                            }
                    else if (lastc != 28)
                        html.ParaEnded = false;

                    if (lastc == (char) 15)
                        html.LineBreak = true;
                    else
                        html.LineBreak = false;

                    // True only when the chunk ended on ordinary non-space text.
                    html.NonSpaceTextWritten = !(html.LineBreak || html.ParaEnded || lastc == 12 || lastc == ' ');

                    // ResetParaFlags holds flags to drop once the current paragraph ends. They are
                    // removed from both the pending flags and the group, then the request is
                    // cleared.
                    if (html.ParaEnded && True(html.ResetParaFlags)) {
                        html.SetParaFlags = hc.ResetUintFlag(ref html.SetParaFlags, html.ResetParaFlags);
                        pGroup[GroupLevel].ParaFlags = hc.ResetUintFlag(ref pGroup[GroupLevel].ParaFlags, html.ResetParaFlags);
                        html.ResetParaFlags = 0;
                        }

                    }
                }

            // The buffer is cleared on every path past the empty check, including text routed into
            // form fields.
            html.OutBuf = "";
            html.OutBufLen = 0;

            // When a paragraph ends inside a list, FirstIndent is zeroed from the list group up to
            // the current group. For example, ListGroupIndex 3 and GroupLevel 5 clear groups 3, 4
            // and 5.
            if (html.ParaEnded && pGroup[GroupLevel].ListCounter > 0) {
                int ListGroupIndex = pGroup[GroupLevel].ListGroupIndex;

                for (int i = ListGroupIndex; i <= GroupLevel; i++)
                    pGroup[i].FirstIndent = 0;
                }

            return rc;
        }

        /// <summary>
        /// A start tag (GroupBegin) steps back to the enclosing group, ORs the style bits into it
        /// and counts one ignored level. An end tag clears those bits on the current group and
        /// decrements the count if it is above zero. It always returns true.
        /// </summary>
        internal bool SetCharStyle(hc.ClsHtml html, int style)
        {
            int GroupLevel = html.GroupLevel;
            hc.ClsHtmlGroup[] pGroup = html.group;

            if (html.GroupBegin) {
                if (html.GroupLevel > 0) html.GroupLevel--;
                GroupLevel = html.GroupLevel;
                pGroup[GroupLevel].style |= style;
                pGroup[GroupLevel].IgnoredLevels += 1;
                }
            else {
                pGroup[GroupLevel].style = hc.ResetUintFlag(ref pGroup[GroupLevel].style, style);
                if (pGroup[GroupLevel].IgnoredLevels > 0) pGroup[GroupLevel].IgnoredLevels -= 1;
                }
            return true;
        }


        //////////////////////////////////////////////////////
        //	Frame and Frameset code
        //////////////////////////////////////////////////////
        internal bool BuildFrameSet(hc.ClsHtml html, hc.ClsHtmlGroup pGroup)
        {
            // Adds a frameset node and one child per entry of its rows or cols list.
            string Rows = "", Cols = "", SizeStr;
            int i, ListLen;
            int rLen = 0, cLen = 0;
            string strValue;
            hc.ClsFrame pCurFrameSet, pParentFrameSet, ptf, ptf2;

            // Are we using a predefined frameset?
            if (pGroup.FrameSet != null) {
                // A nested frameset takes the next child slot of its parent. A new frame is added
                // when all slots are used; otherwise it reuses a slot that the parent's own rows
                // or cols list already created, keeping that slot's size and flags.
                pParentFrameSet = pGroup.FrameSet;
                if (pParentFrameSet.TotalFrames + 1 > pParentFrameSet.MaxFrames) {
                    if (pParentFrameSet.MaxFrames == 0) pParentFrameSet.child = new hc.ClsFrame[pParentFrameSet.TotalFrames + 1];
                    else pParentFrameSet.child = ReAlloc(pParentFrameSet.child, pParentFrameSet.TotalFrames + 1);
                    pParentFrameSet.child[pParentFrameSet.TotalFrames] = ptf = new hc.ClsFrame().init();
                    pCurFrameSet = ptf;
                    pParentFrameSet.TotalFrames += 1;
                    pParentFrameSet.MaxFrames = pParentFrameSet.TotalFrames;
                    }
                else {
                    pCurFrameSet = pParentFrameSet.child[pParentFrameSet.TotalFrames];
                    pParentFrameSet.TotalFrames += 1;
                    }
                pCurFrameSet.parent = pParentFrameSet;
                }
            else {
                // Only the first top-level frameset is built. Any later one is recorded in UsfList
                // as USF_MULTIPLE_FRAMESETS and ignored.
                if (e.frame.MaxFrames == 0) pCurFrameSet = e.frame;
                else {
                    e.UsfList |= hc.USF_MULTIPLE_FRAMESETS;
                    return true;
                    }
                }

            pGroup.FrameSet = pCurFrameSet;
            pCurFrameSet.IsFrameSet = true;

            // The number of entries is the number of commas plus one. For example, "100,*,50%" has
            // 3 entries.
            if (ExtractHtmlAttrib(html.CtrlArgs, "rows", out Rows)) {
                for (i = 0; i < Rows.Length; i++)
                    if (Rows[i] == ',') rLen += 1;
                rLen += 1;
                }
            if (ExtractHtmlAttrib(html.CtrlArgs, "cols", out Cols)) {
                for (i = 0; i < Cols.Length; i++)
                    if (Cols[i] == ',') cLen += 1;
                cLen += 1;
                }

            // The list with more entries sets the split direction, and a tie goes to cols. For
            // example, rows="25%,75%" with no cols gives a row-split set of two frames.
            if (rLen > cLen) {
                SizeStr = Rows;
                pCurFrameSet.flags |= hc.HFFLAG_ROW;
                }
            else {
                SizeStr = Cols;
                pCurFrameSet.flags |= hc.HFFLAG_COL;
                }
            strValue = "";
            // The loop runs one past the end so that the last entry, which has no trailing comma,
            // is also flushed.
            for (i = 0; i <= SizeStr.Length; i++) {
                if (i == SizeStr.Length || SizeStr[i] == ',') {
                    strValue = strValue.Trim();
                    // Each entry adds one child and grows the array by one.
                    pCurFrameSet.MaxFrames += 1;
                    if (pCurFrameSet.MaxFrames == 1) pCurFrameSet.child = new hc.ClsFrame[pCurFrameSet.MaxFrames];
                    else pCurFrameSet.child = ReAlloc(pCurFrameSet.child, pCurFrameSet.MaxFrames);
                    pCurFrameSet.child[pCurFrameSet.MaxFrames - 1] = ptf2 = new hc.ClsFrame().init();
                    ptf = ptf2;
                    ptf.parent = pCurFrameSet;
                    // Children start with the parent's size; CalcFrameSizes later replaces one
                    // dimension.
                    ptf.width = pCurFrameSet.width;
                    ptf.height = pCurFrameSet.height;
                    ListLen = strValue.Length;
                    // A trailing '%' marks a percentage and a trailing '*' marks a relative share.
                    // The suffix is removed before ToInt, so "25%" is stored as 25 with HFFLAG_PCT
                    // set.
                    if (ListLen > 0 && strValue[ListLen - 1] == '%') {
                        ptf.flags |= hc.HFFLAG_PCT;
                        strValue = strValue.Substring(0, ListLen - 1);
                        }
                    else if (ListLen > 0 && strValue[ListLen - 1] == '*') {
                        ptf.flags |= hc.HFFLAG_REL;
                        strValue = strValue.Substring(0, ListLen - 1);
                        }

                    ptf.size = ToInt(strValue);
                    strValue = "";
                    }
                else strValue += SizeStr[i];
                }

            // Frame borders are a default, they can be turned off
            pCurFrameSet.flags |= hc.HFFLAG_BORDER;
            // frameborder is checked first; border is read only when frameborder is absent.
            if (ExtractHtmlAttrib(html.CtrlArgs, "frameborder", out strValue)) {
                if (OurCmp(strValue, "no") || OurCmp(strValue, "0")) hc.ResetUintFlag(ref pCurFrameSet.flags, hc.HFFLAG_BORDER);
                }
            else if (ExtractHtmlAttrib(html.CtrlArgs, "border", out strValue)) {
                if (OurCmp(strValue, "no") || OurCmp(strValue, "0")) hc.ResetUintFlag(ref pCurFrameSet.flags, hc.HFFLAG_BORDER);
                }

            return true;
        }

        internal bool AddFrame(hc.ClsHtml html, hc.ClsHtmlGroup pGroup)
        {
            // Fills the next child slot of the current frameset, defaulting to the root e.frame,
            // with a frame's name, source, target and flags.
            string strValue = "";
            hc.ClsFrame pCurFrame;

            if (pGroup.FrameSet == null) pGroup.FrameSet = e.frame;

            hc.ClsFrame pCurFrameSet = pGroup.FrameSet;

            // The array is grown by one only when every slot is in use.
            if (pCurFrameSet.TotalFrames + 1 > pCurFrameSet.MaxFrames)
                if (pCurFrameSet.MaxFrames == 0) pCurFrameSet.child = new hc.ClsFrame[pCurFrameSet.TotalFrames + 1];
                else pCurFrameSet.child = ReAlloc(pCurFrameSet.child, pCurFrameSet.TotalFrames + 1);

            // Takes the next slot, which may be a frame already created by BuildFrameSet from its
            // size list.
            pCurFrame = pCurFrameSet.child[pCurFrameSet.TotalFrames];
            pCurFrameSet.TotalFrames += 1;

            // When the slot lies past the previously allocated count, a new frame is created for
            // it and linked to its parent.
            if (pCurFrameSet.TotalFrames > pCurFrameSet.MaxFrames) {
                pCurFrameSet.MaxFrames = pCurFrameSet.TotalFrames;
                pCurFrame = pCurFrameSet.child[pCurFrameSet.TotalFrames - 1] = new hc.ClsFrame().init();
                pCurFrame.parent = pCurFrameSet;
                }

            // Get NAME=name
            if (!ExtractHtmlAttrib(html.CtrlArgs, "name", out strValue)) strValue = "";
            pCurFrame.name = strValue;
            // Spaces and hyphens in the name become underscores.
            NormalizeName(ref pCurFrame.name);

            // Get SRC=src
            if (!ExtractHtmlAttrib(html.CtrlArgs, "src", out strValue)) strValue = "";
            pCurFrame.src = strValue;

            // Get TARGET=target
            if (!ExtractHtmlAttrib(html.CtrlArgs, "target", out strValue)) strValue = "";
            pCurFrame.target = strValue;

            // HFFLAG_NORESIZE is set when "noresize" is present, and HFFLAG_NOSCROLL is set when
            // scrolling is "no" or "0". Other code reads these names with that meaning.
            if (ExtractHtmlAttrib(html.CtrlArgs, "noresize", out strValue))
                pCurFrame.flags |= hc.HFFLAG_NORESIZE;

            if (ExtractHtmlAttrib(html.CtrlArgs, "scrolling", out strValue)) {
                if (OurCmp(strValue, "no") || OurCmp(strValue, "0"))
                    pCurFrame.flags |= hc.HFFLAG_NOSCROLL;
                }

            return true;
        }
        /// <summary>
        /// Lays out the children of a frameset along its split direction and then recurses into
        /// nested sets. Fixed sizes are assigned first, then percentages of what remains, then
        /// relative shares of the rest. For example, a row set 600 high without borders and rows
        /// "100,50%,2*,1*" gives heights of 100, 250, 166 and 83, leaving 1 unassigned.
        /// </summary>
        internal bool CalcFrameSizes(hc.ClsFrame FrameSet)
        {
            int x, y;
            int FixedTotalSize = 0;
            int PctTotalSize = 0;
            int RelTotalSize = 0;
            int cyTotal, dwSiz, dim, b, i;
            hc.ClsFrame pf;
            bool Vertical;
            int BorderWidth = 0;

            // An empty node or a plain frame has nothing to lay out.
            if (FrameSet.TotalFrames == 0 || !FrameSet.IsFrameSet) return true;

            if (True(FrameSet.flags & hc.HFFLAG_BORDER)) BorderWidth = hc.DEF_BORDER_WIDTH;

            for (i = 0; i < FrameSet.TotalFrames; i++) {
                pf = FrameSet.child[i];
                if (True(pf.flags & hc.HFFLAG_REL)) {
                    // A relative share of 0 counts as 1, so a bare share still gets space.
                    if (pf.size == 0) pf.size = 1;
                    RelTotalSize += pf.size;
                    }
                else if (True(pf.flags & hc.HFFLAG_PCT)) PctTotalSize += pf.size;
                else FixedTotalSize += pf.size;
                pf.width = FrameSet.width;
                pf.height = FrameSet.height;
                }

            // When there are no relative frames and the percentages do not add up to 100, they are
            // scaled to 100. For example, 30% and 30% become 50% each.
            if (RelTotalSize == 0 && PctTotalSize != 100 && PctTotalSize != 0) {
                for (i = 0; i < FrameSet.TotalFrames; i++) {
                    pf = FrameSet.child[i];
                    if (True(pf.flags & hc.HFFLAG_PCT)) pf.size = MulDiv(pf.size, 100, PctTotalSize);
                    }
                }

            // A set split by rows carries HFFLAG_ROW and stacks its children top to bottom, so
            // heights are divided. A set split by columns divides widths instead.
            Vertical = True(FrameSet.flags & hc.HFFLAG_ROW);
            if (Vertical) cyTotal = FrameSet.height;
            else cyTotal = FrameSet.width;

            for (i = 0; i < FrameSet.TotalFrames; i++) {
                pf = FrameSet.child[i];
                // Each fixed frame takes its size plus the border width, plus 4 more when borders
                // are on. No frame takes more than what is still left.
                if (!True(pf.flags & (hc.HFFLAG_REL | hc.HFFLAG_PCT))) {
                    dwSiz = pf.size + BorderWidth;
                    if (True(FrameSet.flags & hc.HFFLAG_BORDER)) dwSiz += 4;
                    if (dwSiz > cyTotal) dwSiz = cyTotal;
                    if (Vertical) pf.height = dwSiz;
                    else pf.width = dwSiz;

                    cyTotal -= dwSiz;
                    }
                }

            // Percentages are taken of the space left after the fixed frames, not of the whole
            // set.
            dim = cyTotal;
            for (i = 0; i < FrameSet.TotalFrames; i++) {
                pf = FrameSet.child[i];
                if (True(pf.flags & hc.HFFLAG_PCT)) {
                    dwSiz = MulDiv(dim, pf.size, 100);
                    if (dwSiz > cyTotal) dwSiz = cyTotal;
                    if (Vertical) pf.height = dwSiz;
                    else pf.width = dwSiz;
                    cyTotal -= dwSiz;
                    }
                }

            if (RelTotalSize > 0) {
                // Integer division gives the size of one share, so any remainder, at most
                // RelTotalSize - 1, is left unassigned.
                b = cyTotal / RelTotalSize;
                for (i = 0; i < FrameSet.TotalFrames; i++) {
                    pf = FrameSet.child[i];
                    if (True(pf.flags & hc.HFFLAG_REL)) {
                        dwSiz = b * pf.size;
                        if (dwSiz > cyTotal) dwSiz = cyTotal;
                        if (Vertical) pf.height = dwSiz;
                        else pf.width = dwSiz;
                        cyTotal -= dwSiz;
                        }
                    }
                }

            // Children are placed edge to edge from the set's origin, moving down for rows and
            // right for columns.
            x = FrameSet.x;
            y = FrameSet.y;

            for (i = 0; i < FrameSet.TotalFrames; i++) {
                pf = FrameSet.child[i];
                pf.x = x;
                pf.y = y;
                if (Vertical) y += pf.height;
                else x += pf.width;
                // A nested set is laid out after it has its own position and size.
                if (pf.IsFrameSet) CalcFrameSizes(pf);
                }

            return true;
        }

        /// <summary>
        /// Replaces each space and each hyphen with an underscore. For example, "main frame-1"
        /// becomes "main_frame_1". It always returns true.
        /// </summary>
        internal bool NormalizeName(ref string name)
        {
            int sLen = name.Length, i;
            StringBuilder buf = new StringBuilder(name);
            for (i = 0; i < sLen; i++) {
                if (buf[i] == ' ') buf[i] = '_';
                if (buf[i] == '-') buf[i] = '_';
                }
            name = buf.ToString();
            return true;
        }

        /// <summary>
        /// Reapplies the computed positions and sizes to the Tern controls that already exist,
        /// walking the whole tree. Empty slots and frames without an Htn are skipped.
        /// </summary>
        internal bool ResizeFrames(hc.ClsFrame FrameSet)
        {
            int i, BorderWidth = 0;
            hc.ClsFrame pCFS;

            if (True(FrameSet.flags & hc.HFFLAG_BORDER)) BorderWidth = hc.DEF_BORDER_WIDTH;

            for (i = 0; i < FrameSet.TotalFrames; i++) {
                pCFS = FrameSet.child[i];

                if (pCFS == null)
                    continue;

                if (pCFS.IsFrameSet) {
                    ResizeFrames(pCFS);
                }
                else {
                    if (pCFS.htn == null)
                        continue;

                    pCFS.htn.tern.Location = new Point(pCFS.x, pCFS.y);
                    // The border width is subtracted from both dimensions, matching the bounds
                    // used in CreateFrames.
                    pCFS.htn.tern.Size = new Size(pCFS.width - BorderWidth, pCFS.height - BorderWidth);
                }
            }
            return true;
        }

        /// <summary>
        /// Creates one Tern control and one Htn per leaf frame, wires it into the frame hierarchy
        /// and loads its file. The layout from CalcFrameSizes must already be done.
        /// </summary>
        internal bool CreateFrames(hc.ClsFrame FrameSet)
        {
            hc.ClsFrame pCFS;
            int i;

            int BorderWidth = 0;
            if (FrameSet.TotalFrames == 0 || !FrameSet.IsFrameSet) return true;

            tc.StrTerField TerField;
            tern.GetTerFields(out TerField);
            // A document holding a frameset together with more than one line of text is recorded
            // in UsfList as USF_FRAMESET_AND_TEXT.
            if (TerField.TotalLines > 1) e.UsfList |= hc.USF_FRAMESET_AND_TEXT;

            if (True(FrameSet.flags & hc.HFFLAG_BORDER)) BorderWidth = hc.DEF_BORDER_WIDTH;
            // FrameNo restarts only at the root. It then increases once for every child visited,
            // including nested sets and frames skipped for having no source, because continue
            // still runs the loop increment.
            if (FrameSet == e.frame) e.FrameNo = 0;

            for (i = 0; i < FrameSet.TotalFrames; i++, e.FrameNo++) {
                pCFS = FrameSet.child[i];
                if (pCFS.IsFrameSet) CreateFrames(pCFS);
                else {
                    if (pCFS.name.Length > 0) e.FireChildFrameName(pCFS.name);
                    // The handler receives src by reference and may replace it before the path is
                    // resolved.
                    if (pCFS.src.Length > 0) e.FireChildFrameFile(ref pCFS.src);

                    if (pCFS.src.Length == 0) continue;

                    string dir;
                    // A source without a directory part is resolved against the directory of the
                    // current document. Otherwise it is used as given.
                    tern.TerGetDir(pCFS.src, out dir);
                    if (dir.Length == 0 && pCFS.src.Length > 0) {
                        tern.TerGetDir(e.FileName, out dir);
                        dir += pCFS.src;
                        }
                    else dir = pCFS.src;

                    string winname, classname;

                    Tern frameTern = new Tern();
                    frameTern.FittedView = true;
                    frameTern.BorderMargin = true;

                    if (e.HtsInViewMode())
                        frameTern.ReadOnlyMode = true;

                    // The bounds come from CalcFrameSizes, reduced by the border width.
                    frameTern.Bounds = new Rectangle(pCFS.x, pCFS.y, pCFS.width - BorderWidth, pCFS.height - BorderWidth);
                    frameTern.Text = pCFS.name;
                    if (!True(pCFS.flags & hc.HFFLAG_NOSCROLL) && True(pCFS.src) && GetFileLength(dir) > FORM_SHADING) frameTern.VertScrollBar = true;
                    frameTern.Parent = tern;

                    // Set frame name and default target

                    winname = e.WinPath + ".frames[" + e.FrameNo.ToString() + "]";
                    // The frame number is right-aligned to width two, so frame 3 gives the suffix
                    // " 3".
                    classname = e.ClassSuffix + String.Format("{0,2}", e.FrameNo);

                    Htn htn = pCFS.htn = new Htn(frameTern, winname, e.WinPath, classname, e.ScriptObject);

                    SetFrameTop(htn, e.TopHtn);
                    // A frame under the top-level Htn gets the top as its parent. A frame under a
                    // nested Htn gets that Htn.
                    SetFrameParent(htn, e == e.TopHtn ? e.TopHtn : e);
                    htn.HtsSetFrameName(pCFS.name);
                    htn.HtsSetDefaultTarget(pCFS.target);
                    SetTopHtn(htn, e.TopHtn);
                    e.HtsSetActiveWnd(htn);

                    if (True(pCFS.flags & hc.HFFLAG_NOSCROLL)) {
                        htn.HtsSetFlags(true, FrameNoScrollBar);
                        frameTern.TerSetFlags3(true, FrameNoScrollBar);
                        }

                    // Recalculation is suppressed while HtsRead loads the file and is turned back
                    // on afterwards.
                    frameTern.TerSetFlags(true, FrameNoRecalc);
                    htn.HtsRead(0, dir, null, null);
                    frameTern.TerSetFlags(false, FrameNoRecalc);
                    }
                }
            return true;
        }

        /// <summary>
        /// Returns only the colour; whether the string was a colour name is discarded.
        /// </summary>
        internal Color ExtractColor(string str)
        {
            bool is_named;
            return ExtractColor2(str, out is_named);
        }
    }
}
