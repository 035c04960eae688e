/*
 * Tests the HTML add-on's settings calls on an editor: element fonts, link style, page colour,
 * menu enabling and commands, user tags, unsupported-feature flags, and internet fetches with a
 * cache. Each test runs its body through Ui.Run on the shared Windows Forms thread, makes a window
 * with Ui.NewHtn and loads HTML with HtsRead. Results are read back either from the editor's
 * per-character formatting through FontAt or from the HTML that Ui.Save produces. Dialogs opened
 * by a command are answered by the lambdas passed after the body, and each lambda is used up by
 * the first form it accepts.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

public class SettingsTests
{
	/// <summary>
	/// Three separate runs, Title in an h1, Hello in plain text and link in an anchor, let a change
	/// to one element be checked against the others.
	/// </summary>
	const string Page = "<h1>Title</h1><p>Hello <a href=\"x.htm\">link</a></p>";

	// Typeface, point size, style and colour of the first character of the line holding text.
	static (string face, int size, int style, Color color) FontAt(Htn htn, string text)
	{
		// The loop stops when TerGetLine returns a negative value or a null string. f holds one
		// font index per character, so f[i] is the formatting of the first matched character, and
		// only the first matching line is used.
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
			// Hello is captured before anything changes, so later asserts can show that the H1 and
			// link settings leave plain text alone.
			var hello = FontAt(htn, "Hello");
			Assert.True(htn.HtsSetFont(hc.FONT_H1, "Arial", 28, 2, Color.Red, Color.White, true));
			// Colours are compared by ToArgb because Color equality also compares whether a colour
			// is named, so a colour read back from ARGB would not equal Color.Red.
			Assert.Equal(("Arial", 28, 2, Color.Red.ToArgb()), (FontAt(htn, "Title").face, FontAt(htn, "Title").size, FontAt(htn, "Title").style, FontAt(htn, "Title").color.ToArgb()));
			Assert.Equal(hello, FontAt(htn, "Hello"));
			Assert.True(htn.HtsSetLinkInfo(4, Color.Green));
			Assert.Equal((0x4000 | 4, Color.Green.ToArgb()), (FontAt(htn, "link").style, FontAt(htn, "link").color.ToArgb()));
			Assert.Equal(hello, FontAt(htn, "Hello"));
			Assert.True(htn.HtsSetNewBkColor(Color.LightYellow, true));
			string html = Ui.Save(htn);
			Assert.Contains("<body bgcolor=\"#ffffe0\">", html);
			Assert.Contains("<font face=\"Arial\"><span style=\"font-size:28pt\"><b>Title", html);
			Assert.True(htn.HtsSetNewBkColor(Color.LightYellow, false));
			Assert.Contains("<body>", Ui.Save(htn));
			// Slot 20 makes HtsSetFont return false and opens nothing, unlike HtsSetFontDlg(25)
			// further down, which opens the element list.
			Assert.False(htn.HtsSetFont(20, "Arial", 28, 2, Color.Red, Color.White, true));

			try {
				// The static setting outlives this test, so the finally block puts it back to
				// CLR_AUTO before the next test creates windows.
				Assert.True(Htn.HtsSetBkColor(Color.Azure));               // new windows take it
				Htn other = Ui.NewHtn();
				Assert.True(other.HtsRead(1, null, "<p>x</p>", null));
				Assert.Contains("<body bgcolor=\"#f0ffff\">", Ui.Save(other));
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
			// Two dialogs open in turn. The first answer picks the H1 slot and presses OK, and the
			// second sets 28, Italic, Underlined and Red in the Font dialog, which come back as
			// size 28 and style 4 | 1.
			Assert.True(htn.HtsCommand(hc.HTM_FONT_COLOR));
			var title = FontAt(htn, "Title");
			Assert.Equal((28, 4 | 1, Color.Red.ToArgb()), (title.size, title.style, title.color.ToArgb()));
			Assert.Equal(hello, FontAt(htn, "Hello"));
		}, Ui.Dialog<htsdlg_select_font_ele>(d => Ui.Find<ListBox>(d, "font").SelectedIndex = hc.FONT_H1),
		f => {
			// Returning false leaves this answer in the queue for a later form, and the Font
			// dialog is recognised only by its caption.
			if (f.Text != "Font") return false;
			var lists = Ui.All(f).OfType<ListBox>().ToList();
			// The lists are told apart by their items: the one holding "28" is taken as the size
			// list, and the one holding "Italic" as the style list.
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

	// What the editor stand-in was asked to do that is its own work (print, set-up, preview, fonts).
	static System.Collections.Generic.List<int> Requests(Htn htn)
	{
		// GetField returns null if the non-public requests field is absent, and GetValue then
		// throws, which fails the test.
		return (System.Collections.Generic.List<int>)typeof(Tern).GetField("requests", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(htn.tern);
	}

	[Fact]
	public void LinkMenuDialogAndViewMenus()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(1, null, Page, null));
			// Both items are disabled while the document is editable, and HTM_LINK becomes enabled
			// once the window is read-only.
			Assert.False(htn.HtsMenuEnable(hc.HTM_LINK));
			Assert.False(htn.HtsMenuEnable(hc.HTM_FONTS));
			htn.HtsSetReadOnly(true);
			Assert.True(htn.HtsMenuEnable(hc.HTM_LINK));
			Assert.True(htn.HtsCommand(hc.HTM_LINK));                 // bold, not underlined
			Assert.Equal(0x4000 | 2, FontAt(htn, "link").style);
			// The second answer presses Cancel. The call still returns true, but the link style
			// stays 0x4000 | 2.
			Assert.True(htn.HtsSetLinkInfoDlg());                     // cancelled: no change
			Assert.Equal(0x4000 | 2, FontAt(htn, "link").style);
			Assert.True(htn.HtsCommand(hc.HTM_FONTS));
			Assert.Equal(654, Requests(htn).Last());
		}, Ui.Dialog<htsdlg_select_link_attrib>(d => { Ui.Find<CheckBox>(d, "bold").Checked = true; Ui.Find<CheckBox>(d, "underline").Checked = false; }),
		f => { if (!(f is htsdlg_select_link_attrib)) return false; Ui.Click(f, "Cancel"); return true; });
	}

	[Fact]
	public void PrintRequestsReachTheEditor()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsCommand(hc.HTM_PRINT));
			Assert.True(htn.HtsCommand(hc.HTM_PRINT_OPTIONS));
			// Preview reads false before the command and true after it. The list holds exactly
			// three entries from the three commands, in call order, so the menu queries add none.
			Assert.False(htn.HtsMenuSelect(hc.HTM_PRINT_PREVIEW));
			Assert.True(htn.HtsCommand(hc.HTM_PRINT_PREVIEW));
			Assert.True(htn.HtsMenuSelect(hc.HTM_PRINT_PREVIEW));
			Assert.Equal(new[] { -1, 645, 717 }, Requests(htn));
		});
	}

	[Fact]
	public void FontSlotOutOfRangeOpensTheElementList()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(1, null, Page, null));
			var title = FontAt(htn, "Title");
			// Slot 25 falls outside the font slots, so the element list opens instead and its
			// cancel still gives true. A cancel in the Font dialog opened for H1 gives false.
			Assert.True(htn.HtsSetFontDlg(25));                       // element list cancelled
			Assert.False(htn.HtsSetFontDlg(hc.FONT_H1));              // font dialog cancelled
			Assert.Equal(title, FontAt(htn, "Title"));
		}, f => { if (!(f is htsdlg_select_font_ele)) return false; Ui.Click(f, "Cancel"); return true; },
		f => { if (f.Text != "Font") return false; Ui.Click(f, "Cancel"); return true; });
	}

	[Fact]
	public void UserTagsThroughSaveAndRead()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(1, null, "<head><meta name=\"author\" content=\"me\"></head><p>x</p>", null));
			Assert.True(htn.HtsSetUserTag(7, "hello"));
			Assert.True(htn.HtsSetUserTag(8, "other"));
			string html = Ui.Save(htn);
			Assert.Contains("UserTagId=\"7\" UserTagData=\"hello\"", html);
			Assert.Contains("<meta name=\"author\" content=\"me\"", html);
			Assert.True(htn.HtsClearWindow());
			// Clearing the window drops the user tags, and reading the saved HTML back restores
			// both tags from their attributes.
			Assert.False(htn.HtsGetUserTag(7, out string s));
			Assert.True(htn.HtsRead(1, null, html, null));
			Assert.True(htn.HtsGetUserTag(7, out s) && s == "hello");
			Assert.True(htn.HtsGetUserTag(8, out s) && s == "other");
			// With kind 3 the meta tag is found from index 0. Asking from the next index gives -1,
			// and every out value is reset to zero or empty.
			int i = htn.HtsGetTagData(3, 2, 0, out int a, out int b, out string name, out string content);
			Assert.True(i >= 0 && name == "author" && content == "me");
			Assert.Equal(-1, htn.HtsGetTagData(3, 2, i + 1, out a, out b, out name, out content));
			Assert.Equal((0, 0, "", ""), (a, b, name, content));

			Assert.True(htn.HtsSetUserTag(7, "bye"));                 // replaced
			// With kind 5 the tag's data comes back in the third out parameter, so here s receives
			// it and the name variable is only a placeholder.
			i = htn.HtsGetTagData(5, 7, 0, out a, out b, out s, out name);
			Assert.Equal("bye", s);
			Assert.Equal(-1, htn.HtsGetTagData(5, 7, i + 1, out a, out b, out s, out name));
			Assert.Equal(-1, htn.HtsGetTagData(5, 8, 99, out a, out b, out s, out name));   // past the tags in use
			// An empty text deletes the tag, and HtsGetUserTag then reports false with s set to
			// "".
			Assert.True(htn.HtsSetUserTag(7, ""));                    // deleted
			Assert.False(htn.HtsGetUserTag(7, out s));
			Assert.Equal("", s);
			Assert.False(htn.HtsGetUserTag(99, out s));
			html = Ui.Save(htn);
			Assert.DoesNotContain("UserTagId=\"7\"", html);
			Assert.Contains("UserTagId=\"8\"", html);
		});
	}

	[Fact]
	public void UnsupportedFeaturesAreListed()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			// The table is nested 21 levels deep, and Equal shows that USF_TABLE_LEVEL_N is the
			// only flag raised.
			string deep = string.Concat(Enumerable.Repeat("<table><tr><td>", 21)) + "x" + string.Concat(Enumerable.Repeat("</td></tr></table>", 21));
			Assert.True(htn.HtsRead(1, null, "<p>a</p>" + deep, null));
			Assert.Equal(hc.USF_TABLE_LEVEL_N, htn.HtsGetUsfList());
			Htn other = Ui.NewHtn();
			Assert.True(other.HtsRead(1, null, "<script language=\"vbscript\">x = 1</script><p>a</p>", null));
			Assert.Equal(hc.USF_SCRIPT, other.HtsGetUsfList());
		});
	}

	[Fact]
	public void InternetGetWithCache()
	{
		// The server runs on its own thread, so it is started before Ui.Run. Ui.Served counts
		// every request it answers.
		string url = Ui.Serve("<p>Served page</p>") + "page.htm";
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			string d = Ui.Dir();
			htn.ProjectFolder = d + "/";                              // downloads go here
			Assert.True(htn.HtsInternetGet(url, Path.Combine(d, "a.htm"), true));
			Assert.Equal("<p>Served page</p>", File.ReadAllText(Path.Combine(d, "a.htm")));
			// The first cached fetch leaves exactly one HTS_*.tmp file in the project folder.
			Assert.Single(Directory.GetFiles(d, "HTS_*.tmp"));
			int served = Ui.Served;
			// The path and host are upper-cased and the scheme is lower-cased again, yet the
			// request count stays the same, so this lookup still finds the cached copy.
			Assert.True(htn.HtsInternetGet(url.ToUpper().Replace("HTTP:", "http:"), Path.Combine(d, "b.htm"), true));
			Assert.Equal(served, Ui.Served);                          // from the cache
			// With false as the third argument the server is asked again even though a cached copy
			// exists.
			Assert.True(htn.HtsInternetGet(url, Path.Combine(d, "c.htm"), false));
			Assert.Equal(served + 1, Ui.Served);
			File.Delete(Directory.GetFiles(d, "HTS_*.tmp")[0]);       // a cache file gone is fetched again
			Assert.True(htn.HtsInternetGet(url, Path.Combine(d, "d.htm"), true));
			Assert.Equal(served + 2, Ui.Served);
			// A 404 reply makes the fetch fail. With HFLAG_NO_INTERNET set, fetching and reading a
			// URL both fail, and no target file is written.
			Assert.False(htn.HtsInternetGet(url.Replace("page.htm", "missing"), Path.Combine(d, "e.htm"), true));
			htn.HtsSetFlags(true, hc.HFLAG_NO_INTERNET);
			Assert.False(htn.HtsInternetGet(url, Path.Combine(d, "f.htm"), true));
			Assert.False(File.Exists(Path.Combine(d, "f.htm")));
			Assert.False(htn.HtsRead(0, url, null, null));

			// The http check is case-sensitive. A path counts as local only with a drive prefix or
			// a directory separator.
			Assert.True(htn.HtsIsHttpFile("http://a/b") && htn.HtsIsHttpFile("https://a/b"));
			Assert.False(htn.HtsIsHttpFile("HTTP://a"));
			Assert.True(htn.HtsIsLocalFile("c:x.htm") && htn.HtsIsLocalFile("dir\\x.htm"));
			Assert.False(htn.HtsIsLocalFile("a.htm"));
		});
	}
}
