/*
 * Turns the editor's document into HTML and writes it either to a file through a StreamWriter or
 * into a growing char buffer; it also handles the save-before-close prompt and the RTF save path.
 * HtsWrite sets up a ClsHtmlOut, writes the prologue, head and body tag, then hands the lines to
 * WriteHtmlBodyText. That method compares each line's heading, list, table, form, frame and font
 * state with the previous line's, and calls the Begin/End helpers to close and open tags in
 * nesting order. Every character goes through PutHtmlXlateChar or PutHtmlChar into html.text, and
 * FlushHtmlLine moves that line, indented and usually ended with CR LF, to the file or buffer.
 * Open-tag flags live on e (ParaOpened, LiOpen, CellOpen, RowOpen, SpanTagOpen, FontTagOpen,
 * StyleTagOpen, DivForPara) and on html, so each close helper must run before its flag is cleared.
 * A tag with attributes is always built as OpenHtmlTag, then WriteHtmlAttrib calls, then
 * CloseHtmlTag or CloseHtmlTag2.
 */
using CalvoTia.TE;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CalvoTia.HT
{

using int32=System.Int32;
using MSG=COp.MSG;
using StrTerField=CalvoTia.TE.tc.StrTerField;
using ClsHtmlOut=hc.ClsHtmlOut;

internal partial class COut:COp
{
    /// <summary>
    /// The constructor only passes Htn on to the COp base constructor; COut keeps no fields of its
    /// own here.
    /// </summary>
    internal COut(Htn Htn):base(Htn) {}

// Prompt check for modified file and save it before closing
public bool HtsClose(int output,string OutFile,out string HtmlText)
{
    // Gives true when the editor may go away and false when the close must be abandoned. A failed
    // save or a Cancel answer both count as abandoned. HtmlText is filled only when the chosen
    // save writes to a buffer.
    DialogResult            DlgRetVal;
    Htn                     TopHtn;

    // HtmlText is an out parameter, so it is set first; every return path, the delegating one
    // included, then leaves a defined value.
    HtmlText="";

    // When HtsGetTopWin returns a window other than this one, the whole close is handed to
    // e.TopHtn, and no prompt or disposal happens at this level.
    if ((TopHtn=e.HtsGetTopWin())!=e)
        //Window is child of another window, close Top (parent) window too
        return e.TopHtn.HtsClose(output,OutFile,out HtmlText);

    // The prompt appears only for an editable, modified document. A document in view mode, or one
    // with no changes, goes straight to disposal.
    if (!e.HtsInViewMode() && e.HtsModified())
        {
        // Yes saves with the same output mode and file name the caller passed to HtsClose. No
        // falls through to disposal and drops the changes. Cancel returns false.
        if ((DlgRetVal=ShowMessage("File Modified. Do You Wish to Save the Modifications?",e.FileName,MessageBoxButtons.YesNoCancel))==DialogResult.Yes)
            {
            if (!HtsSave(output,OutFile,out HtmlText))
                return(false);
            }
        else if (DlgRetVal==DialogResult.Cancel)
            return(false);
        }

    // Disposal is reached only after the user declined to save or a save succeeded. Every earlier
    // return leaves the editor alive, so the caller can keep the window open.
    e.tern.Dispose();

    return(true);
}

// Save to a file (output 0) or to a buffer (output 1).
// Documents that are not html are saved in rtf format.
public bool HtsSave(int output,string OutFile,out string HtmlText)
{
    // Picks between three HTML writes (prompt, file, buffer) and an RTF save. On success it clears
    // the editor's modified flag, so a later HtsClose does not prompt again.
    int             FileNameLen;
    bool            ReturnVal;
    string          HtmlText2;

    HtmlText="";

    FileNameLen=0;
    // Only file output checks the name length. For buffer output FileNameLen stays 0, which sends
    // a buffer request down the HTML branch below as HtsWrite(1).
    if (output==0) {
        FileNameLen=OutFile.Length;
        if (FileNameLen>256)
            return(PrintError("File name too int!",6));
        }

    // The dangling elses bind innermost first. With file output and an empty name, HtsWrite(2)
    // shows a save dialog. With a name it writes to that file with HtsWrite(0). A non-HTML
    // document with a file name goes to the RTF branch.
    if (e.IsHtmlFile || FileNameLen==0)
        if (output==0)
            if (FileNameLen==0)
                ReturnVal=HtsWrite(2,OutFile,out HtmlText2,false);
            else ReturnVal=HtsWrite(0,OutFile,out HtmlText2,false);
        else ReturnVal=HtsWrite(1,OutFile,out HtmlText,false);

    else  {             //Output rtf format
        // The output format is set before SaveTerFile is called, so the write uses format 2 rather
        // than whatever format was set before.
        tern.TerSetOutputFormat(2);
        if (output==0)
            ReturnVal=tern.SaveTerFile(OutFile);
        else  {
            HtmlText=tern.GetTerBuffer();
            if (HtmlText!=null)
                ReturnVal=true;
            else ReturnVal=false;
            }
        }

    // The modified flag is cleared only on success, so after a failed save HtsClose still sees the
    // document as modified.
    if (ReturnVal)
        tern.TerSetModify(false);

    return(ReturnVal);
}

// Save the editor text as an html file or an html buffer
public bool HtsSaveFromTer(bool ToFile,string OutFile,out string buf,string key)
{
    // Writes HTML with the editor's own hyperlink style and colour and, when DefBasePictFile is
    // "HTS_", uses a picture-name prefix made from the output path. Link style, link colour and
    // DefBasePictFile are put back after the write, whatever its result.
    StrTerField         TerFld;
    bool                RetVal;
    int32               CharCount;
    int                 line;
    string              str;
    string              OldBasePictFile="";
    int                 OldLinkStyle=0;
    System.Drawing.Color        OldLinkColor=tc.CLR_AUTO;

    // A license key is passed on only when one is given; a null or empty key leaves the current
    // one in place.
    if (key!=null && key.Length>0)
        Htn.HtsSetLicenseKey(key);

    // These saved values are restored after HtsWrite, so the editor's link settings apply to this
    // write only.
    OldLinkStyle=e.LinkStyle;
    OldLinkColor=e.LinkColor;

    // GetTerFields supplies the LinkStyle and LinkColor that replace the HTML settings for this
    // write.
    tern.GetTerFields(out TerFld);
    e.LinkStyle=TerFld.LinkStyle;
    //Reset HTML LinkStyle to new fonttype based on Ter LinkStyle
    hc.ResetUintFlag(ref e.LinkStyle,128);
    e.LinkColor=TerFld.LinkColor;
    e.HtsSetFlags(true,17);

    // String.Compare with ignoreCase true means "hts_" matches as well. Any other DefBasePictFile
    // is used unchanged, and nothing is swapped.
    if (True(OutFile) && OutFile.Length>0
                        && True(e.DefBasePictFile)
                        && String.Compare(e.DefBasePictFile,"HTS_",true)==0)
        {
        //Create unique basepictfile to identify images
        //example: HTS_c:\Temp\header (no filename extension)
        str=OutFile;
        // The scan runs from the end and stops at the first '\\', '/' or ':', so only an extension in
        // the file name part is cut. Example: "c:\Temp\header.htm" gives "c:\Temp\header_", and
        // "c:\a.b\page" gives "c:\a.b\page_".
        CharCount=str.Length;
        for (line=CharCount-1; line>=0; line--)
            {
            if (str[line]=='\\' || str[line]=='/' || str[line]==':')
                break;
            if (str[line]=='.')
                {
                str=str.Substring(0,line);
                break;
                }
            }

        // The underscore is added whether or not an extension was cut, so "c:\Temp\page" becomes
        // "c:\Temp\page_".
        str+="_";
        // OldBasePictFile stays empty unless this swap happens, which is why the restore below
        // tests its length.
        OldBasePictFile=e.DefBasePictFile;
        e.DefBasePictFile=str;
        }

    // ToFile picks output mode 0 (file) or 1 (buffer). When writing to a file, buf is left empty
    // by HtsWrite.
    RetVal=HtsWrite(ToFile?0:1,OutFile,out buf,false);

    if (OldBasePictFile.Length>0)
        e.DefBasePictFile=OldBasePictFile;

    // Link colour and style are restored on both success and failure, so a failed write cannot
    // leave the editor's link settings in force.
    e.LinkColor=OldLinkColor;
    e.LinkStyle=OldLinkStyle;

    if (RetVal)
        tern.TerSetModify(false);

    return(RetVal);
}

// Write current selection or document to HTML char buffer or file
public bool HtsWrite(int output,string OutFile,out string HtmlText,bool WriteSelection)
{
    // Writes the whole document, or the highlighted selection, as HTML. output 0 writes to
    // OutFile, 1 to HtmlText, and 2 first asks for a file name and may save RTF instead. It
    // returns false when nothing usable was written or a character could not be written; in that
    // case the file is closed and the cursor restored.
    ClsHtmlOut              html=null;
    StreamWriter            oFile=null;
    int                     BeginLine;
    int                     EndLine;
    int                     BeginCol;
    int                     EndCol;
    int                     ptr;
    StrTerField             TerFld;
    Cursor                  OldCursor=null;
    bool                    TopWnd;
    bool                    NoWaitCursor=false;
    bool                    IgnoreActiveWnd;
    bool                    ok=true;
    int                     i;
    string                  str;
    string                  quote;
    System.Drawing.Color    color;

    HtmlText="";

    // When DrawEval refuses, nothing is opened, deleted or written.
    if (!DrawEval())
        return false;

    // Only the top window changes the mouse cursor, so a frame document written from
    // WriteHtmlFrameSet leaves the cursor alone.
    TopWnd=(e==e.TopHtn);
    // The value returned by TerSetFlags(true,0) is tested for bit 512; when it is set, no wait
    // cursor is shown during the write.
    if (True(tern.TerSetFlags(true,0) & 512))
        NoWaitCursor=true;

    // When bit 32768 of TerSetFlags6(true,0) is set, TerBulletToText runs before any line is read,
    // so the loop below sees the converted text.
    if (True(tern.TerSetFlags6(true,0) & 32768))
        {
        //Convert visible bullets to text
        tern.TerBulletToText(true,true);
        }

    // An HTTP name cannot be a save target, so it is cleared and the dialog starts empty.
    if (output==2) {
        if (e.HtsIsHttpFile(OutFile)) OutFile="";
        //Prompt for the output file name and type
        ptr=GetFileName(false,ref OutFile,"htm","HTML Format(*.HTM)|*.HTM|Rich Text Format(*.RTF)|*.RTF|");
        // GetFileName returns the 1-based filter index, or 0 when the dialog was cancelled.
        if (ptr==0)
            return false;
        // Index 2 is the second filter, "*.RTF". The document is saved as RTF and HtsWrite returns
        // at once with SaveTerFile's result, writing no HTML.
        if (ptr==2) {
            tern.TerSetOutputFormat(2);
            return(tern.SaveTerFile(OutFile));
            }
        // Any other choice continues as a normal file write to the chosen name.
        output=0;
        }

    // Surrounding blanks are removed from the name; a name that is empty after trimming ends the
    // write with false.
    if (output==0) {        //Write to file
        OutFile=OutFile.Trim();
        if (OutFile.Length==0)
            return(false);
        // An existing file is deleted before the writer is opened. The writer is opened with
        // append false and ASCII encoding.
        if (File.Exists(OutFile))
            File.Delete(OutFile);
        // Only the StreamWriter constructor is inside the try; any exception there returns false
        // with nothing written.
        try
            {
            oFile=new StreamWriter(OutFile,false,Encoding.ASCII);
            }
        catch(Exception)
            {
            return(false);
            }
        }

    // The picture counter and the div-for-paragraph choice start fresh on each write, so they
    // never carry over from an earlier output.
    e.PictCount=0;
    e.DivForPara=false;

    // The first call gives TotalLines. The second reads the last line (TotalLines-1) so that
    // LineLen is that line's length, which becomes the default end column. Both failures close the
    // file before returning.
    if (!tern.GetTerFields(out TerFld))
        {
        if (oFile!=null)
            oFile.Close();
        return(false);
        }

    if (!tern.GetTerFieldsAlt(out TerFld,TerFld.TotalLines-1))
        {
        if (oFile!=null)
            oFile.Close();
        return(false);
        }

    BeginLine=0;
    BeginCol=0;
    EndLine=TerFld.TotalLines;
    EndCol=TerFld.LineLen;
    // HilightType 2 selects a block. EndLine is the end row plus one because WriteHtmlBodyText
    // treats EndLine as one past the last written line. Rows 3 to 5 give BeginLine 3 and EndLine
    // 6.
    if (WriteSelection && TerFld.HilightType==2)
        {
        BeginLine=TerFld.HilightBegRow;
        EndLine=TerFld.HilightEndRow+1;
        BeginCol=TerFld.HilightBegCol;
        EndCol=TerFld.HilightEndCol;
        }

    // In file mode html holds the writer. In buffer mode it starts with a 100-char array that
    // FlushHtmlLine enlarges as lines arrive.
    html = new ClsHtmlOut();
    html.output=output;
    if (html.output==0)
        html.oFile=oFile;
    else {              // Create initial Html output buffer 100 chars wide
        html.BufLen=100;
        html.buf=new char[html.BufLen];
        html.BufIndex=0;
        html.oFile=null;
        }

    // The level-0 table flags and the open-tag flags on e are cleared so tags left open by an
    // earlier write are not closed again in this one.
    e.CellOpen[0]=e.RowOpen[0]=e.OpenCellIsHdr[0]=false;
    e.SpanTagOpen=e.FontTagOpen=false;

    // LiOpen is reset for list levels 0 to 6; the list code marks items open and closed by level
    // in this array.
    for (i=0; i<7; i++)
        e.LiOpen[i]=false;
    e.StyleTagOpen=0;

    // The previous cursor is kept so both the error exit and the normal exit can put it back.
    if (TopWnd && !NoWaitCursor)
        {
        OldCursor=tern.Cursor;
        tern.Cursor=Cursors.WaitCursor;
        }
    // IgnoreActiveWnd is forced true for the length of the write and restored at both exits that
    // follow.
    IgnoreActiveWnd=e.IgnoreActiveWnd;
    e.IgnoreActiveWnd=true;

    // Bit 8388608 of HtsFlags suppresses the prologue and the html tags. With bit 33554432 set,
    // HtsFlags2 bit 1 chooses an XHTML 1.0 Transitional DOCTYPE written over two lines; otherwise
    // an XML declaration <?xml version="1.0" ?> is written.
    if (!True(e.HtsFlags & 8388608) && True(e.HtsFlags & 33554432))
        {
        if (True(e.HtsFlags2 & 1))
            {
            //Write out DTD
            quote="\"";
            str="<!DOCTYPE html PUBLIC "+quote+"-//W3C//DTD XHTML 1.0 Transitional//EN"+quote;
            WriteHtmlText(html,str);
            FlushHtmlLine(html);
            str="          "
                    +quote
                    +"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"
                    +quote
                    +">";
            WriteHtmlText(html,str);
            FlushHtmlLine(html);
            }

        else  {
            // The declaration is built from plain text pieces, and WriteHtmlAttrib inserts the
            // leading space and the quoted value.
            WriteHtmlText(html,"<?xml ");
            WriteHtmlAttrib(html,"version","1.0");
            WriteHtmlText(html," ?>");
            FlushHtmlLine(html);
            }
        }

    // The html start tag gets the XHTML namespace and language attributes only when both the XHTML
    // bit and HtsFlags2 bit 1 are set; otherwise a bare <html> is written.
    if (!True(e.HtsFlags & 8388608))
        {
        if (True(e.HtsFlags & 33554432) && True(e.HtsFlags2 & 1))
            {
            WriteHtmlText(html,"<html ");
            WriteHtmlAttrib(html,"xmlns","http://www.w3.org/1999/xhtml");
            WriteHtmlAttrib(html,"xml:lang","en");
            WriteHtmlAttrib(html,"lang","en");
            WriteHtmlText(html,">");
            FlushHtmlLine(html);
            }
        else  {
            WriteHtmlTag(html,"html",true,true);
            }
        }

    // HtsFlags bit 32768 leaves out the whole head. The title text is written with translation on,
    // so '<' or '&' in DocTitle becomes an entity.
    if (!True(e.HtsFlags & 32768))
        {
        WriteHtmlTag(html,"head",true,true);
        WriteHtmlTag(html,"title",true,false);
        if (e.DocTitle.Length>0)
            WriteHtmlText2(html,e.DocTitle,true);
        WriteHtmlTag(html,"title",false,true);
        WriteHtmlMeta(html);
        WriteHtmlTag(html,"head",false,true);
        }

    // A document with frames is written as a frameset in place of a body. The closing body tag
    // further down is skipped for frames as well.
    if (e.frame.TotalFrames>0)
        WriteHtmlFrameSet(html,e.frame);

    else  {
        // HtsFlags bit 65536 leaves out the body start tag; the body end tag at the bottom of the
        // method checks the same bit.
        if (!True(e.HtsFlags & 65536))
            {
            // In RTF conversion, a background picture with no link name gets a file name from
            // SetPictFileName, and the name is read again into e.BkndPictFile so the background
            // attribute can use it.
            if (e.InRtfToHtml)
                {
                //Get base file name for picts
                i=tern.TerGetBkPictId();
                if (i>0 && tern.TerPictLinkName(i,true,ref e.BkndPictFile) && e.BkndPictFile.Length==0)
                    {
                    SetPictFileName(i,"");
                    tern.TerPictLinkName(i,true,ref e.BkndPictFile);
                    }
                }

            // TerGetParam 26 supplies the window background colour. Only a non-white value sets
            // BkColorSet, and that must happen before the body tag so the bgcolor attribute is
            // written.
            color=hc.CLR_WHITE;
            tern.TerGetParam(26,out color);
            //BodyBkColor must be set before body open tag is written
            if (!IsSameColor(color,hc.CLR_WHITE))
                {
                e.BkColorSet=true;
                e.CurWinBkColor=color;
                }
            // A bare <body> is written only when there is no background picture, background colour
            // or text colour; otherwise the tag is built with those attributes.
            if (e.BkndPictFile.Length==0 && !e.BkColorSet && !e.TextColorSet)
                WriteHtmlTag(html,"body",true,true);

            else  {
                // Each attribute is written only while the previous step succeeded, so a failed
                // write leaves ok false and skips WriteHtmlBodyText.
                ok=OpenHtmlTag(html,"body");

                if (ok && e.BkndPictFile.Length>0)
                    ok=WriteHtmlAttrib(html,"background",e.BkndPictFile);

                if (ok && e.BkColorSet)
                    {
                    ColorToString(e.CurWinBkColor,out str);
                    ok=WriteHtmlAttrib(html,"bgcolor",str);
                    }

                if (ok && e.TextColorSet)
                    {
                    ColorToString(e.CurTextColor,out str);
                    ok=WriteHtmlAttrib(html,"text",str);
                    }

                if (ok)
                    ok=CloseHtmlTag(html,true);
                }
            }

        // A false return from WriteHtmlBodyText (a character that could not be written) ends the
        // write at once, with the file closed and the cursor put back. Its other failures return
        // true, so the closing tags are still written.
        if (ok && !WriteHtmlBodyText(html,BeginLine,EndLine,BeginCol,EndCol))
            {
            if (output==0)
                oFile.Close();
            if (TopWnd && OldCursor!=null)
                tern.Cursor=OldCursor;
            e.IgnoreActiveWnd=IgnoreActiveWnd;
            return false;
            }
        }

    // Any partly filled line is flushed before the closing tags so they start on a line of their
    // own.
    FlushHtmlLine(html);
    // The body end tag is written only when a body start tag could have been written: no frames
    // and HtsFlags bit 65536 clear.
    if (e.frame.TotalFrames==0 && !True(e.HtsFlags & 65536))
        WriteHtmlTag(html,"body",false,true);
    if (!True(e.HtsFlags & 8388608))
        WriteHtmlTag(html,"html",false,true);

    // In file mode the writer is closed and e.FileName takes the trimmed output name. In buffer
    // mode HtmlText gets exactly BufIndex characters of the buffer.
    if (output==0)
        {
        oFile.Close();
        e.FileName=OutFile;
        }
    else HtmlText=new string(html.buf,0,html.BufIndex);

    // The cursor is put back only when it was changed, that is for the top window when wait
    // cursors are allowed.
    if (TopWnd && OldCursor!=null)
        tern.Cursor=OldCursor;
    e.IgnoreActiveWnd=IgnoreActiveWnd;
    // A completed write counts as saved, so the editor's modified flag is cleared here as well as
    // by the callers.
    tern.TerSetModify(false);

    return true;
}

// Write the document lines, then the footnotes and the header/footer lines.
// Returns false only when a character could not be written; other write errors
// stop the output and the document is still finished by the caller.
private bool WriteHtmlBodyText(ClsHtmlOut html,int BeginLine,int EndLine,int BeginCol,int EndCol)
{
    // Works in passes over lines BeginLine to EndLine. Pass 0 writes the body, skips footnote
    // characters and marks the header/footer range. When footnotes exist, the next pass writes
    // only footnote lines after a dashed rule. A last pass writes the header/footer lines. For
    // each line the Cur values are computed and compared with the Prev values. Tags are closed
    // innermost first (inline, paragraph, heading, address, blockquote, pre, item, list, cell,
    // row, table, form, frame) and then opened outermost first, so the HTML stays nested.
    StrTerField             CurFld;
    int                     line;
    int                     col;
    int                     i;
    int                     LineBeginCol;
    int                     LineEndCol;
    char                    CurChar;
    char                    PrevChar;
    char                    LastChar;
    char                    NextChar;
    // These arrays are indexed by table nesting level, 0 being the outermost; levels 0 to 19 fit.
    int[]                   CellId=new int[20];
    int[]                   RowId=new int[20];
    int[]                   PrevCellId=new int[20];
    int[]                   PrevRowId=new int[20];
    int                     CurHdrLevel,CurListType,CurListLevel,CurMisc,CurListItem,CurDefTerm;
    int                     CurPointSize,CurSize,CurTableLevel,CurListOrId,CurListId,CurFID;
    int                     PrevHdrLevel,PrevListType,PrevListLevel,PrevMisc;
    int                     PrevPointSize,PrevSize,PrevTableLevel,PrevListOrId,PrevListId,PrevFID;
    int                     AuxId;
    int                     FirstHdrFtrLine=-1;
    int                     LastHdrFtrLine=-1;
    int                     CurStyle=0;
    int                     PrevStyle;
    int                     CurFontId,PrevFontId;
    int                     RowFlags;
    int                     CurFieldId,PrevFieldId=0;
    System.Drawing.Color    CurColor,PrevColor,CurBkColor,PrevBkColor;
    int                     CurFont,PrevFont;
    int                     CurFormNo=0;
    int                     pass=0;
    bool                    ParaStart,CellEnd;
    bool                    InLinkName=false;
    bool                    InLink=false;
    bool                    SkipField,InForm,PrevInForm,HdrTagWritten;
    // ListTypeStack keeps the tag name opened at each list level (10 levels), so BeginHtmlList and
    // EndHtmlList close every level with its matching name.
    string[]                ListTypeStack=new string[10];
    bool                    EndTable,FormChanged,EndList,EndItem,EndRow,EndCell,EndTags,ForceEnd;
    bool                    InHdrFtr=false;
    bool                    CenteredTable=false;
    bool                    NewTable,OpenPara,ClosePara;
    string                  CurTypeface,PrevTypeface;
    bool                    ParaMarkProcessed;
    string                  LineText=null;
    int[]                   LineFont=null;
    int                     IndentLevel=0;
    int                     PrevIndentLevel=0;
    bool                    EmptyParaLine,HdrFound,InHeader,HdrFtrDone;
    bool                    HyperlinkMode;
    bool                    KeepLinkFormat;
    bool                    IsRowLine;
    int                     LinkStyle;
    int                     CurCharSet,PrevCharSet;
    int                     dummy;
    string                  CurFieldCode="";
    string                  PrevFieldCode="";
    string                  FontName="";
    bool                    HasFootnotes=false;
    bool                    InFootnotes=false;
    bool                    FootnotesDone=false;
    bool                    InHdrFtrPass=false;
    bool                    HdrFtrPassDone=false;
    Rectangle               PictRect;

    // With HtsFlags bit 8192 set, link text keeps its own style and colour, and LinkStyle is 0.
    // Otherwise the e.LinkStyle bits are added to link text and e.LinkColor replaces its colour.
    KeepLinkFormat=True(e.HtsFlags & 8192);
    if (KeepLinkFormat) LinkStyle=0;
    else LinkStyle=e.LinkStyle;
    // In hyperlink mode, hidden text (style 64) is never written as text; WriteHtmlAnchor reads it
    // straight from the editor to build the anchor.
    HyperlinkMode=True(tern.TerSetFlags4(true,0) & 128);

    // Each turn of this loop is one pass. The loop is left only through a return, and the end of
    // the loop either starts another pass or returns true.
    for (;;)
        {
        // Reset the state for this pass
        CurFld=default(StrTerField);
        // All per-line state is reset at the start of each pass, so a footnote or header/footer
        // pass begins with no open list, table, heading or font.
        CurFID=CurListId=CurListOrId=CurDefTerm=CurListItem=AuxId=CurMisc=CurListLevel=CurListType=CurHdrLevel=0;
        PrevFID=PrevListId=PrevListOrId=0;
        CurFontId=0;
        RowId[0]=CellId[0]=PrevRowId[0]=PrevCellId[0]=0;
        CurTableLevel=0;
        InForm=false;
        ParaStart=true;
        ParaMarkProcessed=false;
        CellEnd=false;
        e.ParaOpened=false;
        PrevStyle=0;
        PrevCharSet=CurCharSet=e.DocWinCharSet;
        PrevColor=CurColor=tc.CLR_BLACK;
        PrevBkColor=CurBkColor=tc.CLR_WHITE;
        CurSize=PrevSize=0;
        CurPointSize=PrevPointSize=0;
        IndentLevel=0;
        HdrFound=false;
        InHeader=false;
        HdrFtrDone=false;
        html.ParaIsEmpty=true;
        CurTypeface="";
        PrevTypeface="";
        // With HtsFlags bit 1, PrevFont starts at -1, so even a first character in font 0 counts
        // as a font change and its full font information is read. Without the bit, a font-0 first
        // character reuses the reset Prev values.
        PrevFont=True(e.HtsFlags & 1)?-1:0;
        // PrevFontId is taken from the editor for PrevFont except in RTF conversion, where font
        // ids are always 0.
        if (!e.InRtfToHtml)
            tern.TerGetPictInfo(PrevFont,out dummy,out PictRect,out dummy,out PrevFontId);
        else PrevFontId=0;

        // The loop runs to EndLine inclusive. The extra turn at EndLine uses an empty CurFld and
        // table level 0, so the comparisons close every open structure, and the break after the
        // opening section stops it before any text is read.
        for (line=BeginLine; line<=EndLine; line++)
            {
            // A page-break line writes a br tag with page-break-before only in pass 0; later
            // passes skip such lines without output.
            if (tern.TerLineInfoFlags(line,4))
                {
                //Page break line
                if (pass==0 && !WriteHtmlTag(html,"br clear=all style='page-break-before:always' /",true,true))
                    return true;
                html.ParaIsEmpty=false;
                continue;
                }

            // In the footnote pass, lines whose TerGetLineParam(line,1) value lacks bit 65536 are
            // skipped entirely.
            if (InFootnotes)
                {
                //Write only the footnote lines
                i=tern.TerGetLineParam(line,1);
                if (False(i & 65536))
                    continue;
                }

            // html.line lets WriteBlankLine look back at the lines before the current one.
            html.line=line;

            // The Cur values of the last line become the Prev values before this line's values are
            // read; every begin and end decision below compares the two sets.
            PrevHdrLevel=CurHdrLevel;
            PrevListType=CurListType;
            PrevListOrId=CurListOrId;
            PrevListId=CurListId;
            PrevFID=CurFID;
            PrevListLevel=CurListLevel;
            PrevMisc=CurMisc;
            PrevInForm=InForm;
            PrevTableLevel=CurTableLevel;
            // Only levels 0 to PrevTableLevel hold valid ids, so only those are copied.
            for (i=0; i<=PrevTableLevel; i++)
                {
                PrevCellId[i]=CellId[i];
                PrevRowId[i]=RowId[i];
                }

            // The closing turn at EndLine gets an empty CurFld, so ParaFlags, cell id and LineLen
            // are all 0 there.
            if (line<EndLine)
                {
                tern.GetTerFieldsAlt(out CurFld,line);
                CurFld.CurLine=line;
                }
            else CurFld=default(StrTerField);

            // The closing turn counts as table level 0, which ends any nested tables still open.
            if (line<EndLine)
                CurTableLevel=tern.TerGetTableLevel(line);
            else CurTableLevel=0;

            // Levels entered for the first time are cleared, so ids left from an earlier nested
            // table cannot look like the same row or cell.
            for (i=PrevTableLevel+1; i<=CurTableLevel; i++)
                {
                PrevRowId[i]=PrevCellId[i]=RowId[i]=CellId[i]=0;
                e.OpenCellIsHdr[i]=e.RowOpen[i]=e.CellOpen[i]=false;
                }

            // The same flag 32 on the previous line sets EndRow below, so IsRowLine marks the line
            // that ends a table row; such lines carry no list.
            IsRowLine=line>0 && tern.TerLineInfoFlags(line,32);

            if (pass==0)
                {
                // A header being written ends at a one-character line holding code 25 or 17.
                if (InHeader && CurFld.LineLen==1)
                    if (CurFld.text[0]==25 || CurFld.text[0]==17)
                        InHeader=false;

                // At the first line with ParaFlags bit 4096, when TerHdrFtrExists(0) has bit
                // 131072, only the header starting with marker 25 is written and lines before it
                // are skipped. Otherwise the first such header is written.
                if (True(CurFld.ParaFlags & 4096) && !HdrFound && !InHeader)
                    {
                    i=tern.TerHdrFtrExists(0);
                    if (True(i & 131072))
                        {
                        //Write only the first page header
                        if (CurFld.LineLen==1 && CurFld.text[0]==25)
                            HdrFound=InHeader=true;
                        else continue;
                        }
                    else HdrFound=InHeader=true;
                    }

                //Skip the other header lines
                if (True(CurFld.ParaFlags & 4096) && HdrFound && !InHeader)
                    continue;

                // Footnotes are only detected here, in pass 0; HasFootnotes later routes footnote
                // characters out of the body and triggers the footnote pass.
                if (!HasFootnotes)
                    {
                    i=tern.TerGetLineParam(line,1);
                    if (True(i & 65536))
                        HasFootnotes=true;
                    }
                }

            if (True(CurFld.ParaFlags & 8192) && pass==0)
                {
                //Header/footer lines are collected and written in a later pass
                if (HdrFtrDone)
                    continue;
                // The first line with ParaFlags bit 8192 starts the range, and a one-character
                // line of code 26 or 16 ends it. The range is written only in the last pass; in
                // pass 0 its lines are skipped.
                if (FirstHdrFtrLine==-1)
                    {
                    FirstHdrFtrLine=line;
                    InHdrFtr=true;
                    }
                else if (CurFld.LineLen==1 && (CurFld.text[0]==26 || CurFld.text[0]==16))
                    {
                    InHdrFtr=false;
                    LastHdrFtrLine=line;
                    HdrFtrDone=true;
                    }
                }

            // A line without bit 8192 also closes the range, so a range without an end marker
            // stops at the first ordinary line.
            if (InHdrFtr && !True(CurFld.ParaFlags & 8192))
                {
                InHdrFtr=false;
                HdrFtrDone=true;
                }

            // While the range is being collected, LastHdrFtrLine follows each skipped line, giving
            // the last pass its end line.
            if (InHdrFtr)
                {
                LastHdrFtrLine=line;
                continue;
                }

            if (True(CurFld.ParaFlags & 12288) && CurFld.LineLen==1)
                {
                //Skip the header/footer marker lines
                char FirstChar=CurFld.text[0];
                // Marker lines with ParaFlags bits 4096 or 8192 and a single character of code 17,
                // 25, 16 or 26 are skipped in every pass.
                if (FirstChar==17 || FirstChar==25 || FirstChar==16 || FirstChar==26)
                    continue;
                }

            // Frame id 9999, and the closing turn, count as no frame, so an open frame div is
            // ended when the text leaves the frame.
            CurFID=tern.TerGetLineParam(line,7);
            if (CurFID==9999 || line==EndLine)
                CurFID=0;

            // In RTF conversion the auxiliary paragraph id holds the heading and list marks that
            // HtsRtfToHtmlEx set; bullet information below can still override the list data.
            AuxId=CurFld.ParaAuxId;
            CurHdrLevel=GetFlagHdr(AuxId);
            CurListLevel=GetFlagListLevel(AuxId);
            CurListType=GetFlagListType(AuxId);
            // The id counts list levels from 1; the writer counts them from 0, as the bullets do.
            if (CurListLevel>0)
                CurListLevel--;
            // HtsFlags bit 16777216 keeps only list types 1 and 2 and misc values 1, 3 and 4, and
            // also drops definition terms; a definition list (type 5) is then written as plain
            // paragraphs.
            if (True(e.HtsFlags & 16777216) && CurListType!=2 && CurListType!=1)
                CurListType=0;
            CurMisc=GetFlagMisc(AuxId);
            if (True(e.HtsFlags & 16777216) && CurMisc!=4 && CurMisc!=3 && CurMisc!=1)
                CurMisc=0;

            // In RTF conversion, a one-character line of code 21 whose ParaFlags contain bits of
            // 48 becomes a ruler (CurMisc 3).
            if (e.InRtfToHtml && CurFld.LineLen==1 && CurFld.text[0]==21 && True(CurFld.ParaFlags & 48))
                CurMisc=3;      //Ruler line

            // AuxId bit 8192 marks a paragraph that starts a list item and bit 16384 a definition
            // term; both are kept as masked values, so they are tested as nonzero.
            CurListItem=AuxId & 8192;
            CurDefTerm=AuxId & 16384;
            if (True(e.HtsFlags & 16777216))
                CurDefTerm=0;

            // For non-row lines the editor's bullet data takes over from AuxId. A paragraph with a
            // list override id becomes an item at its bullet level. A list line without one
            // continues the previous item. A bullet paragraph with no hanging indent and no
            // BulletFlags bit 1 becomes a level-0 item.
            if (!IsRowLine && line<EndLine)
                {
                bool    BulletNumbered=false;
                int     BulletLevel=0;
                int     BulletFlags=0;

                if (False(CurFld.ParaFlags & 8))
                    CurListOrId=0;
                else tern.TerGetBulletInfo2(0,line,out BulletNumbered,out dummy,out BulletLevel,out dummy,out CurListOrId,out BulletFlags);

                // TerGetListOrInfo supplies the list id, which is compared with the previous
                // line's to decide whether the same list goes on.
                if (CurListOrId>0)
                    {
                    CurListType=BulletNumbered?2:1;
                    CurListLevel=BulletLevel;
                    tern.TerGetListOrInfo(CurListOrId,out CurListId,out dummy,out dummy);
                    CurListItem=8192;
                    }
                else if (PrevListOrId!=0 && tern.TerGetListLine(line)!=-1)
                    {
                    //Continuation of the list item
                    if (ParaStart)
                        {
                        // A continuation paragraph writes an empty div pair in place of a new li,
                        // and marks the paragraph as started.
                        if (!WriteHtmlTag(html,"div",true,false))
                            return true;
                        if (!WriteHtmlTag(html,"div",false,false))
                            return true;
                        ParaStart=false;
                        }
                    // The continuation keeps the previous line's list, level and type but starts
                    // no item, so the text stays inside the open li.
                    CurListOrId=PrevListOrId;
                    CurListLevel=PrevListLevel;
                    CurListType=PrevListType;
                    CurListItem=0;
                    }
                else if (True(CurFld.ParaFlags & 8) && CurFld.ParaFirstIndent<=0 && False(BulletFlags & 1))
                    {
                    CurListType=BulletNumbered?2:1;
                    CurListLevel=0;
                    CurListItem=8192;
                    }
                }

            // Row-ending lines never open or continue a list.
            if (IsRowLine)
                CurListType=CurListLevel=CurListItem=0;

            // A level without a list type is dropped, and AuxId is updated to match.
            if (CurListType==0 && CurListLevel>0)
                {
                CurListLevel=0;
                SetFlagListLevel(ref AuxId,0);
                }

            // AuxId bit 4096 marks lines inside a form; the change from false to true or true to
            // false opens or closes the form tag below.
            InForm=True(AuxId & 4096);

            // A cell id above 0 means the line is in a table at CurTableLevel; its row id comes
            // from TerGetCellInfo.
            CellId[CurTableLevel]=CurFld.ParaCellId;
            RowId[CurTableLevel]=0;
            NewTable=false;
            if (CellId[CurTableLevel]>0)
                {
                tern.TerGetCellInfo(CellId[CurTableLevel],out RowId[CurTableLevel],out dummy,out dummy,out dummy,out dummy,out dummy,out dummy,out dummy,out dummy);
                // A new table is detected only when the row changes at the same nesting level.
                // Deeper levels are handled by BeginHtmlParentTables.
                if (RowId[CurTableLevel]!=PrevRowId[CurTableLevel] && CurTableLevel==PrevTableLevel)
                    {
                    tern.TerGetRowInfo(-CellId[CurTableLevel],out dummy,out dummy,out dummy,out dummy,out dummy,out dummy,out RowFlags,out dummy,out dummy);
                    // Row flag 32768 starts a new table. TerDifTableRows starts one too when
                    // consecutive rows differ, so such rows are written as separate tables.
                    NewTable=True(RowFlags & 32768);
                    if (NewTable || PrevRowId[CurTableLevel]==0)
                        tern.TerSetHtmlColSpan(RowId[CurTableLevel]);
                    if (!NewTable && PrevRowId[CurTableLevel]>0 && tern.TerDifTableRows(RowId[CurTableLevel],PrevRowId[CurTableLevel]))
                        NewTable=true;
                    }
                }

            // IndentLevel is the left indent in whole HT_BLOCKQUOTE_IND units, at least 1. An
            // indent of twice the unit gives 2, which sets how many blockquote tags are nested.
            IndentLevel=CurFld.ParaLeftIndent/hc.HT_BLOCKQUOTE_IND;
            if (IndentLevel<1)
                IndentLevel=1;

            // All End flags are recomputed on every line; nothing carries over from the previous
            // line.
            EndTags=EndItem=EndList=FormChanged=EndCell=EndRow=EndTable=false;

            if (!PrevInForm && InForm)
                FormChanged=true;

            // A table ends when the previous line had a row at this level and this line has no
            // row, starts a new table, or sits at a shallower level.
            if (PrevRowId[CurTableLevel]>0 && (RowId[CurTableLevel]==0 || NewTable || CurTableLevel<PrevTableLevel))
                EndTable=true;
            // Flags 32 and 16 on the previous line mean that line ended a row or a cell, so those
            // tags end before this line is written.
            if (line>0 && tern.TerLineInfoFlags(line-1,32))
                EndRow=true;
            if (line>0 && tern.TerLineInfoFlags(line-1,16))
                EndCell=true;

            // An open list ends on a change of type, list id or form, at a cell, row or table
            // boundary, or when the same level switches to another list override id.
            if (PrevListType>0)
                if (CurListType!=PrevListType || FormChanged || EndCell || NewTable || EndRow
                        || CurListId!=PrevListId || (CurListLevel==PrevListLevel && CurListOrId!=PrevListOrId))
                    EndList=true;

            // An item ends when a new item of the same type and level begins at a paragraph start,
            // or when its list ends.
            if ((ParaStart && True(CurListType) && True(CurListItem) && CurListType==PrevListType && CurListLevel==PrevListLevel) || EndList)
                EndItem=true;

            // EndTags forces headings and the address, blockquote and pre blocks to close. It is
            // set by a new heading level, a paragraph start after a heading, a form change, a cell
            // end or an item end.
            if ((PrevHdrLevel!=CurHdrLevel && CurHdrLevel>0) || (ParaStart && PrevHdrLevel>0) || FormChanged || EndCell || EndItem)
                EndTags=true;
            // ForceEnd keeps the EndTags value, because the heading close below resets
            // PrevHdrLevel and the block closes still need it.
            ForceEnd=EndTags;

            // An open paragraph closes at a paragraph start, when the first row of a table begins,
            // or when its list item ends.
            ClosePara=e.ParaOpened && (ParaStart || (PrevRowId[CurTableLevel]==0 && RowId[CurTableLevel]>0) || EndItem);

            // Inline style, span and font tags, and any open anchor, are closed before block tags
            // so they do not cross the block's end tag.
            if (ClosePara || EndItem || EndCell)
                {
                if (!CloseFontStyles(html,InLink))
                    return true;
                if (InLink)
                    {
                    if (!WriteHtmlTag(html,"a",false,false))
                        return true;
                    InLink=false;
                    }
                }

            // An empty paragraph gets &nbsp; so it keeps its height. A div paragraph gets the
            // blank line for an empty previous paragraph before its end tag. The border wrapper
            // div is closed last.
            if (ClosePara)
                {
                if (html.ParaIsEmpty && !WriteHtmlText(html,"&nbsp;"))
                    return true;
                CloseFontStyles(html,false);
                if (!e.DivForPara && !WriteHtmlTag(html,"p",false,true))
                    return true;
                if (e.DivForPara)
                    {
                    WriteBlankLine(html);
                    if (!WriteHtmlTag(html,"div",false,true))
                        return true;
                    }
                CloseDevWrapper(html);
                e.ParaOpened=false;
                ParaMarkProcessed=false;
                e.DivForPara=false;
                html.ParaIsEmpty=true;
                }

            // After a ruler the next line always starts a new paragraph, because WriteHtmlRuler
            // writes no paragraph of its own.
            if (PrevMisc==3)
                ParaStart=true;

            //End the previous tags
            if (PrevHdrLevel!=CurHdrLevel || EndTags)
                {
                // Passing 0 as the current level makes WriteHtmlHdr write only the end tag of the
                // previous heading.
                if (!WriteHtmlHdr(html,PrevHdrLevel,0,CurFld.ParaFlags,false))
                    return true;
                // A plain paragraph after a heading still opens its own paragraph tag.
                ParaMarkProcessed=CurHdrLevel>0 || PrevHdrLevel==0;
                // TagFontId 0 tells WriteHtmlFont that no enclosing heading or block tag supplies
                // the font any more.
                PrevHdrLevel=0;
                html.TagFontId=0;
                }

            // After an address, blockquote or pre block a plain paragraph opens its own tag.
            if (PrevMisc==2 && (CurMisc!=2 || ForceEnd))
                {
                if (!WriteHtmlTag(html,"address",false,true))
                    return true;
                PrevMisc=0;
                html.TagFontId=0;
                ParaMarkProcessed=CurMisc>0 || CurHdrLevel>0 || CurListType>0;
                }

            // When the blockquote indent shrinks, one end tag is written per level. Example:
            // PrevIndentLevel 3 and IndentLevel 1 write two end tags.
            if (PrevMisc==1 && CurMisc==1 && IndentLevel<PrevIndentLevel)
                for (; PrevIndentLevel>IndentLevel; PrevIndentLevel--)
                    if (!WriteHtmlTag(html,"blockquote",false,true))
                        return true;

            // Leaving the blockquote block closes every level still open and sets PrevIndentLevel
            // back to 0.
            if (PrevMisc==1 && (CurMisc!=1 || ForceEnd))
                {
                for (; PrevIndentLevel>0; PrevIndentLevel--)
                    if (!WriteHtmlTag(html,"blockquote",false,true))
                        return true;
                PrevMisc=0;
                html.TagFontId=0;
                ParaMarkProcessed=CurMisc>0 || CurHdrLevel>0 || CurListType>0;
                }

            // Closing pre also clears InPreformat, so line breaking and flushing after tags work
            // normally again.
            if (PrevMisc==4 && (CurMisc!=4 || ForceEnd))
                {
                if (!WriteHtmlTag(html,"pre",false,true))
                    return true;
                html.InPreformat=false;
                PrevMisc=0;
                html.TagFontId=0;
                ParaMarkProcessed=CurMisc>0 || CurHdrLevel>0 || CurListType>0;
                }

            // Only an item that is still open is ended, at the level where it was opened.
            if (EndItem && e.LiOpen[PrevListLevel] && !EndHtmlLi(html,PrevListLevel))
                return true;

            // Lists are ended at a paragraph start or when EndList was set above.
            if (True(PrevListType) && (ParaStart || EndList))
                {
                int SaveListLevel=CurListLevel;
                int SaveListType=CurListType;
                int SaveListItem=CurListItem;

                // On a table boundary or a list override change, the Cur values are zeroed for
                // this call so EndHtmlList closes every level down to level 0.
                if (NewTable || EndCell || CurListOrId!=PrevListOrId)
                    CurListLevel=CurListType=CurListItem=0;

                // EndHtmlList closes the levels deeper than CurListLevel, and also the one at that
                // level when the list type or id changed.
                if (!EndHtmlList(html,PrevListType,CurListType,PrevListLevel,CurListLevel,ListTypeStack,PrevListId,CurListId,PrevListOrId,CurListOrId))
                    return true;

                // The real values come back after closing, and Prev is zeroed, so BeginHtmlList
                // later opens the new list from level 0.
                if (NewTable || EndCell || CurListOrId!=PrevListOrId)
                    {
                    CurListLevel=SaveListLevel;
                    CurListType=SaveListType;
                    CurListItem=SaveListItem;
                    PrevListType=PrevListLevel=0;
                    }

                // Without a list the next text needs its own paragraph tag; inside a list the li
                // stands in for it.
                if (CurListType==0)
                    {
                    ParaStart=true;
                    ParaMarkProcessed=false;
                    }
                else ParaMarkProcessed=true;
                }

            // EndHtmlCell closes any paragraph in the cell before the cell's end tag.
            if (EndCell)
                {
                if (!EndHtmlCell(html,PrevTableLevel))
                    return true;
                e.CellOpen[PrevTableLevel]=false;
                }

            // After the end of a row, InFirstRow is false, which BeginHtmlCell uses for cells
            // marked with flag 16.
            if (EndRow)
                {
                if (!WriteHtmlTag(html,"tr",false,true))
                    return true;
                e.RowOpen[PrevTableLevel]=false;
                html.table[PrevTableLevel].InFirstRow=false;
                }

            // EndHtmlTable writes the table's end tag and clears the cell and row flags for that
            // level.
            if (EndTable)
                {
                if (!EndHtmlTable(html,PrevTableLevel))
                    return true;
                if (PrevTableLevel==0)
                    {
                    // A centered outer table also closes the center tag that BeginHtmlTable
                    // opened.
                    if (CenteredTable && !WriteHtmlTag(html,"center",false,true))
                        return true;
                    // The indent div opened by BeginHtmlTable is closed only when the text after
                    // the table is outside any table at level 0.
                    if (CurTableLevel==PrevTableLevel && RowId[CurTableLevel]==0 && html.TableIndent!=0)
                        {
                        WriteHtmlTag(html,"div",false,true);
                        html.TableIndent=0;
                        }
                    }
                // PrevRowId is cleared so the row check below sees a first row and opens a new
                // table when NewTable is set.
                PrevRowId[PrevTableLevel]=0;
                html.IgnoreText=false;
                // When the text after the table is not a new table, it starts with a fresh
                // paragraph.
                if (!NewTable)
                    {
                    ParaStart=true;
                    ParaMarkProcessed=false;
                    }
                }

            // Hidden fields (type 6) of the current form are written just before the form's end
            // tag. The id -i-1 makes WriteHtmlControl index the field table directly.
            if (PrevInForm && !InForm)
                {
                //Write the hidden fields and end the form
                for (i=0; i<e.TotalFields; i++)
                    if (e.InField[i].FormId==CurFormNo && e.InField[i].type==6 && !WriteHtmlControl(html,-i-1,null))
                        return true;
                FlushHtmlLine(html);
                if (!WriteHtmlTag(html,"form",false,true))
                    return true;
                ParaStart=true;
                ParaMarkProcessed=true;
                }

            // A frame div ends when the frame id changes away from a real frame.
            if (PrevFID!=CurFID && PrevFID>0 && !WriteHtmlTag(html,"div",false,true))
                return true;

            // The first line of a pass always starts a paragraph.
            if (line==BeginLine)
                ParaStart=true;

            //Begin the new tags
            HdrTagWritten=false;

            // From here tags are opened outermost first: frame, form, parent tables, table, row,
            // cell, list, item, address, blockquote, pre, heading.
            if (CurFID!=PrevFID && CurFID>0 && !BeginHtmlFID(html,line,CurFID))
                return true;

            // BeginHtmlForm supplies the form number that later selects the hidden fields written
            // at the form's end.
            if (!PrevInForm && InForm)
                {
                if (!BeginHtmlForm(html,line,EndLine,out CurFormNo))
                    return true;
                }

            // Entering a nested table opens the tables, rows and cells of every level from the
            // previous level down.
            if (CurTableLevel>PrevTableLevel)
                {
                if (!BeginHtmlParentTables(html,line,PrevTableLevel,CurTableLevel,RowId,CellId,ref CenteredTable))
                    return true;
                // Prev is set equal to Cur for the new level, so the table, row and cell checks
                // that follow do not open them a second time.
                PrevRowId[CurTableLevel]=RowId[CurTableLevel];
                PrevCellId[CurTableLevel]=CellId[CurTableLevel];
                PrevTableLevel=CurTableLevel;
                }

            // A row with no previous row at this level opens a new table.
            if (PrevRowId[CurTableLevel]==0 && RowId[CurTableLevel]>0)
                {
                if (!BeginHtmlTable(html,CellId[CurTableLevel],ref CenteredTable,CurTableLevel))
                    return true;
                }

            // A new row first ends any open paragraph, then the open cell and row of the previous
            // level, then starts a tr.
            if (PrevRowId[CurTableLevel]!=RowId[CurTableLevel] && RowId[CurTableLevel]>0)
                {
                if (e.ParaOpened)
                    TerminatePara(html);
                if (e.CellOpen[PrevTableLevel])
                    if (!WriteHtmlTag(html,e.OpenCellIsHdr[PrevTableLevel]?"th":"td",false,false))
                        return true;
                if (e.RowOpen[PrevTableLevel])
                    {
                    if (!WriteHtmlTag(html,"tr",false,true))
                        return true;
                    html.table[PrevTableLevel].InFirstRow=false;
                    }
                // The flags of the previous level are cleared and the current level is marked as
                // having an open row.
                e.RowOpen[PrevTableLevel]=e.CellOpen[PrevTableLevel]=false;
                if (!WriteHtmlTag(html,"tr",true,true))
                    return true;
                e.RowOpen[CurTableLevel]=true;
                }

            // A new cell opens a paragraph of its own unless a list, a misc block or a heading
            // will supply the block tag.
            if (PrevCellId[CurTableLevel]!=CellId[CurTableLevel] && CellId[CurTableLevel]>0)
                {
                bool StartNewPara=true;
                if (CurListType>0 || CurMisc>0 || CurHdrLevel>0)
                    StartNewPara=false;
                if (!BeginHtmlCell(html,line,CellId[CurTableLevel],false,ref CurFld,CurFld.ParaFlags,ref ParaMarkProcessed,CurTableLevel,StartNewPara))
                    return true;
                // The alignment BeginHtmlCell wrote on the cell is removed from this line's
                // ParaFlags, so OpenHtmlPara does not write it again.
                if (True(html.TagParaStyles))
                    CurFld.ParaFlags=hc.ResetUintFlag(ref CurFld.ParaFlags,html.TagParaStyles);
                html.TagParaStyles=0;
                }

            // A list is begun at a paragraph start, after a cell end, when no list was open, or
            // when the list id changed.
            if (ParaStart || CellEnd || PrevListType==0 || PrevListId!=CurListId)
                if (CurListType>0)
                    {
                    bool NewList;
                    if (!BeginHtmlList(html,PrevListType,CurListType,PrevListLevel,CurListLevel,ListTypeStack,out NewList,line,PrevListId,CurListId,PrevListOrId,CurListOrId,ref CurFld))
                        return true;
                    if (NewList)
                        ParaMarkProcessed=true;
                    }

            // The item tag index is 1 for li, 2 for dt and 3 for dd. Definition lists (type 5) use
            // dt for terms and dd otherwise; every other list type uses BeginHtmlLi.
            if (ParaStart || CellEnd || PrevListType==0)
                if (True(CurListType) && True(CurListItem))
                    {
                    string[] ItemTags={"","li","dt","dd"};
                    int      ItemType;

                    if (e.LiOpen[CurListLevel] && !EndHtmlLi(html,CurListLevel))
                        return true;
                    // An open li at this level is closed first, so consecutive items never nest by
                    // mistake.
                    if (CurListType==5)
                        ItemType=True(CurDefTerm)?2:3;
                    else ItemType=1;
                    // The pending line is flushed so each item starts on its own output line.
                    FlushHtmlLine(html);
                    if (ItemType==1)
                        {
                        BeginHtmlLi(html,line,CurListLevel,ref CurFld);
                        e.LiOpen[CurListLevel]=true;
                        }
                    else if (!WriteHtmlTag(html,ItemTags[ItemType],true,false))
                        return true;
                    }

            // TagFontId 8 points to the HtsFont entry used for address text, so WriteHtmlFont and
            // the tag colours below match the block.
            if (PrevMisc!=2 && CurMisc==2)
                {
                if (!WriteHtmlTag(html,"address",true,false))
                    return true;
                html.TagFontId=8;
                }

            // A deeper indent inside a blockquote block opens one more blockquote per new level.
            if (PrevMisc==1 && CurMisc==1 && IndentLevel>PrevIndentLevel)
                for (; PrevIndentLevel<IndentLevel; PrevIndentLevel++)
                    if (!WriteHtmlTag(html,"blockquote",true,false))
                        return true;

            // Entering a blockquote block opens IndentLevel tags at once; an IndentLevel of 2
            // opens two nested blockquotes.
            if (PrevMisc!=1 && CurMisc==1)
                {
                for (PrevIndentLevel=0; PrevIndentLevel<IndentLevel; PrevIndentLevel++)
                    if (!WriteHtmlTag(html,"blockquote",true,false))
                        return true;
                html.TagFontId=9;
                }

            // Setting InPreformat stops line breaking and flushing after tags, so the text keeps
            // its spaces and line breaks.
            if (PrevMisc!=4 && CurMisc==4)
                {
                if (!WriteHtmlTag(html,"pre",true,false))
                    return true;
                html.InPreformat=true;
                html.TagFontId=12;
                // pre stands for the paragraph's own tag.
                ParaMarkProcessed=true;
                }

            // The heading start tag stands in for a paragraph tag, so ParaMarkProcessed is set and
            // no p is opened below.
            if (PrevHdrLevel!=CurHdrLevel && CurHdrLevel>0)
                {
                if (!WriteHtmlHdr(html,PrevHdrLevel,CurHdrLevel,CurFld.ParaFlags,true))
                    return true;
                HdrTagWritten=true;
                ParaMarkProcessed=true;
                html.TagFontId=CurHdrLevel;
                }

            // The closing turn stops here, after every end tag has been written.
            if (line==EndLine)
                break;

            // Besides CurMisc 3, a single-character paragraph that has both the top (512) and the
            // bottom (1024) border bits read by WriteBorder is written as a horizontal rule.
            bool IsRuler=(CurMisc==3);
            if (!IsRuler && True(CurFld.ParaFlags & 48) && !IsRowLine && CurFld.LineLen==1)
                {
                int LineFlags;
                tern.TerGetLineInfo(line,out dummy,out dummy,out dummy,out dummy,out dummy,out dummy,out LineFlags,out dummy);
                if (True(LineFlags & 512) && True(LineFlags & 1024))
                    IsRuler=true;
                }

            // A ruler line writes an hr in place of its text, and the next line starts a new
            // paragraph.
            if (IsRuler)
                {
                if (!WriteHtmlRuler(html,CurFld.ParaFlags,CurFld.ParaLeftIndent,CurFld.ParaRightIndent,CurFld.ParaSpaceBetween,CurFld.TerWinRect.Width,CurFld.pfmt))
                    return true;
                ParaStart=false;
                ParaMarkProcessed=false;
                continue;
                }

            // An empty paragraph (one character of code 15) opens a tag only when it has no
            // spacing before or after and HtsFlags bit 8 is clear. Otherwise it is skipped, and
            // its mark still counts as processed.
            if (ParaStart)
                {
                bool EmptyPara=CurFld.LineLen==1 && CurFld.text[0]==15;
                bool NoSpace=!True(e.HtsFlags & 8) && CurFld.ParaSpaceAfter==0 && CurFld.ParaSpaceBetween==0;
                if (!EmptyPara || NoSpace)
                    {
                    // An alignment bit (2051) opens a paragraph so its align attribute can be
                    // written, unless a heading tag already carries it. A paragraph mark not yet
                    // taken by an enclosing tag also opens one.
                    OpenPara=True(CurFld.ParaFlags & 2051) && !HdrTagWritten;
                    if (!ParaMarkProcessed)
                        OpenPara=true;
                    if (OpenPara)
                        {
                        if (!OpenHtmlPara(html,ref CurFld))
                            return true;
                        e.ParaOpened=true;
                        }
                    ParaMarkProcessed=true;
                    }
                }

            //Character styles and colors implied by the enclosing tags
            html.TagCharStyles=0;
            // TagCharStyles collects the character styles that the enclosing tags already give:
            // bold for definition terms, and the HtsFont styles of headings (1 to 7), address (8),
            // blockquote (9) and pre (12). WriteHtmlFont uses it under HtsFlags bit 2.
            if (CurListType==5 && True(CurDefTerm))
                html.TagCharStyles|=2;
            if (CurHdrLevel>0 && CurHdrLevel<=7)
                html.TagCharStyles|=e.HtsFont[CurHdrLevel].style;
            if (CurMisc==2)
                html.TagCharStyles|=e.HtsFont[8].style;
            if (CurMisc==1)
                html.TagCharStyles|=e.HtsFont[9].style;
            if (CurMisc==4)
                html.TagCharStyles|=e.HtsFont[12].style;

            // The tag colours start from HtsFont[0] and are replaced by the heading or block
            // entry, so text in the tag's own colour needs no font tag.
            html.TagTextColor=e.HtsFont[0].TextColor;
            html.TagTextBkColor=e.HtsFont[0].TextBkColor;
            if (CurHdrLevel>0 && CurHdrLevel<=7)
                {
                html.TagTextColor=e.HtsFont[CurHdrLevel].TextColor;
                html.TagTextBkColor=e.HtsFont[CurHdrLevel].TextBkColor;
                }
            if (CurMisc==2)
                html.TagTextColor=e.HtsFont[8].TextColor;
            if (CurMisc==1)
                html.TagTextColor=e.HtsFont[9].TextColor;
            if (CurMisc==4)
                html.TagTextColor=e.HtsFont[12].TextColor;

            // LineText and LineFont are parallel arrays: LineFont[col] is the font index of the
            // character at col.
            tern.TerGetLine(line,out LineText,out LineFont);

            // The selection's start and end columns apply only to its first and last lines; every
            // line in between is written whole.
            if (line==BeginLine)
                LineBeginCol=BeginCol;
            else LineBeginCol=0;

            if (line==EndLine-1)
                LineEndCol=EndCol;
            else  {
                //Ignore the trailing spaces of the line
                LineEndCol=CurFld.LineLen;
                // Trailing blanks are cut down to one. Example: "ab" followed by three spaces ends
                // with LineEndCol 3, giving "ab "; a single trailing space stays, and the flush
                // after the line then breaks there.
                for (; LineEndCol>=2; LineEndCol--)
                    {
                    if (LineText[LineEndCol-1]!=' ' && LineText[LineEndCol-1]!='\t')
                        break;
                    if (LineText[LineEndCol-2]!=' ' && LineText[LineEndCol-2]!='\t')
                        break;
                    }
                }

            // At a paragraph or cell start, Prev colours are seeded with the tag colours, so the
            // first character does not open a font tag just to repeat the heading or block colour.
            if (ParaStart || CellEnd)
                {
                if (html.TagTextColor!=tc.CLR_BLACK)
                    PrevColor=html.TagTextColor;
                if (html.TagTextBkColor!=tc.CLR_WHITE)
                    PrevBkColor=html.TagTextBkColor;
                }

            CurChar='\0';
            // ParaStart and CellEnd are cleared here and set again when this line's paragraph or
            // cell mark is reached.
            ParaStart=CellEnd=false;
            SkipField=false;

            for (col=LineBeginCol; col<LineEndCol; col++)
                {
                // Zero characters are skipped without touching CurChar, so they do not affect the
                // PrevChar passed on.
                if (LineText[col]==0)
                    continue;

                PrevChar=CurChar;
                CurChar=LineText[col];
                CurFont=LineFont[col];
                // NextChar lets PutHtmlXlateChar turn the first space of a run into &nbsp;; 0
                // stands for no next character.
                NextChar=col+1<LineEndCol?LineText[col+1]:'\0';

                // These control codes produce no output, but they mark the paragraph as non-empty
                // so no &nbsp; filler is added.
                if (CurChar==18 || CurChar==22 || CurChar==20 || CurChar==12 || CurChar==17 || CurChar==16)
                    {
                    //Control characters are not written
                    html.ParaIsEmpty=false;
                    continue;
                    }

                if (HasFootnotes)
                    {
                    //Footnote text is written separately at the end
                    int FontFlags=tern.TerGetFontParam(CurFont,21);
                    // A font with bit 2048 in TerGetFontParam(font,21) is footnote text. Pass 0
                    // skips those characters and the footnote pass writes only them.
                    if (InFootnotes && False(FontFlags & 2048))
                        continue;
                    if (!InFootnotes && True(FontFlags & 2048))
                        continue;
                    // In the footnote pass, footnote text after a non-footnote character on the
                    // same line starts with a br, keeping separate notes apart.
                    if (InFootnotes && col>0)
                        {
                        FontFlags=tern.TerGetFontParam(LineFont[col-1],21);
                        if (False(FontFlags & 2048) && !WriteHtmlTag(html,"br /",true,true))
                            return true;
                        }
                    }

                // Field ids 6 and 15 are never written. The check runs again for each character
                // while skipping, so output resumes at the first character of another field.
                if (CurFont!=PrevFont || SkipField)
                    {
                    int FieldId=tern.TerGetFontFieldId(CurFont);
                    SkipField=false;
                    if (FieldId==6 || FieldId==15)
                        SkipField=true;
                    }
                if (SkipField)
                    continue;

                // A character in the previous font copies all Prev attributes instead of asking
                // the editor again. Inside a link it adds the link style bits and, unless
                // KeepLinkFormat, the link colour.
                if (CurFont==PrevFont)
                    {
                    CurTypeface=PrevTypeface;
                    CurStyle=PrevStyle;
                    CurSize=PrevSize;
                    CurPointSize=PrevPointSize;
                    CurColor=PrevColor;
                    CurBkColor=PrevBkColor;
                    CurCharSet=PrevCharSet;
                    CurFieldId=PrevFieldId;
                    CurFieldCode=PrevFieldCode;
                    if (InLink && CurFont!=0)
                        {
                        CurStyle|=16384 | LinkStyle;
                        if (!KeepLinkFormat)
                            CurColor=e.LinkColor;
                        }
                    }
                else  {
                    // A raised character (offset above 0) gets style 16, which WriteHtmlFont
                    // writes as sup; a lowered one gets 32, written as sub. Both keep the previous
                    // point size so the shifted text is not resized. Pictures (style 128) are left
                    // out of this.
                    int PictOffset=tern.TerGetPictOffset(CurFont);
                    tern.GetFontInfo(CurFont,out CurTypeface,out CurPointSize,out CurStyle);
                    if (!True(CurStyle & 128))
                        {
                        if (PictOffset>0)
                            CurStyle|=16;
                        if (PictOffset<0)
                            CurStyle|=32;
                        if (PictOffset!=0)
                            CurPointSize=PrevPointSize;
                        }
                    CurFieldId=tern.TerGetFontFieldId(CurFont);
                    tern.TerGetFontFieldCode(CurFont,out CurFieldCode);

                    // In RTF conversion the HTML size comes from the point size; otherwise
                    // TerGetFontAux1Id supplies it, with the point size as fallback when it
                    // returns 0.
                    if (e.InRtfToHtml)
                        CurSize=PointSizeToSize(CurPointSize,CurHdrLevel);
                    else  {
                        CurSize=tern.TerGetFontAux1Id(CurFont);
                        if (CurSize==0)
                            CurSize=PointSizeToSize(CurPointSize,CurHdrLevel);
                        }

                    tern.TerGetTextColor(CurFont,out CurColor,out CurBkColor);
                    CurCharSet=tern.TerGetFontParam(CurFont,2);
                    }

                // A line holding only the paragraph mark, between non-bulleted lines of the same
                // format (or with a paragraph already open) in the same cell, becomes a line break
                // instead of an empty paragraph.
                EmptyParaLine=false;
                if (CurChar==e.ParaChar && CurFld.LineLen==1 && !LineIsBullet(line) && !LineIsBullet(line+1) && line+1<CurFld.TotalLines)
                    {
                    int NextPfmt;
                    int NextCellId;
                    tern.TerGetLineInfo(line+1,out NextPfmt,out NextCellId,out dummy,out dummy,out dummy,out dummy,out dummy,out dummy);
                    if (CurFld.pfmt==NextPfmt || e.ParaOpened)
                        if (CurFld.ParaCellId==NextCellId)
                            EmptyParaLine=true;
                    }

                // Code 15 and empty paragraph lines are handled as breaks. Inside pre only a space
                // is written when the output line is empty, so the flush after the line has text
                // to end.
                if (CurChar==15 || EmptyParaLine)
                    {
                    //Line break
                    if (CurMisc==4)
                        {
                        // The space gives FlushHtmlLine a non-empty line, which it then ends with
                        // CR LF.
                        if (html.TextLen==0 && !PutHtmlChar(html,' '))
                            return true;
                        }
                    else  {
                        if (InLinkName && !CloseHtmlTag(html,false))
                            return true;
                        if (InLink)
                            {
                            if (!CloseFontStyles(html,InLink))
                                return true;
                            if (!WriteHtmlTag(html,"a",false,false))
                                return true;
                            }
                        InLinkName=InLink=false;
                        // The font tags are brought up to date before the br, so the break sits
                        // inside the right font.
                        if (!WriteHtmlFont(html,ref PrevFontId,CurFontId,ref PrevColor,CurColor,ref PrevBkColor,CurBkColor,ref PrevSize,CurSize,ref PrevPointSize,CurPointSize,ref PrevTypeface,CurTypeface,ref PrevStyle,CurStyle,InLink,false))
                            return true;
                        if (!WriteHtmlTag(html,"br /",true,true))
                            return true;
                        html.ParaIsEmpty=false;
                        }

                    // The empty paragraph line also closes the open paragraph, so the next line
                    // opens a new one.
                    if (EmptyParaLine && !LineIsBullet(line+1))
                        {
                        if (e.ParaOpened)
                            {
                            if (html.ParaIsEmpty && !WriteHtmlText(html,"&nbsp;"))
                                return true;
                            CloseFontStyles(html,false);
                            if (!e.DivForPara && !WriteHtmlTag(html,"p",false,true))
                                return true;
                            if (e.DivForPara && !WriteHtmlTag(html,"div",false,true))
                                return true;
                            CloseDevWrapper(html);
                            }
                        ParaStart=true;
                        ParaMarkProcessed=false;
                        e.ParaOpened=false;
                        html.ParaIsEmpty=true;
                        }

                    // Prev is updated here because the continue skips the update at the end of the
                    // character loop.
                    PrevTypeface=CurTypeface;
                    PrevStyle=CurStyle;
                    PrevSize=CurSize;
                    PrevPointSize=CurPointSize;
                    PrevColor=CurColor;
                    PrevBkColor=CurBkColor;
                    PrevCharSet=CurCharSet;
                    PrevFontId=CurFontId;
                    PrevFont=CurFont;
                    PrevFieldId=CurFieldId;
                    PrevFieldCode=CurFieldCode;
                    continue;
                    }

                // A paragraph mark or code 19 (cell end) stops the line. Whatever follows it on
                // the line is not written.
                if (CurChar==e.ParaChar || CurChar==19)
                    {
                    //End of paragraph or cell
                    if (CurChar==e.ParaChar)
                        {
                        int ParaStyle;
                        tern.GetFontInfo(CurFont,out FontName,out dummy,out ParaStyle);
                        // During hidden-text anchor attributes, a paragraph mark without the
                        // hidden style ends the attribute text and makes the link active; a hidden
                        // paragraph mark is skipped as part of the attributes.
                        if (InLinkName)
                            {
                            if (!True(ParaStyle & 64))
                                {
                                if (!CloseHtmlTag(html,false))
                                    return true;
                                InLinkName=false;
                                InLink=true;
                                }
                            else continue;
                            }
                        else if (InLink && True(ParaStyle & 16384))
                            {
                            // Inside a link, a paragraph mark with style 16384 writes a p tag and
                            // keeps the link open across the paragraph.
                            if (!WriteHtmlTag(html,"p",true,true))
                                return true;
                            continue;
                            }
                        }

                    // ParaStart and CellEnd are set for the next line, which uses them to close
                    // the paragraph or cell.
                    if (CurChar==e.ParaChar)
                        ParaStart=true;
                    else CellEnd=true;
                    if (CurChar==e.ParaChar)
                        ParaMarkProcessed=false;

                    if (InLinkName && !CloseHtmlTag(html,false))
                        return true;
                    if (InLink)
                        {
                        if (!CloseFontStyles(html,InLink))
                            return true;
                        if (!WriteHtmlTag(html,"a",false,false))
                            return true;
                        }
                    InLinkName=InLink=false;
                    // HtsFlags2 bit 64 adds a br and a hard CR LF at each paragraph or cell end,
                    // because FlushHtmlLine writes no line ends under that bit.
                    if (True(e.HtsFlags2 & 64))
                        WriteFlashBreak(html);
                    break;
                    }

                // Hidden text is skipped in hyperlink mode; WriteHtmlAnchor reads it directly when
                // the visible link text begins.
                if (HyperlinkMode && True(CurStyle & 64))
                    continue;

                // Font ids 13 to 19 choose the code, var, kbd, samp, hv and tt tags in
                // WriteHtmlFont; 20 is used for link text below. RTF conversion uses none of them.
                if (CurFont==PrevFont)
                    CurFontId=PrevFontId;
                else tern.TerGetPictInfo(CurFont,out dummy,out PictRect,out dummy,out CurFontId);
                if (e.InRtfToHtml)
                    CurFontId=0;

                // A hyperlink field (id 14) ends when the field code changes, compared without
                // case. Any other link ends at text with a font id below 20 whose style has
                // neither bit 16384 nor 128.
                if (InLink)
                    {
                    bool CloseLink=false;
                    if (PrevFieldId==14)
                        {
                        if (string.Compare(PrevFieldCode,CurFieldCode,true)!=0)
                            CloseLink=true;
                        }
                    else if (CurFontId<20 && !True(CurStyle & 16512))
                        CloseLink=true;

                    if (CloseLink)
                        {
                        if (!CloseFontStyles(html,InLink))
                            return true;
                        // PrevFontId 0 and ForceFontTag make WriteHtmlFont reopen the font tags
                        // after the anchor closes.
                        PrevFontId=0;
                        html.ForceFontTag=true;
                        if (!WriteHtmlTag(html,"a",false,false))
                            return true;
                        InLink=false;
                        }
                    }

                // With HtsFlags2 bit 32 and hyperlink mode off, hidden text is copied raw after
                // "<a " as the anchor's attributes. The tag is closed with '>' at the first
                // visible character.
                if (!InLinkName && True(CurStyle & 64) && !HyperlinkMode && True(e.HtsFlags2 & 32))
                    {
                    //Hidden text holds the anchor attributes
                    if (!True(CurStyle & 128) && !CloseFontStyles(html,InLink))
                        return true;
                    // The open tag leaves WritingTag set, so no line break is inserted inside the
                    // attributes.
                    if (!OpenHtmlTag(html,"a"))
                        return true;
                    if (!WriteHtmlText(html," "))
                        return true;
                    InLinkName=true;
                    }

                // A hyperlink field (id 14) opens an anchor built from its field code. Example:
                // the code page2.htm gives <a href="page2.htm">.
                if (!InLink && !InLinkName && CurFieldId==14)
                    {
                    //Hyperlink field
                    string AnchorText="";
                    bool   HasAttrib;

                    if (!CloseFontStyles(html,InLink))
                        return true;
                    if (!OpenHtmlTag(html,"a"))
                        return true;
                    if (!WriteHtmlText(html," "))
                        return true;

                    // HasAttrib is true when the upper-cased code starts with "HREF=" or
                    // NAME_PREFIX, or contains " HREF=" or " NAME="; the code is then written as
                    // ready attribute text.
                    e.TempString=CurFieldCode.ToUpper();
                    HasAttrib=e.TempString.IndexOf("HREF=")==0 || e.TempString.IndexOf(NAME_PREFIX)==0;
                    if (!HasAttrib)
                        HasAttrib=e.TempString.IndexOf(" HREF=")>=0 || e.TempString.IndexOf(" NAME=")>=0;
                    // Without attributes, "href=" is written first, so a code beginning with a
                    // quote, such as "a.htm" in quotes, becomes href="a.htm".
                    if (!HasAttrib && !WriteHtmlText(html,"href="))
                        return true;

                    // Ready attribute text goes through WriteHtmlTagContent, which translates
                    // characters only inside quoted values.
                    if (CurFieldCode[0]=='"' || HasAttrib)
                        {
                        AnchorText=CurFieldCode;
                        if (!WriteHtmlTagContent(html,AnchorText))
                            return true;
                        }
                    else  {
                        AnchorText+='"';
                        if (!WriteHtmlText(html,AnchorText))
                            return true;
                        // NoXlateSpace keeps spaces in the URL as spaces instead of &nbsp;, while
                        // '&' and '<' are still translated.
                        html.NoXlateSpace=true;
                        if (!WriteHtmlText2(html,CurFieldCode,true))
                            return true;
                        html.NoXlateSpace=false;
                        AnchorText="\"";
                        if (!WriteHtmlText(html,AnchorText))
                            return true;
                        }
                    if (!CloseHtmlTag(html,false))
                        return true;
                    InLink=true;
                    }

                // The first visible character after hidden anchor text closes the tag, and the
                // following text becomes the link.
                if (InLinkName && !True(CurStyle & 64))
                    {
                    if (!CloseHtmlTag(html,false))
                        return true;
                    InLinkName=false;
                    InLink=true;
                    }

                // In hyperlink mode, text with a link style bit or 16384 opens an anchor from the
                // hidden text next to it, but only when WriteHtmlAnchor finds hidden text and
                // succeeds.
                if (HyperlinkMode && True(CurStyle & (e.LinkStyle | 16384)) && !InLink && WriteHtmlAnchor(html,line,col))
                    InLink=true;

                // The link style bits are removed before the font tags are written, so the anchor
                // alone shows the link.
                if (InLink)
                    CurStyle=hc.ResetUintFlag(ref CurStyle,LinkStyle | 16384);
                // Link text takes the tag colour, so no font colour tag is opened inside the
                // anchor; KeepLinkFormat leaves the colour alone outside hidden attribute text.
                if (InLinkName || (InLink && !KeepLinkFormat))
                    PrevColor=CurColor=html.TagTextColor;

                // A character with style 128 is a picture or a control; it is written as an
                // element instead of text.
                if (True(CurStyle & 128) && !InLinkName)
                    {
                    //Picture or control
                    int CtlId=tern.TerGetControlId(CurFont);
                    CurTypeface="";
                    CurStyle=0;
                    CurSize=0;
                    CurPointSize=0;
                    CurColor=tc.CLR_BLACK;
                    CurBkColor=tc.CLR_WHITE;
                    CurCharSet=e.DocWinCharSet;
                    // Under HtsFlags bit 16777216, font tags are reset to the defaults before the
                    // element, so it does not sit inside the text's font.
                    if (True(e.HtsFlags & 16777216) && !WriteHtmlFont(html,ref PrevFontId,CurFontId,ref PrevColor,CurColor,ref PrevBkColor,CurBkColor,ref PrevSize,CurSize,ref PrevPointSize,CurPointSize,ref PrevTypeface,CurTypeface,ref PrevStyle,CurStyle,InLink,false))
                        return true;
                    // A control id of 0 or more selects a form control; a negative id means a
                    // picture.
                    if (CtlId>=0 && !WriteHtmlControl(html,CtlId,tern.TerXlateControl(CurFont)))
                        return true;
                    if (CtlId<0 && !WriteHtmlPict(html,CurFont))
                        return true;
                    html.table[CurTableLevel].CellIsEmpty=false;
                    html.ParaIsEmpty=false;
                    CurTypeface="";
                    CurFontId=0;
                    // CurFont -1 never equals a real font, so the next character reads its own
                    // font again.
                    CurFont=-1;
                    CurSize=CurPointSize=0;
                    CurColor=tc.CLR_BLACK;
                    CurBkColor=tc.CLR_WHITE;
                    }
                else  {
                    // Hidden characters (style 64) are written only under HtsFlags2 bit 32, where
                    // they form anchor attributes.
                    bool WriteChar=true;
                    if (False(e.HtsFlags2 & 32) && True(CurStyle & 64))
                        WriteChar=false;
                    if (WriteChar)
                        {
                        if (!InLinkName)
                            {
                            // Link text with no font id gets 20; that id opens no tag but keeps
                            // the link from closing at the next character.
                            if (InLink && CurFontId==0)
                                CurFontId=20;
                            if (!WriteHtmlFont(html,ref PrevFontId,CurFontId,ref PrevColor,CurColor,ref PrevBkColor,CurBkColor,ref PrevSize,CurSize,ref PrevPointSize,CurPointSize,ref PrevTypeface,CurTypeface,ref PrevStyle,CurStyle,InLink,false))
                                return true;
                            }
                        // IgnoreText is set by BeginHtmlCell for merged cells, whose text is not
                        // written.
                        if (!html.IgnoreText)
                            {
                            // The all-caps style (65536) converts only ASCII 'a' to 'z'; 'q'
                            // becomes 'Q', while other letters keep their case.
                            if (True(CurStyle & 65536) && CurChar>='a' && CurChar<='z')
                                CurChar=(char)(CurChar-'a'+'A');      //All caps
                            // A failed character write returns false, the one failure that stops
                            // HtsWrite without writing the closing tags.
                            if (InLinkName && !PutHtmlChar(html,CurChar))
                                return false;
                            if (!InLinkName && !PutHtmlXlateChar(html,CurChar,PrevChar,NextChar,CurCharSet,line,col))
                                return false;
                            html.table[CurTableLevel].CellIsEmpty=false;
                            html.ParaIsEmpty=false;
                            }
                        }
                    }

                PrevTypeface=CurTypeface;
                PrevStyle=CurStyle;
                PrevSize=CurSize;
                PrevPointSize=CurPointSize;
                PrevColor=CurColor;
                PrevBkColor=CurBkColor;
                PrevCharSet=CurCharSet;
                PrevFontId=CurFontId;
                PrevFont=CurFont;
                PrevFieldId=CurFieldId;
                PrevFieldCode=CurFieldCode;
                }

            LastChar=CurChar;
            // Preformatted text is flushed at every line break so its line breaks stay; the
            // paragraph end adds none, as the reader would take it for one more break. Other
            // lines ending in a space are flushed as well.
            if (html.InPreformat && !ParaStart && !CellEnd)
                FlushHtmlLine(html);
            // At a paragraph or cell end, WriteHtmlFont closes every font tag (ParaEnding returns
            // before opening anything), and all Prev and Cur attributes go back to the pass
            // defaults.
            if (ParaStart || CellEnd)
                {
                //Close the font tags at the end of paragraph
                if (!WriteHtmlFont(html,ref CurFontId,0,ref CurColor,html.TagTextColor,ref CurBkColor,html.TagTextBkColor,ref CurSize,0,ref PrevPointSize,0,ref CurTypeface,"",ref CurStyle,0,InLink,true))
                    return true;
                PrevTypeface="";
                CurTypeface="";
                PrevFontId=CurFontId=0;
                PrevStyle=CurStyle=0;
                PrevColor=CurColor=tc.CLR_BLACK;
                PrevBkColor=CurBkColor=tc.CLR_WHITE;
                PrevSize=CurSize=0;
                PrevCharSet=CurCharSet=e.DocWinCharSet;
                PrevPointSize=CurPointSize=0;
                CurFont=0;
                // PrevFont goes back to its pass start value, so the first character of the next
                // paragraph re-reads its font exactly as at the start of the pass.
                PrevFont=True(e.HtsFlags & 1)?-1:0;
                CurFieldId=PrevFieldId=0;
                CurFieldCode=PrevFieldCode="";
                }
            else if (LastChar==' ')
                FlushHtmlLine(html);
            }

        // After the last line an open link is closed, then the open style, span and font tags,
        // innermost first.
        if (InLink && !WriteHtmlTag(html,"a",false,false))
            return true;
        InLink=false;

        // CloseFontStyles failing here returns false, unlike the other write failures in this
        // method.
        if (!CloseFontStyles(html,false))
            return false;

        // A paragraph still open after the last line is closed the same way as at a paragraph
        // change.
        if (e.ParaOpened)
            {
            if (html.ParaIsEmpty && !WriteHtmlText(html,"&nbsp;"))
                return true;
            CloseFontStyles(html,false);
            if (!e.DivForPara && !WriteHtmlTag(html,"p",false,true))
                return true;
            if (e.DivForPara && !WriteHtmlTag(html,"div",false,true))
                return true;
            CloseDevWrapper(html);
            }

        // After the footnote pass, a dashed rule separates the footnotes from the header/footer
        // text, but only when a header/footer range was found.
        if (InFootnotes && !FootnotesDone)
            {
            //Footnotes written, separate the header/footer text
            FootnotesDone=true;
            InFootnotes=false;
            if (FirstHdrFtrLine>=0)
                {
                if (!WriteHtmlTag(html,e.DivForPara?"div":"p",true,false))
                    return true;
                if (!WriteHtmlText(html,"-------------------------"))
                    return true;
                if (!WriteHtmlTag(html,e.DivForPara?"div":"p",false,true))
                    return true;
                }
            }

        // The footnote pass runs over the same line range, writing only footnote lines and
        // footnote characters after a dashed rule.
        if (HasFootnotes && !FootnotesDone)
            {
            //Write the footnotes in the next pass
            if (!WriteHtmlTag(html,e.DivForPara?"div":"p",true,false))
                return true;
            if (!WriteHtmlText(html,"-------------------------"))
                return true;
            if (!WriteHtmlTag(html,e.DivForPara?"div":"p",false,true))
                return true;
            InFootnotes=true;
            pass++;
            }
        else  {
            // The pass after the header/footer pass returns; so does a document without a
            // header/footer range.
            if (InHdrFtrPass)
                {
                HdrFtrPassDone=true;
                InHdrFtrPass=false;
                }
            if (FirstHdrFtrLine<0 || HdrFtrPassDone)
                return true;

            //Write the header/footer lines in the next pass
            BeginLine=FirstHdrFtrLine;
            // The header/footer pass covers FirstHdrFtrLine to LastHdrFtrLine with column limits
            // 0. Because pass is above 0, its lines are written instead of being collected again.
            EndLine=LastHdrFtrLine+1;
            BeginCol=EndCol=0;
            pass++;
            InHdrFtr=false;
            InHdrFtrPass=true;
            }
        }
}

// End the current paragraph
internal bool TerminatePara(ClsHtmlOut html)
{
    // Closes the paragraph now open: writes &nbsp; for an empty one, closes inline tags, writes
    // the div or p end tag chosen by DivForPara, then the border wrapper, and resets the paragraph
    // flags.
    if (html.ParaIsEmpty && !WriteHtmlText(html,"&nbsp;"))
        return false;

    CloseFontStyles(html,false);
    WriteHtmlTag(html,e.DivForPara?"div":"p",false,true);
    CloseDevWrapper(html);
    // DivForPara, ParaOpened and ParaIsEmpty go back to their between-paragraph values, so the
    // next OpenHtmlPara decides afresh.
    e.DivForPara=false;
    e.ParaOpened=false;
    html.ParaIsEmpty=true;
    return false;
}

// Close the div used to draw the paragraph border
internal bool CloseDevWrapper(ClsHtmlOut html)
{
    // Closes the border div opened by OpenHtmlPara, only once, since HasDevWrapper is cleared;
    // without a wrapper it writes nothing.
    if (html.HasDevWrapper)
        {
        WriteHtmlTag(html,"div",false,true);
        html.HasDevWrapper=false;
        }
    return true;
}

// Write an anchor tag using the hidden text at the given position
internal bool WriteHtmlAnchor(ClsHtmlOut html,int StartLine,int StartCol)
{
    // Builds an anchor from the hidden text at or after (StartLine, StartCol). TerLocateStyle
    // finds the start and TerLocateStyleChar the end. It returns false when there is no hidden
    // text, so the caller does not set InLink.
    int         len;
    int         EndLine;
    int         line;
    int         EndCol;
    int         FirstCol;
    int         LastCol;
    string      text;
    bool        AddQuote;
    bool        HasExt;
    string      str="";
    int[]       font=null;

    if (!tern.TerLocateStyle(64,ref StartLine,ref StartCol,out len))
        return false;

    EndLine=StartLine;
    EndCol=StartCol;
    if (!tern.TerLocateStyleChar(64,false,ref EndLine,ref EndCol,true))
        return false;

    // "<a " is opened and the hidden text is written raw, one line at a time, as the attribute
    // text.
    if (!OpenHtmlTag(html,"a"))
        return false;
    if (!WriteHtmlText(html," "))
        return false;

    AddQuote=HasExt=false;
    for (line=StartLine; line<=EndLine; line++)
        {
        len=tern.TerGetLine(line,out text,out font);
        // The first line starts at StartCol and the last ends at EndCol; lines in between are
        // written whole.
        FirstCol=line==StartLine?StartCol:0;
        LastCol=line==EndLine?EndCol:len;
        // Text is cut at LastCol before FirstCol is applied, so both limits hold on a one-line
        // anchor.
        text=text.Substring(0,LastCol);

        if (line==StartLine)
            {
            str=text.Substring(FirstCol);
            str=str.ToUpper();
            // Only the first line's text is checked, upper-cased, for ".HTM" and "HREF=".
            if (str.IndexOf(".HTM")>=0)
                HasExt=true;
            // Text without "HREF=" is taken as a bare target and wrapped as href="...". Example:
            // chapter2 becomes <a href="chapter2.htm">, while chapter2.htm gets no second
            // extension.
            if (str.IndexOf("HREF=")<0)
                {
                str="href=";
                str+='"';
                if (!WriteHtmlText(html,str))
                    return false;
                AddQuote=true;
                }
            }

        if (!WriteHtmlText(html,text.Substring(FirstCol)))
            return false;
        }

    if (AddQuote)
        {
        if (!HasExt)
            str=".htm";
        else str="";
        str+='"';
        if (!WriteHtmlText(html,str))
            return false;
        }

    return CloseHtmlTag(html,false);
}

// Begin a new list or a new list level
internal bool BeginHtmlList(ClsHtmlOut html,int PrevListType,int CurListType,int PrevListLevel,int CurListLevel,string[] ListTypeStack,out bool NewList,int LineNo,int PrevListId,int CurListId,int PrevListOrId,int CurListOrId,ref StrTerField CurFld)
{
    // Opens list tags for the current list level. Deeper levels open one tag per new level; a
    // different list at the same or a deeper level opens one tag. The per-level tag, type, id,
    // indent and numbering are recorded in ListTypeStack and html. NewList tells the caller that
    // the list tag stands in for the paragraph tag.
    int         level;
    int         start=1;
    int         StartAt;
    int         LineFlags;
    string[]    ListTags={"","ol","ul","menu","dir","dl"};
    int         NumType=0;
    int         FirstLevel;
    string      type=null;
    bool        UseAttrib=false;
    string      str;
    bool        numbered=false;
    int         dummy;
    int         SpaceBefore;
    bool        NoTopMargin;
    bool        NoBottomMargin;
    int         StyleNo;

    NewList=false;
    FlushHtmlLine(html);

    // The line's flags supply the border bits that WriteBorder adds to the list style.
    LineFlags=tern.TerGetLineParam(CurFld.CurLine,1);

    // Switching between a definition list (type 5) and another type treats the previous level as
    // 0.
    if ((PrevListType==5 && CurListType!=5) || (PrevListType!=5 && CurListType==5))
        PrevListLevel=0;

    // ListTags index 1 is "ol"; only that type gets type and start attributes.
    if (string.Compare(ListTags[CurListType],"ol",true)==0)
        {
        if (True(tern.TerGetBulletInfo(0,LineNo,out numbered,out start,out dummy,out NumType,out dummy)))
            {
            if (NumType==1) type="A";
            else if (NumType==2) type="a";
            else if (NumType==3) type="I";
            else if (NumType==4) type="i";

            // A start value from the line (9999 means none) replaces the bullet's start only when
            // it is not lower. Bullet start 1 with line value 5 gives start="5".
            StartAt=tern.TerGetLineParam(LineNo,4);
            if (StartAt!=9999 && StartAt>=start)
                start=StartAt;
            if (type!=null || start!=1)
                UseAttrib=true;
            }
        // Paragraph border bits also force the attribute form of the tag, so WriteBorder can add
        // the border style.
        if (!UseAttrib)
            if (True(LineFlags & 1536) || True(CurFld.ParaFlags & 192))
                UseAttrib=true;
        }

    // A list with no space before gets margin-top 0mm. NoBottomMargin is true here, so each list
    // tag opened below carries margin-bottom 0mm.
    SpaceBefore=tern.TerGetParaParam(LineNo,false,4);
    NoTopMargin=false;
    if (SpaceBefore==0)
        NoTopMargin=true;
    NoBottomMargin=true;

    if (CurListLevel>PrevListLevel)
        {
        // Open span and font tags are closed before the list tag, so the list is not opened inside
        // inline tags.
        if (e.SpanTagOpen && !WriteHtmlTag(html,"span",false,true))
            return false;
        e.SpanTagOpen=false;
        if (e.FontTagOpen && !WriteHtmlTag(html,"font",false,true))
            return false;
        e.FontTagOpen=false;

        // If the previous line was not in a bulleted list and had no list id, -1 makes the loop
        // below start at level 0; a definition list nested in one goes on from its level.
        if (PrevListType!=1 && PrevListType!=2 && PrevListId==0 && (PrevListType!=5 || CurListType!=5))
            PrevListLevel=-1;

        // A different list override at a level of 0 or more closes all levels of the previous
        // bulleted list before the new one opens.
        if (PrevListLevel>=0 && CurListOrId!=PrevListOrId)
            if (PrevListType==1 || PrevListType==2)
                {
                //End the previous list
                for (level=0; level<=PrevListLevel; level++)
                    WriteHtmlTag(html,ListTypeStack[level],false,true);
                PrevListLevel=-1;
                html.ListLeftIndent[0]=0;
                }

        // Levels are opened from one past the previous level up to the current one. Previous level
        // 0 and current level 2 open levels 1 and 2.
        if (PrevListType==0)
            FirstLevel=0;
        else FirstLevel=PrevListLevel+1;

        for (level=FirstLevel; level<=CurListLevel; level++)
            {
            if (UseAttrib || NoTopMargin || NoBottomMargin || CurListType==2)
                {
                if (!OpenHtmlTag(html,ListTags[CurListType]))
                    return false;
                if (type!=null && !WriteHtmlAttrib(html,"type",type))
                    return false;
                str=start.ToString();
                if (start!=1 && !WriteHtmlAttrib(html,"start",str))
                    return false;

                str="";
                if (NoTopMargin)
                    str+="margin-top: 0mm; ";
                if (NoBottomMargin)
                    str+="margin-bottom: 0mm; ";
                if (CurListType==2)
                    {
                    // Unordered levels cycle through disc, circle and square by level modulo 3, so
                    // level 3 is disc again.
                    StyleNo=level%3;
                    if (StyleNo==0)
                        str+="list-style-type: disc; ";
                    if (StyleNo==1)
                        str+="list-style-type: circle; ";
                    if (StyleNo==2)
                        str+="list-style-type: square; ";
                    }
                // WriteBorder appends the border declarations to the style string, which is
                // written only when it is not empty.
                WriteBorder(ref str,LineFlags,CurFld);
                if (str.Length>0 && !WriteHtmlAttrib(html,"style",str))
                    return false;
                if (!CloseHtmlTag(html,true))
                    return false;
                }
            else if (!WriteHtmlTag(html,ListTags[CurListType],true,true))
                return false;

            // Level 0 starts with indent NOT_AVAIL; deeper levels copy the parent's value until
            // BeginHtmlLi sets the real indent from the paragraph.
            ListTypeStack[level]=ListTags[CurListType];
            html.ListType[level]=CurListType;
            html.ListId[level]=CurListId;
            if (level==0)
                html.ListLeftIndent[level]=NOT_AVAIL;
            else html.ListLeftIndent[level]=html.ListLeftIndent[level-1];
            html.ListLiUsesFont[level]=false;
            // The recorded numbering character lets BeginHtmlLi write a type attribute only when
            // an item differs from its list.
            html.ListNumType[level]=type!=null?type[0]:'1';
            }
        NewList=true;
        }
    else if (CurListType!=PrevListType || CurListId!=PrevListId || CurListOrId!=PrevListOrId)
        {
        // A changed list at the same or a deeper level opens one tag at CurListLevel. A shallower
        // level opens nothing here, because EndHtmlList already returned to an open list.
        if (CurListLevel>=PrevListLevel)
            {
            if (e.SpanTagOpen && !WriteHtmlTag(html,"span",false,true))
                return false;
            e.SpanTagOpen=false;
            if (e.FontTagOpen && !WriteHtmlTag(html,"font",false,true))
                return false;
            e.FontTagOpen=false;

            if (UseAttrib || NoTopMargin || NoBottomMargin)
                {
                if (!OpenHtmlTag(html,ListTags[CurListType]))
                    return false;
                if (UseAttrib)
                    {
                    if (True(type) && !WriteHtmlAttrib(html,"type",type))
                        return false;
                    str=start.ToString();
                    if (start!=1 && !WriteHtmlAttrib(html,"start",str))
                        return false;
                    }

                str="";
                if (NoTopMargin)
                    str+="margin-top: 0mm; ";
                if (NoBottomMargin)
                    str+="margin-bottom: 0mm; ";
                if (CurListType==2)
                    {
                    StyleNo=CurListLevel%3;
                    if (StyleNo==0)
                        str+="list-style-type: disc; ";
                    if (StyleNo==1)
                        str+="list-style-type: circle; ";
                    if (StyleNo==2)
                        str+="list-style-type: square; ";
                    }
                WriteBorder(ref str,LineFlags,CurFld);
                if (str.Length>0 && !WriteHtmlAttrib(html,"style",str))
                    return false;
                if (!CloseHtmlTag(html,true))
                    return false;
                }
            else if (!WriteHtmlTag(html,ListTags[CurListType],true,true))
                return false;

            // The bookkeeping is as for new levels, except the indent is NOT_AVAIL at every level.
            ListTypeStack[CurListLevel]=ListTags[CurListType];
            html.ListType[CurListLevel]=CurListType;
            html.ListId[CurListLevel]=CurListId;
            html.ListLeftIndent[CurListLevel]=NOT_AVAIL;
            html.ListLiUsesFont[CurListLevel]=false;
            html.ListNumType[CurListLevel]=type!=null?type[0]:'1';
            NewList=true;
            }
        }

    // html.ListLevel tells WriteHtmlFont which LiOpen and ListLiUsesFont entries belong to the
    // current text.
    html.ListLevel=CurListLevel;
    return true;
}

// End the lists above the current list level
internal bool EndHtmlList(ClsHtmlOut html,int PrevListType,int CurListType,int PrevListLevel,int CurListLevel,string[] ListTypeStack,int PrevListId,int CurListId,int PrevListOrId,int CurListOrId)
{
    // Closes list levels from PrevListLevel down to one above CurListLevel, each after its open
    // li. The remaining level is closed too when type, id or override id changed. html.ListLevel
    // is left at CurListLevel.
    int level;

    FlushHtmlLine(html);

    // Switching to or from a definition list closes every nested level down to 0.
    if ((PrevListType==5 && CurListType!=5) || (PrevListType!=5 && CurListType==5))
        CurListLevel=0;

    if (CurListLevel<PrevListLevel)
        {
        // The loop stops with level equal to CurListLevel; Prev then takes that level's recorded
        // type and id, so the change check below compares against the list that stays open.
        for (level=PrevListLevel; level>CurListLevel; level--)
            {
            html.ListLiUsesFont[level]=false;
            if (e.LiOpen[level] && !EndHtmlLi(html,level))
                return false;
            if (!WriteHtmlTag(html,ListTypeStack[level],false,true))
                return false;
            }
        PrevListLevel=level;
        PrevListType=html.ListType[level];
        PrevListId=html.ListId[level];
        }

    // With previous level 2, current level 0 and the same list, levels 2 and 1 close and level 0
    // stays open. A different list id also closes level 0.
    if (CurListType!=PrevListType || CurListId!=PrevListId || PrevListOrId!=CurListOrId)
        if (CurListLevel<=PrevListLevel)
            {
            html.ListLiUsesFont[PrevListLevel]=false;
            if (e.LiOpen[PrevListLevel] && !EndHtmlLi(html,PrevListLevel))
                return false;
            if (!WriteHtmlTag(html,ListTypeStack[PrevListLevel],false,true))
                return false;
            }

    html.ListLevel=CurListLevel;
    return true;
}

// Convert a color to the html #rrggbb format
internal string ColorToString(System.Drawing.Color CurColor,out string pString)
{
    // Builds a lowercase "#rrggbb" string, returned and also set through pString.
    int red;
    int green;
    int blue;
    int rgb;

    // The colour ref holds red in its low byte and blue in its third byte. 0x563412 gives red
    // 0x12, green 0x34, blue 0x56 and "#123456".
    blue=(ToColorRef(CurColor) & 0xFF0000)>>16;
    green=(ToColorRef(CurColor) & 0xFF00)>>8;
    red=ToColorRef(CurColor) & 0xFF;
    rgb=(red<<16)+(green<<8)+blue;

    // The "x6" format pads with zeros to six lowercase hex digits, so pure blue gives "#0000ff".
    pString="#"+rgb.ToString("x6");
    return pString;
}

// Begin a list item
internal bool BeginHtmlLi(ClsHtmlOut html,int line,int ListLevel,ref StrTerField pCurFld)
{
    // Writes an li start tag. Its margins come from the paragraph indents relative to the parent
    // item, and its font properties are written when they differ from the default or when the
    // parent item set its own. Every font property is then written explicitly, so the child does
    // not inherit the parent's.
    int                     ListIndent;
    int                     HangIndent;
    System.Drawing.Color    TextColor=tc.CLR_BLACK;
    int                     FontStyle=0;
    string                  style;
    string                  str;
    string                  type;
    string                  typeface="";
    int                     PointSize=0;
    int                     FontId;
    int                     NumType;
    int                     LeftMargin=0;
    int                     padding=0;
    int                     IndentUnit=520;
    bool                    ParentUsesFont=false;
    char                    NumChar='1';
    System.Drawing.Color    BkColor;
    int                     dummy;
    bool                    numbered=false;

    // The item's font comes from line parameter 5; 9999 means none, which leaves the default
    // values.
    FontId=tern.TerGetLineParam(line,5);
    if (FontId!=9999)
        {
        tern.GetFontInfo(FontId,out typeface,out PointSize,out FontStyle);
        // The text colour is read only when the font style has no bits of 16576.
        if (!True(FontStyle & 16576))
            tern.TerGetTextColor(FontId,out TextColor,out BkColor);
        }

    // For list type 1 the item's numbering type is read, so an item can differ from its list's
    // numbering.
    if (html.ListType[ListLevel]==1 && True(tern.TerGetBulletInfo(0,line,out numbered,out dummy,out dummy,out NumType,out dummy)))
        {
        if (NumType==1) NumChar='A';
        else if (NumType==2) NumChar='a';
        else if (NumType==3) NumChar='I';
        else if (NumType==4) NumChar='i';
        }

    // For a top-level item, with IndentUnit 520, ListIndent is 520*(level+1)-260: level 0 gives
    // 260 and level 1 gives 780.
    ListIndent=IndentUnit*(ListLevel+1)-IndentUnit/2;
    HangIndent=360;
    // The text start (left indent plus first-line indent) is kept per level and becomes the base
    // of nested items.
    html.ListLeftIndent[ListLevel]=pCurFld.ParaLeftIndent+pCurFld.ParaFirstIndent;
    // Example at level 0: left 720 and first -360 give a text start of 360, a LeftMargin of 100
    // and a padding of -1080, which becomes 0.
    LeftMargin=pCurFld.ParaLeftIndent+pCurFld.ParaFirstIndent-ListIndent;
    padding=-pCurFld.ParaLeftIndent-HangIndent;
    // A nested item whose parent's indent is known measures from the parent's text start plus one
    // unit. Parent 360, left 1440, first -360 give a LeftMargin of 1080-880 = 200.
    if (ListLevel>0 && html.ListLeftIndent[ListLevel-1]!=NOT_AVAIL)
        {
        LeftMargin=pCurFld.ParaLeftIndent+pCurFld.ParaFirstIndent-(html.ListLeftIndent[ListLevel-1]+IndentUnit);
        padding=-(pCurFld.ParaFirstIndent+IndentUnit);
        }
    if (padding<0)
        padding=0;

    ParentUsesFont=ListLevel>0?html.ListLiUsesFont[ListLevel-1]:false;
    html.ListLiUsesFont[ListLevel]=false;

    // With no margins, padding or right indent, a bare li is written and no font properties are
    // added.
    if (LeftMargin==0 && padding==0 && pCurFld.ParaRightIndent==0)
        return WriteHtmlTag(html,"li",true,false);

    if (!OpenHtmlTag(html,"li"))
        return false;

    // The type attribute is written only when this item's numbering character differs from the one
    // recorded for its list.
    if (html.ListType[ListLevel]==1 && html.ListNumType[ListLevel]!=NumChar)
        {
        type=new string(NumChar,1);
        WriteHtmlAttrib(html,"type",type);
        }

    style="";
    // HtsFlags bit 524288 leaves out margins and padding. Values are converted with MulDiv by
    // 72/1440, so a LeftMargin of 200 becomes 10pt.
    if (!True(e.HtsFlags & 524288))
        {
        style=style+"margin-left: "+MulDiv(LeftMargin,72,1440).ToString()+"pt; ";
        style=style+"margin-right: "+MulDiv(pCurFld.ParaRightIndent,72,1440).ToString()+"pt; ";
        style=style+"padding-left: "+MulDiv(padding,72,1440).ToString()+"pt; ";
        }

    // HtsFlags bits 131072 and 4096 suppress the font family. Otherwise it is written when it
    // differs from HtsFont[0], ignoring case, or when the parent item wrote its own font.
    if (False(e.HtsFlags & 131072) && False(e.HtsFlags & 4096) && typeface!="")
        if (string.Compare(typeface,e.HtsFont[0].typeface,true)!=0 || ParentUsesFont)
            {
            style=style+"font-family: "+typeface+";  ";
            html.ListLiUsesFont[ListLevel]=true;
            }

    if (PointSize!=0)
        if (PointSize!=e.HtsFont[0].PointSize || ParentUsesFont)
            {
            style=style+"font-size: "+PointSize.ToString()+"pt;  ";
            html.ListLiUsesFont[ListLevel]=true;
            }

    // Bold, italic and underline are each written when set, and written as normal or none when
    // only the parent set fonts, which cancels the inherited value.
    if (True(FontStyle & 2) || ParentUsesFont)
        {
        style+=True(FontStyle & 2)?"font-weight: bold;  ":"font-weight: normal;  ";
        html.ListLiUsesFont[ListLevel]=true;
        }

    if (True(FontStyle & 4) || ParentUsesFont)
        {
        style+=True(FontStyle & 4)?"font-style: italic;  ":"font-style: normal;  ";
        html.ListLiUsesFont[ListLevel]=true;
        }

    if (True(FontStyle & 1) || ParentUsesFont)
        {
        style+=True(FontStyle & 1)?"text-decoration: underline;  ":"text-decoration: none;  ";
        html.ListLiUsesFont[ListLevel]=true;
        }

    // Black text writes no colour unless the parent item wrote its font.
    if (!IsSameColor(TextColor,tc.CLR_BLACK) || ParentUsesFont)
        {
        ColorToString(TextColor,out str);
        style=style+"color: "+str+";  ";
        html.ListLiUsesFont[ListLevel]=true;
        }

    // The style attribute is left out when no property was collected.
    if (style.Length>0 && !WriteHtmlAttrib(html,"style",style))
        return false;
    if (!CloseHtmlTag(html,false))
        return false;

    return true;
}

// End a list item
internal bool EndHtmlLi(ClsHtmlOut html,int ListLevel)
{
    // Does nothing when the level has no open li. Otherwise it writes the blank-line filler,
    // closes open span and font tags (which may sit inside the item) and then the li.
    if (!e.LiOpen[ListLevel])
        return true;

    html.ListLiUsesFont[ListLevel]=false;
    // The filler goes inside the li before its end tag, so an empty previous paragraph still shows
    // as a line.
    WriteBlankLine(html);

    if (e.SpanTagOpen && !WriteHtmlTag(html,"span",false,false))
        return false;
    e.SpanTagOpen=false;
    if (e.FontTagOpen && !WriteHtmlTag(html,"font",false,false))
        return false;
    e.FontTagOpen=false;

    if (!WriteHtmlTag(html,"li",false,true))
        return false;
    e.LiOpen[ListLevel]=false;
    return true;
}

// Write a blank line for an empty previous paragraph
internal bool WriteBlankLine(ClsHtmlOut html)
{
    // Looks at the line before html.line. When that line has length 1 and flag bit 1, it writes an
    // empty p pair if the line two back has flag bit 128, or &nbsp; otherwise. Nothing is written
    // for the first line.
    int line=html.line;

    if (line>=1)
        {
        int LineLen=tern.TerGetLineParam(line-1,3);
        int LineFlags=tern.TerGetLineParam(line-1,1);

        if (LineLen==1 && True(LineFlags & 1))
            {
            if (line>2)
                LineFlags=tern.TerGetLineParam(line-2,1);
            // The line two back is read only when it exists (line above 2); otherwise the &nbsp;
            // form is used.
            if (line>2 && True(LineFlags & 128))
                {
                if (!WriteHtmlTag(html,"p",true,false))
                    return false;
                if (!WriteHtmlTag(html,"p",false,true))
                    return false;
                }
            else if (!WriteHtmlText(html,"&nbsp;"))
                return false;
            }
        }
    return true;
}

// Write a line break for the flash output
internal bool WriteFlashBreak(ClsHtmlOut html)
{
    // Writes a br followed by a literal CR LF and flushes, because under HtsFlags2 bit 64
    // FlushHtmlLine adds no line ends of its own.
    if (!WriteHtmlTag(html,"br",true,false))
        return false;

    // The CR LF go straight into html.text, bypassing PutHtmlChar's line breaking, so they stay
    // directly after the br.
    html.text[html.TextLen]='\r';
    html.TextLen++;
    html.text[html.TextLen]='\n';
    html.TextLen++;
    FlushHtmlLine(html);
    html.ParaIsEmpty=false;
    return true;
}

// Write the font, span and style tags for a change of the character format
internal bool WriteHtmlFont(ClsHtmlOut html,ref int pPrevFontId,int CurFontId,ref System.Drawing.Color pPrevColor,System.Drawing.Color CurColor,ref System.Drawing.Color pPrevBkColor,System.Drawing.Color CurBkColor,ref int pPrevSize,int CurSize,ref int pPrevPointSize,int CurPointSize,ref string PrevTypeface,string CurTypeface,ref int pPrevStyle,int CurStyle,bool InLinkText,bool ParaEnding)
{
    // Brings the font, span, style and font-id tags in line with the current character format.
    // Tags are closed when anything they carry changed and then reopened with the new values. With
    // ParaEnding true it only closes. Only PrevTypeface is updated here; the caller copies the
    // other Cur values to Prev after each character.
    bool        FontIdChanged;
    bool        FontChanged;
    bool        StyleChanged;
    bool        SpanChanged;
    bool        UseLiFont=false;
    int         level;
    int         size;
    string      str;
    string      DefTypeface;
    string      style;
    bool        SetFace;
    bool        SetColor;
    bool        SetSize;
    bool        SetBkColor;

    // Typeface names are compared without case, so "Arial" and "arial" count as the same face.
    FontIdChanged=pPrevFontId!=CurFontId;
    FontChanged=FontIdChanged || pPrevColor!=CurColor || pPrevSize!=CurSize
                || string.Compare(PrevTypeface,CurTypeface,true)!=0;
    // ForceFontTag forces one full reopen (set after an anchor closes) and is cleared at once, so
    // it applies to a single call.
    if (html.ForceFontTag)
        FontChanged=FontIdChanged=true;
    html.ForceFontTag=false;

    // HtsFlags bit 131072 turns off font tags, 262144 style tags, and 4096 spans.
    if (True(e.HtsFlags & 131072))
        FontChanged=false;

    // A font change also reopens the style tags, because they are closed together with the font
    // tag.
    StyleChanged=FontChanged || pPrevStyle!=CurStyle;
    if (True(e.HtsFlags & 262144))
        StyleChanged=false;

    // A span reopens for a font change, a point size change or a background change, unless spans
    // are turned off.
    if (FontChanged || pPrevPointSize!=CurPointSize || pPrevBkColor!=CurBkColor)
        SpanChanged=!True(e.HtsFlags & 4096);
    else SpanChanged=false;

    level=html.ListLevel;
    // In an li that set its own font, text outside a span opens one with the full font, so that
    // text does not inherit the item's font. The flag stays for the items nested in this one.
    if (e.LiOpen[level] && html.ListLiUsesFont[level] && !e.FontTagOpen && !e.SpanTagOpen)
        {
        //Restore the font after the font set by the list item
        if (False(e.HtsFlags & 4096))
            {
            SpanChanged=true;
            UseLiFont=true;
            }
        }

    // Closing happens in the reverse of the opening order below: style tags, then span, font, then
    // font-id tags.
    if (FontIdChanged || FontChanged || StyleChanged || SpanChanged)
        {
        //Close the previous tags
        if (True(e.StyleTagOpen))
            {
            // Style tags close as sub, sup, strike, u, i, b, the reverse of the b, i, u, strike,
            // sup, sub opening order.
            if (True(e.StyleTagOpen & 32) && !WriteHtmlTag(html,"sub",false,false))
                return false;
            if (True(e.StyleTagOpen & 16) && !WriteHtmlTag(html,"sup",false,false))
                return false;
            if (True(e.StyleTagOpen & 8) && !WriteHtmlTag(html,"strike",false,false))
                return false;
            if (True(e.StyleTagOpen & 1) && !WriteHtmlTag(html,"u",false,false))
                return false;
            if (True(e.StyleTagOpen & 4) && !WriteHtmlTag(html,"i",false,false))
                return false;
            if (True(e.StyleTagOpen & 2) && !WriteHtmlTag(html,"b",false,false))
                return false;
            e.StyleTagOpen=0;
            // Styles closed only because something else changed must be reopened, so StyleChanged
            // becomes true.
            StyleChanged=true;
            }

        if (SpanChanged)
            {
            if (e.SpanTagOpen && !WriteHtmlTag(html,"span",false,false))
                return false;
            e.SpanTagOpen=false;
            }

        // The span is opened inside the font tag, so closing the font also closes the span first,
        // and SpanChanged then forces the span to reopen.
        if (FontChanged)
            {
            if (e.SpanTagOpen && !WriteHtmlTag(html,"span",false,false))
                return false;
            if (e.FontTagOpen && !WriteHtmlTag(html,"font",false,false))
                return false;
            if (e.SpanTagOpen)
                SpanChanged=true;
            e.SpanTagOpen=e.FontTagOpen=false;
            }

        // The font-id tags map as 13 code, 14 var, 15 kbd, 16 samp, 18 hv and 19 tt; other ids
        // open no tag.
        if (FontIdChanged)
            {
            if (pPrevFontId==13 && !WriteHtmlTag(html,"code",false,false))
                return false;
            if (pPrevFontId==15 && !WriteHtmlTag(html,"kbd",false,false))
                return false;
            if (pPrevFontId==16 && !WriteHtmlTag(html,"samp",false,false))
                return false;
            if (pPrevFontId==14 && !WriteHtmlTag(html,"var",false,false))
                return false;
            if (pPrevFontId==18 && !WriteHtmlTag(html,"hv",false,false))
                return false;
            if (pPrevFontId==19 && !WriteHtmlTag(html,"tt",false,false))
                return false;
            }

        // At a paragraph or cell end only the closing is wanted, and the next character opens
        // fresh tags.
        if (ParaEnding)
            return true;

        //Open the new tags
        if (FontIdChanged)
            {
            if (CurFontId==13 && !WriteHtmlTag(html,"code",true,false))
                return false;
            if (CurFontId==15 && !WriteHtmlTag(html,"kbd",true,false))
                return false;
            if (CurFontId==16 && !WriteHtmlTag(html,"samp",true,false))
                return false;
            if (CurFontId==14 && !WriteHtmlTag(html,"var",true,false))
                return false;
            if (CurFontId==18 && !WriteHtmlTag(html,"hv",true,false))
                return false;
            if (CurFontId==19 && !WriteHtmlTag(html,"tt",true,false))
                return false;
            }

        // With HtsFlags bit 2, text inside a heading or block tag (TagFontId above 0) opens no
        // font, span or style tags, and takes the tag's appearance.
        if (True(e.HtsFlags & 2) && html.TagFontId>0)
            FontChanged=SpanChanged=StyleChanged=false;

        if (FontChanged)
            {
            SetFace=false;
            SetColor=false;
            SetSize=false;

            // HtsFlags bit 1 makes the default face empty, so every named face is written; with
            // bit 2 inside a tag, the tag's face is the default.
            if (True(e.HtsFlags & 1))
                DefTypeface="";
            else DefTypeface=e.HtsFont[0].typeface;
            if (True(e.HtsFlags & 2) && html.TagFontId>0)
                DefTypeface=e.HtsFont[html.TagFontId].typeface;

            if (string.Compare(CurTypeface,DefTypeface,true)!=0 && CurTypeface.Length>0)
                SetFace=true;

            // A colour is written only when it differs from the enclosing tag's colour; black text
            // under an automatic tag colour writes none.
            SetColor=CurColor!=html.TagTextColor;
            if (IsSameColor(CurColor,tc.CLR_BLACK) && IsSameColor(html.TagTextColor,tc.CLR_AUTO))
                SetColor=false;
            // HtsFlags bit 2097152 writes the default text colour too, and bit 1048576 does the
            // same for the default point size.
            if (True(e.HtsFlags & 2097152) && CurColor==e.HtsFont[0].TextColor)
                SetColor=true;

            SetSize=CurSize>0;
            if (True(e.HtsFlags & 1048576) && CurPointSize==e.HtsFont[0].PointSize)
                SetSize=true;

            // A positive html.EleLevel[1] forces face and size, and the colour outside link text.
            if (html.EleLevel[1]>0)
                {
                SetSize=SetFace=true;
                if (!InLinkText)
                    SetColor=true;
                }

            // A font tag opens only when at least one of face, colour or size is to be written.
            if (SetColor || SetSize || SetFace)
                {
                if (!OpenHtmlTag(html,"font"))
                    return false;
                e.FontTagOpen=true;

                if (SetFace && CurTypeface!=null && CurTypeface.Length>0 && !WriteHtmlAttrib(html,"face",CurTypeface))
                    return false;

                if (SetColor)
                    {
                    ColorToString(CurColor,out str);
                    if (!WriteHtmlAttrib(html,"color",str))
                        return false;
                    }

                if (SetSize)
                    {
                    if (e.InRtfToHtml)
                        size=PointSizeToSize(CurPointSize,0);
                    else size=CurSize;

                    // Under HtsFlags2 bit 64 the size is written as is. Sizes above 100 are
                    // absolute: 105 gives "5". Others are clamped to 1 to 7 and written relative
                    // to BaseFontSize: size 5 with base 3 gives "+2", size 2 gives "-1".
                    if (True(e.HtsFlags2 & 64))
                        str=size.ToString();
                    else if (size>100)
                        {
                        //Absolute size
                        size=size-100;
                        if (size>7) size=7;
                        if (size<1) size=1;
                        str=size.ToString();
                        }
                    else  {
                        //Size relative to the base font size
                        if (size>7) size=7;
                        if (size<1) size=1;
                        size=size-e.BaseFontSize;
                        str="";
                        if (size<0)
                            str+='-';
                        else str+='+';
                        str=str+Math.Abs(size).ToString();
                        }
                    if (!WriteHtmlAttrib(html,"size",str))
                        return false;
                    }

                // The font tag flushes the line only when no span follows it, so font and span
                // stay on one output line.
                if (!CloseHtmlTag(html,!SpanChanged))
                    return false;
                }
            }

        if (SpanChanged)
            {
            // A span is written only for a point size, a background change or restoring an li
            // font; otherwise SpanTagOpen stays false.
            if (UseLiFont || CurPointSize>0 || CurBkColor!=pPrevBkColor)
                {
                style="";
                if (!OpenHtmlTag(html,"span"))
                    return false;
                e.SpanTagOpen=true;

                // With no point size, the background declaration starts the string with ';', which
                // still separates it correctly.
                if (CurPointSize>0)
                    style=style+"font-size:"+CurPointSize.ToString()+"pt";
                else if (UseLiFont)
                    style=style+"font-size:"+e.HtsFont[0].PointSize.ToString()+"pt";

                // A background equal to the enclosing tag's is not written.
                SetBkColor=CurBkColor!=pPrevBkColor;
                if (SetBkColor && CurBkColor==html.TagTextBkColor)
                    SetBkColor=false;
                if (SetBkColor)
                    {
                    ColorToString(CurBkColor,out str);
                    style=style+";background:"+str;
                    }

                // Restoring after an li font writes face, colour, weight, style and decoration
                // explicitly, so the text does not inherit the item's font.
                if (UseLiFont)
                    {
                    if (CurTypeface.Length>0)
                        style=style+"; font-family:"+CurTypeface;
                    else style=style+"; font-family:"+e.HtsFont[0].typeface;
                    ColorToString(CurColor,out str);
                    style=style+"; color:"+str;
                    style=style+"; font-weight:"+(True(CurStyle & 2)?"Bold":"Normal");
                    style=style+"; font-style:"+(True(CurStyle & 4)?"Italic":"Normal");
                    style=style+"; text-decoration:"+(True(CurStyle & 1)?"underline":"none");
                    }

                if (style.Length>0 && !WriteHtmlAttrib(html,"style",style))
                    return false;
                if (!CloseHtmlTag(html,false))
                    return false;
                }
            }

        if (StyleChanged)
            {
            // Under HtsFlags bit 2, CurStyle is passed to ResetUintFlag together with the styles
            // of the enclosing tag.
            if (True(e.HtsFlags & 2))
                CurStyle=hc.ResetUintFlag(ref CurStyle,html.TagCharStyles);

            if (True(CurStyle & 2) && !WriteHtmlTag(html,"b",true,false))
                return false;
            if (True(CurStyle & 4) && !WriteHtmlTag(html,"i",true,false))
                return false;
            if (True(CurStyle & 1) && !WriteHtmlTag(html,"u",true,false))
                return false;
            if (True(CurStyle & 8) && !WriteHtmlTag(html,"strike",true,false))
                return false;
            if (True(CurStyle & 16) && !WriteHtmlTag(html,"sup",true,false))
                return false;
            if (True(CurStyle & 32) && !WriteHtmlTag(html,"sub",true,false))
                return false;
            // StyleTagOpen records exactly which style tags were opened, so the next close writes
            // matching end tags.
            e.StyleTagOpen=CurStyle;
            }
        }

    // Only the typeface is copied back here; the ref Prev parameters for colour, size and style
    // are left for the caller.
    PrevTypeface=CurTypeface;
    return true;
}

// Close the open style, span and font tags
internal bool CloseFontStyles(ClsHtmlOut html,bool InLinkText)
{
    // Closes the open style tags in reverse opening order, then the span and the font tag, and
    // clears their flags. It returns false on the first failed write, leaving the remaining flags
    // set.
    if (True(e.StyleTagOpen))
        {
        if (True(e.StyleTagOpen & 32) && !WriteHtmlTag(html,"sub",false,false))
            return false;
        if (True(e.StyleTagOpen & 16) && !WriteHtmlTag(html,"sup",false,false))
            return false;
        if (True(e.StyleTagOpen & 8) && !WriteHtmlTag(html,"strike",false,false))
            return false;
        if (True(e.StyleTagOpen & 1) && !WriteHtmlTag(html,"u",false,false))
            return false;
        if (True(e.StyleTagOpen & 4) && !WriteHtmlTag(html,"i",false,false))
            return false;
        if (True(e.StyleTagOpen & 2) && !WriteHtmlTag(html,"b",false,false))
            return false;
        e.StyleTagOpen=0;
        }

    if (e.SpanTagOpen && !WriteHtmlTag(html,"span",false,false))
        return false;
    if (e.FontTagOpen && !WriteHtmlTag(html,"font",false,false))
        return false;

    // Both flags are cleared together, since the span is always inside the font tag when both are
    // open.
    e.FontTagOpen=e.SpanTagOpen=false;
    return true;
}

// Write a picture as an img tag (or an image input field)
internal bool WriteHtmlPict(ClsHtmlOut html,int pict)
{
    // Writes a picture as an img tag, with an image map before it when the picture has one, or as
    // an image input for PictType 2 and above. The src is the picture's link name, created when
    // missing, and size, alignment and alt attributes follow.
    int         align=0;
    int         PictType=0;
    int         i;
    int         FrameAlign;
    int         offset;
    int         zoom;
    string      LinkName="";
    string      AltText;
    bool        IsInput=false;
    Rectangle   rect;
    string      str;
    int         dummy;

    tern.TerGetPictInfo(pict,out dummy,out rect,out align,out PictType);
    FrameAlign=tern.TerGetPictFrame(pict);
    offset=tern.TerGetPictOffset(pict);
    // TerSetZoom(-2) reads the current zoom, which is used to scale the displayed size back to 100
    // percent.
    zoom=tern.TerSetZoom(-2);

    AltText="";
    tern.TerPictAltInfo(pict,true,ref AltText);
    // A null alt text from TerPictAltInfo becomes empty, and "graphic" is used later.
    if (AltText==null)
        AltText="";

    // PictType 2 or more writes an image input; the map and the image-only attributes are skipped.
    if (PictType>=2)
        {
        IsInput=true;
        if (!OpenHtmlTag(html,"input"))
            return false;
        if (!WriteHtmlAttrib(html,"type","image"))
            return false;
        }
    else  {
        string  MapName="";
        string  alt;
        string  href;
        string  target;
        int     MapId;
        int     x1,y1,x2,y2;
        int     AreaCount=0;

        // A picture with a map id gets its map and area tags before the img, each area with alt,
        // href, target and coords.
        MapId=tern.TerGetPictMapId(pict);
        if (MapId>0)
            {
            //Write the image map
            FlushHtmlLine(html);
            if (!tern.TerGetImageMapInfo(MapId,out MapName,out AreaCount))
                return false;
            if (!OpenHtmlTag(html,"map"))
                return false;
            if (!WriteHtmlAttrib(html,"name",MapName))
                return false;
            if (!CloseHtmlTag(html,true))
                return false;
            // Areas are indented one level deeper in the output; the indent is undone before the
            // map end tag.
            html.IndentLevel++;

            for (i=0; i<AreaCount; i++)
                {
                // A failed area lookup ends the area list quietly; the map is still closed.
                if (!tern.TerGetImageMapRectInfo(MapId,i,out alt,out href,out target,out x1,out y1,out x2,out y2))
                    break;
                if (!OpenHtmlTag(html,"area"))
                    return false;
                if (!WriteHtmlAttrib(html,"alt",alt))
                    return false;
                if (href.Length>0 && !WriteHtmlAttrib(html,"href",href))
                    return false;
                if (target.Length>0 && !WriteHtmlAttrib(html,"target",target))
                    return false;
                e.TempString=x1.ToString()+", "+y1.ToString()+", "+x2.ToString()+", "+y2.ToString();
                if (!WriteHtmlAttrib(html,"coords",e.TempString))
                    return false;
                if (!CloseHtmlTag(html,true))
                    return false;
                }

            html.IndentLevel--;
            if (!WriteHtmlTag(html,"map",false,true))
                return false;
            }

        if (!OpenHtmlTag(html,"img"))
            return false;
        if (MapId>0 && !WriteHtmlAttrib(html,"usemap",MapName))
            return false;
        }

    // An existing link name is used as is. A missing one is created by SetPictFileName and then
    // read again.
    if (!tern.TerPictLinkName(pict,true,ref LinkName))
        return false;

    if (LinkName.Length==0)
        {
        SetPictFileName(pict,"");
        if (!tern.TerPictLinkName(pict,true,ref LinkName))
            return false;
        string PictFile="";
        tern.TerPictLinkName(pict,false,ref PictFile);
        // A bare file name gets SrcTagDir put in front of it; a name with '\\', '/' or ':' already
        // has a folder and is left alone.
        if (e.SrcTagDir.Length>0 && LinkName.IndexOf("\\")<0 && LinkName.IndexOf("/")<0 && LinkName.IndexOf(":")<0)
            LinkName=e.SrcTagDir+Path.DirectorySeparatorChar+LinkName;
        }

    // HtsFlags bit 4 strips the folder up to the last '\\', '/' or ':'. Example: "c:\img\p1.png" gives
    // "p1.png"; without a separator i ends at 0 and the name is kept.
    if (True(e.HtsFlags & 4))
        {
        //Remove the path
        for (i=LinkName.Length-1; i>=0; i--)
            if (LinkName[i]=='\\' || LinkName[i]=='/' || LinkName[i]==':')
                break;
        i++;
        }
    else i=0;
    LinkName=LinkName.Substring(i);

    // FireSavePicture receives the name by ref, so the src written can differ from the computed
    // name.
    e.FireSavePicture(ref LinkName);
    if (!WriteHtmlAttrib(html,"src",LinkName))
        return false;

    if (!IsInput)
        {
        // A PictType of 1 adds ismap; frame alignment 1 and 3 write align left and 2 writes align
        // right.
        if (PictType==1 && !WriteHtmlAttrib(html,"ismap","1"))
            return false;
        if (FrameAlign==1 && !WriteHtmlAttrib(html,"align","left"))
            return false;
        if (FrameAlign==2 && !WriteHtmlAttrib(html,"align","right"))
            return false;
        if (FrameAlign==3 && !WriteHtmlAttrib(html,"align","left"))
            return false;
        // A vertical offset or alignment 1 writes align middle; alignment 2 writes align top.
        if (align==1 || offset!=0)
            if (!WriteHtmlAttrib(html,"align","middle"))
                return false;
        if (align==2 && !WriteHtmlAttrib(html,"align","top"))
            return false;
        }

    // Width and height are written for images always, and for image inputs unless HtsFlags bit
    // 16777216 is set. MulDiv scales by 100/zoom, so a 400 pixel picture at zoom 200 gives width
    // 200.
    if (!IsInput || !True(e.HtsFlags & 16777216))
        {
        str=MulDiv(rect.Width,100,zoom).ToString();
        if (!WriteHtmlAttrib(html,"width",str))
            return false;
        str=MulDiv(rect.Height,100,zoom).ToString();
        if (!WriteHtmlAttrib(html,"height",str))
            return false;
        if (!WriteHtmlAttrib(html,"border","0"))
            return false;
        }

    // A TagTbl entry of type 4 for this picture adds a usemap attribute from its data1.
    for (i=0; i<e.TotalTags; i++)
        if (e.TagTbl[i].type==4 && e.TagTbl[i].id==pict)
            break;
    if (i<e.TotalTags && !WriteHtmlAttrib(html,"usemap",e.TagTbl[i].data1))
        return false;

    if (!WriteHtmlAttrib(html,"alt",AltText.Length>0?AltText:"graphic"))
        return false;
    // The tag is closed as an empty tag ("/>") and the line is not flushed.
    if (!CloseHtmlTag2(html,false,true))
        return false;

    return true;
}

// Write a form control
internal bool WriteHtmlControl(ClsHtmlOut html,int CtlId,Control ctl)
{
    // A negative CtlId is minus one more than a field index (-1 is field 0); a non-negative one is
    // a control id looked up in the field table. An unknown control is written only when it is a
    // CheckBox, as a temporary field of type 5.
    hc.ClsField fld;

    if (CtlId<0)
        fld=e.InField[-CtlId-1];
    else  {
        int i;
        for (i=0; i<e.TotalFields; i++)
            if (e.InField[i].CtlId==CtlId)
                break;
        if (i==e.TotalFields)
            {
            if (ctl==null)
                return true;
            // The type name must equal System.Windows.Forms.CheckBox exactly, so only that class
            // gets a temporary field; any other unknown control writes nothing.
            if (ctl.GetType().ToString()=="System.Windows.Forms.CheckBox")
                {
                fld=new hc.ClsField();
                fld.type=5;
                fld.ctl=ctl;
                }
            else return true;
            }
        else fld=e.InField[i];
        }

    // Textarea (type 4) and select (type 9) have their own element writers; every other type is an
    // input tag.
    if (fld.type==4)
        return WriteHtmlCtlTextarea(html,fld);
    if (fld.type==9)
        return WriteHtmlCtlSelect(html,fld);

    if (!OpenHtmlTag(html,"input"))
        return false;
    // The name attribute is written only when the field has a non-empty name.
    if (True(fld.name) && fld.name.Length>0 && !WriteHtmlAttrib(html,"name",fld.name))
        return false;

    if (fld.type==0)
        WriteHtmlCtlText(html,fld,"text");
    else if (fld.type==7)
        WriteHtmlCtlText(html,fld,"password");
    else if (fld.type==1)
        WriteHtmlCtlButton(html,fld,"radio");
    else if (fld.type==5)
        WriteHtmlCtlButton(html,fld,"checkbox");
    else if (fld.type==3)
        WriteHtmlCtlButton(html,fld,"reset");
    else if (fld.type==2)
        WriteHtmlCtlButton(html,fld,"submit");
    else if (fld.type==6)
        {
        if (!WriteHtmlAttrib(html,"type","hidden"))
            return false;
        if (True(fld.pData) && !WriteHtmlAttrib(html,"value",fld.pData))
            return false;
        }

    // Every input is closed as an empty tag and the line flushed.
    if (!CloseHtmlTag2(html,true,true))
        return false;
    return true;
}

// Write the attributes of a button control
internal bool WriteHtmlCtlButton(ClsHtmlOut html,hc.ClsField fld,string type)
{
    // Radio buttons write their stored value, check boxes theirs when they have one, submit and
    // reset buttons their control text, and radio and check boxes the checked state of the control.
    if (!WriteHtmlAttrib(html,"type",type))
        return false;
    // fld.ctl is cast to RadioButton for type 1 and CheckBox for type 5, so the stored control
    // must be of that class.
    if ((fld.type==1 || (fld.type==5 && !String.IsNullOrEmpty(fld.pData))) && !WriteHtmlAttrib(html,"value",fld.pData))
        return false;

    // Submit (2) and reset (3) buttons take their value from the control's text, written only when
    // not empty.
    if (fld.type==2 || fld.type==3)
        {
        string text=fld.ctl.Text;
        if (text.Length>0 && !WriteHtmlAttrib(html,"value",text))
            return false;
        }

    if (fld.type==1 || fld.type==5)
        {
        bool IsChecked=false;
        if (fld.type==1)
            IsChecked=((RadioButton)fld.ctl).Checked;
        else IsChecked=((CheckBox)fld.ctl).Checked;
        if (IsChecked && !WriteHtmlAttrib(html,"checked","checked"))
            return false;
        }
    return true;
}

// Write the attributes of a text control
internal bool WriteHtmlCtlText(ClsHtmlOut html,hc.ClsField fld,string type)
{
    // Writes the type, the size (always), maxlength (only when above 0) and the control's current
    // text as the value.
    string str;

    if (!WriteHtmlAttrib(html,"type",type))
        return false;

    str=fld.size.ToString();
    if (!WriteHtmlAttrib(html,"size",str))
        return false;

    str=fld.MaxLength.ToString();
    if (fld.MaxLength>0 && !WriteHtmlAttrib(html,"maxlength",str))
        return false;

    str=fld.ctl.Text;
    if (str.Length>0 && !WriteHtmlAttrib(html,"value",str))
        return false;
    return true;
}

// Write a textarea control
internal bool WriteHtmlCtlTextarea(ClsHtmlOut html,hc.ClsField fld)
{
    // Writes a textarea with name, rows and cols, then the control's text as its content, then the
    // end tag.
    string  str;
    string  text;
    int     i;
    int     len;

    if (!OpenHtmlTag(html,"textarea"))
        return false;
    if (!WriteHtmlAttrib(html,"name",fld.name))
        return false;
    str=fld.rows.ToString();
    if (!WriteHtmlAttrib(html,"rows",str))
        return false;
    str=fld.cols.ToString();
    if (!WriteHtmlAttrib(html,"cols",str))
        return false;
    // The start tag is flushed, so the content begins on a new output line; HTML parsers ignore
    // one line break right after a textarea start tag.
    if (!CloseHtmlTag(html,true))
        return false;

    text=fld.ctl.Text;
    len=text.Length;
    // CR and LF are written as "&#13;" and "&#10;" so the line breaking of the output cannot alter
    // the value. NoCrLfOnFlush keeps a flush inside them from adding a line end. '<', '>' and '&'
    // are written as entities so the text cannot end the element.
    for (i=0; i<len; i++)
        {
        // Each CR and LF becomes its own numeric reference, so "\r\n" gives "&#13;&#10;".
        if (text[i]=='\r' || text[i]=='\n')
            {
            //Write the line breaks as character codes
            int code=text[i];
            str="&#"+code.ToString()+";";
            html.NoCrLfOnFlush=true;
            WriteHtmlText(html,str);
            html.NoCrLfOnFlush=false;
            }
        else if (text[i]=='<' || text[i]=='>' || text[i]=='&')
            {
            if (!PutHtmlXlateChar(html,text[i],'\0','\0',0,0,0))
                return false;
            }
        else if (!PutHtmlChar(html,text[i]))
            return false;
        }

    // The content is flushed before the end tag is written.
    if (!FlushHtmlLine(html))
        return false;
    WriteHtmlTag(html,"textarea",false,true);
    return true;
}

// Write a select control
internal bool WriteHtmlCtlSelect(ClsHtmlOut html,hc.ClsField fld)
{
    // Writes a select with name, multiple and size, then one option per item, marking the selected
    // ones from the live control.
    string                  str;
    int                     i;
    int                     j;
    int                     count;
    int                     SelIndex=0;
    hc.ClsSelectItem[]      item;
    bool                    IsCombo;
    ComboBox                combo=null;
    ListBox.SelectedIndexCollection SelIndices=null;

    if (!OpenHtmlTag(html,"select"))
        return false;
    if (!WriteHtmlAttrib(html,"name",fld.name))
        return false;
    if (fld.multiple && !WriteHtmlAttrib(html,"multiple","multiple"))
        return false;
    str=fld.size.ToString();
    if (!WriteHtmlAttrib(html,"size",str))
        return false;
    if (!CloseHtmlTag(html,true))
        return false;
    if (!FlushHtmlLine(html))
        return false;

    item=fld.pItem;
    // iData holds the last item index, so count is one more than it.
    count=fld.iData+1;
    // Size 1 means fld.ctl is a ComboBox with a single SelectedIndex; any other size means a
    // ListBox with SelectedIndices.
    if (fld.size==1)
        IsCombo=true;
    else IsCombo=false;

    if (IsCombo)
        {
        combo=(ComboBox)fld.ctl;
        SelIndex=combo.SelectedIndex;
        }
    else SelIndices=((ListBox)fld.ctl).SelectedIndices;

    for (i=0; i<count; i++)
        {
        if (!OpenHtmlTag(html,"option"))
            return false;
        if (IsCombo)
            {
            if (i==SelIndex && !WriteHtmlAttrib(html,"selected","selected"))
                return false;
            }
        else  {
            // The list box's selected indices are searched linearly for each option; an index
            // found marks the option selected.
            for (j=0; j<SelIndices.Count; j++)
                if (SelIndices[j]==i)
                    break;
            if (j<SelIndices.Count && !WriteHtmlAttrib(html,"selected","selected"))
                return false;
            }
        // The value attribute is written only when the item has one; the option text is written
        // translated, after the start tag.
        if (True(item[i].pValue) && !WriteHtmlAttrib(html,"value",item[i].pValue))
            return false;
        if (!CloseHtmlTag(html,false))
            return false;
        if (item[i].pText.Length>0 && !WriteHtmlText2(html,item[i].pText,true))
            return false;
        WriteHtmlTag(html,"option",false,true);
        }

    WriteHtmlTag(html,"select",false,true);
    return true;
}

// Begin a frame as a positioned div
internal bool BeginHtmlFID(ClsHtmlOut html,int line,int CurFID)
{
    // Opens an absolutely positioned div for a frame: left, top, width and height come from the
    // frame size, and a solid border is added when the draw flags ask for one.
    int                     x;
    int                     y;
    int                     width;
    int                     height;
    int                     VertBase;
    int                     BorderWidth;
    int                     flags;
    System.Drawing.Color    color;
    string                  style="";
    int                     dummy;

    // Vertical base 9999 counts as 0.
    VertBase=tern.TerGetFrameParam(CurFID,3);
    if (VertBase==9999)
        VertBase=0;

    // All four sizes are converted with TwipsToScrX, the vertical ones included.
    tern.TerGetFrameSize(CurFID,out x,out y,out width,out height);
    x=TwipsToScrX(x);
    y=TwipsToScrX(y);
    width=TwipsToScrX(width);
    height=TwipsToScrX(height);

    // With vertical base 2, y comes from frame parameter 8 through TwipsToScrY; 9999 there falls
    // back to base 0. Under base 2 no top is written.
    if (VertBase==2)
        {
        y=tern.TerGetFrameParam(CurFID,8);
        if (y!=9999)
            y=TwipsToScrY(y);
        else VertBase=0;
        }

    tern.TerGetDrawObjectInfo(CurFID,out dummy,out dummy,out BorderWidth,out color,out color,out flags);

    FlushHtmlLine(html);
    if (!OpenHtmlTag(html,"div"))
        return false;

    style="";
    // A border is written only when draw flag 1024 is set and the width is above 0; a width that
    // converts to 0 becomes 1px.
    if (True(flags & 1024) && BorderWidth>0)
        {
        style+="border-style: solid; ";
        BorderWidth=TwipsToScrY(BorderWidth);
        if (BorderWidth==0)
            BorderWidth=1;
        style=style+"border-width: "+BorderWidth.ToString()+"px; ";
        }
    else style+="border-style: none; ";

    // z-index 1 keeps the frame above the text written before it.
    style+="position: absolute; z-index: 1; ";
    style=style+"left: "+x.ToString()+"px; ";
    if (VertBase!=2)
        style=style+"top: "+y.ToString()+"px; ";
    style=style+"width: "+width.ToString()+"px; ";
    style=style+"height: "+height.ToString()+"px; ";

    if (style.Length>0 && !WriteHtmlAttrib(html,"style",style))
        return false;
    if (!CloseHtmlTag(html,true))
        return false;
    return true;
}

// Begin a form
internal bool BeginHtmlForm(ClsHtmlOut html,int BeginLine,int EndLine,out int CurFormNo)
{
    // Opens a form tag for the form holding BeginLine. Method and action come from e.form when the
    // form's first field is found and its form number is in range; otherwise a bare form tag is
    // written and CurFormNo stays 0.
    int FieldNo;
    int FormNo=-1;

    CurFormNo=0;

    // FindFirstFormField returns a field index or -1.
    FieldNo=FindFirstFormField(BeginLine);
    if (FieldNo>=0)
        FormNo=e.InField[FieldNo].FormId;

    FlushHtmlLine(html);

    if (FormNo<0 || FormNo>=e.TotalForms)
        return WriteHtmlTag(html,"form",true,true);

    if (!OpenHtmlTag(html,"form"))
        return false;
    // Method 0 writes get and method 1 writes post; any other value writes no method.
    if (e.form[FormNo].method==0 && !WriteHtmlAttrib(html,"method","get"))
        return false;
    if (e.form[FormNo].method==1 && !WriteHtmlAttrib(html,"method","post"))
        return false;
    if (e.form[FormNo].action.Length>0 && !WriteHtmlAttrib(html,"action",e.form[FormNo].action))
        return false;
    if (!CloseHtmlTag(html,true))
        return false;

    CurFormNo=FormNo;
    return true;
}

// Find the first field of the form containing the given line
internal int FindFirstFormField(int BeginLine)
{
    // Returns the field-table index of the first control in the form that contains BeginLine, or
    // -1 when the form has none.
    int     i;
    int     CtlId=-1;
    int     col=0;
    int     len;
    int     LineLen;
    int     font;
    int     line=BeginLine;
    int[]   LineFont;
    int     AuxId;
    int     dummy;
    string  text="";

    //Find the first line of the form
    for (; line>=0; line--)
        {
        // Walking up stops at the first line without AuxId bit 4096, or where the paragraph query
        // fails.
        if (!tern.TerGetParaInfo(line,out dummy,out dummy,out dummy,out dummy,out dummy,out AuxId,out dummy,out dummy,out dummy,out dummy,out dummy,out dummy))
            break;
        if (e.InRtfToHtml)
            AuxId=0;
        if (!True(AuxId & 4096))
            break;
        }
    line++;

    //Find the first control
    for (;;)
        {
        // Style-128 runs (pictures and controls) are searched from there; a run whose first
        // character has no control id is skipped by its length.
        if (!tern.TerLocateStyle(128,ref line,ref col,out len))
            break;
        if ((LineLen=tern.TerGetLine(line,out text,out LineFont))<0)
            break;
        if (col>=LineLen)
            break;
        font=LineFont[col];
        CtlId=tern.TerGetControlId(font);
        if (CtlId>=0)
            break;
        col+=len;
        }

    // The control id is matched against the field table; an unmatched id also gives -1.
    if (CtlId>=0)
        {
        for (i=0; i<e.TotalFields; i++)
            if (e.InField[i].CtlId==CtlId)
                break;
        if (i<e.TotalFields)
            return i;
        }

    return -1;
}

// Begin the parent tables of a nested table
internal bool BeginHtmlParentTables(ClsHtmlOut html,int line,int FromLevel,int ToLevel,int[] RowId,int[] CellId,ref bool pCenteredTable)
{
    // Opens tables, rows and cells for levels FromLevel to ToLevel of the cell holding this line.
    // Cells are opened with IsTopCell true, so no paragraph is started. RowId and CellId are
    // updated in place for the caller.
    int             level;
    int             CurRowId;
    int             CurCellId;
    int             RowFlags;
    bool            NewTable;
    bool            ParaMarkProcessed=false;
    int             dummy;
    StrTerField     fld;

    // A target shallower than the start opens nothing.
    if (ToLevel<FromLevel)
        return true;

    // Clearing the deepest level forces a new table there on every call.
    RowId[ToLevel]=CellId[ToLevel]=0;

    for (level=FromLevel; level<=ToLevel; level++)
        {
        // TerGetLevelCell gives the cell enclosing this line at each nesting level.
        CurCellId=tern.TerGetLevelCell(level,line);
        tern.TerGetCellInfo(CurCellId,out CurRowId,out dummy,out dummy,out dummy,out dummy,out dummy,out dummy,out dummy,out dummy);

        // With no row yet the table is new. A different row is new when flag 32768 is set or
        // TerDifTableRows reports the rows as different; the same row continues.
        if (RowId[level]==0)
            NewTable=true;
        else if (CurRowId!=RowId[level])
            {
            tern.TerGetRowInfo(-CurCellId,out dummy,out dummy,out dummy,out dummy,out dummy,out dummy,out RowFlags,out dummy,out dummy);
            NewTable=True(RowFlags & 32768);
            if (!NewTable && tern.TerDifTableRows(CurRowId,RowId[level]))
                NewTable=true;
            }
        else NewTable=false;

        if (NewTable)
            {
            // A table already open at this level is ended before the new one, and an open
            // paragraph is terminated so it does not cross the table tag.
            if (RowId[level]>0 && !EndHtmlTable(html,level))
                return false;
            if (e.ParaOpened)
                TerminatePara(html);
            if (!BeginHtmlTable(html,CurCellId,ref pCenteredTable,level))
                return false;
            }

        // A row is opened for a new table or a changed row.
        if (NewTable || RowId[level]!=CurRowId)
            {
            if (!WriteHtmlTag(html,"tr",true,true))
                return false;
            e.RowOpen[level]=true;
            RowId[level]=CurRowId;
            }

        if (NewTable || CellId[level]!=CurCellId)
            {
            fld=default(StrTerField);
            // An empty field and ParaFlags 0 are passed, so the cell gets no paragraph alignment.
            if (!BeginHtmlCell(html,line,CurCellId,true,ref fld,0,ref ParaMarkProcessed,level,true))
                return false;
            CellId[level]=CurCellId;
            }
        }

    return true;
}

// Begin a table
internal bool BeginHtmlTable(ClsHtmlOut html,int CurCellId,ref bool pCenteredTable,int level)
{
    // Opens a table tag. At level 0 it first handles the indent div and the center tag; then it
    // writes direction, border, border colour, width, alignment, padding and spacing, and a
    // collapse style. It records alignment, spacing and first-row state in html.table[level].
    int                     border;
    int                     CellMargin;
    int                     TableWidth;
    int                     RowWidth;
    int                     RowIndent;
    int                     cell;
    int                     padding;
    int                     spacing;
    bool                    centered=false;
    bool                    FixedWidth;
    int                     CellFlags;
    int                     RowFlags;
    string                  str;
    System.Drawing.Color    BorderColor;
    System.Drawing.Color    OtherColor;
    string                  style;
    int                     dummy;
    int                     value;
    System.Drawing.Color    BkColor;

    // Border, margin and border colour are read from the first cell of the row.
    tern.TerGetCellInfo(CurCellId,out dummy,out dummy,out dummy,out dummy,out border,out dummy,out dummy,out dummy,out CellFlags);
    tern.TerGetCellInfo2(CurCellId,out BkColor,out CellMargin);
    tern.TerGetCellBorderColor(CurCellId,out BorderColor,out OtherColor,out OtherColor,out OtherColor);

    FlushHtmlLine(html);

    tern.TerGetRowInfo(-CurCellId,out dummy,out dummy,out TableWidth,out dummy,out dummy,out RowIndent,out RowFlags,out dummy,out RowWidth);
    // Only an outer table uses the center tag; nested tables rely on their align attribute.
    if (level==0)
        centered=True(RowFlags & 1);
    // Centered or right-aligned rows (RowFlags bits 1 and 2) ignore the row indent.
    if (True(RowFlags & 3))
        RowIndent=0;

    // The indent div changes only when the indent differs from the one in force. An old div is
    // closed first, and the end tag written after the table closes the last one.
    if (RowIndent!=html.TableIndent && level==0)
        {
        //Indent the table using a div
        if (html.TableIndent!=0)
            WriteHtmlTag(html,"div",false,true);
        html.TableIndent=RowIndent;
        if (!OpenHtmlTag(html,"div"))
            return false;
        // MulDiv by 254/14400 turns twips into millimetres: an indent of 1440 gives 25mm.
        value=MulDiv(RowIndent,254,14400);
        str="margin-left: "+value.ToString()+"mm; ";
        if (!WriteHtmlAttrib(html,"style",str))
            return false;
        if (!CloseHtmlTag(html,true))
            return false;
        }

    if (centered)
        WriteHtmlTag(html,"center",true,true);

    if (!OpenHtmlTag(html,"table"))
        return false;

    html.table[level].TableAlign=0;
    // RowFlags bit 65536 writes dir="rtl" and, when none of the bits in 3073 is set, align right;
    // TableAlign 2 makes EndHtmlTable clear the float afterwards.
    if (True(RowFlags & 65536))
        {
        //Right to left table
        if (!WriteHtmlAttrib(html,"dir","rtl"))
            return false;
        if (False(RowFlags & 3073))
            {
            if (!WriteHtmlAttrib(html,"align","right"))
                return false;
            html.table[level].TableAlign=2;
            }
        }

    // A nonzero border value writes border="1"; the border colour is written only when it is not
    // automatic.
    if (True(border) && !WriteHtmlAttrib(html,"border","1"))
        return false;

    if (BorderColor!=tc.CLR_AUTO)
        {
        ColorToString(BorderColor,out str);
        if (!WriteHtmlAttrib(html,"bordercolor",str))
            return false;
        }

    if (True(TableWidth))
        {
        // A negative table width is a percentage: -50 gives "50%". A positive one is converted to
        // pixels.
        if (TableWidth<0)
            {
            //Width in percent
            value=Math.Abs(TableWidth);
            str=value.ToString();
            str+="%";
            }
        else  {
            value=TwipsToScrX(TableWidth);
            str=value.ToString();
            }
        if (!WriteHtmlAttrib(html,"width",str))
            return false;
        }
    else if (True(e.HtsFlags & 134217728) || True(CellFlags & 512))
        {
        // Without a stored width, HtsFlags bit 134217728 or cell flag 512 gives a full-width
        // table, and otherwise the row width is used.
        if (!WriteHtmlAttrib(html,"width","100%"))
            return false;
        }
    else if (RowWidth>0)
        {
        value=TwipsToScrX(RowWidth);
        str=value.ToString();
        if (!WriteHtmlAttrib(html,"width",str))
            return false;
        }

    if (True(RowFlags & 1) && !WriteHtmlAttrib(html,"align","center"))
        return false;
    if (True(RowFlags & 2) && !WriteHtmlAttrib(html,"align","right"))
        return false;

    // When the rtl step set no alignment, TableAlign takes RowFlags bits 1 and 2, so EndHtmlTable
    // sees a right-aligned table.
    if (html.table[level].TableAlign==0)
        html.table[level].TableAlign=RowFlags & 3;

    // Spacing and padding start at 0 and are overwritten below when written.
    html.table[level].cellspacing=html.table[level].cellpadding=0;
    html.table[level].CellIsEmpty=true;

    // The walk follows the next-cell id from TerGetCellInfo until it is 0. One cell without flag
    // 256 makes the row not fixed; HtsFlags bit 16 skips the walk and treats the row as fixed.
    FixedWidth=true;
    if (!True(e.HtsFlags & 16))
        {
        //Check if all cells of the row have a fixed width
        cell=CurCellId;
        while (cell>0)
            {
            tern.TerGetCellInfo(cell,out dummy,out dummy,out cell,out dummy,out dummy,out dummy,out dummy,out dummy,out CellFlags);
            if (!True(CellFlags & 256))
                {
                FixedWidth=false;
                break;
                }
            }
        }

    if (FixedWidth)
        html.table[level].cellspacing=0;
    spacing=html.table[level].cellspacing;

    // Padding is written for fixed rows, or when the margin is not 60 and either this is not RTF
    // conversion or the margin is 0.
    if (FixedWidth || (CellMargin!=60 && (!e.InRtfToHtml || CellMargin==0)))
        {
        padding=Math.Abs(CellMargin);
        if (padding<0)
            padding=0;
        html.table[level].cellpadding=padding;
        padding=TwipsToScrX(padding);
        // With a border, one pixel is taken off the padding.
        if (True(border) && padding>0)
            padding--;
        str=padding.ToString();
        if (!WriteHtmlAttrib(html,"cellpadding",str))
            return false;
        // Fixed rows write their spacing; other rows write cellspacing 0 only when the margin is
        // 0.
        if (FixedWidth)
            {
            str=spacing.ToString();
            if (!WriteHtmlAttrib(html,"cellspacing",str))
                return false;
            }
        else if (CellMargin==0 && !WriteHtmlAttrib(html,"cellspacing","0"))
            return false;
        }

    style="";
    // Cell flag 131072 leaves out the collapse style.
    if (!True(CellFlags & 131072))
        style+="border-collapse: collapse; border: none";
    if (style.Length>0 && !WriteHtmlAttrib(html,"style",style))
        return false;
    if (!CloseHtmlTag(html,true))
        return false;

    // InFirstRow lets BeginHtmlCell tell first-row cells marked with flag 16 from later ones.
    html.table[level].InFirstRow=true;
    // The rows and cells inside the table are indented one level in the output.
    html.IndentLevel++;

    // Only the outer table reports its centering, which the body writer uses to close the center
    // tag.
    if (level==0)
        pCenteredTable=centered;

    return true;
}

// End a table
internal bool EndHtmlTable(ClsHtmlOut html,int level)
{
    // Closes the open paragraph, cell and row at this level, then the table. A table recorded as
    // right-aligned is followed by a br with clear all, so the text after it does not wrap beside
    // it.
    if (e.ParaOpened)
        TerminatePara(html);

    if (e.CellOpen[level])
        if (!WriteHtmlTag(html,e.OpenCellIsHdr[level]?"th":"td",false,false))
            return false;
    if (e.RowOpen[level] && !WriteHtmlTag(html,"tr",false,true))
        return false;

    e.CellOpen[level]=e.RowOpen[level]=false;

    FlushHtmlLine(html);
    // The indent added by BeginHtmlTable is removed before the end tag, so the end tag lines up
    // with the start tag.
    html.IndentLevel--;
    if (!WriteHtmlTag(html,"table",false,true))
        return false;

    if (True(html.table[level].TableAlign & 2))
        {
        //Clear the float of a right aligned table
        if (!WriteHtmlTag(html,"br clear='all' /",true,true))
            return false;
        html.ParaIsEmpty=false;
        }

    return true;
}

// Begin a table cell
internal bool BeginHtmlCell(ClsHtmlOut html,int LineNo,int CurCellId,bool IsTopCell,ref StrTerField CurFld,int ParaFlags,ref bool pParaMarkProcessed,int level,bool StartNewPara)
{
    // Opens a td or th for a cell. Merged cells are skipped and set IgnoreText. The tag gets
    // spans, alignment, vertical alignment, width, height, background and borders. For non-top
    // cells it opens the first paragraph and records whether the cell holds a single paragraph.
    int                     i;
    int                     PrevCell;
    int                     RowSpan;
    int                     ColSpan;
    int                     AlignFlags;
    int                     CellWidth;
    int                     RowWidth;
    int                     RowHeight;
    int                     CellFlags;
    int                     shading;
    int                     valign;
    int                     dummy;
    string                  str;
    string                  style;
    System.Drawing.Color    BkColor;
    string                  typeface="";

    // TerGetCellInfo supplies the previous cell, width, shading, spans and flags; the row supplies
    // height and total width.
    tern.TerGetCellInfo(CurCellId,out dummy,out PrevCell,out dummy,out CellWidth,out dummy,out shading,out RowSpan,out ColSpan,out CellFlags);
    tern.TerGetCellInfo2(CurCellId,out BkColor,out dummy);
    tern.TerGetRowInfo(-CurCellId,out dummy,out RowHeight,out dummy,out dummy,out dummy,out dummy,out dummy,out dummy,out RowWidth);

    // Alignment collected for the previous cell is cleared, and text is written again unless this
    // cell is merged.
    html.TagParaStyles=0;
    html.IgnoreText=false;
    html.table[level].CellIsEmpty=true;

    // Cell flag 64, or flag 16 outside the first row, marks a cell merged into another; no tag is
    // opened and its text is ignored.
    if (True(CellFlags & 64) || (True(CellFlags & 16) && !html.table[level].InFirstRow))
        {
        //Merged cell, its text is not written
        html.IgnoreText=true;
        return true;
        }

    // Any cell still open at this level is ended first.
    EndHtmlCell(html,level);
    FlushHtmlLine(html);

    // Cell flag 128 makes the cell a th; OpenCellIsHdr remembers which end tag to write later.
    e.OpenCellIsHdr[level]=True(CellFlags & 128);
    if (!OpenHtmlTag(html,e.OpenCellIsHdr[level]?"th":"td"))
        return false;
    e.CellOpen[level]=true;

    if (RowSpan>1)
        {
        str=RowSpan.ToString();
        if (!WriteHtmlAttrib(html,"rowspan",str))
            return false;
        }
    if (ColSpan>1)
        {
        str=ColSpan.ToString();
        if (!WriteHtmlAttrib(html,"colspan",str))
            return false;
        }

    // Paragraph flags 1, 2 and 2048 write center, right and justify; justify is left out under
    // HtsFlags bit 16777216.
    if (True(ParaFlags & 1) && !WriteHtmlAttrib(html,"align","center"))
        return false;
    if (True(ParaFlags & 2) && !WriteHtmlAttrib(html,"align","right"))
        return false;
    if (True(ParaFlags & 2048) && !True(e.HtsFlags & 16777216) && !WriteHtmlAttrib(html,"align","justify"))
        return false;

    // The vertical alignment bits give 4096 middle, 8192 bottom and 0 top; with both bits set no
    // valign is written.
    valign=CellFlags & 12288;
    if (valign==4096 && !WriteHtmlAttrib(html,"valign","middle"))
        return false;
    if (valign==8192 && !WriteHtmlAttrib(html,"valign","bottom"))
        return false;
    if (valign==0 && !WriteHtmlAttrib(html,"valign","top"))
        return false;

    // A fixed width subtracts the spacing for cells after the first, converts to pixels and takes
    // off half of the left and right border widths, each at least 1px. 100px with 1px borders
    // gives 99.
    if (!True(e.HtsFlags & 134217728) && (True(CellFlags & 256) || True(e.HtsFlags & 16)))
        {
        //Fixed cell width
        int width;
        int left;
        int right;
        int top;
        int bottom;

        width=CellWidth;
        tern.TerGetCellBorderWidth(CurCellId,out left,out right,out top,out bottom);
        if (PrevCell>0)
            width-=html.table[level].cellspacing;
        width=TwipsToScrX(width);
        if (left>0)
            {
            left=TwipsToScrX(left);
            if (left==0)
                left=1;
            }
        if (right>0)
            {
            right=TwipsToScrX(right);
            if (right==0)
                right=1;
            }
        width-=(left+right)/2;
        str=width.ToString();
        if (!WriteHtmlAttrib(html,"width",str))
            return false;
        }
    else if (True(e.HtsFlags & 134217728) || True(CellFlags & 512))
        {
        //Cell width in percent
        int pct;
        int CellPct;

        // A percentage width is CellWidth*100/RowWidth, clamped to 1 to 100; 2880 of 8640 gives
        // 33%. With HFLAG_COPY_CELL_PCT set and a negative stored value, that value, negated, is
        // used instead.
        tern.TerGetCellParam(0,CurCellId,out CellPct);
        if (!True(e.HtsFlags & HFLAG_COPY_CELL_PCT) || CellPct>=0)
            pct=MulDiv(CellWidth,100,RowWidth);
        else pct=-CellPct;
        if (pct<1)
            pct=1;
        if (pct>100)
            pct=100;
        str=pct.ToString();
        str+="%";
        if (!WriteHtmlAttrib(html,"width",str))
            return false;
        }

    // A nonzero row height is written as its absolute value converted by TwipsToScrY.
    if (True(RowHeight))
        {
        str=TwipsToScrY(Math.Abs(RowHeight)).ToString();
        if (!WriteHtmlAttrib(html,"height",str))
            return false;
        }

    // A TagTbl entry of type 1 for this cell adds its data1 as the qfn attribute.
    for (i=0; i<e.TotalTags; i++)
        if (e.TagTbl[i].type==1 && e.TagTbl[i].id==CurCellId)
            break;
    if (i<e.TotalTags && !WriteHtmlAttrib(html,"qfn",e.TagTbl[i].data1))
        return false;

    // A non-white background is written directly. Otherwise shading is a grey percentage: 25 gives
    // 255-63 = 192, "#c0c0c0".
    if (BkColor!=hc.CLR_WHITE)
        {
        ColorToString(BkColor,out str);
        if (!WriteHtmlAttrib(html,"bgcolor",str))
            return false;
        }
    else if (shading>0)
        {
        int                     gray=255-255*shading/100;
        System.Drawing.Color    ShadeColor=System.Drawing.Color.FromArgb(gray,gray,gray);
        ColorToString(ShadeColor,out str);
        if (!WriteHtmlAttrib(html,"bgcolor",str))
            return false;
        }

    style="";
    // Unless cell flag 131072 is set, borders go into the style: one shorthand when all four sides
    // share width and colour, otherwise one declaration per side, with any non-zero width at least
    // 1px.
    if (!True(CellFlags & 131072))
        {
        int                     left;
        int                     right;
        int                     top;
        int                     bottom;
        int                     width;
        System.Drawing.Color    LeftColor;
        System.Drawing.Color    RightColor;
        System.Drawing.Color    TopColor;
        System.Drawing.Color    BottomColor;
        string                  LeftStr;
        string                  RightStr;
        string                  TopStr;
        string                  BottomStr;

        tern.TerGetCellBorderWidth(CurCellId,out left,out right,out top,out bottom);
        tern.TerGetCellBorderColor(CurCellId,out LeftColor,out RightColor,out TopColor,out BottomColor);
        width=TwipsToScrX(left);
        if (width==0 && left>0)
            width=1;

        if (left==right && left==top && left==bottom && LeftColor==RightColor && LeftColor==TopColor && LeftColor==BottomColor)
            {
            ColorToString(LeftColor,out str);
            style=style+"border: solid "+str+" "+width.ToString()+"px; ";
            }
        else  {
            left=(TwipsToScrX(left)==0 && left>0)?1:TwipsToScrX(left);
            right=(TwipsToScrX(right)==0 && right>0)?1:TwipsToScrX(right);
            top=(TwipsToScrY(top)==0 && top>0)?1:TwipsToScrY(top);
            bottom=(TwipsToScrY(bottom)==0 && bottom>0)?1:TwipsToScrY(bottom);
            ColorToString(LeftColor,out LeftStr);
            ColorToString(RightColor,out RightStr);
            ColorToString(TopColor,out TopStr);
            ColorToString(BottomColor,out BottomStr);
            style=style+"border-left:solid "+LeftStr+" "+left.ToString()+"px; ";
            style=style+"border-right:solid "+RightStr+" "+right.ToString()+"px; ";
            style=style+"border-top:solid "+TopStr+" "+top.ToString()+"px; ";
            style=style+"border-bottom:solid "+BottomStr+" "+bottom.ToString()+"px; ";
            }
        }

    if (style.Length>0 && !WriteHtmlAttrib(html,"style",style))
        return false;
    if (!CloseHtmlTag(html,false))
        return false;

    // The paragraph alignment written on the cell, or centring (1) for a header cell, is kept in
    // TagParaStyles so the body writer can remove it from the first paragraph.
    AlignFlags=ParaFlags & 2051;
    if (True(AlignFlags))
        html.TagParaStyles|=AlignFlags;
    else if (True(CellFlags & 128))
        html.TagParaStyles|=1;

    // Top cells opened for parent tables stop here, before any paragraph is opened.
    if (IsTopCell)
        return true;

    if (StartNewPara)
        {
        bool    CellInPara=true;
        int     line;
        int     ParaFlag;
        int     LineCell;

        if (!OpenHtmlPara(html,ref CurFld))
            return false;

        // An empty cell (one character of code 19) gets &nbsp; inside a span with the cell font's
        // point size, so the cell keeps that font's height.
        if (!IsTopCell && CurFld.LineLen==1 && CurFld.text[0]==19)
            {
            //Empty cell, write a space in the cell font size
            int     font=CurFld.font[0];
            int     PointSize;
            bool    SpanOpen=false;

            if (tern.GetFontInfo(font,out typeface,out PointSize,out dummy))
                {
                SpanOpen=true;
                if (!OpenHtmlTag(html,"span"))
                    return false;
                style="font-size: "+PointSize.ToString()+"pt;";
                if (!WriteHtmlAttrib(html,"style",style))
                    return false;
                if (!CloseHtmlTag(html,false))
                    return false;
                }
            if (!WriteHtmlText(html,"&nbsp;"))
                return false;
            if (SpanOpen && !WriteHtmlTag(html,"span",false,false))
                return false;
            }

        //Check if the cell contains a single paragraph
        line=LineNo;
        // The following lines are scanned while they belong to this cell. A nonzero line parameter
        // 12 means the cell holds more than one paragraph, and 9999 ends the scan.
        for (;;)
            {
            ParaFlag=tern.TerGetLineParam(line,12);
            LineCell=tern.TerGetLineParam(line,6);
            if (ParaFlag==9999 || LineCell==9999)
                break;
            if (LineCell!=CurCellId)
                break;
            if (True(ParaFlag))
                CellInPara=false;
            if (!CellInPara)
                break;
            line++;
            }

        // For a single paragraph, ParaOpened is false and EndHtmlCell closes the tag through
        // CellInPara. For more paragraphs the paragraph counts as open and closes at the next
        // paragraph mark.
        if (CellInPara)
            {
            html.table[level].CellInPara=true;
            e.ParaOpened=false;
            pParaMarkProcessed=true;
            }
        else  {
            html.table[level].CellInPara=false;
            e.ParaOpened=true;
            pParaMarkProcessed=true;
            }
        }

    return true;
}

// End a table cell
internal bool EndHtmlCell(ClsHtmlOut html,int level)
{
    // Closes the open paragraph, then the single-paragraph tag (p under HtsFlags bit 8, else div),
    // then the td or th. The cell flag for this level is always cleared.
    string tag=True(e.HtsFlags & 8)?"p":"div";

    if (e.ParaOpened)
        TerminatePara(html);
    if (html.table[level].CellInPara)
        WriteHtmlTag(html,tag,false,true);
    html.table[level].CellInPara=false;

    if (e.CellOpen[level])
        {
        // With HFLAG_SET_CELL_SPACE, a cell that got no text gets &nbsp; before its end tag.
        if (True(e.HtsFlags & HFLAG_SET_CELL_SPACE) && html.table[level].CellIsEmpty && !WriteHtmlText(html,"&nbsp;"))
            return false;
        if (!WriteHtmlTag(html,e.OpenCellIsHdr[level]?"th":"td",false,false))
            return false;
        }
    e.CellOpen[level]=false;
    return true;
}

// Begin a paragraph
internal bool OpenHtmlPara(ClsHtmlOut html,ref StrTerField CurFld)
{
    // Opens the paragraph tag, p or div. A border wrapper div comes first when borders are set,
    // and alignment, direction and a style with indents, spacing, line height and background are
    // added. A plain p is written bare.
    int                     LineFlags;
    int                     LineFlags2;
    int                     flags=CurFld.ParaFlags;
    string                  tag;
    string                  style;
    bool                    plain;
    bool                    RightAlign;
    System.Drawing.Color    BkColor=tc.CLR_WHITE;
    int                     SpaceBefore=0;
    int                     SpaceAfter=0;
    int                     LineSpacing=100;
    string                  str;

    // A div is used when HtsFlags bit 8 is clear and the paragraph has no space after or between
    // lines, and always inside a table cell.
    e.DivForPara=!True(e.HtsFlags & 8) && CurFld.ParaSpaceAfter==0 && CurFld.ParaSpaceBetween==0;
    if (CurFld.ParaCellId>0)
        e.DivForPara=true;
    if (e.DivForPara)
        tag="div";
    else tag="p";

    if (!FlushHtmlLine(html))
        return false;

    LineFlags=tern.TerGetLineParam(CurFld.CurLine,1);
    LineFlags2=tern.TerGetLineParam(CurFld.CurLine,2);

    RightAlign=false;
    if (True(CurFld.ParaFlags & 2))
        RightAlign=true;

    // Paragraph parameters 3, 4, 5 and 7 give background, space before, space after and line
    // spacing; -999999 means not set, which gives 0, 0 and 100 percent.
    tern.TerGetParaParam(CurFld.CurLine,false,3,out BkColor);
    if ((SpaceBefore=tern.TerGetParaParam(CurFld.CurLine,false,4))==-999999)
        SpaceBefore=0;
    if ((SpaceAfter=tern.TerGetParaParam(CurFld.CurLine,false,5))==-999999)
        SpaceAfter=0;
    // For divs, flag 131072 and flag 262144 put 270 as the space before and the space after when
    // none is set.
    if (SpaceBefore==0 && e.DivForPara && True(CurFld.ParaFlags & 131072))
        SpaceBefore=270;
    if (SpaceAfter==0 && e.DivForPara && True(CurFld.ParaFlags & 262144))
        SpaceAfter=270;
    if ((LineSpacing=tern.TerGetParaParam(CurFld.CurLine,false,7))==-999999)
        LineSpacing=100;

    // The new paragraph starts empty, so its end writes &nbsp; unless text arrives.
    html.ParaIsEmpty=true;

    // A paragraph is plain when it has no alignment, indent, background, spacing, line spacing,
    // border or right-to-left flag; only a plain p skips the attributes.
    plain=!True(flags & 2051) && CurFld.ParaLeftIndent==0 && CurFld.ParaRightIndent==0 && CurFld.ParaFirstIndent==0
          && IsSameColor(BkColor,tc.CLR_WHITE) && !RightAlign && SpaceBefore==0 && SpaceAfter==0 && LineSpacing==100
          && False(LineFlags & 1536) && False(CurFld.ParaFlags & 192) && False(LineFlags2 & 32);

    if (!e.DivForPara && plain)
        return WriteHtmlTag(html,tag,true,false);

    // Borders are drawn on a wrapper div; HasDevWrapper makes CloseDevWrapper write its end tag
    // after the paragraph.
    if (True(LineFlags & 1536) || True(CurFld.ParaFlags & 192))
        {
        //Paragraph border is drawn by a div around the paragraph
        if (!OpenHtmlTag(html,"div"))
            return false;
        html.HasDevWrapper=true;
        style="";
        WriteBorder(ref style,LineFlags,CurFld);
        if (style!="" && !WriteHtmlAttrib(html,"style",style))
            return false;
        if (!CloseHtmlTag(html,false))
            return false;
        }

    if (!OpenHtmlTag(html,tag))
        return false;

    // Right alignment wins over center and justify. A div with neither center nor right (2049)
    // gets align left.
    if (RightAlign)
        {
        if (!WriteHtmlAttrib(html,"align","right"))
            return false;
        }
    else  {
        if (True(flags & 1) && !WriteHtmlAttrib(html,"align","center"))
            return false;
        if (True(flags & 2048) && !WriteHtmlAttrib(html,"align","justify"))
            return false;
        if (e.DivForPara && !True(flags & 2049) && !WriteHtmlAttrib(html,"align","left"))
            return false;
        }

    // LineFlags2 bit 32 makes the paragraph right-to-left.
    if (True(LineFlags2 & 32) && !WriteHtmlAttrib(html,"dir","rtl"))
        return false;

    style="";
    if (CurFld.ParaLeftIndent!=0 || CurFld.ParaRightIndent!=0 || CurFld.ParaFirstIndent!=0 || SpaceBefore!=0 || SpaceAfter!=0)
        if (!True(CurFld.ParaFlags & 8))
            {
            // Bullet paragraphs (ParaFlags bit 8) get no indent style, since the list tags carry
            // their indents. A spacing of 1 counts as none.
            if (SpaceBefore==1)
                SpaceBefore=0;
            if (SpaceAfter==1)
                SpaceAfter=0;
            // Indents use whole millimetres through MulDiv by 254/14400, while spacing keeps two
            // decimals: 240 gives "4.23mm".
            style=style+"margin-left:"+MulDiv(CurFld.ParaLeftIndent,254,14400).ToString()+"mm; ";
            style=style+"margin-right:"+MulDiv(CurFld.ParaRightIndent,254,14400).ToString()+"mm; ";
            style=style+"text-indent:"+MulDiv(CurFld.ParaFirstIndent,254,14400).ToString()+"mm; ";
            // InvariantCulture keeps the decimal point a '.' whatever the user's locale.
            style=style+"margin-top:"+string.Format(CultureInfo.InvariantCulture,"{0:f2}",SpaceBefore*254f/14400f)+"mm; ";
            style=style+"margin-bottom:"+string.Format(CultureInfo.InvariantCulture,"{0:f2}",SpaceAfter*254f/14400f)+"mm; ";
            }

    // Line spacing other than 100 is written as a percentage line-height.
    if (LineSpacing!=100)
        style=style+"line-height: "+LineSpacing.ToString()+"%; ";

    if (!IsSameColor(BkColor,tc.CLR_WHITE))
        {
        style+="background: ";
        ColorToString(BkColor,out str);
        style=style+str+"; ";
        }

    if (style!="" && !WriteHtmlAttrib(html,"style",style))
        return false;
    if (!CloseHtmlTag(html,false))
        return false;

    return true;
}

// Add the paragraph border to the style string
internal bool WriteBorder(ref string str,int LineFlags,StrTerField CurFld)
{
    // Appends a solid border declaration for each side present: top with LineFlags 512, bottom
    // with 1024, left with ParaFlags 64, right with 128. Each is 2px under ParaFlags 512, else
    // 1px, in the paragraph's border colour. It always returns true.
    System.Drawing.Color    color;
    string                  ColorStr;

    if (True(LineFlags & 512))
        {
        str=str+"border-top: solid ";
        if (True(CurFld.ParaFlags & 512))
            str=str+"2px ";
        else str=str+"1px ";
        // A negative pfmt asks TerGetParaParam for parameter 2 of the paragraph format, which
        // gives the colour written after the width.
        tern.TerGetParaParam(-CurFld.pfmt,false,2,out color);
        ColorToString(color,out ColorStr);
        str=str+ColorStr+"; ";
        }

    if (True(LineFlags & 1024))
        {
        str=str+"border-bottom: solid ";
        if (True(CurFld.ParaFlags & 512))
            str=str+"2px ";
        else str=str+"1px ";
        tern.TerGetParaParam(-CurFld.pfmt,false,2,out color);
        ColorToString(color,out ColorStr);
        str=str+ColorStr+"; ";
        }

    if (True(CurFld.ParaFlags & 64))
        {
        str=str+"border-left: solid ";
        if (True(CurFld.ParaFlags & 512))
            str=str+"2px ";
        else str=str+"1px ";
        tern.TerGetParaParam(-CurFld.pfmt,false,2,out color);
        ColorToString(color,out ColorStr);
        str=str+ColorStr+"; ";
        }

    if (True(CurFld.ParaFlags & 128))
        {
        str=str+"border-right: solid ";
        if (True(CurFld.ParaFlags & 512))
            str=str+"2px ";
        else str=str+"1px ";
        tern.TerGetParaParam(-CurFld.pfmt,false,2,out color);
        ColorToString(color,out ColorStr);
        str=str+ColorStr+"; ";
        }

    return true;
}

// Write a horizontal ruler
internal bool WriteHtmlRuler(ClsHtmlOut html,int ParaFlags,int LeftIndent,int RightIndent,int SpaceBetween,int WinWidth,int CurPara)
{
    // Writes a horizontal rule. Its size comes from the spacing, its width and alignment from the
    // paragraph's aux id. A rule with ParaFlags bit 16 and no width is written as a bare hr.
    int     size;
    int     width;
    int     align;
    string  str;
    int     aux;

    FlushHtmlLine(html);

    // The aux id holds the signed width in its low 16 bits and the alignment in its high 16 bits.
    aux=tern.TerGetParaAux1Id(CurPara);
    // The cast keeps the low 16 bits signed: aux 0x0001FF38 gives width -200 and alignment 1.
    width=(short)aux;

    if (True(ParaFlags & 16) && width==0)
        return WriteHtmlTag(html,"hr/",true,true);

    if (!OpenHtmlTag(html,"hr"))
        return false;

    // With ParaFlags bit 16 no size is written; otherwise the negated spacing, in points, is
    // written when above 0.
    if (True(ParaFlags & 16))
        size=0;
    else  {
        size=(int)TwipsToPoints(-SpaceBetween);
        if (size>0)
            {
            str=size.ToString()+"pt";
            if (!WriteHtmlAttrib(html,"size",str))
                return false;
            }
        }

    if (True(width))
        {
        // A negative width is a pixel count: -200 gives "200". A positive one is a percentage
        // capped at 100: 150 gives "100%".
        if (width<0)
            str=(-width).ToString();
        else  {
            if (width>100)
                width=100;
            str=width.ToString();
            str+="%";
            }
        if (!WriteHtmlAttrib(html,"width",str))
            return false;
        }

    // The high word gives 0 left, 1 center and 2 right; other values write no align.
    align=HIWORD(aux);
    if (align==1 && !WriteHtmlAttrib(html,"align","center"))
        return false;
    if (align==0 && !WriteHtmlAttrib(html,"align","left"))
        return false;
    if (align==2 && !WriteHtmlAttrib(html,"align","right"))
        return false;
    // The hr is closed as an empty tag and the line flushed.
    if (!CloseHtmlTag2(html,true,true))
        return false;

    return true;
}

// Write the meta tags
internal bool WriteHtmlMeta(ClsHtmlOut html)
{
    // Writes meta tags: with HtsFlags2 bit 1 a utf-8 content type and a CSS style type, then one
    // tag for each TagTbl entry of type 3 (http-equiv or name with content) and type 5 (user tag
    // id and data).
    int i;
    int type;

    // The first two meta tags are written without checking results; only the table entries stop
    // the head on a failed write.
    if (True(e.HtsFlags2 & 1))
        {
        OpenHtmlTag(html,"meta");
        WriteHtmlAttrib(html,"http-equiv","content-type");
        WriteHtmlAttrib(html,"content","text/html;charset=utf-8");
        CloseHtmlTag2(html,true,true);
        OpenHtmlTag(html,"meta");
        WriteHtmlAttrib(html,"http-equiv","Content-Style-Type");
        WriteHtmlAttrib(html,"content","text/css");
        CloseHtmlTag2(html,true,true);
        }

    // TagTbl entries of other types belong to cells, pictures and maps and are written elsewhere.
    for (i=0; i<e.TotalTags; i++)
        {
        type=e.TagTbl[i].type;
        if (type!=3 && type!=5)
            continue;

        //These meta tags are already written
        if (True(e.HtsFlags2 & 1) && (e.TagTbl[i].data1=="content-type" || e.TagTbl[i].data1=="Content-Style-Type"))
            continue;

        if (!FlushHtmlLine(html))
            return false;
        if (!OpenHtmlTag(html,"meta"))
            return false;

        // Type 3 uses id 1 for http-equiv and id 2 for name; the content is written only when
        // data2 is present.
        if (type==3)
            {
            if (e.TagTbl[i].id==1 && !WriteHtmlAttrib(html,"http-equiv",e.TagTbl[i].data1))
                return false;
            if (e.TagTbl[i].id==2 && !WriteHtmlAttrib(html,"name",e.TagTbl[i].data1))
                return false;
            if (True(e.TagTbl[i].data2) && !WriteHtmlAttrib(html,"content",e.TagTbl[i].data2))
                return false;
            }
        else if (type==5 && True(e.TagTbl[i].data1) && e.TagTbl[i].data1.Length>0)
            {
            // A type 5 entry with empty data still produces a bare meta tag, since the tag is
            // opened before this test.
            string str=e.TagTbl[i].id.ToString();
            if (!WriteHtmlAttrib(html,"UserTagId",str))
                return false;
            if (!WriteHtmlAttrib(html,"UserTagData",e.TagTbl[i].data1))
                return false;
            }

        if (!CloseHtmlTag2(html,true,true))
            return false;
        }

    return true;
}

// Write a frameset and save the modified frame documents
internal bool WriteHtmlFrameSet(ClsHtmlOut html,hc.ClsFrame FrameSet)
{
    // Writes a frameset with its rows or cols sizes and frameborder, then one frame tag per child,
    // recursing into nested framesets. Each child document is written to its own file when it has
    // frames or was modified.
    string      sizes="";
    string      str;
    int         i;
    hc.ClsFrame frame;

    // An empty frameset writes nothing.
    if (FrameSet.TotalFrames==0)
        return true;

    // Sizes join as a comma list: flag 16 percent, flag 8 relative ("*", or "n*" when n is above
    // 1), otherwise a plain number. Three frames of 30%, relative 1 and 100 give "30%, *, 100".
    for (i=0; i<FrameSet.TotalFrames; i++)
        {
        if (i>0)
            sizes+=", ";
        frame=FrameSet.child[i];
        if (True(frame.flags & 16))
            {
            sizes+=frame.size.ToString();
            sizes+="%";
            }
        else if (True(frame.flags & 8))
            {
            if (frame.size>1)
                sizes+=frame.size.ToString();
            sizes+="*";
            }
        else sizes+=frame.size.ToString();
        }

    if (!OpenHtmlTag(html,"frameset"))
        return false;
    // FrameSet flag 2 writes the list as rows and flag 4 as cols; flag 1 gives frameborder yes.
    if (True(FrameSet.flags & 2) && !WriteHtmlAttrib(html,"rows",sizes))
        return false;
    if (True(FrameSet.flags & 4) && !WriteHtmlAttrib(html,"cols",sizes))
        return false;
    str=True(FrameSet.flags & 1)?"yes":"no";
    if (!WriteHtmlAttrib(html,"frameborder",str))
        return false;
    if (!CloseHtmlTag(html,true))
        return false;

    for (i=0; i<FrameSet.TotalFrames; i++)
        {
        frame=FrameSet.child[i];
        // A nested frameset is written in place, and its result is not checked.
        if (frame.IsFrameSet)
            WriteHtmlFrameSet(html,frame);
        else  {
            if (!OpenHtmlTag(html,"frame"))
                return false;
            if (True(frame.name) && !WriteHtmlAttrib(html,"name",frame.name))
                return false;
            if (True(frame.src) && !WriteHtmlAttrib(html,"src",frame.src))
                return false;
            if (True(frame.target) && frame.target.Length>0 && !WriteHtmlAttrib(html,"target",frame.target))
                return false;
            if (True(frame.flags & 32) && !WriteHtmlAttrib(html,"noresize","1"))
                return false;
            if (!CloseHtmlTag(html,true))
                return false;

            if (frame.htn!=null)
                {
                string          FrameText;
                Htn             FrameHtn=frame.htn;
                StrTerField     fld;
                // A frame document is saved to its own FileName, with output 0, when it has frames
                // or its editor reports changes; unchanged frames are not written.
                if (FrameHtn.frame.TotalFrames>0 || (FrameHtn.tern.GetTerFields(out fld) && fld.modified))
                    FrameHtn.HtsWrite(0,FrameHtn.FileName,out FrameText,false);
                }
            }
        }

    // The frameset end tag is written after all children, even when a nested frameset failed.
    WriteHtmlTag(html,"frameset",false,true);
    return true;
}

// Begin or end a heading
internal bool WriteHtmlHdr(ClsHtmlOut html,int PrevHdrLevel,int CurHdrLevel,int ParaFlags,bool begin)
{
    // Writes the end tag of the previous heading when begin is false, or the start tag of the
    // current one when begin is true; equal levels write nothing. The start tag carries align
    // attributes for ParaFlags 1, 2 and 2048.
    string tag;

    if (PrevHdrLevel==CurHdrLevel)
        return true;

    if (PrevHdrLevel>0 && !begin)
        {
        tag="h"+PrevHdrLevel.ToString();
        WriteHtmlTag(html,tag,false,true);
        }

    // The pending line is flushed so the heading starts on a new output line.
    if (CurHdrLevel>0 && begin)
        {
        if (!FlushHtmlLine(html))
            return false;
        tag="h"+CurHdrLevel.ToString();
        if (True(ParaFlags & 2051))
            {
            if (!OpenHtmlTag(html,tag))
                return false;
            if (True(ParaFlags & 1) && !WriteHtmlAttrib(html,"align","center"))
                return false;
            if (True(ParaFlags & 2) && !WriteHtmlAttrib(html,"align","right"))
                return false;
            if (True(ParaFlags & 2048) && !WriteHtmlAttrib(html,"align","justify"))
                return false;
            if (!CloseHtmlTag(html,false))
                return false;
            }
        else WriteHtmlTag(html,tag,true,false);
        }

    return true;
}

// Write an attribute of the open tag
internal bool WriteHtmlAttrib(ClsHtmlOut html,string str1,string str2)
{
    // Writes " name=value" into the tag being built. A null value writes the name alone, an empty
    // value writes name= with nothing after it, and a value containing '"' is quoted with single
    // quotes: a"b gives name='a"b'. The value is written without translation.
    int     i;
    int     len;
    string  str;
    char    quote='"';

    if (!WriteHtmlText(html," "))
        return false;
    if (!WriteHtmlText(html,str1))
        return false;
    if (str2==null)
        return true;
    if (!WriteHtmlText(html,"="))
        return false;

    len=str2.Length;
    for (i=0; i<len; i++)
        if (str2[i]=='"')
            {
            //Use single quotes when the value contains double quotes
            quote='\'';
            break;
            }

    // WritingTag keeps PutHtmlChar from breaking the line inside the value, and keeps
    // FlushHtmlLine from adding CR LF within the tag.
    html.WritingTag=true;
    if (len==0)
        {
        if (!WriteHtmlText(html,str2))
            return false;
        }
    else  {
        str=new string(quote,1);
        if (!WriteHtmlText(html,str))
            return false;
        if (!WriteHtmlText(html,str2))
            return false;
        if (!WriteHtmlText(html,str))
            return false;
        }
    html.WritingTag=true;

    return true;
}

// Close the open tag
internal bool CloseHtmlTag(ClsHtmlOut html,bool flush)
{
    // Ends the tag being built with '>', flushing when asked.
    return CloseHtmlTag2(html,flush,false);
}

// Close the open tag, optionally as an empty tag
internal bool CloseHtmlTag2(ClsHtmlOut html,bool flush,bool EmptyTag)
{
    // Writes "/>" for an empty tag, otherwise ">", then clears WritingTag so text after the tag
    // can be broken into lines again.
    bool    result;
    string  str="";

    if (EmptyTag)
        str="/";
    str+=">";

    html.WritingTag=true;
    result=WriteHtmlText(html,str);
    html.WritingTag=false;

    // Inside pre no flush is done, so tags do not add line breaks to preformatted text.
    if (flush && !html.InPreformat)
        FlushHtmlLine(html);

    return result;
}

// Start a tag; its attributes and the closing '>' follow
internal bool OpenHtmlTag(ClsHtmlOut html,string tag)
{
    // Writes "<tag" and leaves WritingTag set, so the attributes that follow stay on the same line
    // until CloseHtmlTag2 clears it.
    bool    result;

    html.WritingTag=true;
    result=WriteHtmlText(html,"<"+tag);
    return result;
}

// Write a whole start tag (open) or end tag, optionally flushing the line after it
internal bool WriteHtmlTag(ClsHtmlOut html,string tag,bool open,bool flush)
{
    // Writes "<tag>" or "</tag>" in one piece. The flush is skipped inside pre, for the same
    // reason as in CloseHtmlTag2.
    bool    result;

    html.WritingTag=true;
    result=WriteHtmlText(html,(open?"<":"</")+tag+">");
    html.WritingTag=false;

    if (flush && !html.InPreformat)
        FlushHtmlLine(html);

    return result;
}

// Write the tag content, translating the characters inside the quoted values
internal bool WriteHtmlTagContent(ClsHtmlOut html,string text)
{
    // Copies attribute text, translating characters only inside double-quoted values; the quotes
    // themselves are never translated.
    int     i;
    char    CurChar;
    int     len=text.Length;
    bool    InQuote=false;

    if (len==0)
        return true;

    // NoXlateSpace keeps spaces inside values as spaces for the whole call.
    html.NoXlateSpace=true;
    for (i=0; i<len; i++)
        {
        CurChar=text[i];
        bool xlate=InQuote && CurChar!='"';

        //Do not translate an existing character entity
        if (xlate && CurChar=='&')
            {
            // An '&' with a ';' 3 to 6 places later is taken as an existing entity and written
            // unchanged: "&lt;" has it 3 places on, "&amp;" 4.
            if (i+3<len && text[i+3]==';')
                xlate=false;
            else if (i+4<len && text[i+4]==';')
                xlate=false;
            else if (i+5<len && text[i+5]==';')
                xlate=false;
            else if (i+6<len && text[i+6]==';')
                xlate=false;
            }

        if (xlate && !PutHtmlXlateChar(html,CurChar,'\0','\0',0,0,0))
            return false;
        if (!xlate && !PutHtmlChar(html,CurChar))
            return false;

        // Each '"' toggles the quoted state after it is written, so the closing quote is also
        // written untranslated.
        if (CurChar=='"')
            InQuote=!InQuote;
        }
    html.NoXlateSpace=false;

    return true;
}

// Write text without translation
internal bool WriteHtmlText(ClsHtmlOut html,string text)
{
    // Copies the text unchanged, character by character, through PutHtmlChar.
    return WriteHtmlText2(html,text,false);
}

// Write text, optionally translating the special characters
internal bool WriteHtmlText2(ClsHtmlOut html,string text,bool xlate)
{
    // With xlate true each character goes through PutHtmlXlateChar without neighbours, so runs of
    // spaces turn into &nbsp; only at the start of a paragraph.
    int     i;
    char    CurChar;
    int     len=text.Length;

    if (len==0)
        return true;

    for (i=0; i<len; i++)
        {
        CurChar=text[i];
        if (xlate && !PutHtmlXlateChar(html,CurChar,'\0','\0',0,0,0))
            return false;
        if (!xlate && !PutHtmlChar(html,CurChar))
            return false;
        }

    return true;
}

// Write a character, translating the special characters to html entities
internal bool PutHtmlXlateChar(ClsHtmlOut html,char CurChar,char PrevChar,char NextChar,int CurCharSet,int LineNo,int col)
{
    // Writes a character as an entity when HTML or the output needs one, and as itself otherwise.
    // Markup characters, non-breaking marks, runs of spaces, characters above 127 and tabs are
    // replaced; all other characters go through PutHtmlChar.
    string  str;
    bool    result;
    int     i;

    // CheckFlush lets PutHtmlChar break a long line past 250 characters even without a space; it
    // is cleared for plain characters.
    html.CheckFlush=true;

    // Code 6 becomes U+00AD, which is then looked up among the entities like other characters
    // above 127.
    if (CurChar==6)
        CurChar='\u00AD';       //Soft hyphen

    if (CurChar=='<')
        return WriteHtmlText(html,"&lt;");
    if (CurChar=='>')
        return WriteHtmlText(html,"&gt;");
    if (CurChar=='&')
        return WriteHtmlText(html,"&amp;");
    if (CurChar=='"')
        return WriteHtmlText(html,"&quot;");
    if (CurChar==23)
        return WriteHtmlText(html,"&#8209;");       //Non breaking hyphen
    // An apostrophe becomes &#39; only with HtsFlags2 bit 256, and the degree sign becomes &deg;
    // only without the XHTML bit.
    if (CurChar=='\'' && True(e.HtsFlags2 & 256))
        return WriteHtmlText(html,"&#39;");
    if (CurChar==176 && !True(e.HtsFlags & 33554432))
        return WriteHtmlText(html,"&deg;");

    // Code 14, the first space of two or more, and a space in an empty paragraph become
    // non-breaking spaces, which keeps spacing that HTML would collapse. NoXlateSpace turns this
    // off for URLs and attribute values.
    if (CurChar==14 || (CurChar==' ' && NextChar==' ' && !html.NoXlateSpace) || (CurChar==' ' && html.ParaIsEmpty && !html.NoXlateSpace))
        {
        //Non breaking space
        html.NoCrLfOnFlush=true;
        // With HtsFlags bit 33554432 set, numeric references replace the named &nbsp;.
        if (True(e.HtsFlags & 33554432))
            result=WriteHtmlText(html,"&#160;");
        else result=WriteHtmlText(html,"&nbsp;");
        html.NoCrLfOnFlush=false;
        return result;
        }

    // With the XHTML bit, codes 133, 145 to 148, 150, 151 and 160 to 255 always become numeric
    // references. Otherwise the named entity table is searched unless HFLAG_WRITE_NUM_CHAR_CODE is
    // set. 233 gives "&#233;" under the XHTML bit.
    if (CurChar>=128)
        {
        ushort  code;
        bool    NumCode=false;

        str="";
        code=CurChar;

        if (True(e.HtsFlags & 33554432))
            {
            if (code==147 || code==148 || code==145 || code==146 || code==150 || code==151 || code==133
                    || (code>=160 && code<=255))
                NumCode=true;
            }

        if (!True(e.HtsFlags & HFLAG_WRITE_NUM_CHAR_CODE) && !NumCode)
            {
            for (i=0; i<hc.TotalSpcWords; i++)
                if (hc.SpcVal[i]==code)
                    break;
            if (i<hc.TotalSpcWords)
                str="&"+hc.SpcWord[i]+";";
            }

        // A character found in no table gets a numeric reference only at 256 and above; characters
        // from 128 to 255 fall through to the code below.
        if (str.Length==0)
            if (NumCode || CurChar>=256)
                str="&#"+code.ToString()+";";

        // NoCrLfOnFlush means a forced flush inside the entity adds no line end, so the entity
        // reaches the output unbroken.
        if (str.Length>0)
            {
            html.NoCrLfOnFlush=true;
            result=WriteHtmlText(html,str);
            html.NoCrLfOnFlush=false;
            return result;
            }
        }

    if (CurChar=='\t')
        {
        //Write the tab as spaces
        int spaces=tern.TerTab2Spaces(LineNo,col);
        result=true;
        // A tab becomes the number of non-breaking spaces TerTab2Spaces gives for its line and
        // column; the result is that of the last one written.
        html.NoCrLfOnFlush=true;
        for (i=0; i<spaces; i++)
            {
            if (True(e.HtsFlags & 33554432))
                result=WriteHtmlText(html,"&#160;");
            else result=WriteHtmlText(html,"&nbsp;");
            }
        html.NoCrLfOnFlush=false;
        return result;
        }

    html.CheckFlush=false;
    return PutHtmlChar(html,CurChar);
}

// Add a character to the output line
internal bool PutHtmlChar(ClsHtmlOut html,char CurChar)
{
    // Code 28 is dropped. Any other character is appended to html.text, which is flushed first
    // when the line grows too long and enlarged when it nears its capacity.
    if (CurChar==28)
        return true;

    // Outside pre and tags, a line past 100 characters is flushed after a space, or past 250 when
    // CheckFlush is set; '\\' past 290 and '&' past 280 also flush first.
    if (!html.InPreformat)
        {
        //Break the long lines
        if (!html.WritingTag && html.TextLen+1>100)
            if (html.text[html.TextLen-1]==' ' || (html.CheckFlush && html.TextLen>250))
                if (!FlushHtmlLine(html))
                    return false;
        if (CurChar=='\\' && html.TextLen+1>290 && !FlushHtmlLine(html))
            return false;
        if (CurChar=='&' && html.TextLen+1>280 && !FlushHtmlLine(html))
            return false;
        }

    // 300 characters is the hard limit. The flush then adds no CR LF, so the next part continues
    // the same output line, and the caller's NoCrLfOnFlush is put back afterwards.
    if (html.TextLen+1>300)
        {
        bool NoCrLf=html.NoCrLfOnFlush;
        html.NoCrLfOnFlush=true;
        if (!FlushHtmlLine(html))
            return false;
        html.NoCrLfOnFlush=NoCrLf;
        }

    // The array grows to TextLen+100 once fewer than 10 places are left, leaving room for the CR
    // LF that FlushHtmlLine appends.
    if (html.TextLen+10>html.MaxTextLen)
        {
        html.MaxTextLen=html.TextLen+100;
        if (html.text==null)
            html.text=new char[html.MaxTextLen+1];
        else html.text=ReAlloc(html.text,html.MaxTextLen);
        }

    html.text[html.TextLen]=CurChar;
    html.TextLen++;
    // After a character is stored, the next character starts without the long-line break that
    // CheckFlush allows.
    html.CheckFlush=false;
    return true;
}

// Write the output line to the file or the buffer
internal bool FlushHtmlLine(ClsHtmlOut html)
{
    // Moves the line in html.text to the file or the buffer, with indentation and usually a CR LF,
    // then empties it. A line written without CR LF makes the next flush skip its indentation,
    // since it continues on the same output line.
    string  indent;
    int     i;
    bool    UseIndent=!html.NoIndent;

    // An empty line writes nothing, not even a line end, so repeated flushes are harmless.
    if (html.TextLen==0)
        return true;

    html.NoIndent=false;
    // No CR LF is added for forced cuts, inside tags, or with HtsFlags2 bit 64.
    if (html.NoCrLfOnFlush || html.WritingTag || True(e.HtsFlags2 & 64))
        html.NoIndent=true;      //The next line continues this line
    else  {
        html.text[html.TextLen]='\r';
        html.TextLen++;
        html.text[html.TextLen]='\n';
        html.TextLen++;
        }

    // The indent is four spaces per IndentLevel; tables and image maps raise the level.
    indent="";
    if (UseIndent && html.IndentLevel>0)
        indent=new string(' ',html.IndentLevel*4);

    if (html.oFile!=null)
        {
        try
            {
            html.oFile.Write(indent);
            html.oFile.Write(html.text,0,html.TextLen);
            }
        catch(Exception)
            {
            // Any exception from the writer is passed to PrintError, whose result becomes the
            // return value.
            return PrintError("Write Error (FlushHtmlLine)",5);
            }
        }
    else  {
        int IndentLen=indent.Length;
        // The buffer grows by a quarter, or to the exact size needed when that is more. A buffer
        // of 100 needing 130 goes to 125 and then to 130.
        if (html.BufIndex+html.TextLen+IndentLen>html.BufLen)
            {
            html.BufLen=html.BufLen+html.BufLen/4;
            if (html.BufLen<html.BufIndex+html.TextLen+IndentLen)
                html.BufLen=html.BufIndex+html.TextLen+IndentLen;
            html.buf=ReAlloc(html.buf,html.BufLen);
            }
        for (i=0; i<IndentLen; i++,html.BufIndex++)
            html.buf[html.BufIndex]=indent[i];
        for (i=0; i<html.TextLen; i++,html.BufIndex++)
            html.buf[html.BufIndex]=html.text[i];
        }

    // The line is emptied only after the copy, so a failed file write returns before TextLen is
    // reset.
    html.TextLen=0;
    return true;
}

// Show the file open or save dialog, returns the selected filter index or 0
internal int GetFileName(bool open,ref string file,string DefExt,string filter)
{
    // Shows an open or save dialog and returns the 1-based filter index chosen, or 0 when the
    // dialog was not confirmed; the chosen name is passed back through file.
    int     FilterIndex=0;
    MSG     msg;
    int     len=filter.Length;

    // A trailing '|' is removed, so the filter string ends with a description and pattern pair.
    if (len>0 && filter[len-1]=='|')
        filter=filter.Substring(0,len-1);

    if (open)
        {
        OpenFileDialog dlg=new OpenFileDialog();
        dlg.DefaultExt=DefExt;
        dlg.FileName=file;
        dlg.Filter=filter;
        // The first filter is selected whenever a filter is given.
        dlg.FilterIndex=filter.Length>0?1:0;
        dlg.RestoreDirectory=true;
        dlg.ShowHelp=true;
        if (dlg.ShowDialog()==DialogResult.OK)
            {
            file=dlg.FileName;
            FilterIndex=dlg.FilterIndex;
            }
        }
    else  {
        SaveFileDialog dlg=new SaveFileDialog();
        dlg.DefaultExt=DefExt;
        dlg.FileName=file;
        dlg.Filter=filter;
        dlg.FilterIndex=filter.Length>0?1:0;
        dlg.RestoreDirectory=true;
        dlg.ShowHelp=true;
        if (dlg.ShowDialog()==DialogResult.OK)
            {
            file=dlg.FileName;
            FilterIndex=dlg.FilterIndex;
            }
        }

    // Focus goes back to the editor, and pending mouse messages for it (message range 512 to 522)
    // are removed, so a click in the dialog does not reach the editor.
    tern.Focus();

    //Discard the pending mouse messages
    if (tern.UseWindow)
        while (PeekMessage(out msg,tern.Handle,512,522,3))
            {
            }

    return FilterIndex;
}

// Check if the line is a bulleted line with a hanging indent
internal bool LineIsBullet(int line)
{
    // True only for an existing line whose paragraph has the bullet flag (8) and a negative
    // first-line indent.
    StrTerField fld;

    // Negative lines and lines past the end give false without reading the line.
    if (line<0)
        return false;

    tern.GetTerFields(out fld);
    if (line>=fld.TotalLines)
        return false;

    return tern.GetTerFieldsAlt(out fld,line) && True(fld.ParaFlags & 8) && fld.ParaFirstIndent<0;
}
}
}
