/*
 * Forwards a set of internal calls for editing, frames, initialization, HTML input, output,
 * scripting and general helpers to the objects named edit, init, inp, misc, outp and scr. Each
 * method passes its arguments straight through and returns the callee's result unchanged. Nothing
 * here reads or keeps state of its own, so call order and side effects depend entirely on the
 * targets. A caller holding a CFct can reach all of these operations through one object.
 */
namespace CalvoTia.HT
{
    /// <summary>
    /// Because the class adds no fields, everything a CFct knows comes from what the hc base builds
    /// from the Htn passed to the constructor.
    /// </summary>
    public class CFct: hc
    {
        /// <summary>
        /// The constructor is internal, so only code in the same assembly can create a CFct. Its
        /// Htn goes to the base constructor without checks, so a null Htn is handled however hc
        /// handles it.
        /// </summary>
        internal CFct(Htn Htn): base(Htn) { }
        internal bool ParaSpaceEnabled(int ParaAuxId) => edit.ParaSpaceEnabled(ParaAuxId);
        internal bool CanInsertField(bool msg) => edit.CanInsertField(msg);
        internal bool SetPictFileName(int pict, string BasePictFile) => edit.SetPictFileName(pict, BasePictFile);
        internal bool SendFormData(int frm) => edit.SendFormData(frm);
        internal bool GetNewListName(int counter, out string name) => edit.GetNewListName(counter, out name);
        /// <summary>
        /// Every ref argument is passed as the same variable, so any changes the callee makes to
        /// indents, spacing, shading or ParaFlags reach the caller directly.
        /// </summary>
        internal bool SetRuleParam(int width, int thickness, int align, ref int LeftIndent, ref int RightIndent, ref int FirstIndent, ref int SpaceBefore, ref int SpaceAfter, ref int SpaceBetween, ref int shading, ref int ParaFlags) => edit.SetRuleParam(width, thickness, align, ref LeftIndent, ref RightIndent, ref FirstIndent, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref shading, ref ParaFlags);
        internal bool GetParaRange(int LineNo, out int FirstLine, out int LastLine) => edit.GetParaRange(LineNo, out FirstLine, out LastLine);
        /// <summary>
        /// Unlike the neighbouring SetFrameParent and DestroyFrameWindows, which go to init, this
        /// lookup goes to misc.
        /// </summary>
        internal Htn LocateFrameWin(Htn htn, hc.ClsFrame FrameSet, string target) => misc.LocateFrameWin(htn, FrameSet, target);
        /// <summary>
        /// This one-argument overload goes to init, while the two-argument SetFrameParent further
        /// down goes to misc. The argument count picks the target, so adding an argument changes
        /// the behaviour.
        /// </summary>
        internal bool SetFrameParent(Htn ParentHtn) => init.SetFrameParent(ParentHtn);
        internal bool DestroyFrameWindows(hc.ClsFrame FrameSet) => init.DestroyFrameWindows(FrameSet);
        internal bool ResetForms() => init.ResetForms();
        internal bool TernClosing() => init.TernClosing();
        /// <summary>
        /// HtsInit takes the union of the parameters of HtsInitialize and HtsInitialize2. Each of
        /// the three forwards separately, and this wrapper does not itself call the other two.
        /// </summary>
        internal bool HtsInit(bool standalone, string ScriptWinPath, string ScriptParentWinPath, string ScriptClassSuffix, int ScriptObj) => init.HtsInit(standalone, ScriptWinPath, ScriptParentWinPath, ScriptClassSuffix, ScriptObj);
        internal bool HtsInitialize(bool standalone) => init.HtsInitialize(standalone);
        internal bool HtsInitialize2(string ScriptWinPath, string ScriptParentWinPath, string ScriptClassSuffix, int ScriptObj) => init.HtsInitialize2(ScriptWinPath, ScriptParentWinPath, ScriptClassSuffix, ScriptObj);
        internal bool ImportHtmlField(hc.ClsHtmlGroup group, bool InHtmlRead, bool repaint) => inp.ImportHtmlField(group, InHtmlRead, repaint);
        internal bool ExpandFields() => inp.ExpandFields();
        internal int InsertHtmlPict(string pFile, int align) => inp.InsertHtmlPict(pFile, align);
        internal bool ExpandForms() => inp.ExpandForms();
        internal bool ResizeFrames(hc.ClsFrame FrameSet) => inp.ResizeFrames(FrameSet);
        internal bool CalcFrameSizes(hc.ClsFrame FrameSet) => inp.CalcFrameSizes(FrameSet);
        internal bool ExtractHtmlAttrib(string args, string locate, out string OutText) => inp.ExtractHtmlAttrib(args, locate, out OutText);
        internal int strcmpi(string str1, string str2) => misc.strcmpi(str1, str2);
        internal bool CallDialogBox(System.Windows.Forms.Form dlg) => misc.CallDialogBox(dlg);
        internal int PointSizeToSize(int PointSize, int font) => misc.PointSizeToSize(PointSize, font);
        internal bool SetFrameTop(Htn e, Htn TopHtn) => misc.SetFrameTop(e, TopHtn);
        /// <summary>
        /// This is the overload that goes to misc, with an explicit first Htn. Do not merge it with
        /// the init overload above.
        /// </summary>
        internal bool SetFrameParent(Htn e, Htn PrntHtn) => misc.SetFrameParent(e, PrntHtn);
        internal int GetFileLength(string FlName) => misc.GetFileLength(FlName);
        internal int SizeToPointSize(int size, int PointSize, int font) => misc.SizeToPointSize(size, PointSize, font);
        internal double ToDouble(System.Windows.Forms.TextBox item, bool DoCmToInches) => misc.ToDouble(item, DoCmToInches);
        internal double ToDouble(string txt, out bool error) => misc.ToDouble(txt, out error);
        internal double ToDouble(string txt) => misc.ToDouble(txt);
        internal int ToInt(System.Windows.Forms.TextBox item) => misc.ToInt(item);
        internal int ToInt(string txt) => misc.ToInt(txt);
        internal int ToInt(string txt, out bool error) => misc.ToInt(txt, out error);
        internal bool MakeHttpPath(string FileBase, string file, out string path) => misc.MakeHttpPath(FileBase, file, out path);
        internal bool SplitPath(string path, out string pDir, out string pFile) => misc.SplitPath(path, out pDir, out pFile);
        internal bool IsSameFile(string path1, string path2) => misc.IsSameFile(path1, path2);
        /// <summary>
        /// str is passed by ref, so the translated text replaces the caller's string in place. The
        /// bool returned is misc's result.
        /// </summary>
        internal bool XlateCrLf(ref string str, bool CrLfToN) => misc.XlateCrLf(ref str, CrLfToN);
        internal bool XlateHexChars(ref string str) => misc.XlateHexChars(ref str);
        internal int HexStrToDec(string str, int len) => misc.HexStrToDec(str, len);
        internal bool ResetOneTag(int tag) => misc.ResetOneTag(tag);
        internal bool ResetTags() => misc.ResetTags();
        internal int SaveTag(int type, int id, string data1) => misc.SaveTag(type, id, data1);
        /// <summary>
        /// GetParaFlag and SetParaFlag take a bit offset and count. SetParaFlag returns the updated
        /// flag word, so the caller must store that return value for the change to take effect.
        /// </summary>
        internal int GetParaFlag(int flag, int BitOffset, int BitCount) => misc.GetParaFlag(flag, BitOffset, BitCount);
        internal int SetParaFlag(int flag, int BitOffset, int BitCount, int value) => misc.SetParaFlag(flag, BitOffset, BitCount, value);
        /// <summary>
        /// These four setters write into the caller's flag through ref. The matching getters below
        /// take the flag by value and return the extracted field.
        /// </summary>
        internal bool SetFlagMisc(ref int flag, int value) => misc.SetFlagMisc(ref flag, value);
        internal bool SetFlagHdr(ref int flag, int value) => misc.SetFlagHdr(ref flag, value);
        internal bool SetFlagListType(ref int flag, int value) => misc.SetFlagListType(ref flag, value);
        internal bool SetFlagListLevel(ref int flag, int value) => misc.SetFlagListLevel(ref flag, value);
        internal int GetFlagMisc(int flag) => misc.GetFlagMisc(flag);
        internal int GetFlagHdr(int flag) => misc.GetFlagHdr(flag);
        internal int GetFlagListType(int flag) => misc.GetFlagListType(flag);
        internal int GetFlagListLevel(int flag) => misc.GetFlagListLevel(flag);
        internal bool PrintError(string desc, int code) => misc.PrintError(desc, code);
        /// <summary>
        /// GetFramePtr starts from an Htn alone, while GetFramePtrII also takes the FrameSet to
        /// look in.
        /// </summary>
        internal hc.ClsFrame GetFramePtr(Htn htn) => misc.GetFramePtr(htn);
        internal hc.ClsFrame GetFramePtrII(hc.ClsFrame FrameSet, Htn htn) => misc.GetFramePtrII(FrameSet, htn);
        internal bool FrameModified(hc.ClsFrame FrameSet) => misc.FrameModified(FrameSet);
        internal bool IsFrameTop(Htn htn) => misc.IsFrameTop(htn);
        internal bool SetTopHtn(Htn e, Htn TopPtr) => misc.SetTopHtn(e, TopPtr);
        internal Htn GetWindowPointer(bool CheckTarget) => misc.GetWindowPointer(CheckTarget);
        internal System.Windows.Forms.DialogResult ShowMessage(string msg1, string msg2, System.Windows.Forms.MessageBoxButtons buttons) => misc.ShowMessage(msg1, msg2, buttons);
        internal int RetrieveFont(int font, int style, System.Drawing.Color TextColor, System.Drawing.Color TextBkColor, bool InAnchor, int FontSize, int PointSize, string FontFace, int CurCharSet, int expand) => misc.RetrieveFont(font, style, TextColor, TextBkColor, InAnchor, FontSize, PointSize, FontFace, CurCharSet, expand);
        /// <summary>
        /// OurPrintf and LogPrintf take a variable argument list and hand the msg array to misc.
        /// </summary>
        internal bool OurPrintf(params object[] msg) => misc.OurPrintf(msg);
        internal bool LogPrintf(params object[] msg) => misc.LogPrintf(msg);
        internal bool DrawEval() => misc.DrawEval();
        internal int FindFirstFormField(int BeginLine) => outp.FindFirstFormField(BeginLine);
        internal bool LineIsBullet(int line) => outp.LineIsBullet(line);
        /// <summary>
        /// file is ref, so the name the callee settles on replaces the caller's value. The int
        /// result is whatever outp returns.
        /// </summary>
        internal int GetFileName(bool open, ref string file, string DefExt, string filter) => outp.GetFileName(open, ref file, DefExt, filter);
        /// <summary>
        /// The script calls run from here to the end of the class, all forwarding to scr with no
        /// ordering enforced by this wrapper.
        /// </summary>
        internal bool BuildScript(string ScriptLine, bool load) => scr.BuildScript(ScriptLine, load);
        internal bool LoadScript() => scr.LoadScript();
        internal bool AddFormToScript(int CurForm) => scr.AddFormToScript(CurForm);
        internal bool BuildWinObject() => scr.BuildWinObject();
        internal bool LoadScriptEngine() => scr.LoadScriptEngine();
        internal bool InitScript() => scr.InitScript();
    }
}
