/*
 * Reads HTML input one character at a time and splits a tag into its name and argument text,
 * tracking how tags nest. GetHtmlCharRaw takes characters first from a pushback stack, then from a
 * file through a refillable text buffer, or else from an in-memory buffer. GetHtmlChar adds
 * detection of a leading UTF-8 byte order mark and an optional character map. PushHtmlChar lets
 * readers put characters back. ExtractHtmlControl reads up to the closing '>', sets the begin/end
 * flags, and on a group start flushes pending text before opening a new group level with
 * PushHtmlGroup.
 */
using System;

namespace CalvoTia.HT
{
    partial class CIn : COp
    {
        /// <summary>
        /// Reads the tag body one character at a time. Characters before the first space form the
        /// tag name in buf, and the rest form the arguments in ctl; both reuse curlen as their
        /// length. A non-empty CtrlWord skips reading and is taken as the name. Returns false only
        /// when SendHtmlText fails.
        /// </summary>
        internal bool ExtractHtmlControl(hc.ClsHtml html, string CtrlWord)
        {
            int bufMax = 300;
            int ctlMax = 300;
            long curlen;
            var buf = new char[bufMax + 1];
            var ctl = new char[ctlMax + 1];
            char ch = '\0', last = '\0', ulast = '\0';
            char QuoteChar;
            bool FoundSpace;
            bool InQuote;
            bool CmtWord;

            QuoteChar = '"';
            FoundSpace = false;
            CmtWord = false;

            curlen = 0;
            html.CtrlArgs = html.CurWord = "";
            html.IsControlWord = true;

            if (CtrlWord != null && CtrlWord.Length > 0)
            {
                html.CurWord = CtrlWord;
                curlen = CtrlWord.Length;
            }
            else
            {
                InQuote = false;
                for (; ; )
                {
                    if (!GetHtmlChar(html)) break;

                    // Each buffer is replaced by a larger array from ReAlloc while 20 slots of
                    // headroom remain. For example, at curlen 281 the test is 301 > 300, so the
                    // new size is 381.
                    if (!FoundSpace && curlen + 20 > bufMax)
                    {
                        bufMax = (int)curlen + 100;
                        buf = ReAlloc(buf, bufMax + 1);
                    }

                    if (FoundSpace && curlen + 20 > ctlMax)
                    {
                        ctlMax = (int)curlen + 100;
                        ctl = ReAlloc(ctl, ctlMax + 1);
                    }

                    ulast = last;
                    last = ch;
                    ch = html.CurChar;
                    // A '>' closes the tag only outside double quotes and outside a comment.
                    // Inside a comment, only "-->" ends it, which is detected through the two
                    // previous characters.
                    if (ch == '>')
                    {
                        if (last == '-' && ulast == '-')
                        {
                            if (CmtWord)
                            {
                                // A finished comment yields no word at all, and IsControlWord is
                                // cleared so callers can tell it was not a tag.
                                html.CtrlArgs = html.CurWord = "";
                                html.WordLen = 0;
                                html.IsControlWord = false;
                                return true;
                            }
                        }
                        else if (!CmtWord && !InQuote)
                            break;
                    }

                    if (ch == QuoteChar && !InQuote)
                        InQuote = true;
                    else if (ch == QuoteChar)
                    {
                        if (InQuote)
                            InQuote = false;
                    }
                    // Line breaks and tabs are dropped before any text and inside quotes. Right
                    // after a space they are also dropped, so such runs collapse. Anywhere else
                    // they become one space.
                    if (ch == '\r' || ch == '\n' || ch == '\t')
                    {
                        if (curlen == 0)
                            continue;
                        if (last == ' ' || InQuote)
                            continue;
                        ch = ' ';
                    }
                    // The first space ends the tag name. From then on, characters go to ctl
                    // starting again at index 0.
                    if (ch == ' ' && !FoundSpace && !CmtWord)
                    {
                        html.CurWord = new string(buf, 0, (int)curlen);
                        html.WordLen = (int)curlen;
                        curlen = 0;
                        FoundSpace = true;
                    }
                    else
                    {
                        // Characters with code 26 or lower are never stored. Once in a comment,
                        // nothing further is stored.
                        if (!CmtWord && ch > 26)
                        {
                            if (FoundSpace)
                                ctl[curlen] = ch;
                            else
                                buf[curlen] = ch;

                            curlen++;
                        }

                        // A name that begins with "!--" switches to comment mode before any space
                        // could split it.
                        if (!CmtWord && curlen == 3 && buf[0] == '!' && buf[1] == '-' && buf[2] == '-')
                            CmtWord = true;
                    }

                }

                if (FoundSpace)
                    html.CtrlArgs = new string(ctl, 0, (int)curlen);
                else
                {
                    html.CurWord = new string(buf, 0, (int)curlen);
                    html.WordLen = (int)curlen;
                }
            }

            // GroupBegin and GroupEnd are only ever set here, never cleared. A leading '/' marks a
            // closing tag, and any other tag begins a group.
            html.CurWord = html.CurWord.Trim();
            html.CtrlArgs = html.CtrlArgs.Trim();

            if (html.CurWord.Length > 0 && html.CurWord[0] == '/')
            {
                html.GroupEnd = true;
                html.CurWord = html.CurWord.Substring(1);
            }
            else
                html.GroupBegin = true;

            if (html.GroupBegin)
            {
                // A trailing '/' marks a self-closing tag, so GroupBegin and GroupEnd are both
                // set. The slash is cut from the arguments if there are any, otherwise from the
                // name.
                if (FoundSpace)
                {
                    curlen = html.CtrlArgs.Length;
                    if (curlen > 0 && html.CtrlArgs[(int)(curlen - 1)] == '/')
                    {
                        html.GroupEnd = true;
                        curlen--;
                        html.CtrlArgs = html.CtrlArgs.Substring(0, (int)curlen);
                    }
                }
                else
                {
                    curlen = html.CurWord.Length;

                    if (curlen > 0 && html.CurWord[(int)(curlen - 1)] == '/')
                    {
                        html.GroupEnd = true;
                        curlen--;
                        html.CurWord = html.CurWord.Substring(0, (int)curlen);
                    }
                }
            }

            // Pending text is sent before the new level opens, so it stays with the enclosing
            // group.
            if (html.GroupBegin)
            {
                if (!SendHtmlText(html))
                    return false;

                PushHtmlGroup(html);
            }

            // Counts the tag in whichever group is current after any push. Closing tags count in
            // the current group.
            html.group[html.GroupLevel].ControlCount++;

            return true;
        }

