using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

public class SettingsTests
{
	const string Page = "<h1>Title</h1><p>Hello <a href=\"x.htm\">link</a></p>";

	// Typeface, point size, style and colour of the first character of the line holding text.
	static (string face, int size, int style, Color color) FontAt(Htn htn, string text)
	{
		for (int l = 0; htn.tern.TerGetLine(l, out string s, out int[] f) >= 0 && s != null; l++) {
			int i = s.IndexOf(text);
			if (i < 0) continue;
			htn.tern.GetFontInfo(f[i], out string face, out int size, out int style);
			htn.tern.TerGetTextColor(f[i], out Color c, out Color bk);
			return (face, size, style, c);
		}
		throw new Exception("no line with " + text);
	}

	[Fact]
	public void ElementFontLinkStyleAndPageColour()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(1, null, Page, null));
			var hello = FontAt(htn, "Hello");
			Assert.True(htn.HtsSetFont(hc.FONT_H1, "Arial", 28, 2, Color.Red, Color.White, true));
			Assert.Equal(("Arial", 28, 2, Color.Red.ToArgb()), (FontAt(htn, "Title").face, FontAt(htn, "Title").size, FontAt(htn, "Title").style, FontAt(htn, "Title").color.ToArgb()));
			Assert.Equal(hello, FontAt(htn, "Hello"));
			Assert.True(htn.HtsSetLinkInfo(4, Color.Green));
			Assert.Equal((0x4000 | 4, Color.Green.ToArgb()), (FontAt(htn, "link").style, FontAt(htn, "link").color.ToArgb()));
			Assert.Equal(hello, FontAt(htn, "Hello"));
			Assert.True(htn.HtsSetNewBkColor(Color.LightYellow, true));
			string html = TableFrameTests.Save(htn);
			Assert.Contains("<body bgcolor=\"#ffffe0\">", html);
			Assert.Contains("<font face=\"Arial\"><span style=\"font-size:28pt\"><b>Title", html);
			Assert.True(htn.HtsSetNewBkColor(Color.LightYellow, false));
			Assert.Contains("<body>", TableFrameTests.Save(htn));
			Assert.False(htn.HtsSetFont(20, "Arial", 28, 2, Color.Red, Color.White, true));

			try {
				Assert.True(Htn.HtsSetBkColor(Color.Azure));               // new windows take it
				Htn other = Ui.NewHtn();
				Assert.True(other.HtsRead(1, null, "<p>x</p>", null));
				Assert.Contains("<body bgcolor=\"#f0ffff\">", TableFrameTests.Save(other));
			}
			finally { Htn.HtsSetBkColor(hc.CLR_AUTO); }
		});
	}

	[Fact]
	public void FontColorMenuOpensElementListThenFontDialog()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(1, null, Page, null));
			var hello = FontAt(htn, "Hello");
			Assert.True(htn.HtsCommand(hc.HTM_FONT_COLOR));
			var title = FontAt(htn, "Title");
			Assert.Equal((28, 4 | 1, Color.Red.ToArgb()), (title.size, title.style, title.color.ToArgb()));
			Assert.Equal(hello, FontAt(htn, "Hello"));
		}, Ui.Dialog<htsdlg_select_font_ele>(d => Ui.Find<ListBox>(d, "font").SelectedIndex = hc.FONT_H1),
		f => {
			if (f.Text != "Font") return false;
			var lists = Ui.All(f).OfType<ListBox>().ToList();
			ListBox size = lists.First(l => l.Items.Cast<object>().Any(x => x.ToString() == "28"));
			size.SelectedIndex = size.Items.Cast<object>().ToList().FindIndex(x => x.ToString() == "28");
			ListBox style = lists.First(l => l.Items.Cast<object>().Any(x => x.ToString() == "Italic"));
			style.SelectedIndex = style.Items.Cast<object>().ToList().FindIndex(x => x.ToString() == "Italic");
			Ui.All(f).OfType<CheckBox>().First(c => c.Text == "Underlined").Checked = true;
			ComboBox color = Ui.All(f).OfType<ComboBox>().First(c => c.Items.Count == 16);
			color.SelectedIndex = color.Items.Cast<object>().ToList().FindIndex(x => x.ToString().Contains("Red"));
			Ui.Click(f, "OK");
			return true;
		});
	}
}
