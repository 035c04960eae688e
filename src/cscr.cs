/*
 * Each method here returns true at once without reading its arguments or changing any state, so a
 * caller testing the result sees success. The constructor only forwards Htn to the COp base.
 */
using System;
using CalvoTia.TE;
namespace CalvoTia.HT
{
    class CScr : COp
    {
        internal CScr (Htn Htn) : base (Htn)
        {
        }

        internal bool AddFormToScript (int CurForm)
        {
            return true;
        }
        internal bool LoadScriptEngine ()
        {
            return true;
        }

        internal bool InitScript ()
        {
            return true;
        }

        internal bool BuildWinObject ()
        {
            return true;
        }
        internal bool LoadScript ()
        {
            return true;
        }

        internal bool BuildScript (String ScriptLine, bool load)
        {
            return true;
        }
    }
}