        /// <summary>
        /// Decodes a UTF-8 sequence whose lead byte is in CurChar. Values outside 192 to 255 pass
        /// through unchanged. Continuation bytes come from GetHtmlCharRaw, so they bypass the
        /// character map. If input ends mid-sequence, the lead byte is returned.
        /// </summary>
        char ReadUTF8(hc.ClsHtml html, char CurChar)
        {
            var utf8masks = new uint[] {
                0b00000000000000000000000000000000,
                0b00000000000000000011000010000000,
                0b00000000000011100010000010000000,
                0b00000011110010000010000010000000,
                0b11111010000010000010000010000000,
                0b10000010000010000010000010000000
            };
            char thisch;
            uint value = 0;

            thisch = CurChar;
            if (thisch < 192 || thisch > 255)
                return thisch;

            int i, bytes;

            if (thisch < 224)
                bytes = 1;
            else if (thisch < 240)
                bytes = 2;
            else
                bytes = 3;

            // Each continuation byte shifts the total left 6 bits and is added whole. Subtracting
            // the constant for the sequence length then removes the marker bits; the bytes C3 A9
            // give U+00E9.
            value = thisch;

            for (i = 0; i < bytes; i++)
            {
                value <<= 6;
                if (!GetHtmlCharRaw(html)) return CurChar;
                value += html.CurChar;
            }

            value -= utf8masks[bytes];

            // A code point above 0xFFFF is a surrogate pair: the low half is read next.
            if (value > 0xFFFF)
            {
                // For U+1F600, value minus 0x10000 is 0xF600. That gives a high half of 0xD83D and
                // a low half of 0xDE00.
                html.CurChar = (char)(0xDC00 + ((value - 0x10000) & 0x3FF));
                PushHtmlChar(html);
                return (char)(0xD800 + ((value - 0x10000) >> 10));
            }
            return (char)value;
        }

        internal bool GetHtmlChar(hc.ClsHtml html)
        {
            // FilePos 0 means the next character is the first of the input, so this is the only
            // point where a UTF-8 byte order mark is looked for.
            bool first = html.FilePos == 0;
            if (!GetHtmlCharRaw(html)) return false;

            if(first && html.CurChar == 0xEF && !html.IsUnicodeFile)
            {
                var b1 = html.CurChar;
                if(!GetHtmlCharRaw(html)) return false;
                var b2 = html.CurChar;
                if(!GetHtmlCharRaw(html)) return false;
                var b3 = html.CurChar;
                if(b2 == 0xBB && b3 == 0xBF)
                {
                    html.IsUTF8 = true;
                    if(!GetHtmlCharRaw(html)) return false;
                }
                else
                {
                    // If the mark is absent, the two extra characters are pushed in reverse order.
                    // The stack is last-in first-out, so b2 and then b3 come back next, with b1 as
                    // the current character.
                    PushHtmlChar(html);
                    html.CurChar = b2;
                    PushHtmlChar(html);
                    html.CurChar = b1;
                }
            }
            // The map applies only to character codes below 256.
            if (e.UseCharMap && html.CurChar < 256)
                html.CurChar = e.DocCharMap[(int)html.CurChar];
            return true;
        }

