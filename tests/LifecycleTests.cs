/*
 * Covers the file lifecycle and view mode of Htn: reading a page file, change tracking, the save
 * prompt on New and Close, the menu New and Exit items, link events in edit and viewer mode, and
 * debug output. UserTern feeds keys and mouse clicks into the Tern's protected handlers as user
 * input would. Ed holds helpers that the other test classes also use to place the caret, select
 * text, read line text and open menus. Answers to prompts are given as Ui.Box arguments after each
 * test body.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

// A Tern that a test types into and clicks as a user does.
class UserTern : Tern
{
	/// <summary>
	/// Sends each character through OnKeyPress, so the text goes through the editor's own key
	/// handling and sets the modified state.
	/// </summary>
	internal void Type(string text)
	{
		foreach (char c in text) OnKeyPress(new KeyPressEventArgs(c));
	}

	// A click on the first character of a line shown in the window.
	internal void ClickLine(int line)
	{
		Refresh();
		int y;
		using (var g = CreateGraphics()) y = 2 + (int)((line + 0.5) * Font.GetHeight(g));
		var a = new MouseEventArgs(MouseButtons.Left, 1, 6, y, 0);
		// Raises down, up and click, as one press of the left button at x 6, near the left edge.
		OnMouseDown(a);
		OnMouseUp(a);
		OnMouseClick(a);
	}
}

static class Ed
{
	/// <summary>
	/// Sets a character selection (HilightType 2) from (l1, c1) to (l2, c2) through the field
	/// snapshot, with the caret at the end.
	/// </summary>
	internal static void Select(Htn h, int l1, int c1, int l2, int c2)
	{
		h.tern.GetTerFields(out tc.StrTerField f);
		f.HilightType = 2;
		f.HilightBegRow = l1; f.HilightBegCol = c1;
		f.HilightEndRow = f.CurLine = l2; f.HilightEndCol = f.CurCol = c2;
		h.tern.SetTerFields(f);
	}

	internal static void Caret(Htn h, int line, int col)
	{
		// Clears any earlier selection so that it does not stay active around the new caret.
		h.tern.DeselectTerText(false);
		h.tern.SetTerCursorPos(line, col, true);
	}

	internal static int Line(Htn h)
	{
		h.tern.GetTerFields(out tc.StrTerField f);
		return f.CurLine;
	}

	internal static string Text(Htn h)
	{
		h.tern.GetTerFields(out tc.StrTerField f);
		string s = "";
		// Joins the text of every line with nothing added between them; paragraph ends show only
		// as the marks carried in the line text.
		for (int i = 0; i < f.TotalLines; i++) { h.tern.TerGetLine(i, out string t, out int[] ft); s += t; }
		return s;
	}

	internal static string Read(string file)
	{
		// Strips line endings so that assertions can match markup the writer splits across lines.
		return File.ReadAllText(file).Replace("\r", "").Replace("\n", "");
	}


	internal static string Page(string text)
	{
		string file = Path.Combine(Ui.Dir(), "page.htm");
		// Each call overwrites page.htm in the Ui.Dir folder.
		File.WriteAllText(file, "<html><body><p>" + text + "</p></body></html>");
		return file;
	}

	// The menu item with this caption, after its top menu's popup has run as WinForms runs it.
	internal static MenuItem Item(Htn h, Menu menu, string top, params string[] path)
	{
		MenuItem m = menu.MenuItems.Cast<MenuItem>().First(x => x.Text == top);
		// Runs the top item's popup handler as WinForms does, so Enabled and Checked are current.
		// First throws when a caption is not found.
		h.mnu.MenuPopup(m, EventArgs.Empty);
		foreach (string p in path) m = m.MenuItems.Cast<MenuItem>().First(x => x.Text == p);
		return m;
	}
}

public class LifecycleTests
{
	[Fact]
	public void NewFileAndTitle()
	{
		string file = Ed.Page("Hello");
		Ui.Run(() => {
			var t = new UserTern();
			Htn htn = Ui.NewHtn(null, t);
			// Mode 0 reads the file named by the second argument.
			Assert.True(htn.HtsRead(0, file, null, null));
			Assert.Equal(file, htn.HtsGetFileName());
			Assert.False(htn.HtsModified());
			Ed.Caret(htn, 0, 5);
			t.Type(" world");
			Assert.True(htn.HtsModified());
			// The title holds characters that must be escaped; the saved file is checked for the
			// entities.
			htn.HtsSetDocTitle("Caf\u00e9 & <b>");
			Assert.True(htn.HtsNewFile());                       // Yes: saved, then cleared
			Assert.Contains("Hello world", Ed.Read(file));
			Assert.Contains("<title>Caf&eacute; &amp; &lt;b&gt;</title>", Ed.Read(file));
			Assert.Equal("", htn.HtsGetFileName());
			Assert.Equal("\u0015", Ed.Text(htn));
			Assert.False(htn.HtsModified());
			Assert.Contains("<title></title>", Ui.Save(htn));
			string title = null;
			htn.FileTitle += (s, n) => title = n;
			// Reading the file back decodes the entities, and the FileTitle event reports the
			// original title.
			Assert.True(htn.HtsRead(0, file, null, null));
			Assert.Equal("Caf\u00e9 & <b>", title);
		}, Ui.Box("Save the Modifications", "Yes"));
	}

	[Fact]
	public void SavePromptBranches()
	{
		string file = Ed.Page("Old");
		// The answers after the body match the five prompts in order, Cancel, Cancel, No, Yes and
		// No, as the comments beside the calls mark.
		Ui.Run(() => {
			var t = new UserTern();
			Htn htn = Ui.NewHtn(null, t);
			t.Type("Keep");
			Assert.False(htn.HtsNewFile());                      // Cancel
			Assert.Contains("Keep", Ed.Text(htn));
			Assert.True(htn.HtsModified());
			// A cancelled close returns false and leaves the control undisposed.
			Assert.False(htn.HtsClose(0, file, out _));          // Cancel
			Assert.False(t.IsDisposed);
			Assert.True(htn.HtsNewFile());                       // No
			Assert.DoesNotContain("Keep", Ed.Text(htn));
			Assert.True(htn.HtsRead(0, file, null, null));
			t.Type("Closed ");
			Assert.True(htn.HtsClose(0, file, out _));           // Yes
			Assert.Contains("Closed Old", Ed.Read(file));
			Assert.True(t.IsDisposed);
			// The closed control is disposed, so a new UserTern is needed.
			htn = Ui.NewHtn(null, t = new UserTern());
			t.Type("Dropped");
			Assert.True(htn.HtsClose(0, file, out _));           // No
			Assert.True(t.IsDisposed);
			Assert.DoesNotContain("Dropped", Ed.Read(file));
		}, Ui.Box("Save the Modifications", "Cancel"), Ui.Box("Save the Modifications", "Cancel"), Ui.Box("Save the Modifications", "No"), Ui.Box("Save the Modifications", "Yes"), Ui.Box("Save the Modifications", "No"));
	}

	[Fact]
	public void MenuNewAndExit()
	{
		Ui.Run(() => {
			var t = new UserTern();
			Htn htn = Ui.NewHtn(null, t);
			MainMenu menu = htn.BuildMenu();
			string closed = null;
			htn.Close += (s, f) => closed = f;
			t.Type("Text");
			// New, answered No, discards the typed text and leaves only the paragraph mark.
			Ed.Item(htn, menu, "&File", "&New...").PerformClick();
			Assert.Equal("", Ed.Text(htn).Trim('\u0015'));
			Assert.True(htn.HtsRead(1, null, "<p>x</p>", null));
			// Exit raises Close with an empty string and, unlike HtsClose, leaves the control
			// undisposed.
			Ed.Item(htn, menu, "&File", "E&xit").PerformClick();
			Assert.Equal("", closed);
			Assert.False(t.IsDisposed);
		}, Ui.Box("Save the Modifications", "No"));
	}

	const string Doc = "<p><a href=\"#s2\">go</a></p><p><a href=\"http://example.com/b.htm\" target=\"main\">out</a></p><p>mid</p><p><a name=s2>S2</a></p><p>end</p>";

	[Fact]
	public void ViewModeAndLinks()
	{
		Ui.Run(() => {
			var t = new UserTern();
			Htn htn = Ui.NewHtn(Doc, t);
			string got = "";
			htn.InternalLink += (s, n) => got += "internal " + n + ";";
			htn.LinkInfo += (s, n) => got += "info " + n + ";";
			htn.Link += (s, n) => got += "link " + n + ";";
			// Positioning on a name moves the caret to the anchor's line.
			Assert.True(htn.HtsPositionName("s2"));
			Assert.Equal(3, Ed.Line(htn));
			Assert.False(htn.HtsPositionName("zz"));
			Assert.False(htn.HtsPositionName("s"));              // not the start of a longer name
			t.TerPosLineAtTop(0, true);                          // scrolled back up

			// In edit mode, clicking a link raises only LinkInfo.
			t.ClickLine(0);                                      // "go", edit mode
			t.ClickLine(1);                                     // "out"
			Ed.Caret(htn, 2, 0);
			Assert.True(htn.HtsInsertLink("Mark", null, "", "mark1", false, true));
			t.ClickLine(2);                                     // an anchor without href: no event
			Assert.Equal("info #s2;info http://example.com/b.htm;", got);

			Ed.Caret(htn, 2, 0);
			t.Type("x");
			// Typing first makes the switch to viewer prompt: the first answer, No, keeps edit
			// mode and the second, Yes, switches.
			Assert.True(htn.HtsCommand(hc.HTM_VIEWER));          // No: stays in edit mode
			Assert.False(htn.HtsInViewMode());
			Assert.True(htn.HtsCommand(hc.HTM_VIEWER));          // Yes
			Assert.True(htn.HtsInViewMode());
			Assert.True(htn.tern.TerGetReadOnly());
			// The editor is read-only in viewer mode, so the typed key is dropped.
			t.Type("y");
			Assert.DoesNotContain("y", Ed.Text(htn));

			got = "";
			// In viewer mode a # link raises InternalLink and jumps to the anchor's line. An
			// outside link raises Link, and HtsGetTarget reports its target.
			t.ClickLine(0);
			Assert.Equal("internal #s2;", got);
			Assert.Equal(3, Ed.Line(htn));
			t.TerPosLineAtTop(0, true);
			got = "";
			t.ClickLine(1);
			Assert.Equal("link http://example.com/b.htm;", got);
			Assert.True(htn.HtsGetTarget(out string target));
			Assert.Equal("main", target);

			Assert.True(htn.HtsCommand(hc.HTM_EDITOR));
			Assert.False(htn.HtsInViewMode());
			Assert.False(htn.tern.TerGetReadOnly());
			// Setting read-only is also reported as view mode.
			Assert.True(htn.HtsSetReadOnly(true));
			Assert.True(htn.HtsInViewMode());
		}, Ui.Box("Viewer Mode", "No"), Ui.Box("Viewer Mode", "Yes"));
	}

	[Fact]
	public void DebugOutputToViewer()
	{
		Ui.Run(() => {
			var v = new DBWin();
			v.Show();
			Assert.True(Htn.StcPrintf("a", 1, null));
			Assert.True(Ui.NewHtn().OurPrintf("b", 2));
			// Output from StcPrintf and OurPrintf appears as lines in the shown DBWin, with the
			// null argument written as "null object" and a trailing empty line.
			Assert.Equal(new[] { "a 1 null object", "b 2", "" }, v.Box.Lines);
			v.Close();
		});
	}
}
