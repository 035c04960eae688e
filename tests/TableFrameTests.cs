/*
 * Tests the add-on's table commands and its frameset handling. The table tests load a nested
 * table, move the caret with CaretAt, run table items through HtsCommand, and count tags in the
 * saved HTML. The frame tests write a frameset and its pages to a fresh folder with Frames and
 * read it from disk. They then inspect the child windows under htn.frame.child: their text through
 * Text, their targets, read-only state, layout bounds and the files written by saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CalvoTia.HT;
using Xunit;

public class TableFrameTests
{
	/// <summary>
	/// Patterns are regular expressions matched without regard to case, so "&lt;td" also counts
	/// "&lt;TD".
	/// </summary>
	static int Count(string html, string pat) { return Regex.Matches(html, pat, RegexOptions.IgnoreCase).Count; }

	// Puts the caret on the first line that holds text, as a click there would.
	static void CaretAt(Htn htn, string text)
	{
		for (int l = 0; htn.tern.TerGetLine(l, out string s, out int[] f) >= 0 && s != null; l++)
			if (s.Contains(text)) { htn.tern.SetTerCursorPos(l, 0, false); return; }
		throw new Exception("no line with " + text);
	}

	/// <summary>
	/// Reads the caret's current line from the editor fields and returns its table nesting level,
	/// which is 0 in the outer table and 1 in the nested one.
	/// </summary>
	static int Level(Htn htn)
	{
		htn.tern.GetTerFields(out CalvoTia.TE.tc.StrTerField f);
		return htn.tern.TerGetTableLevel(f.CurLine);
	}

	// A 2 by 2 table with a nested 1 by 2 table in its second cell, after a paragraph.
	const string Nested = "<p>top</p><table border=1><tr><td>a<td><table><tr><td>x<td>y</table><tr><td>c<td>d</table>";

	[Fact]
	public void TableMenuCreateColourWidth()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(1, null, Nested, null));
			string html = Ui.Save(htn);
			Assert.Equal(2, Count(html, "<table"));
			// There are 6 cells: 4 in the outer 2 by 2 table and 2 in the nested row.
			Assert.Equal(6, Count(html, "<td"));
			CaretAt(htn, "top");
			// The caret on "top" is outside every table, so row insertion is disabled and setting
			// a table width fails.
			Assert.False(htn.HtsMenuEnable(hc.HTM_TBL_INSERT_ROW));
			Assert.False(htn.HtsSetTableWidth(400, true));
			// Creating a table from there brings the counts to 3 and 10, so the new table adds 4
			// cells.
			Assert.True(htn.HtsCommand(hc.HTM_TBL_CREATE));
			html = Ui.Save(htn);
			Assert.Equal(3, Count(html, "<table"));
			Assert.Equal(10, Count(html, "<td"));

			CaretAt(htn, "x");
			Assert.True(htn.HtsMenuEnable(hc.HTM_TBL_CELL_COLOR));
			// The colour, width-flag and width settings act on the table holding the caret, so
			// only x's cell gets the black bgcolor and only two cells get percent widths.
			Assert.True(htn.HtsCommand(hc.HTM_TBL_CELL_COLOR));
			Assert.True(htn.HtsCommand(hc.HTM_TBL_CELL_WIDTH_FLAG));
			Assert.True(htn.HtsSetTableWidth(400, true));
			html = Ui.Save(htn);
			Assert.Matches("<td[^>]*bgcolor=\"#000000\"[^>]*><span[^>]*>x<", html);
			Assert.Equal(1, Count(html, "bgcolor"));
			Assert.Matches("<table width=\"400\"", html);
			Assert.Equal(2, Count(html, "<td[^>]* width=\"\\d+%\""));
		});
	}

	[Fact]
	public void RowsAndColumnsInsertAndDelete()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(1, null, Nested, null));
			CaretAt(htn, "x");
			Assert.Equal(1, Level(htn));
			// The nested table goes from 1 row to 2: 3 rows become 4 and 6 cells become 8.
			Assert.True(htn.HtsCommand(hc.HTM_TBL_APPEND_ROW));      // in the nested table only
			string html = Ui.Save(htn);
			Assert.Equal(4, Count(html, "<tr"));
			Assert.Equal(8, Count(html, "<td"));
			CaretAt(htn, "c");
			Assert.Equal(0, Level(htn));
			Assert.True(htn.HtsCommand(hc.HTM_TBL_INSERT_ROW));
			Assert.True(htn.HtsCommand(hc.HTM_TBL_APPEND_ROW));
			html = Ui.Save(htn);
			Assert.Equal(6, Count(html, "<tr"));
			Assert.Equal(12, Count(html, "<td"));
			// The empty row of two &nbsp; cells sits directly before c's row, so the insert went
			// above the caret row. The append brings the totals to 6 rows and 12 cells.
			Assert.Matches("(?s)<tr>(\\s*<td[^>]*>\\s*<div[^>]*>(<span[^>]*>)?&nbsp;(</span>)?</div>\\s*</td>){2}</tr>\\s*<tr>\\s*<td[^>]*>\\s*<div[^>]*><span[^>]*>c<", html);
			CaretAt(htn, "c");
			// 12 cells plus one new column across four rows plus another column gives 20.
			Assert.True(htn.HtsCommand(hc.HTM_TBL_INSERT_COL));      // four outer rows get a cell each
			Assert.True(htn.HtsCommand(hc.HTM_TBL_APPEND_COL));
			Assert.Equal(20, Count(Ui.Save(htn), "<td"));
			CaretAt(htn, "c");
			// Deleting the caret's column takes one cell from each of the four outer rows, 20 to
			// 16, and the nested table in the second column survives.
			Assert.True(htn.HtsCommand(hc.HTM_TBL_DELETE_COL));      // a and c go, x and y stay
			html = Ui.Save(htn);
			Assert.Equal(16, Count(html, "<td"));
			Assert.DoesNotMatch(">[ac]<", html);
			Assert.Matches(">x<", html);
			CaretAt(htn, "d");
			// d's row holds 3 cells after the column delete, so 16 becomes 13.
			Assert.True(htn.HtsCommand(hc.HTM_TBL_DELETE_ROW));
			html = Ui.Save(htn);
			Assert.Equal(13, Count(html, "<td"));
			Assert.DoesNotMatch(">d<", html);
		});
	}

	// f.htm: a frameset of two frames with their pages beside it; returns the folder.
	static string Frames(string cols = "30%,*")
	{
		string d = Ui.Dir();
		File.WriteAllText(Path.Combine(d, "f.htm"), "<frameset cols=\"" + cols + "\"><frame name=\"nav\" src=\"nav.htm\" target=\"main\"><frame name=\"main\" src=\"main.htm\"></frameset>");
		File.WriteAllText(Path.Combine(d, "nav.htm"), "<p>Nav page</p>");
		File.WriteAllText(Path.Combine(d, "main.htm"), "<p>Main page</p>");
		File.WriteAllText(Path.Combine(d, "p.htm"), "<p>Other page</p>");
		return d;
	}

	static string Text(Htn htn)
	{
		string all = "";
		// Lines are joined without separators, so checks use Contains and StartsWith on the whole
		// text.
		for (int l = 0; htn.tern.TerGetLine(l, out string s, out int[] f) >= 0 && s != null; l++) all += s;
		return all;
	}

	[Fact]
	public void FramesReadTargetSave()
	{
		Ui.Run(() => {
			string d = Frames();
			Htn htn = Ui.NewHtn();
			var ev = new List<string>();
			// Each frame raises its name and then its file, giving the order nav, nav.htm, main,
			// main.htm.
			htn.ChildFrameName += (s, n) => ev.Add(n);
			htn.ChildFrameFile += (object s, ref string n) => { ev.Add(n); };
			Assert.True(htn.HtsRead(0, Path.Combine(d, "f.htm"), null, null));
			Assert.Equal(new[] { "nav", "nav.htm", "main", "main.htm" }, ev);
			Assert.Equal(2, htn.tern.Controls.Count);
			Htn nav = htn.frame.child[0].htn, main = htn.frame.child[1].htn;
			Assert.Same(htn.tern, nav.tern.Parent);
			Assert.True(nav.tern.Visible && main.tern.Visible);
			Assert.StartsWith("Nav page", Text(nav));
			Assert.StartsWith("Main page", Text(main));
			Assert.True(htn.tern.TerGetReadOnly());
			Assert.Same(htn, nav.HtsGetTopWin());
			Assert.Same(main, htn.HtsGetActiveWnd());
			Assert.True(nav.HtsGetFrameName(out string name) && name == "nav");
			Assert.Equal("main", nav.DefTarget);                      // the frame's target attribute
			Assert.True(nav.HtsSetFrameName("left") && nav.HtsGetFrameName(out name) && name == "left");
			Assert.True(nav.HtsSetDefaultTarget(null));
			Assert.Equal("", nav.DefTarget);
			Assert.True(htn.HtsSetActiveWnd(nav));
			Assert.Same(nav, main.HtsGetActiveWnd());

			// The target "MAIN" still selects the frame named main, and after the read the target
			// is empty again.
			Assert.True(htn.HtsSetTarget("MAIN"));
			Assert.True(htn.HtsRead(0, Path.Combine(d, "p.htm"), null, null));
			Assert.Contains("Other page", Text(main));       // HtsRead adds to the frame's document
			Assert.DoesNotContain("Other page", Text(nav) + Text(htn));
			Assert.True(htn.HtsGetTarget(out string t) && t == "");

			File.WriteAllText(Path.Combine(d, "n.htm"), "<frameset rows=\"60,*\"><frame src=\"nav.htm\"><frameset cols=\"30%,*\"><frame src=\"nav.htm\"><frame src=\"main.htm\"></frameset></frameset>");
			Htn nest = Ui.NewHtn();
			Assert.True(nest.HtsRead(0, Path.Combine(d, "n.htm"), null, null));
			hc.ClsFrame inner = nest.frame.child[1];
			// Read-only is applied through the nested frameset's frames and is lifted the same
			// way.
			Assert.True(nest.HtsSetReadOnly(true));                   // the nested set's frames too
			Assert.True(nest.frame.child[0].htn.tern.TerGetReadOnly() && inner.child[0].htn.tern.TerGetReadOnly() && inner.child[1].htn.tern.TerGetReadOnly());
			Assert.True(nest.HtsSetReadOnly(false));
			Assert.False(inner.child[1].htn.tern.TerGetReadOnly());

			main.tern.SetTerCursorPos(0, 0, false);
			main.tern.TerInsertText("New ", 0, 0, true);
			// Saving rewrites the frameset with ", " between sizes and writes main's edited text
			// to p.htm, the page it last read, while nav.htm stays unchanged.
			Assert.True(htn.HtsSave(0, Path.Combine(d, "g.htm"), out string url));
			string top = File.ReadAllText(Path.Combine(d, "g.htm"));
			Assert.Matches("<frameset cols=\"30%, \\*\"", top);
			Assert.Matches("<frame name=\"nav\" src=\"nav.htm\" target=\"main\">", top);
			Assert.Matches("New <span[^>]*>Main page", File.ReadAllText(Path.Combine(d, "p.htm")));
			Assert.Equal("<p>Nav page</p>", File.ReadAllText(Path.Combine(d, "nav.htm")));
			Assert.True(htn.HtsClearWindow());                        // the frame windows go
			Assert.Empty(htn.tern.Controls);
			Assert.True(nav.tern.IsDisposed && htn.frame.TotalFrames == 0);
		});
	}

	[Fact]
	public void FrameSizesInPercentStarAndPixels()
	{
		Ui.Run(() => {
			string d = Frames();
			File.WriteAllText(Path.Combine(d, "s.htm"), "<frameset cols=\"100,30%,*\"><frame src=\"nav.htm\"><frame src=\"nav.htm\"><frame src=\"nav.htm\"></frameset>"
				+ "<frameset rows=\"50%,50%\"></frameset>");
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(0, Path.Combine(d, "s.htm"), null, null));
			// With w = 640: rest = 521 and pct = (15630 + 50) / 100 = 156. That gives X values 0,
			// 119 and 275, and widths 104, 141 and 350.
			int w = htn.frame.width, rest = w - 119, pct = (rest * 30 + 50) / 100;   // 100 + border 15 + 4
			Rectangle[] r = { htn.frame.child[0].htn.tern.Bounds, htn.frame.child[1].htn.tern.Bounds, htn.frame.child[2].htn.tern.Bounds };
			Assert.Equal(new[] { 0, 119, 119 + pct }, new[] { r[0].X, r[1].X, r[2].X });
			Assert.Equal(new[] { 104, pct - 15, rest - pct - 15 }, new[] { r[0].Width, r[1].Width, r[2].Width });
			Assert.Equal(htn.frame.height - 15, r[2].Height);
			// The flag is tested bitwise because other flags may also be set. Only three child
			// controls exist, so the second frameset adds no windows.
			Assert.Equal(hc.USF_MULTIPLE_FRAMESETS, htn.HtsGetUsfList() & hc.USF_MULTIPLE_FRAMESETS);
			Assert.Equal(3, htn.tern.Controls.Count);
			Assert.Matches("<frameset cols=\"100, 30%, \\*\"", Ui.Save(htn));
		});
	}

	[Fact]
	public void TargetsAndMistakes()
	{
		Ui.Run(() => {
			string d = Frames();
			File.Delete(Path.Combine(d, "main.htm"));             // a frame whose page is missing
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(0, Path.Combine(d, "f.htm"), null, null));
			Htn nav = htn.frame.child[0].htn, main = htn.frame.child[1].htn;
			Assert.Equal("", Text(main).Trim((char)21));
			// _self resolves to the frame itself and _parent to the top window. After nav sets
			// _Top, main's lookup also yields the top window.
			nav.HtsSetTarget("_self");
			Assert.Same(nav, nav.misc.GetWindowPointer(true));
			nav.HtsSetTarget("_parent");
			Assert.Same(htn, nav.misc.GetWindowPointer(true));
			nav.HtsSetTarget("_Top");
			Assert.Same(htn, main.misc.GetWindowPointer(true));
			nav.HtsSetTarget("main");
			Assert.True(nav.HtsRead(0, Path.Combine(d, "p.htm"), null, null));
			Assert.Contains("Other page", Text(main));
			nav.HtsSetTarget("_self");
			Assert.True(nav.HtsRead(0, Path.Combine(d, "p.htm"), null, null));
			Assert.Contains("Other page", Text(nav));
			// An unknown target from the top window sends the read to the active window. From a
			// frame, the read stays in that frame.
			htn.HtsSetTarget("nosuch");                           // goes to the active window
			Assert.True(htn.HtsSetActiveWnd(nav));
			Assert.True(htn.HtsRead(1, null, "<p>Third</p>", null));
			Assert.Contains("Third", Text(nav));
			Assert.DoesNotContain("Third", Text(htn) + Text(main));
			nav.HtsSetTarget("nosuch");                           // from a frame: goes to that frame
			Assert.True(main.HtsRead(1, null, "<p>Fourth</p>", null));
			Assert.Contains("Fourth", Text(main));
		});
	}
}
