using System;
using System.IO;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;

// The host's part: a window filled by the editor control, the add-on on it, its menu, and the
// HTML file named on the command line read in once the window shows.
static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		Form form = new Form { Width = 900, Height = 700, Text = "CalvoTia.HT example" };
		Tern tern = Htn.HtnTern();
		tern.Dock = DockStyle.Fill;
		form.Controls.Add(tern);
		Htn htn = new Htn(tern);
		form.Menu = htn.BuildMenu();
		htn.Link += (s, url) => {
			if (!htn.HtsIsHttpFile(url) && !htn.HtsIsLocalFile(url) && !htn.HtsIsHttpFile(htn.HtsGetFileName()) && htn.HtsGetCurPath(out string dir) && dir != "") url = Path.Combine(dir, url);
			if (htn.HtsGetTarget(out string target) && target == "") htn.HtsClearWindow(); htn.HtsRead(0, url, null, null);
		};
		htn.Form += (s, f) => { htn.HtsGetFieldData(f, 0, out string name, out int i, out string text); form.Text = name + "=" + text; };
		htn.Close += (s, fn) => form.Close();
		form.Shown += (s, ev) => { if (args.Length > 0) htn.HtsRead(0, args[0], null, null); };
		Application.Run(form);
	}
}