        /// <summary>
        /// Returns false and sets eof when the input is exhausted. Each character taken, from any
        /// source, advances FilePos.
        /// </summary>
        internal bool GetHtmlCharRaw(hc.ClsHtml html)
        {
            bool first = html.FilePos == 0;
            if (html.StackLen > 0)
            {
                html.StackLen--;
                html.CurChar = html.stack[html.StackLen];
                html.FilePos++;
                return true;
            }

            html.eof = false;
            if (html.hFile != null)
            {
                if (html.TextIndex < html.TextLen)
                {
                    html.CurChar = html.text[html.TextIndex];
                    html.TextIndex++;
                    html.FilePos++;
                    return true;
                }

                // The first file read takes two bytes. A UTF-16 little-endian mark (FF FE) is
                // consumed and switches all later reads to two bytes per character. Otherwise
                // those bytes become the first buffer contents as single-byte characters.
                bool readDone = false;
                if (first)
                {
                    var firstBuf = new byte[2];
                    var x = html.hFile.Read(firstBuf, 0, firstBuf.Length);
                    if (x == firstBuf.Length && firstBuf[0] == 0xFF && firstBuf[1] == 0xFE)
                        html.IsUnicodeFile = true;
                    else
                    {
                        html.TextLen = x;
                        for (int i = 0; i < html.TextLen; i++)
                            html.text[i] = (char)firstBuf[i];
                        readDone = true;
                    }
                }

                if (!readDone && html.IsUnicodeFile)
                {
                    var buf = new byte[html.text.Length * 2];
                    // Byte pairs are combined low byte first. An odd trailing byte in a read is
                    // not counted as a character.
                    html.TextLen = html.hFile.Read(buf, 0, html.text.Length * 2) / 2;
                    for (int i = 0; i < html.TextLen; i++)
                        html.text[i] = (char)((buf[i * 2 + 1] << 8) + buf[i * 2]);
                }
                else if (!readDone)
                {
                    var buf = new byte[html.text.Length];
                    html.TextLen = html.hFile.Read(buf, 0, html.text.Length);
                    for (int i = 0; i < html.TextLen; i++)
                        html.text[i] = (char)buf[i];
                }

                if (html.TextLen == 0)
                {
                    html.eof = true;
                    return false;
                }

                html.TextIndex = 0;
                html.CurChar = html.text[html.TextIndex];
                html.TextIndex++;
                html.FilePos++;
                return true;
            }

            // A negative BufLen turns off the end-of-buffer check.
            if (html.BufLen >= 0 && html.BufIndex >= html.BufLen)
            {
                html.eof = true;
                return false;
            }

            html.CurChar = html.buf[html.BufIndex];
            html.BufIndex++;
            html.FilePos++;

            return true;
        }

        /// <summary>
        /// Opens a nested group by copying the parent group's state. Its control count and ignored
        /// levels are then reset, and it gets a fresh style. Levels stop at 99. Past that, outside
        /// server mode an error is printed; in server mode the current level is reset in place.
        /// </summary>
        internal bool PushHtmlGroup(hc.ClsHtml html)
        {
            if (html.GroupLevel + 1 < 100)
                html.GroupLevel++;
            else if (!tern.InServer)
                return PrintError("Ran out of Group Table for HTML data (GetHtmlWord).", 1);

            if (html.GroupLevel > 0)
                html.group[html.GroupLevel] = html.group[html.GroupLevel - 1].Copy();

            html.group[html.GroupLevel].ControlCount = 0;
            html.group[html.GroupLevel].IgnoredLevels = 0;
            html.group[html.GroupLevel].sty = new hc.ClsHtsStyle();

            return true;
        }

        /// <summary>
        /// The stack is last-in first-out. FilePos steps back so it keeps matching the next
        /// character to be read.
        /// </summary>
        internal bool PushHtmlChar(hc.ClsHtml html)
        {
            if (html.StackLen >= html.stack.Length)
                return PrintError("Out of HTML character stack.", 1);

            html.stack[html.StackLen] = html.CurChar;
            html.StackLen++;
            html.FilePos--;

            return true;
        }
    }

}
