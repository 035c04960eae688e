// Stand-in for the debug-output viewer (window class "DBWin"), an outside program that is not here.
// A form named DBWin holding one multiline text box, to which the add-on's OurPrintf and StcPrintf
// add their lines. The tests project compiles this file.
using System.Windows.Forms;

class DBWin : Form
{
    internal TextBox Box = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };

    internal DBWin()
    {
        Name = Text = "DBWin";
        Controls.Add(Box);
    }
}
