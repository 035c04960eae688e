/*
 * Reads HTML from a local file, a downloaded URL or an in-memory string into the document, one tag
 * or text run at a time, and supplies the parsing and layout helpers that tag loop leans on.
 * HtsRead sets up the parser state and group and font stacks, then repeatedly fetches a word with
 * GetHtmlWord and hands it to ProcessHtmlControl. Before each hand-off it inserts synthetic tr, td
 * or closing tr tags when a table is missing them, using SetFakeTag and ResetFakeTag, which share
 * the single e.SaveHtml slot. The other methods split attribute and inline-style strings into
 * name/value pairs, convert CSS size strings to twips, apply margins, indents and borders to the
 * current group, and fill form controls from parsed field data. Several helpers write into shared
 * fields (e.TempString, e.TempString1 and the AttrArgs/AttrString/AttrValue cache), so their
 * results must be read before the next call overwrites them.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

using CalvoTia.TE;

namespace CalvoTia.HT{
using Intn = System.Int32;

    internal partial class CIn:COp {

        /// <summary>
        /// Returns false only when the XML flag is set and nothing follows the colons in nm.
        /// Otherwise it returns true, and under the XML flag nm is left without its namespace prefix.
        /// </summary>
        internal bool RemXmlNamespace(Htn ed, ref string nm) {
            int n;
            // With the XML flag off, the name passes through unchanged, so plain HTML tag names
            // are never altered.
            if (False(ed.HtsFlags & hc.HFLAG_XML))
                return true;
            n = nm.IndexOf(':');
            if (n >= 0) {
                int t = nm.Length;
                // Skips the whole run of colons after the first one, then keeps the rest:
                // "xs:elem" gives "elem", "a::b" gives "b", and "a:b:c" gives "b:c" because only
                // the first colon is looked for.
                for (; n<t&&nm[n]==':'; n++) ;
                // A name that ends in its colons, such as "ns:", has no local part left, which is
                // the false case.
                if (n>=t)
                    return false;
                nm = nm.Substring(n);
            }                    
            return true;
        }

        /// <summary>
        /// Copies a parsed form field's data into its already-created WinForms control, casting
        /// fld.ctl by field type. Text boxes get their text, radio buttons and check boxes get
        /// caption and check state, buttons get a caption with a default, and selects get their
        /// selection. Types not listed are left alone, and the method returns true in every case.
        /// </summary>
        internal bool InitControl(hc.ClsField fld) {
            if (fld.type==hc.FTYPE_TEXT 
                || fld.type==hc.FTYPE_PASSWORD
                || fld.type==hc.FTYPE_TEXTAREA) {
                int FontSize = 10;
                TextBox t = (TextBox)fld.ctl;
                if (True(fld.pData)) {
                    string s = fld.pData;
                    // Only one leading CR LF pair is dropped, so "\r\n\r\nx" still starts with a
                    // line break.
                    if (s.Length >= 2 && s[0]=='\r' && s[1]=='\n')
                        s = s.Substring(2);   // Remove extra return and line feed
                    t.Text = s;
                }
                else {
                    t.Text = "";
                }
                // A text area is switched to a 10-point fixed-pitch font and grown to fit its
                // lines, allowing (10+3)*20 = 260 twips per line; five lines give
                // 5*TwipsToScrX(260) pixels.
                if (fld.type==hc.FTYPE_TEXTAREA) {
                    /* here we set the window height to the size of the contents */
                    Font fn = new Font("Courier New", FontSize);
                    t.Font = fn;
                    string[] lines = t.Lines;
                    int nLines = lines.Length;
                    int height = nLines*TwipsToScrX((FontSize+3)*20);  
                    // The fitted height is capped at eight times e.ScrResY, so a very long text
                    // area scrolls instead of growing without bound.
                    if (height > 8*e.ScrResY)
                        height = 8*e.ScrResY;
                    // The control is only ever made taller here, never shorter than the size it
                    // was created with.
                    if (height > t.Height)
                        t.Height = height;
                }
            }
            else if (fld.type==hc.FTYPE_RADIO) {
                RadioButton t = (RadioButton)fld.ctl;
                t.Text = fld.pData;
                // The field's integer data decides the check state; pData supplies the caption.
                t.Checked = True(fld.iData);
            }
            else if (fld.type==hc.FTYPE_CHECKBOX) {
                CheckBox t = (CheckBox)fld.ctl;
                t.Text = fld.pData;
                t.Checked = True(fld.iData);            
            }
            else if (fld.type==hc.FTYPE_SUBMIT) {
                Button t = (Button)fld.ctl;
                // An empty pData falls back to the default "Submit" caption, as the reset branch
                // does with "Reset".
                if (True(fld.pData))
                    t.Text = fld.pData;
                else
                    t.Text = "Submit";
            }
            else if (fld.type==hc.FTYPE_RESET) {
                Button t = (Button)fld.ctl;
                if (True(fld.pData))
                    t.Text = fld.pData;
                else
                    t.Text = "Reset";
            }
            else if (fld.type==hc.FTYPE_SELECT) {
                hc.ClsSelectItem[] items = (hc.ClsSelectItem[])fld.pItem;
                Intn i;
                // With iData 2, items 0 through 2 are examined, so items must hold at least
                // iData+1 entries.
                Intn count = fld.iData + 1;  // Closing option tag may be missing
                bool useComboBox = true;
                bool b = false;
                // A visible size above one means a ListBox was created; otherwise the control is a
                // drop-down ComboBox.
                if (fld.size > 1)
                    useComboBox = false;
                if (useComboBox) {
                    ComboBox cb = (ComboBox)fld.ctl;
                    // In the combo box the first item flagged selected wins; with none flagged,
                    // the first item is shown.
                    for (i=0; i<count; i++) {
                        if (items[i].selected) {
                            cb.SelectedIndex = i;
                            b = true;
                            break;
                        }
                    }
                    if (!b)
                        cb.SelectedIndex = 0;
                }
                else {
                    ListBox lb = (ListBox)fld.ctl;
                    // For a multi-select list, every item is cleared first so that only the
                    // currently flagged items end up selected.
                    if (fld.multiple) {
                        for (i=0; i<count; i++)
                            lb.SetSelected(i, false);
                    }
                    // In a single-select list each flagged item overwrites SelectedIndex, so the
                    // last flagged item is the one left selected.
                    for (i=0; i<count; i++) {
                        if (items[i].selected) {
                            if (fld.multiple)
                                lb.SetSelected(i, true);
                            else
                                lb.SelectedIndex = i;
                            b = true;
                        }
                    }
                    // When nothing is flagged the first entry is selected, so the list never opens
                    // with an empty selection.
                    if (!b && count > 0) {
                        if (fld.multiple)
                            lb.SetSelected(0, true);
                        else
                            lb.SelectedIndex = 0;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Grows a multiline text box so that its wrapped text fits, and resizes the matching
        /// picture object through tern.TerSetPictSize to the same size. It returns false without
        /// measuring when the expand-textbox flag is off or the box is single-line, and true
        /// otherwise, even if no growth was needed.
        /// </summary>
        internal bool AdjustTextBoxHeight(hc.ClsHtml html, hc.ClsField fld) {
            TextBox t = (TextBox)fld.ctl;
            Font font;
            int wd = t.Width;
            int ht = t.Height;
            SizeF sizef = new SizeF();
            Intn lineCount, i;
            Intn height = 0;

            if (False(e.HtsFlags2&hc.HFLAG2_EXPAND_TEXTBOX) || !t.Multiline)
                return false;
            // A memory DC compatible with the screen gives a Graphics object to measure text with;
            // it is released at the end with the font and graphics.
            IntPtr hDisplay = Win32.CreateCompatibleDC(IntPtr.Zero);
            Graphics graph = Graphics.FromHdc(hDisplay);
            font = new Font(t.Font, t.Font.Style);
            // The usable line width is the box width less half a font height; width 200 with a
            // 16-pixel font gives 184. A box too narrow for that falls back to one font height.
            Intn horz = wd-font.Height/2;
            if (horz <= 0) horz = font.Height;
            string[] lines = t.Lines;
            for (i=0; i<lines.Length; i++) {
                sizef = graph.MeasureString(lines[i], font);
                // Each logical line counts as width/horz+1 wrapped lines, truncated: a 400-pixel
                // line in 184 pixels gives 400/184+1 = 3.17, so 3 lines.
                lineCount = (Intn)(sizef.Width/horz+1);
                // An empty line measures shorter than the font, so each line is charged at least
                // one font height.
                if (sizef.Height < font.Height)
                    sizef.Height = font.Height;
                height += (Intn)(lineCount*sizef.Height);
            }
            // A quarter font height is added as bottom margin, and the box only grows when the
            // total exceeds its current height.
            height += font.Height/4;
            if (height > ht) {
                t.Height = height;
                tern.TerSetPictSize(fld.pict, t.Width, t.Height);
            }
            font.Dispose();
            graph.Dispose();
            Win32.DeleteDC(hDisplay);
            return true;
      }

        /// <summary>
        /// Converts an HTML or CSS size such as "12pt", "2in", "5mm" or "30" into twips, looking
        /// only at the first space-free token that starts at a digit, dot or sign. Bare numbers and
        /// "px" count as screen pixels, converted on the horizontal or vertical axis as horz says.
        /// With HandlePercentage set, a trailing "%" makes it return the negated percentage and set
        /// pIsPercentage, leaving the caller to scale by a width. The work string is kept in
        /// e.TempString1, which each call overwrites.
        /// </summary>
        internal Intn SizeToTwips(string size, bool horz, bool HandlePercentage, ref Boolean pIsPercentage) {
            Intn i, start, end, mlen, len;
            Intn twips;
            string t = null;
            pIsPercentage = false;

            len = size.Length;
            // Leading text such as "medium " or "solid " is skipped up to the first character that
            // can start a number.
            for (i=0; i<len; i++) {
                if (size[i]>='0' && size[i]<='9')
                    break;
                if (size[i] == '.')
                    break;
                if (size[i]=='-' || size[i]=='+')
                    break;
            }
            // A string with no digit, dot or sign, such as "auto", converts to zero.
            if (i==len)
                return 0;
            start = i;
            // The token runs to the next space, so "2px solid red" yields "2px".
            for (; i<len; i++) {
                if (size[i]==' ')
                    break;
            }
            end = i;
            e.TempString1 = size.Substring(start, end-start);
            e.TempString1.ToUpper();
            len = e.TempString1.Length;
            // "50%" returns -50, and "0%" returns -1 because the value is raised to at least 1, so
            // a negative return always means a percentage. A lone "%" is not treated as one.
            if (len>1  &&  e.TempString1[len-1]=='%' && HandlePercentage != false) {
                /* we return a negative number to indicate a percentage size */
                e.TempString1 = e.TempString1.Substring(0, len-1);
                i = ToInt(e.TempString1);
                if (i < 1) i = 1;
                pIsPercentage = true;
                return -i;
            }
            // Only tokens longer than two characters can carry a unit; "12" or "5" go straight to
            // the pixel branch below.
            if (len > 2) {
                if (len >= 2)
                    t = e.TempString1.Substring(len-2);
                else
                    t = "";
                if (OurCmp(t, "pt")) {
                    e.TempString1 = e.TempString1.Substring(0, len-2);
                    // Points use 20 twips each: "10.5pt" gives 210.
                    twips = (Intn)(ToDouble(e.TempString1)*20.0);
                }
                else if (OurCmp(t, "pi")) {
                    e.TempString1 = e.TempString1.Substring(0, len-2);
                    // Picas are read as a whole number of 12 points: "2pi" gives 2*240 = 480.
                    twips = (Intn)(ToInt(e.TempString1))*12*20;
                }
                else if (OurCmp(t, "in")) {
                    e.TempString1 = e.TempString1.Substring(0, len-2);
                    twips = (Intn)(ToDouble(e.TempString1)*1440.0);
                }
                else if (OurCmp(t, "mm")) {
                    e.TempString1 = e.TempString1.Substring(0, len-2);
                    // Millimetres scale 1440 twips per 25.4 mm: "5mm" gives 5*14400/254 = 283
                    // after truncation.
                    twips = (Intn)(ToDouble(e.TempString1)*1440.0*10.0/254.0);
                }
                else if (OurCmp(t, "cm")) {
                    e.TempString1 = e.TempString1.Substring(0, len-2);
                    twips = (Intn)(ToDouble(e.TempString1)*1440.0*100.0/254.0);
                }
                else if (OurCmp(t, "em")) {
                    e.TempString1 = e.TempString1.Substring(0, len-2);
                    // An em is fixed at 12 points here, whatever the current font size: "2em"
                    // gives 480.
                    twips = (Intn)(ToInt(e.TempString1))*12*20;
                }
                else if (OurCmp(t, "px")) {
                    e.TempString1 = e.TempString1.Substring(0, len-2);
                    mlen = ToInt(e.TempString1);
                    if (horz)
                        twips = ScrToTwipsX(mlen);
                    else
                        twips = ScrToTwipsY(mlen);
                }
                else {
                    // An unknown or missing unit on a longer token is read as a pixel count, as
                    // "px" is.
                    mlen = ToInt(e.TempString1);
                    if (horz)
                        twips = ScrToTwipsX(mlen);
                    else
                        twips = ScrToTwipsY(mlen);
                }
            }
            else {
                mlen = ToInt(e.TempString1);
                if (horz)
                    twips = ScrToTwipsX(mlen);
                else
                    twips = ScrToTwipsY(mlen);
            }
            return twips;
        }

        /// <summary>
        /// Inline style syntax: "name: value" pairs separated by semicolons.
        /// </summary>
        internal bool ExtractSpanStyleAttrib(string args, string locate, out string OutText) {
            return ExtractHtmlAttrib2(args, locate, out OutText, ':', ';');
        }
        /// <summary>
        /// Tag attribute syntax: name=value pairs separated by spaces, with no explicit delimiter.
        /// </summary>
        internal bool ExtractHtmlAttrib(string args, string locate, out string OutText) {
            return ExtractHtmlAttrib2(args, locate, out OutText, '=', '\0');
        }
        /// <summary>
        /// Finds the value of one name in an attribute or style string and returns whether it was
        /// present. OutText is "" when it is not. A "style" value is lower-cased before it is
        /// returned.
        /// </summary>
        internal bool ExtractHtmlAttrib2(string args, string locate, out string OutText, char AssignChar, char delim) {
            string word;
            string text = "";
            OutText = "";
            Intn ind, pos;
            bool found = false;

            // A null args is handled as an empty string, which yields no pairs.
            if ((object)(args) == null)
                args = "";
            // Reuses the pairs parsed on the last call when args, the assign char and the
            // delimiter are all unchanged and all its pairs fit the cache. The cached lookup
            // ignores case.
            if (args == AttrArgs && AttrAssignChar == AssignChar && AttrDelim == delim && AttrCount < 29) {
                for (Intn i=0; i<AttrCount; i++) {
                    if (String.Compare(locate, AttrString[i], true, CultureInfo.InvariantCulture) ==0) {
                        OutText = AttrValue[i];
                        // The lower-casing applies on the cached path too, so both paths give the
                        // same result for "style".
                        if (locate == "style")
                            OutText = OutText.ToLower();
                        return true;
                    }
                }
                return false;

            }
            else {
                AttrArgs = args;
                AttrAssignChar = AssignChar;
                AttrDelim = delim;
                AttrCount = 0;
                // ExtractNextPair returns how many characters it consumed, so pos walks the string
                // pair by pair: "width=10 height=20" gives width/10 after 8 characters, then
                // height/20, then 0 on the empty rest, which ends the loop.
                for (pos=0; (ind=ExtractNextPair(args.Substring(pos), out word, out OutText, AssignChar, delim))>0; ) {
                    // Only the first 29 pairs are cached. A string with more is scanned again on
                    // every call, so a later pair is still found.
                    if (AttrCount+1 < 30) {
                        AttrString[AttrCount] = word;
                        AttrValue[AttrCount] = OutText;
                        AttrCount++;
                    }
                    // Only the first pair with the wanted name counts; a repeated name later in
                    // the string is still cached but not returned.
                    if (!found && OurCmp(word, locate)) {
                        text = OutText;
                        found = true;
                    }
                    pos += ind;
                }
            }
            if (found) {
                OutText = text;
                if (locate == "style")
                    OutText = OutText.ToLower();
                return true;
            }
            else {
                // The out value is reset because the loop left the last parsed pair's value in
                // OutText.
                OutText = "";
                return false;
            }
        }

        // CurWord if the left side
        // value is the right side
        internal Intn ExtractNextPair(string str, out string CurWord, out string value,
                                      char AssignChar, char delim) {
            // Returns the number of characters consumed from str, or 0 when str is empty or only
            // spaces, which is how the caller knows to stop. '=' ends the name even when
            // AssignChar is ':'.
            Intn pos = 0;
            Intn len, start, WordLen;
            char QuoteSign = '"';
            char QuoteSign2 = '\'';
            char QuoteChar = '\0';
            bool QuoteFound = false;

            CurWord = value = "";
            
            len = str.Length;
            if (len == 0)
                return 0;
            /* find and delimit tag attribute */
            for (;pos<len && str[pos]==' '; pos++) ;
            if (pos==len)
                return 0;
            start = pos;
            for (; pos<len && str[pos]!=AssignChar && str[pos]!='=' && str[pos]!=' '; pos++) ;
            
            WordLen = pos - start;
            // The name is whatever precedes the assign char, '=' or a space; it can be empty when
            // the text starts with the assign char.
            CurWord = str.Substring(start, WordLen);
            // A name running to the end of the string has no value, so value stays "".
            if (pos == len)
                return pos;

            /* find and delimit data which is ordinarily in quotes */
            for (;pos<len && str[pos]==' '; pos++) ;
            if (pos==len)
                return pos;
            
            // A bare attribute such as "checked width=3" stops here at 'w', so "checked" is
            // returned with an empty value and the next call starts at "width=3".
            if (str[pos]!=AssignChar && str[pos]!='=')
                return pos;

            pos++;
            for (; pos<len && str[pos]==' '; pos++)
                ;
            if (pos==len)
                return pos;
            
            // A double or single quote opens a quoted value, which then runs to the same quote
            // character and may contain spaces and the delimiter.
            if (str[pos]==QuoteSign || str[pos]==QuoteSign2) {
                QuoteFound = true;
                QuoteChar = str[pos];
                pos++;
            }                
            start = pos;
            // For an unquoted value QuoteChar is '\0', so only a space (attribute syntax) or the
            // delimiter (style syntax) ends it, or the end of the string.
            for ( ; pos<len && str[pos]!=QuoteChar; pos++) {
                if (!QuoteFound) {
                    if (delim == 0 && str[pos]==' ')
                        break;
                    if (str[pos] == delim)
                        break;
                }
            }
            WordLen = pos - start;
            value = str.Substring(start, WordLen);
            // White space before the delimiter, or before the end, is not part of an unquoted
            // value: "color: red }" gives "red".
            if (!QuoteFound && delim != 0)
                value = value.TrimEnd();

            // The closing quote is consumed; a value whose closing quote is missing runs to the
            // end of the string.
            if (pos<len && str[pos]==QuoteChar)
                pos++;
            // A trailing delimiter is consumed as well, so the next call starts at the following
            // pair.
            if (pos<len && delim!=0 && str[pos]==delim)
                pos++;
            return pos;
        }

        /// <summary>
        /// Reads a border width in twips from a border shorthand value. "none" gives 0. Otherwise
        /// the first word that starts with a digit is converted: "solid 2px red" finds "2px red",
        /// and SizeToTwips keeps "2px". A value with no such word, such as "thin", gives 0.
        /// </summary>
        internal Intn ExtractBorderWidth(hc.ClsHtml html, string BorderWidth) {
            Intn i, len;
            Intn Width = 0;

            char ch;
            string s;
            bool percent = false;
            if (OurCmp(BorderWidth, "none"))
                Width = 0;
            else {
                len = BorderWidth.Length;
                for (i=0; i<len; i++) {
                    // Only a digit at the start of a word counts, so digits inside a color such as
                    // "#33aa00" are not taken as the width.
                    if ((i==0 || BorderWidth[i-1]==' ')) {
                        ch = BorderWidth[i];
                        if (ch>='0' && ch<='9')
                            break;
                    }
                }
                if (i<len) {
                    s = BorderWidth.Substring(i);
                    Width = SizeToTwips(s, true, false, ref percent);
                }
            }
            return Width;
        }

        // we pass style by value.  We can change it, but the calling
        //   program will not see the changes.  Which is what we wany.
        // We extract what we want.
        internal bool ExtractHtmlIndent(hc.ClsHtml html, string style, // by Val original can be changed witout telling parent
                            out Intn pLeftIndent, out Intn pRightIndent,
                            out Intn pFirstIndent, out Intn pPaddingLeft) {
            // SizeToTwips resets pIsPercentage at the start of every call, so the one flag can be
            // reused for each property below.
            bool pIsPercentage = false;
            string sBorder;
            Intn i;

            Intn LeftIndent, RightIndent;
            Intn FirstIndent;
            Intn PaddingLeft;
            // Every out value starts at zero, so a property absent from the style leaves its
            // indent at 0.
            pLeftIndent = pRightIndent = pFirstIndent = pPaddingLeft = LeftIndent = RightIndent = FirstIndent = PaddingLeft = 0;

            // The space-before and space-after used-flags of the current group are cleared first,
            // so they end up set only when this style supplies a top or bottom margin.
            hc.ResetUintFlag(ref html.group[html.GroupLevel].GrpStyPropUsed, hc.SPROP_SPACE_BEF|hc.SPROP_SPACE_AFT);

            if (ExtractSpanStyleAttrib(style, "margin-left", out e.TempString)) {
                LeftIndent = SizeToTwips(e.TempString, true, true, ref pIsPercentage);   // style argument by value
                if (pIsPercentage) {
                    // A percentage is taken of the window width in pixels and then converted: with
                    // WinWidth 800, "10%" comes back as -10, giving 800*10/100 = 80 pixels, then
                    // ScrToTwipsX(80).
                    LeftIndent = html.WinWidth * -LeftIndent/100;  // is negative num
                    LeftIndent = ScrToTwipsX(LeftIndent);
                }
                pLeftIndent = LeftIndent;
            }
            if (ExtractSpanStyleAttrib(style, "margin-right", out e.TempString)) {
                RightIndent = SizeToTwips(e.TempString, true, true, ref pIsPercentage);   // style argument by value
                if (pIsPercentage) {
                    RightIndent = html.WinWidth * -RightIndent/100;  // is negative num
                    RightIndent = ScrToTwipsX(RightIndent);
                }
                pRightIndent = RightIndent;
            }

            if (ExtractSpanStyleAttrib(style, "margin-top", out e.TempString)) {
                Intn SpaceBefore = SizeToTwips(e.TempString, true, true, ref pIsPercentage);   // style argument by value
                if (pIsPercentage) {
                    SpaceBefore = html.WinWidth * -SpaceBefore/100;  // is negative num
                    SpaceBefore = ScrToTwipsX(SpaceBefore);
                }
                // Top and bottom margins go straight into the current group as paragraph spacing
                // rather than being returned to the caller.
                html.group[html.GroupLevel].SpaceBefore = SpaceBefore;
                html.group[html.GroupLevel].GrpStyPropUsed |= hc.SPROP_SPACE_BEF;
            }
            if (ExtractSpanStyleAttrib(style, "margin-bottom", out e.TempString)) {
                Intn SpaceAfter = SizeToTwips(e.TempString, true, true, ref pIsPercentage);   // style argument by value
                if (pIsPercentage) {
                    SpaceAfter = html.WinWidth * -SpaceAfter/100;  // is negative num
                    SpaceAfter = ScrToTwipsX(SpaceAfter);
                }
                html.group[html.GroupLevel].SpaceAfter = SpaceAfter;
                html.group[html.GroupLevel].GrpStyPropUsed |= hc.SPROP_SPACE_AFT;
            }
            
            // The shorthand is read after the individual margins, so its values replace any
            // margin-top, -right, -bottom or -left set above.
            if (ExtractSpanStyleAttrib(style, "margin", out e.TempString)) {
                string[] words = e.TempString.Split(' ');
                // Only the four-value form top, right, bottom, left is used; one to three values,
                // or double spaces that make empty words after Split, leave the shorthand ignored.
                if (words.Length == 4) {
                   for (i=0; i<4; i++) {
                        Intn ind = SizeToTwips(words[i], true, true, ref pIsPercentage);
                        if (pIsPercentage) {
                            ind = html.WinWidth * -ind/100;  // is negative num
                            ind = ScrToTwipsX(ind);
                        }
                        if (i==0) {
                            html.group[html.GroupLevel].SpaceBefore = ind;
                            html.group[html.GroupLevel].GrpStyPropUsed |= hc.SPROP_SPACE_BEF;
                        }
                        else if (i==1)
                            pRightIndent = ind;
                        else if (i==2) {
                            html.group[html.GroupLevel].SpaceAfter = ind;
                            html.group[html.GroupLevel].GrpStyPropUsed |= hc.SPROP_SPACE_AFT;
                        }
                        else if (i==3)
                            pLeftIndent = ind;
                    }
                }
            }

            if (ExtractSpanStyleAttrib(style, "text-indent", out e.TempString)) {
                FirstIndent = SizeToTwips(e.TempString, true, true, ref pIsPercentage);   // style argument by value
                if (pIsPercentage) {
                    FirstIndent = html.WinWidth * -FirstIndent/100;  // is negative num
                    FirstIndent = ScrToTwipsX(FirstIndent);
                }
                pFirstIndent = FirstIndent;
            }

            if (ExtractSpanStyleAttrib(style, "padding-left", out e.TempString)) {
                PaddingLeft = SizeToTwips(e.TempString, true, true, ref pIsPercentage);   // style argument by value
                if (pIsPercentage) {
                    PaddingLeft = html.WinWidth * -PaddingLeft/100;  // is negative num
                    PaddingLeft = ScrToTwipsX(PaddingLeft);
                }
                pPaddingLeft = PaddingLeft;
            }


            // The border shorthand turns on all four paragraph border sides, plus the extra
            // 0x10000 bit, only when GetStyBorder reports a positive width.
            if (ExtractSpanStyleAttrib(style, "border", out sBorder)) {
                // width, color, and style
                Intn width;
                bool syntheticBorderColor = false;
                bool syntheticBorderType = false;
                Color colorBorder;

                GetStyBorder(html, sBorder, out syntheticBorderType, out width, out syntheticBorderColor, out colorBorder);
                if (width > 0) {
                    html.group[html.GroupLevel].ParaFlags |= (Intn)(tc.PFLAG_BORDER_LEFT|tc.PFLAG_BORDER_RIGHT|tc.PFLAG_BORDER_TOP|tc.PFLAG_BORDER_BOTTOM|0x10000);
                }
            }
            // Each side-specific border turns on just its own side when its width is positive. A
            // zero width does not clear a side the shorthand already set.
            if (ExtractSpanStyleAttrib(style, "border-top", out sBorder)) {
                Intn Width = ExtractBorderWidth(html, sBorder);
                if (Width > 0) {
                   html.group[html.GroupLevel].ParaFlags |= (Intn)tc.PFLAG_BORDER_TOP;
                }
            }
            if (ExtractSpanStyleAttrib(style, "border-bottom", out sBorder)) {
                Intn Width = ExtractBorderWidth(html, sBorder);
                if (Width > 0) {
                   html.group[html.GroupLevel].ParaFlags |= (Intn)tc.PFLAG_BORDER_BOTTOM;
                }
            }
            if (ExtractSpanStyleAttrib(style, "border-left", out sBorder)) {
               Intn Width = ExtractBorderWidth(html, sBorder);
                if (Width > 0) {
                   html.group[html.GroupLevel].ParaFlags |= (Intn)tc.PFLAG_BORDER_LEFT;
                }
            }
            if (ExtractSpanStyleAttrib(style, "border-right", out sBorder)) {
                Intn Width = ExtractBorderWidth(html, sBorder);
                if (Width > 0)  {
                   html.group[html.GroupLevel].ParaFlags |= (Intn)tc.PFLAG_BORDER_RIGHT;
                }
            }
            return true;
        }   

        // we are looking ahead on the tags in the tag loop.
        internal bool HtmlIsTextWord(hc.ClsHtml html) {
            // Returns true when the current word would put something on the page inside a table:
            // non-empty text or one of p, br, hr, img, ul, ol, plus td and th only as closing
            // tags. HtsRead uses it to decide whether a missing row or cell tag must be
            // synthesized before the word is processed.
            if (!html.IsControlWord)
                return html.CurWord.Length>0;
            if (OurCmp(html.CurWord, "p"))
                return true;
            if (OurCmp(html.CurWord, "br"))
                return true;
            if (OurCmp(html.CurWord, "hr"))
                return true;
            if (OurCmp(html.CurWord, "img"))
                return true;
            if (OurCmp(html.CurWord, "ul"))
                return true;
            if (OurCmp(html.CurWord, "ol"))
                return true;
            if (OurCmp(html.CurWord, "td") && !html.GroupBegin)
                return true;
            if (OurCmp(html.CurWord, "th") && !html.GroupBegin)
                return true;
            return false;
        }


        /// <summary>
        /// Reads HTML into the document: from a file or URL when input is 0, or from HtmlData
        /// otherwise, into the destination named by dest. It returns false on early failures: the
        /// DrawEval check, an empty path, a failed download or an open error. Once parsing has
        /// started it returns true.
        /// </summary>
        public bool HtsRead(Intn input, string pInFile, string HtmlData, string dest) {
            // Group and font stacks get MAX_GROUPS+1 slots, and the first MAX_GROUPS of them are
            // filled with fresh objects.
            const Intn MAX_GROUPS = 100;
            bool result = true;
            FileStream hf = null;
            hc.ClsHtml html = null;
            hc.ClsHtmlGroup[] group = null;
            hc.StrStackFont[] StackFont=null;
            TE.tc.StrTerField terFld;
            bool remote = false;
            string inFile;
            string tmpFile = "";
            char[] HtmlChars =  null;
            Intn CharCount = 0;
            // The thread's hash code is built into the temporary download name, so reads on
            // different threads use different file names.
            Intn hashcode = Thread.CurrentThread.GetHashCode();

            if (!DrawEval())
                return false;
            
            // When the top window targets a frame, the read is handed to that frame's window
            // object and its result returned as-is.
            if (e.TopHtn.TargetFrame != "") {
                Htn temp = GetWindowPointer(true);
                if (temp != e)  {                    
                    return temp.HtsRead(input, pInFile, HtmlData, dest);
                }
            }
            if (input == 0) {
                inFile = pInFile;
                inFile = inFile.Trim();
                if (inFile.Length == 0)
                    return false;

                // An absolute http path is downloaded to a temporary .HTM file, placed in the
                // project directory when one is set and otherwise next to the default picture base
                // name.
                remote = e.HtsIsHttpFile(inFile);
                if (remote) {
                    if (e.ProjectDir.Length > 0)
                        tmpFile = e.ProjectDir+Path.DirectorySeparatorChar+"hts_";
                    else
                        tmpFile = e.DefBasePictFile;
                    tmpFile = tmpFile + "TMP" + hashcode.ToString() + ".HTM";
                    if (!e.HtsInternetGet(inFile, tmpFile, true))
                        return false;
                }
                else if (e.HtsIsHttpFile(e.FileName) && !e.HtsIsLocalFile(pInFile)) {
                    remote = true;
                    MakeHttpPath(e.FileName, pInFile, out inFile);
                    if (e.ProjectDir.Length > 0)
                        tmpFile = e.ProjectDir+Path.DirectorySeparatorChar+"hts_";
                    else
                        tmpFile = e.DefBasePictFile;
                    tmpFile = tmpFile + "TMP" + hashcode.ToString() + ".HTM";
                    if (!e.HtsInternetGet(inFile, tmpFile, true))
                        return false;
                }
                else
                    tmpFile = inFile;
                try {
                    // Only IOException is caught here; the local or downloaded file is opened
                    // read-only.
                    hf = new FileStream(tmpFile, FileMode.Open, FileAccess.Read);
                }
                catch(System.IO.IOException) {
                    return false;
                }
                // The resolved name, a URL for remote reads, becomes the current file name, which
                // is what later relative links are resolved against.
                e.FileName = inFile;
            }
            else {
                HtmlChars = HtmlData.ToCharArray();
                CharCount = HtmlData.Length;
                // Parsing a string clears the file name, except during a reformat, which keeps the
                // name of the document being reformatted.
                if (False(e.HtsOpFlags & hc.HOFLAG_IN_REFORMAT))
                    e.FileName = "";
            }

            tern.TerSetHtmlAutoSpacing(true);
            bool readOnly = tern.TerGetReadOnly();

            html = new hc.ClsHtml();

            html.InBody = true;            
            html.ParaEnded = true;
            html.dest = dest;

            html.CurForm = -1;          
            html.CurField = -1;
            html.IgnoreText = false;
            html.BltColor = tc.CLR_BLACK;
            html.BltSize = e.HtsFont[0].PointSize;
            html.BltFontFace = "";
            html.BltStyle = 0;
            html.CurCharSet = html.NewCharSet = e.DocWinCharSet;
            html.PrevWord = "";
            tern.GetTerFields(out terFld);
            // The editor window width is kept in pixels so that percentage sizes can be scaled
            // against it later.
            html.WinWidth = terFld.TerWinRect.Width;
            // A fresh save slot is created for every read, which SetFakeTag and ResetFakeTag need
            // before they run.
            e.SaveHtml = new hc.ClsSaveHtml();
            if (input == 0)
                html.hFile = hf;
            else {
                html.buf = HtmlChars;
                html.BufLen = CharCount;
                html.hFile = null;
            }
                
            html.group = group = new hc.ClsHtmlGroup[MAX_GROUPS+1];
            Intn i;
            for (i=0; i<MAX_GROUPS; i++)
                group[i] = new hc.ClsHtmlGroup();
            group[0].html = html;
            group[0].TextBkColor = System.Drawing.Color.White;
            group[0].ParaBkColor = System.Drawing.Color.White;
            group[0].EleClass = "";
            group[0].EleName = "";
            group[0].StyId = -1;
            group[0].sty = new hc.ClsHtsStyle();
            group[0].InnerObjectLevel = -1;            
            html.StackFont = StackFont = new hc.StrStackFont[MAX_GROUPS+1];
            for (i=0; i<MAX_GROUPS; i++)
                StackFont[i] = new hc.StrStackFont().init();
            html.LastStackFont = -1;
            BuildWinObject();
            // ImportHtmlData is called with 1 before the loop and with 2 after it, on the root
            // group; the loop runs only when the first call returns true.
            bool imported = ImportHtmlData(1, group[html.GroupLevel], group[html.GroupLevel], null);
            String tempString;
            bool tempBool;
            Intn rc = 0;     // 1: end of file, 2: read error
            while (imported) {
                if (html.IsControlWord)
                    tempString =  html.CurWord;
                else
                    tempString = "";
                // The previous word is remembered, as a tag name or "" for text, together with
                // whether it opened a group, before GetHtmlWord replaces them; the table checks
                // below compare it with the new word.
                tempBool = html.GroupBegin;
                if (!GetHtmlWord(html))
                    break;
                
                // After an opening <table>, anything but tr that is text-like, a td, or a nested
                // opening table gets a synthetic <tr> first. The previous word then becomes an
                // opening tr, so the cell check below can still run for the same word.
                if (OurCmp(tempString, "table")) {
                    if (tempBool && html.InTable) { // cell MIGHT have been started
                       if (String.Compare(html.CurWord, "tr", true) != 0) {
                           if (HtmlIsTextWord(html) 
                               || (html.IsControlWord && (OurCmp(html.CurWord, "td"))
                               || (html.IsControlWord && OurCmp(html.CurWord, "table") && html.GroupBegin))) {
                                SetFakeTag(html, "tr", true);
                                rc = ProcessHtmlControl(html, group, StackFont);
                                if (rc == 1 || rc == 2)
                                    break;
                                ResetFakeTag(html);
                                tempString = "tr";
                                tempBool = true;
                            }
                        }
                    }
                }

                // After a closing </tr>, a td or a nested opening table with no new row gets a
                // synthetic <tr> first.
                if (OurCmp(tempString, "tr")) {
                    if (!tempBool && html.InTable) { // tr may have been ended
                       if (String.Compare(html.CurWord, "tr", true) != 0) {
                            if ((html.IsControlWord && OurCmp(html.CurWord, "td")
                                || (html.IsControlWord && OurCmp(html.CurWord, "table") && html.GroupBegin))) {
                                SetFakeTag(html, "tr", true);
                                rc = ProcessHtmlControl(html, group, StackFont);
                                if (rc == 1 || rc == 2)
                                    break;
                                ResetFakeTag(html);
                                tempString = "tr";
                                tempBool = true;
                            }
                        }
                    }
                }

                // After an opening tr, whether real or synthetic, text-like content, another tr or
                // a nested opening table gets a synthetic <td>. "<table>hello" therefore becomes
                // table, tr, td, then the text.
                if (OurCmp(tempString, "tr")) {
                    // tempBool is true if the CurWord is the table word
                    if (tempBool && html.InTable) { // cell MIGHT have been started
                        if (String.Compare(html.CurWord, "td", true) != 0 && String.Compare(html.CurWord, "th", true) !=0) { // of course it would not been be "td" or "th" or "tr"
                           if (HtmlIsTextWord(html) 
                               || (html.IsControlWord && (OurCmp(html.CurWord, "tr"))
                               || (html.IsControlWord && OurCmp(html.CurWord, "table") && html.GroupBegin))) {
                                SetFakeTag(html, "td", true);
                                rc = ProcessHtmlControl(html, group, StackFont);
                                if (rc == 1 || rc == 2)
                                    break;
                                ResetFakeTag(html);
                                tempString = "td";
                                tempBool = true;
                             }
                        }
                    }
                }
                // After a closing </td> or </th>, an opening <tr> first gets a synthetic </tr>, so
                // the open row is ended before the new one starts.
                if (OurCmp(tempString, "td") || OurCmp(tempString, "th")) {
                    if (!tempBool && html.InTable) { // cell may have been ended
                         if (html.IsControlWord && html.GroupBegin && OurCmp(html.CurWord, "tr")) {
                                SetFakeTag(html, "tr", false);
                                rc = ProcessHtmlControl(html, group, StackFont);
                                if (rc == 1 || rc == 2)
                                    break;
                                ResetFakeTag(html);
                                tempString = "tr";
                                tempBool = false;
                        }
                    }
                }

                // The real word is always processed after any synthetic tags; a result of 1 (end
                // of input) or 2 (read error) ends the loop.
                rc = ProcessHtmlControl(html, group, StackFont);
                if (rc == 1 || rc == 2)
                    break;
                     
            }

            // A read error shows a message box and prints the parser position and current word for
            // diagnosis; the text read so far is still kept.
            if (rc == 2) {
                ShowMessage("Read aborted", null, MessageBoxButtons.OK);
                OurPrintf("pos: ", html.FilePos, "control: ", html.IsControlWord, "beg group:",
                          html.GroupBegin, "end group: ",  html.GroupEnd, " word: ", html.CurWord,
                          " word len", html.WordLen);
            }
            // Text buffered since the last tag is flushed before tables are closed, so it lands in
            // the last open cell.
            SendHtmlText(html);          // might be leftover words or spaces in the text to send
            // Every table left open by the input is terminated, innermost first, until none
            // remains.
            while (html.InTable)         // gets all tables ended, etc.  
                TerminateTable(html);
            ImportHtmlData(2, group[0], group[0], null);
            if (hf!=null)
                hf.Close();
            // The temporary copy of a downloaded page is deleted; a local input file is only
            // closed.
            if (remote)
                File.Delete(tmpFile);
            StackFont = null;
            group = null;
            html = null;
            // result is not changed after it is set, so any read that reaches the loop returns
            // true, including one ended by a read error.
            return result;
        }
//HtsRead

         internal bool SetFakeTag(hc.ClsHtml html, String FakeTag, bool FakeTagBegin) {
            // Saves the real current word into the single e.SaveHtml slot and replaces it with a
            // synthetic tag that has no arguments, an opening tag when FakeTagBegin is true and a
            // closing one otherwise. The slot is not a stack, so each call must be followed by
            // ResetFakeTag before the next SetFakeTag.
            e.SaveHtml.CurWord = html.CurWord;
            e.SaveHtml.CtrlArgs = html.CtrlArgs;
            e.SaveHtml.GroupBegin = html.GroupBegin;
            e.SaveHtml.GroupEnd = html.GroupEnd;
            e.SaveHtml.IsControlWord = html.IsControlWord;
            html.CurWord = FakeTag;
            html.IsControlWord = true;
            html.CtrlArgs = "";
            html.GroupBegin = FakeTagBegin;
            html.GroupEnd = !FakeTagBegin;
            return true;
        }
        /// <summary>
        /// Restores the word, arguments and group flags saved by the last SetFakeTag, so the real
        /// word can be processed after the synthetic one.
        /// </summary>
        internal bool ResetFakeTag(hc.ClsHtml html) {
            html.CurWord = e.SaveHtml.CurWord;
            html.CtrlArgs = e.SaveHtml.CtrlArgs;
            html.GroupBegin = e.SaveHtml.GroupBegin;
            html.GroupEnd = e.SaveHtml.GroupEnd;
            html.IsControlWord = e.SaveHtml.IsControlWord;
            return true;
          }
    }    // Cin
}
