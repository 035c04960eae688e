/*
 * Turns color strings into Color values and loads style-sheet rules into a table that HTML groups
 * then draw properties from. LoadStyle walks the buffered style text, handing each rule body to
 * GetStyleProps and each selector list to ExtractStyles, which adds one e.HtsStyle entry per
 * selector and raises e.TotalStyles. For a group, SetStyleInfo splits the tag's class attribute
 * and calls SetStyleInfo2 once per class; that method picks matching entries and passes them to
 * ApplyStyle, which copies the flagged properties onto the group. SetCharSet updates the shared
 * document state in e from a charset declaration, and the smaller helpers end a paragraph or read
 * past a whole group.
 */
using System;
using System.Drawing;

using tc = CalvoTia.TE.tc;

namespace CalvoTia.HT
{
    partial class CIn:COp
    {
        /// <summary>
        /// Returns a color for a color name, an "rgb(r,g,b)" form or a hex form, and reports
        /// through IsColor whether the string was recognized. Names are tried first, then the rgb
        /// form, then hex. The empty string returns tc.CLR_WHITE with IsColor false.
        /// </summary>
        internal Color ExtractColor2(string str, out bool IsColor)
        {
            int i = 0, ss, t, Len;
            int[] n = new int[3];
            IsColor = false;
            // Checked before any indexing, so the later str[0] read never runs on an empty string.
            if (str == "") return tc.CLR_WHITE;
            IsColor = true;
            // The first matching name wins. Pairs such as aqua and cyan, or fuchsia and magenta,
            // share one value, and "transparent" gets the same value as "white".
            if (OurCmp(str, "aqua")) return ToColor(0xFFFF00);
            else if (OurCmp(str, "black")) return ToColor(0x000000);
            else if (OurCmp(str, "blue")) return ToColor(0xFF0000);
            else if (OurCmp(str, "fuchsia")) return ToColor(0xFF00FF);
            else if (OurCmp(str, "gray")) return ToColor(0x808080);
            else if (OurCmp(str, "grayText")) return ToColor(0x808080);
            else if (OurCmp(str, "green")) return ToColor(0x008000);
            else if (OurCmp(str, "lime")) return ToColor(0x00FF00);
            else if (OurCmp(str, "maroon")) return ToColor(0x000080);
            else if (OurCmp(str, "navy")) return ToColor(0x800000);
            else if (OurCmp(str, "olive")) return ToColor(0x008080);
            else if (OurCmp(str, "purple")) return ToColor(0x800080);
            else if (OurCmp(str, "red")) return ToColor(0x0000FF);
            else if (OurCmp(str, "silver")) return ToColor(0xC0C0C0);
            else if (OurCmp(str, "teal")) return ToColor(0x808000);
            else if (OurCmp(str, "white")) return ToColor(0xFFFFFF);
            else if (OurCmp(str, "yellow")) return ToColor(0x00FFFF);
            else if (OurCmp(str, "aliceblue")) return ToColor(0xFFF8F0);
            else if (OurCmp(str, "aquamarine")) return ToColor(0xD4FF7F);
            else if (OurCmp(str, "beige")) return ToColor(0xDCF5F5);
            else if (OurCmp(str, "blanchedalmond")) return ToColor(0xCDEBFF);
            else if (OurCmp(str, "brown")) return ToColor(0x2A2AA5);
            else if (OurCmp(str, "cadetblue")) return ToColor(0xA09E5F);
            else if (OurCmp(str, "chocolate")) return ToColor(0x1E69D2);
            else if (OurCmp(str, "cornflowerblue")) return ToColor(0xED9564);
            else if (OurCmp(str, "crimson")) return ToColor(0x3C14DC);
            else if (OurCmp(str, "darkblue")) return ToColor(0x8B0000);
            else if (OurCmp(str, "darkgoldenrod")) return ToColor(0x0B86B8);
            else if (OurCmp(str, "darkgreen")) return ToColor(0x006400);
            else if (OurCmp(str, "darkmagenta")) return ToColor(0x8B008B);
            else if (OurCmp(str, "darkorange")) return ToColor(0x008CFF);
            else if (OurCmp(str, "darkred")) return ToColor(0x00008B);
            else if (OurCmp(str, "darkseagreen")) return ToColor(0x8FBC8F);
            else if (OurCmp(str, "darkslategrey")) return ToColor(0x4F4F2F);
            else if (OurCmp(str, "darkviolet")) return ToColor(0xD30094);
            else if (OurCmp(str, "deepskyblue")) return ToColor(0xFFBF00);
            else if (OurCmp(str, "dodgerblue")) return ToColor(0xFF901E);
            else if (OurCmp(str, "floralwhite")) return ToColor(0xF0FAFF);
            else if (OurCmp(str, "gainsboro")) return ToColor(0xDCDCDC);
            else if (OurCmp(str, "antiquewhite")) return ToColor(0xD7EBFA);
            else if (OurCmp(str, "azure")) return ToColor(0xFFFFF0);
            else if (OurCmp(str, "bisque")) return ToColor(0xC4E4FF);
            else if (OurCmp(str, "blueviolet")) return ToColor(0xE22B8A);
            else if (OurCmp(str, "burlywood")) return ToColor(0x87B8DE);
            else if (OurCmp(str, "chartreuse")) return ToColor(0x00FF7F);
            else if (OurCmp(str, "coral")) return ToColor(0x507FFF);
            else if (OurCmp(str, "cornsilk")) return ToColor(0xDCF8FF);
            else if (OurCmp(str, "cyan")) return ToColor(0xFFFF00);
            else if (OurCmp(str, "darkcyan")) return ToColor(0x8B8B00);
            else if (OurCmp(str, "darkgrey")) return ToColor(0xA9A9A9);
            else if (OurCmp(str, "darkkhaki")) return ToColor(0x6BB7BD);
            else if (OurCmp(str, "darkolivegreen")) return ToColor(0x2F6B55);
            else if (OurCmp(str, "darkorchid")) return ToColor(0xCC3299);
            else if (OurCmp(str, "darksalmon")) return ToColor(0x7A96E9);
            else if (OurCmp(str, "darkslateblue")) return ToColor(0x8B3D48);
            else if (OurCmp(str, "darkturquoise")) return ToColor(0xD1CE00);
            else if (OurCmp(str, "deeppink")) return ToColor(0x9314FF);
            else if (OurCmp(str, "dimgrey")) return ToColor(0x696969);
            else if (OurCmp(str, "firebrick")) return ToColor(0x2222B2);
            else if (OurCmp(str, "forestgreen")) return ToColor(0x228B22);
            else if (OurCmp(str, "ghostwhite")) return ToColor(0xFFF8F8);
            else if (OurCmp(str, "gold")) return ToColor(0x00D7FF);
            else if (OurCmp(str, "greenyellow")) return ToColor(0x2FFFAD);
            else if (OurCmp(str, "hotpink")) return ToColor(0xB469FF);
            else if (OurCmp(str, "indigo")) return ToColor(0x82004B);
            else if (OurCmp(str, "khaki")) return ToColor(0x8CE6F0);
            else if (OurCmp(str, "lavenderblush")) return ToColor(0xF5F0FF);
            else if (OurCmp(str, "lemonchiffon")) return ToColor(0xCDFAFF);
            else if (OurCmp(str, "lightcoral")) return ToColor(0x8080F0);
            else if (OurCmp(str, "lightgoldenrodyellow")) return ToColor(0xD2FAFA);
            else if (OurCmp(str, "lightgrey")) return ToColor(0xD3D3D3);
            else if (OurCmp(str, "lightsalmon")) return ToColor(0x7AA0FF);
            else if (OurCmp(str, "lightskyblue")) return ToColor(0xFACE87);
            else if (OurCmp(str, "lightsteelblue")) return ToColor(0xDEC4B0);
            else if (OurCmp(str, "limegreen")) return ToColor(0x32CD32);
            else if (OurCmp(str, "magenta")) return ToColor(0xFF00FF);
            else if (OurCmp(str, "mediumblue")) return ToColor(0xCD0000);
            else if (OurCmp(str, "mediumpurple")) return ToColor(0xDB7093);
            else if (OurCmp(str, "mediumslateblue")) return ToColor(0xEE687B);
            else if (OurCmp(str, "mediumturquoise")) return ToColor(0xCCD148);
            else if (OurCmp(str, "midnightblue")) return ToColor(0x701919);
            else if (OurCmp(str, "mistyrose")) return ToColor(0xE1E4FF);
            else if (OurCmp(str, "navajowhite")) return ToColor(0xADDEFF);
            else if (OurCmp(str, "olivedrab")) return ToColor(0x238E6B);
            else if (OurCmp(str, "orangered")) return ToColor(0x0045FF);
            else if (OurCmp(str, "goldenrod")) return ToColor(0x20A5DA);
            else if (OurCmp(str, "honeydew")) return ToColor(0xF0FFF0);
            else if (OurCmp(str, "indianred")) return ToColor(0x5C5CCD);
            else if (OurCmp(str, "ivory")) return ToColor(0xF0FFFF);
            else if (OurCmp(str, "lavender")) return ToColor(0xFAE6E6);
            else if (OurCmp(str, "lawngreen")) return ToColor(0x00FC7C);
            else if (OurCmp(str, "lightblue")) return ToColor(0xE6D8AD);
            else if (OurCmp(str, "lightcyan")) return ToColor(0xFFFFE0);
            else if (OurCmp(str, "lightgreen")) return ToColor(0x90EE90);
            else if (OurCmp(str, "lightpink")) return ToColor(0xC1B6FF);
            else if (OurCmp(str, "lightseagreen")) return ToColor(0xAAB220);
            else if (OurCmp(str, "lightslategrey")) return ToColor(0x998877);
            else if (OurCmp(str, "lightyellow")) return ToColor(0xE0FFFF);
            else if (OurCmp(str, "linen")) return ToColor(0xE6F0FA);
            else if (OurCmp(str, "mediumaquamarine")) return ToColor(0xAACD66);
            else if (OurCmp(str, "mediumorchid")) return ToColor(0xD355BA);
            else if (OurCmp(str, "mediumseagreen")) return ToColor(0x71B33C);
            else if (OurCmp(str, "mediumspringgreen")) return ToColor(0x9AFA00);
            else if (OurCmp(str, "mediumvioletred")) return ToColor(0x8515C7);
            else if (OurCmp(str, "mintcream")) return ToColor(0xFAFFF5);
            else if (OurCmp(str, "moccasin")) return ToColor(0xB5E4FF);
            else if (OurCmp(str, "oldlace")) return ToColor(0xE6F5FD);
            else if (OurCmp(str, "orange")) return ToColor(0x00A5FF);
            else if (OurCmp(str, "orchid")) return ToColor(0xD670DA);
            else if (OurCmp(str, "palegoldenrod")) return ToColor(0xAAE8EE);
            else if (OurCmp(str, "paleturquoise")) return ToColor(0xEEEEAF);
            else if (OurCmp(str, "papayawhip")) return ToColor(0xD5EFFF);
            else if (OurCmp(str, "peru")) return ToColor(0x3F85CD);
            else if (OurCmp(str, "plum")) return ToColor(0xDDA0DD);
            else if (OurCmp(str, "rosybrown")) return ToColor(0x8F8FBC);
            else if (OurCmp(str, "saddlebrown")) return ToColor(0x13458B);
            else if (OurCmp(str, "sandybrown")) return ToColor(0x60A4F4);
            else if (OurCmp(str, "seashell")) return ToColor(0xEEF5FF);
            else if (OurCmp(str, "skyblue")) return ToColor(0xEBCE87);
            else if (OurCmp(str, "slategrey")) return ToColor(0x908070);
            else if (OurCmp(str, "springgreen")) return ToColor(0x7FFF00);
            else if (OurCmp(str, "tan")) return ToColor(0x8CB4D2);
            else if (OurCmp(str, "tomato")) return ToColor(0x4763FF);
            else if (OurCmp(str, "violet")) return ToColor(0xEE82EE);
            else if (OurCmp(str, "whitesmoke")) return ToColor(0xF5F5F5);
            else if (OurCmp(str, "palegreen")) return ToColor(0x98FB98);
            else if (OurCmp(str, "palevioletred")) return ToColor(0x9370DB);
            else if (OurCmp(str, "peachpuff")) return ToColor(0xB9DAFF);
            else if (OurCmp(str, "pink")) return ToColor(0xCBC0FF);
            else if (OurCmp(str, "powderblue")) return ToColor(0xE6E0B0);
            else if (OurCmp(str, "royalblue")) return ToColor(0xE16941);
            else if (OurCmp(str, "salmon")) return ToColor(0x7280FA);
            else if (OurCmp(str, "seagreen")) return ToColor(0x578B2E);
            else if (OurCmp(str, "sienna")) return ToColor(0x2D52A0);
            else if (OurCmp(str, "slateblue")) return ToColor(0xCD5A6A);
            else if (OurCmp(str, "snow")) return ToColor(0xFAFAFF);
            else if (OurCmp(str, "steelblue")) return ToColor(0xB48246);
            else if (OurCmp(str, "thistle")) return ToColor(0xD8BFD8);
            else if (OurCmp(str, "turquoise")) return ToColor(0xD0E040);
            else if (OurCmp(str, "wheat")) return ToColor(0xB3DEF5);
            else if (OurCmp(str, "yellowgreen")) return ToColor(0x32CD9A);
            else if (OurCmp(str, "transparent")) return ToColor(0xFFFFFF);

            // No name matched, so IsColor is cleared. Only the rgb form or a leading '#' sets it
            // again; a bare hex string without '#' still yields a color but leaves IsColor false.
            IsColor = false;

            if (str.Length > 3 && str[0] == 'r' && str[1] == 'g' && str[2] == 'b' && str[3] == '(')
            {
                n[0] = n[1] = n[2] = 0xFF;

                //rgb(0,200,90)
                i = 4;
                Len = str.Length;
                // Len is capped at 50, so a long string is read only within its first 50
                // characters.
                if (Len > 50) Len = 50;
                string SubStr = "";
                // Each of the three passes collects the characters from i up to the next ',' or
                // ')' and converts them with ToInt. Trace for "rgb(0,200,90)": pass one reads "0"
                // and stops at index 5, so i becomes 6; pass two reads "200", stops at 9 and sets
                // i to 10; pass three reads "90" up to the ')' at 12. All three slots are assigned
                // on every call, even when the text runs out and SubStr stays empty.
                for (ss = 0; ss < 3; ss++)
                {
                    for (t = i; t < Len; t++)
                    {
                        if ((str[t] == ',') || str[t] == ')') break;
                        // Spaces are not skipped, so "rgb(0, 200, 90)" passes " 200" to ToInt as
                        // it stands.
                        SubStr += str[t];
                    }
                    n[ss] = ToInt(SubStr);
                    SubStr = "";
                    i = t + 1;
                }
                IsColor = true;
                // Color.FromArgb throws ArgumentException when a component falls outside 0 to 255.
                return Color.FromArgb(n[0], n[1], n[2]);
            }

            // A leading '#' marks the string as a color and moves the read start past it. Without
            // the '#', the digits are read from index 0.
            if (str[0] == '#')
            {
                IsColor = true;
                i = 1;
            }
            // Pairs of hex digits are read in order red, green, blue. A short string leaves the
            // missing components at 0. Example: "#1020" gives red 0x10, green 0x20, blue 0.
            // Three digits after '#' are the short form, each digit doubled: "#fc0" is "#ffcc00".
            Len = str.Substring(i).Length;
            // The doubling requires IsColor, so three bare digits without '#' are not expanded.
            // For example, "abc" gives red from its first two digits, while green and blue stay 0.
            if (IsColor && Len == 3)
            {
                str = new string(new char[] { str[i], str[i], str[i + 1], str[i + 1], str[i + 2], str[i + 2] });
                // The rebuilt string has no '#', so i returns to 0 and Len becomes 6 for the pair
                // reads below.
                i = 0;
                Len = 6;
            }
            if (Len >= 2) n[0] = HexStrToDec(str.Substring(i), 2);
            if (Len >= 4) n[1] = HexStrToDec(str.Substring(i + 2), 2);
            if (Len >= 6) n[2] = HexStrToDec(str.Substring(i + 4), 2);

            return Color.FromArgb(n[0], n[1], n[2]);
        }

