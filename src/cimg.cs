/*
 * An empty COp subclass whose constructor only forwards Htn to the base.
 */
using System.Windows.Forms;
using CalvoTia.TE;

namespace CalvoTia.HT
{
    class CImg : COp
    {
        internal CImg  (Htn Htn) : base (Htn)
        {
        }
    }
}