        #region LoadStyles
        /// <summary>
        /// Ends the current paragraph unless html.ParaEnded says it has already ended; in that case
        /// it returns true without sending anything. A pending line break is handed to DelLastBreak
        /// before SendMarker sends e.ParaChar with UseParaSpacing passed through, and the result is
        /// SendMarker's status.
        /// </summary>
        internal bool TerminatePrevLine(hc.ClsHtml html, bool UseParaSpacing)
        {
            if (html.ParaEnded) return true;
            if (html.LineBreak) DelLastBreak(html, '\u000F');
            bool Stat = SendMarker(html, e.ParaChar, UseParaSpacing);
            return Stat;
        }

        /// <summary>
        /// Reads words until the group that is open at the call has closed, returning 0 on that
        /// close and 1 if GetHtmlWord fails first. n records the starting GroupLevel, and only a
        /// group end that drops below it stops the loop, so nested groups are read through.
        /// Example: called at level 3, an inner group that opens to 4 and closes back to 3 does not
        /// stop it; the close that brings the level to 2 does.
        /// </summary>
        internal int SkipHtmlGroup(hc.ClsHtml html)
        {
            int n = 0;

            n = html.GroupLevel;
            for (; ; )
            {
                if (!GetHtmlWord(html)) return 1;
                if (html.GroupEnd && html.GroupLevel < n)
                {
                    break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads a charset name from a content string into e.DocHtmlCharSet and maps it to a number
        /// through the parallel tables hc.HtmlCharSet and hc.WinCharSet, storing the result in
        /// e.DocWinCharSet. Every path returns true, including when no "charset" text or no value
        /// is found.
        /// </summary>
        internal bool SetCharSet(hc.ClsHtml html, string content)
        {
            int i, ci;
            int NewCharSet = 1;
            bool ReInitFonts = true;

            // Lower-casing first makes the "charset" search case-insensitive and leaves
            // e.DocHtmlCharSet in lower case for the comparisons below.
            content = content.ToLower();
            if ((ci = content.IndexOf("charset")) < 0) return true;
            e.DocHtmlCharSet = "";
            string CharSetLine = content.Substring(ci);
            // The value may follow either '=' or ':'.
            if (!ExtractHtmlAttrib2(CharSetLine, "charset", out e.DocHtmlCharSet, '=', ':')) return true;
            if (string.Compare(e.DocHtmlCharSet, "UTF-8", true) == 0) html.IsUTF8 = true;

            for (i = 0; i < hc.TotalCharSets; i++)
                if (OurCmp(hc.HtmlCharSet[i], e.DocHtmlCharSet)) break;
            if (i == hc.TotalCharSets) NewCharSet = 1;//Default to English charset
            else NewCharSet = hc.WinCharSet[i];
            ReInitFonts = true;
            // Fonts are reset only when the number really changes. 0 and 1 count as the same in
            // one direction: a change from 0 to 1 keeps the fonts, but a change from 1 to 0 resets
            // them.
            if (NewCharSet == e.DocWinCharSet) ReInitFonts = false;
            if (NewCharSet == 1 && e.DocWinCharSet == 0) ReInitFonts = false;
            e.DocWinCharSet = NewCharSet;

            // For iso-8859-5, a 256-entry map is built. Codes below 160 map to themselves, and a
            // code i from 160 up maps to 1024 + (i - 160), so 160 becomes 1024 and 255 becomes
            // 1119. This method sets e.UseCharMap but never clears it.
            if (strcmpi(e.DocHtmlCharSet, "iso-8859-5") == 0)
            {
                e.DocCharMap = new char[256];
                for (i = 0; i < 256; i++)
                {
                    e.DocCharMap[i] = (char)i;
                    if (i >= 160) e.DocCharMap[i] = (char)(1024 + (i - 160));
                }
                e.UseCharMap = true;
            }
            if (ReInitFonts)
            {
                // Only the first 20 e.HtsFont entries are marked unused, so e.HtsFont must hold at
                // least 20 entries.
                for (i = 0; i < 20; i++)
                    e.HtsFont[i].InUse = false;
            }
            return true;
        }

        /// <summary>
        /// Resets the group's style state (the used-property masks, StyId to -1 and EleClass), then
        /// applies stylesheet entries for each class in the tag's class attribute. Classes are
        /// split on spaces or commas, empty pieces are skipped, and each class goes to
        /// SetStyleInfo2 in order, so a later class overrides properties set by an earlier one.
        /// Example: "a  b,c" gives calls for "a", "b" and "c".
        /// </summary>
        internal bool SetStyleInfo(hc.ClsHtml html, int CurGroup)
        {
            int st, ee, len;
            string EleClass = "";
            string SubClass = "";
            hc.ClsHtmlGroup g = html.group[CurGroup];
            g.StyPropUsed = 0; g.StyProp2Used = 0;
            ExtractHtmlAttrib(html.CtrlArgs, "class", out EleClass);
            g.EleClass = EleClass;
            g.StyId = -1;
            len = EleClass.Length;
            // With no class attribute, SetStyleInfo2 still runs once with an empty class so that
            // element and id rules can apply.
            if (len == 0)
            {
                SetStyleInfo2(html, CurGroup, EleClass);
                return true;
            }
            // ee holds the start of the current token, or -1 between tokens. st == len acts as a
            // final separator, so the last token is flushed without a trailing delimiter.
            for (ee = -1, st = 0; st <= len; st++)
            {
                if (st == len || EleClass[st] == ' ' || EleClass[st] == ',')
                {
                    if (ee >= 0)
                    {
                        SubClass = EleClass.Substring(ee, st - ee);
                        SetStyleInfo2(html, CurGroup, SubClass);
                        ee = -1;
                    }
                }
                else if (ee == -1) ee = st;
            }
            return true;
        }

        /// <summary>
        /// Applies up to two e.HtsStyle entries to the current group. The first pass considers only
        /// entries without a class and the second only entries with one; within each pass, the
        /// first matching entry in table order wins. Unclassed matches are applied before classed
        /// ones, so classed properties override them, and g.StyId ends as the index of the last
        /// entry applied.
        /// </summary>
        internal bool SetStyleInfo2(hc.ClsHtml html, int CurGroup, string EleClass)
        {
            int i, j;
            string EleId = "", element;
            hc.ClsHtsStyle pStyle;
            hc.ClsHtmlGroup g = html.group[CurGroup];
            bool Match = false, StEleMatch = false, StClassMatch = false, StIdMatch = false;
            bool StEleExists = false, StClassExists = false, StIdExists = false, DocClassGiven = false, DocIdGiven = false;
            bool HyphenPass = false;

            ExtractHtmlAttrib(html.CtrlArgs, "id", out EleId);
            element = html.CurWord; g.EleName = element;

            // The loop's update expression sets HyphenPass, so both continue statements below move
            // into the second pass. The second pass always leaves by break or return.
            for (HyphenPass = false; ; HyphenPass = true)
            {
                pStyle = null;
                for (j = 0; j < e.TotalStyles; j++)
                {
                    Match = false;
                    //The doc releated variables are derived for a particular HTML tag and its inline attribtues
                    StEleMatch = (0 == String.Compare(e.HtsStyle[j].element, element, true));
                    StClassMatch = (0 == String.Compare(e.HtsStyle[j].EleClass, EleClass, true));
                    StIdMatch = (0 == String.Compare(e.HtsStyle[j].EleId, EleId, true));

                    //The Style sheet info variables are derived from all the defined stylesheets in the head section of the page
                    StEleExists = (e.HtsStyle[j].element.Length > 0 && 0 != String.Compare(e.HtsStyle[j].element, "*", true));
                    StClassExists = e.HtsStyle[j].EleClass.Length > 0;
                    StIdExists = e.HtsStyle[j].EleId.Length > 0;
                    DocClassGiven = (EleClass.Length > 0);
                    DocIdGiven = (EleId.Length > 0);

                    if (HyphenPass && !StClassExists) continue;
                    if (!HyphenPass && StClassExists != false) continue;//Execute classed or non classed in any of the 2 passes
                    // With an id on the tag, the entry's id must match, its class must match when
                    // the tag has a class, and an element it names other than "*" must match the
                    // tag. With neither id nor class on the tag, only an entry that names this
                    // element and has no class and no id matches.
                    if (DocIdGiven)
                    {
                        if (StIdMatch)
                            if (!DocClassGiven || StClassMatch)
                                if (!StEleExists || StEleMatch)
                                    Match = true;
                    }
                    else if (DocClassGiven)
                    {
                        // Without an id, a class match needs the element to match only when the
                        // entry names one. An entry whose class differs matches only if it has no
                        // class, names this element and has an empty id, since EleId is empty on
                        // this branch.
                        if (StClassMatch)
                        {
                            if (!DocIdGiven || StIdMatch)
                                if (!StEleExists || StEleMatch)
                                    Match = true;
                        }
                        else
                        {
                            if (!StClassExists)
                                if (StEleMatch)
                                    if (StIdMatch)
                                        Match = true;

                        }
                    }
                    else if (StEleMatch && !StClassExists && !StIdExists) Match = true;

                    // A matching entry that names a parent also needs an enclosing group with that
                    // element name. The search walks outward from CurGroup - 1 and stops at the
                    // nearest such group. If the entry gives a parent class, only that nearest
                    // same-named ancestor's class is compared, case-insensitively.
                    if (Match && e.HtsStyle[j].parent.Length > 0)
                    {
                        for (i = CurGroup - 1; i >= 0; i--)
                            if (0 == String.Compare(html.group[i].EleName, e.HtsStyle[j].parent, true)) break;
                        if (i < 0) Match = false;
                        if (Match)
                        {
                            // ExtractStyles leaves ParentClass unset when the parent selector has
                            // no '.', so a null value is turned into "" before its Length is read.
                            if (e.HtsStyle[j].ParentClass == null) e.HtsStyle[j].ParentClass = "";
                            if (e.HtsStyle[j].ParentClass.Length > 0 && 0 != String.Compare(e.HtsStyle[j].ParentClass, html.group[i].EleClass, true))
                                Match = false;
                        }
                    }

                    if (Match)
                    {
                        pStyle = e.HtsStyle[j];
                        g.StyId = j;
                        break;
                    }
                }

                if (pStyle != null)
                {
                    ApplyStyle(html, g, pStyle);
                    if (!HyphenPass) continue;
                    break;
                }
                if (!HyphenPass)
                {
                    HyphenPass = true;
                    continue;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Copies onto the group every property whose bit is set in the style's PropUsed or
        /// Prop2Used mask, and ORs those masks into the group's masks. The masks therefore
        /// accumulate across several styles applied to one group, and properties whose bit is clear
        /// keep the group's earlier values.
        /// </summary>
        internal bool ApplyStyle(hc.ClsHtml html, hc.ClsHtmlGroup pGroup, hc.ClsHtsStyle pStyle)
        {
            pGroup.StyPropUsed |= pStyle.PropUsed;
            pGroup.StyProp2Used |= pStyle.Prop2Used;

            // Bit 0x100 sets both StyColor here and TextColor further down; 0x200 likewise sets
            // both StyBkColor and TextBkColor.
            if (True(pStyle.PropUsed & 0x100)) pGroup.StyColor = pStyle.color;
            if (True(pStyle.PropUsed & 0x200)) pGroup.StyBkColor = pStyle.BkColor;
            if (True(pStyle.PropUsed & 0x1)) pGroup.LeftIndent = pStyle.LeftIndent;
            if (True(pStyle.PropUsed & 0x2)) pGroup.RightIndent = pStyle.RightIndent;
            if (True(pStyle.PropUsed & 0x4)) pGroup.FirstIndent = pStyle.FirstIndent;
            if (True(pStyle.PropUsed & 0x100000)) pGroup.SpaceBefore = pStyle.SpaceBefore;
            if (True(pStyle.PropUsed & 0x200000)) pGroup.SpaceAfter = pStyle.SpaceAfter;
            if (True(pStyle.PropUsed & 0x10000))
            {
                // The alignment bits are cleared first, and then replaced by the style's masked
                // bits. Other ParaFlags bits on the group are kept.
                hc.ResetUintFlag(ref pGroup.ParaFlags, 0xC03);
                pGroup.ParaFlags |= (pStyle.ParaFlags & 0xC03);
            }
            if (True(pStyle.PropUsed & 0x40))
            {
                // TwipsSize is in twips, at 20 per point, and integer division drops the
                // remainder: 240 gives 12, and 250 also gives 12. A negative size leaves PointSize
                // unchanged.
                if (pStyle.TwipsSize >= 0) pGroup.PointSize = pStyle.TwipsSize / 20;
            }
            if (True(pStyle.PropUsed & 0x80))
                if (pStyle.TypeFace != null && pStyle.TypeFace.Length > 0) pGroup.FontFace = pStyle.TypeFace;
            // In each of these pairs, the style's FontStyles decides the group's flag in both
            // directions, so a flagged style can clear a bit left by an earlier style as well as
            // set it.
            if (True(pStyle.PropUsed & 0x8))
                if (True(pStyle.FontStyles & 0x4)) pGroup.style |= 0x4;
                else hc.ResetUintFlag(ref pGroup.style, 0x4);
            if (True(pStyle.PropUsed & 0x10))
                if (True(pStyle.FontStyles & 0x20000)) pGroup.style |= 0x20000;
                else hc.ResetUintFlag(ref pGroup.style, 0x20000);
            if (True(pStyle.PropUsed & 0x20))
                if (True(pStyle.FontStyles & 0x2)) pGroup.style |= 0x2;
                else hc.ResetUintFlag(ref pGroup.style, 0x2);
            if (True(pStyle.PropUsed & 0x400))
                if (True(pStyle.FontStyles & 0x1)) pGroup.style |= 0x1;
                else hc.ResetUintFlag(ref pGroup.style, 0x1);
            if (True(pStyle.PropUsed & 0x800))
                if (True(pStyle.FontStyles & 0x8)) pGroup.style |= 0x8;
                else hc.ResetUintFlag(ref pGroup.style, 0x8);
            if (True(pStyle.PropUsed & 0x1000000))
                if (True(pStyle.FontStyles & 0x40)) pGroup.style |= 0x40;
                else hc.ResetUintFlag(ref pGroup.style, 0x40);

            if (True(pStyle.PropUsed & 0x8000000)) pGroup.expand = pStyle.expand;
            if (True(pStyle.PropUsed & 0x100)) pGroup.TextColor = pStyle.color;
            if (True(pStyle.PropUsed & 0x200)) pGroup.TextBkColor = pStyle.BkColor;
            if (True(pStyle.PropUsed & 0x20000)) pGroup.width = pStyle.width;
            // This bit only ever adds 0x40 to ParaFlags1 and never clears it.
            if (True(pStyle.PropUsed & 0x2000000)) pGroup.ParaFlags1 |= 0x40;

            if (True(pStyle.Prop2Used & 0x1)) pGroup.sty.BrdrTopWidth = pStyle.BrdrTopWidth;
            if (True(pStyle.Prop2Used & 0x4)) pGroup.sty.BrdrBotWidth = pStyle.BrdrBotWidth;
            if (True(pStyle.Prop2Used & 0x10)) pGroup.sty.BrdrLeftWidth = pStyle.BrdrLeftWidth;
            if (True(pStyle.Prop2Used & 0x40)) pGroup.sty.BrdrRightWidth = pStyle.BrdrRightWidth;
            if (True(pStyle.Prop2Used & 0x2)) pGroup.sty.BrdrTopColor = pStyle.BrdrTopColor;
            if (True(pStyle.Prop2Used & 0x8)) pGroup.sty.BrdrBotColor = pStyle.BrdrBotColor;
            if (True(pStyle.Prop2Used & 0x20)) pGroup.sty.BrdrLeftColor = pStyle.BrdrLeftColor;
            if (True(pStyle.Prop2Used & 0x80)) pGroup.sty.BrdrRightColor = pStyle.BrdrRightColor;

            // The test reads the group's accumulated StyProp2Used. Bit 0x1000 from any style
            // applied earlier to this group therefore also clears bits 0xC00000 from both masks.
            if (True(pGroup.StyProp2Used & 0x1000))
            {
                hc.ResetUintFlag(ref pGroup.StyPropUsed, 0xC00000);
                hc.ResetUintFlag(ref pGroup.sty.PropUsed, 0xC00000);
            }
            return true;
        }

        /// <summary>
        /// Parses the buffered style text e.pStyleBuf one rule at a time: each "selector {
        /// properties }" body goes to GetStyleProps, and the selector goes with the resulting style
        /// to ExtractStyles. The buffer is set to null at the end, so a second call returns at once
        /// until new text is buffered.
        /// </summary>
        internal bool LoadStyle(hc.ClsHtml html)
        {
            int i, StyleLen;
            char ch;
            int SelStart, SelLen, PropStart, PropLen;
            hc.ClsHtsStyle pStyle = new hc.ClsHtsStyle();
            if (e.pStyleBuf == null) return true;
            StyleLen = e.pStyleBuf.Length;

            for (i = 0; i < StyleLen; i++)
            {
                ch = e.pStyleBuf[i];
                // The HTML comment markers "<!--" and "-->" are skipped as bare tokens, so rules
                // between them still load. The loop's i++ steps past the marker's last character.
                if (ch == '<' && i + 3 < StyleLen && e.pStyleBuf[i + 1] == '!' && e.pStyleBuf[i + 2] == '-' && e.pStyleBuf[i + 3] == '-') i += 3;
                else if (ch == '-' && i + 2 < StyleLen && e.pStyleBuf[i + 1] == '-' && e.pStyleBuf[i + 2] == '>') i += 2;
                else if (ch == '/' && i + 1 < StyleLen && e.pStyleBuf[i + 1] == '*')
                {
                    i += 2;
                    for (; i < StyleLen; i++)
                        if (e.pStyleBuf[i] == '*' && i + 1 < StyleLen && e.pStyleBuf[i + 1] == '/')
                        {
                            i++; break;
                        }
                    continue;
                }
                else
                {
                    if (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n') continue;
                    // An @import statement is skipped up to its ';'. Substring(i + 1) still works
                    // for a final '@', because it then returns an empty string.
                    if (ch == '@' && 0 == string.Compare(e.pStyleBuf.Substring(i + 1), 0, "import", 0, 6))
                    {
                        i++;
                        for (; i < StyleLen; i++) if (e.pStyleBuf[i] == ';') break;
                        continue;
                    }

                    // The selector runs from here to the '{'. A missing '{' or an empty selector
                    // ends parsing and drops the rest of the buffer.
                    SelStart = i;
                    for (; i < StyleLen; i++)
                        if (e.pStyleBuf[i] == '{') break;
                    if (i == StyleLen) break;
                    SelLen = i - SelStart;
                    if (SelLen <= 0) break;
                    PropStart = i + 1;
                    // If no '}' follows, the property text runs to the end of the buffer. After
                    // the two calls, the for loop's i++ moves past the '}'.
                    for (; i < StyleLen; i++)
                        if (e.pStyleBuf[i] == '}') break;
                    PropLen = i - PropStart;

                    // Both calls get a substring that runs to the end of the buffer plus a length,
                    // so each callee must respect that length. ExtractStyles reads the character
                    // at SelLen, which here is the '{'.
                    GetStyleProps(html, e.pStyleBuf.Substring(PropStart), PropLen, out pStyle);
                    ExtractStyles(html, e.pStyleBuf.Substring(SelStart), SelLen, pStyle);
                }
            }

            e.pStyleBuf = null;
            return true;
        }

        /// <summary>
        /// Adds one e.HtsStyle entry per comma-separated selector in the first SelLen characters of
        /// pSel. Each entry is built from pStyle.Copy() and given its own element, class, id,
        /// parent and parent class. Example: "h1, div p.note" gives one entry for element "h1" and
        /// one for element "p" with class "note" and parent "div".
        /// </summary>
        internal bool ExtractStyles(hc.ClsHtml html, string pSel, int SelLen, hc.ClsHtsStyle pStyle)
        {
            string temp, temp2;
            temp = temp2 = "";
            int i, j;
            bool GotEleName = false;

            // i == SelLen acts as a final comma, but pSel[i] is read before that test, so pSel
            // must extend past SelLen.
            for (i = 0; i <= SelLen; i++)
            {
                if (pSel[i] == ',' || i == SelLen)
                {
                    // Only one trailing '\n' is removed. Any other whitespace apart from spaces
                    // stays part of the name.
                    if (temp.Length > 0 && temp[temp.Length - 1] == '\n') temp = temp.Substring(0, temp.Length - 1);

                    // When the table is full, it grows to MaxStyles + 1 slots, with MaxStyles
                    // raised to 50 above the current count. SetStyleInfo2 scans entries up to
                    // e.TotalStyles.
                    if (e.TotalStyles >= e.MaxStyles || e.HtsStyle == null)
                    {
                        e.MaxStyles = e.TotalStyles + 50;
                        if (e.HtsStyle == null) e.HtsStyle = new hc.ClsHtsStyle[e.MaxStyles+1];
                        else e.HtsStyle = ReAlloc(e.HtsStyle, e.MaxStyles + 1);
                    }
                    e.HtsStyle[e.TotalStyles] = pStyle.Copy();
                    e.HtsStyle[e.TotalStyles].element = temp;
                    // The part before the first '.' or '#' is the element; text after a '.' is the
                    // class, and text after a '#' is the id. So ".x" has an empty element, "#main"
                    // gives id "main", and "p.a#b" keeps "a#b" as its class.
                    for (j = 0; j < temp.Length; j++) if (temp[j] == '.' || temp[j] == '#') break;
                    e.HtsStyle[e.TotalStyles].element = temp.Substring(0, j);
                    e.HtsStyle[e.TotalStyles].EleClass = e.HtsStyle[e.TotalStyles].EleId = "";
                    if (j < temp.Length && temp[j] == '.') e.HtsStyle[e.TotalStyles].EleClass = temp.Substring(j + 1);
                    if (j < temp.Length && temp[j] == '#') e.HtsStyle[e.TotalStyles].EleId = temp.Substring(j + 1);

                    e.HtsStyle[e.TotalStyles].parent = temp2;
                    // The parent name stops at '.', '#' or '\n' and is trimmed. A parent id after
                    // '#' is not stored, and a parent class is stored only when a '.' follows the
                    // name.
                    for (j = 0; j < temp2.Length; j++)
                        if (temp2[j] == '.' || temp2[j] == '#' || temp2[j] == '\n') break;
                    e.HtsStyle[e.TotalStyles].parent = temp2.Substring(0, j);
                    e.HtsStyle[e.TotalStyles].parent = e.HtsStyle[e.TotalStyles].parent.Trim();
                    if (temp2.Length > j && temp2[j] == '.')
                    {
                        string TempClass = temp2.Substring(j + 1);
                        e.HtsStyle[e.TotalStyles].ParentClass = TempClass;
                        for (j = 0; j < TempClass.Length; j++)
                            if (TempClass[j] == '.' || TempClass[j] == '#' || TempClass[j] == '\n') break;
                        e.HtsStyle[e.TotalStyles].ParentClass = TempClass.Substring(0, j);
                        e.HtsStyle[e.TotalStyles].ParentClass = e.HtsStyle[e.TotalStyles].ParentClass.Trim();
                    }

                    e.TotalStyles++;
                    if (i == SelLen) break;
                    temp = temp2 = "";
                    GotEleName = false;
                }
                else if (pSel[i] == ' ') GotEleName = true;
                else
                {
                    // A space ends a name, and when another character follows, the finished name
                    // becomes the parent and a new name begins. Only the last two names survive,
                    // so "ul li a" keeps parent "li" and element "a". Spaces after a comma do
                    // nothing because temp is still empty.
                    if (GotEleName && temp.Length > 0) { temp2 = temp; temp = ""; }
                    temp += pSel[i];
                    GotEleName = false;
                }
            }
            return true;
        }
        #endregion
    }
}
