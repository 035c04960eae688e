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
	internal static string Save(Htn htn)
	{
		Assert.True(htn.HtsSave(1, null, out string html));
		return html;
	}

	static int Count(string html, string pat) { return Regex.Matches(html, pat, RegexOptions.IgnoreCase).Count; }

	// Puts the caret on the first line that holds text, as a click there would.
	static void CaretAt(Htn htn, string text)
	{
		for (int l = 0; htn.tern.TerGetLine(l, out string s, out int[] f) >= 0 && s != null; l++)
			if (s.Contains(text)) { htn.tern.SetTerCursorPos(l, 0, false); return; }
		throw new Exception("no line with " + text);
	}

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
			string html = Save(htn);
			Assert.Equal(2, Count(html, "<table"));
			Assert.Equal(6, Count(html, "<td"));
			CaretAt(htn, "top");
			Assert.False(htn.HtsMenuEnable(hc.HTM_TBL_INSERT_ROW));
			Assert.False(htn.HtsSetTableWidth(400, true));
			Assert.True(htn.HtsCommand(hc.HTM_TBL_CREATE));
			html = Save(htn);
			Assert.Equal(3, Count(html, "<table"));
			Assert.Equal(10, Count(html, "<td"));

			CaretAt(htn, "x");
			Assert.True(htn.HtsMenuEnable(hc.HTM_TBL_CELL_COLOR));
			Assert.True(htn.HtsCommand(hc.HTM_TBL_CELL_COLOR));
			Assert.True(htn.HtsCommand(hc.HTM_TBL_CELL_WIDTH_FLAG));
			Assert.True(htn.HtsSetTableWidth(400, true));
			html = Save(htn);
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
			Assert.True(htn.HtsCommand(hc.HTM_TBL_APPEND_ROW));      // in the nested table only
			string html = Save(htn);
			Assert.Equal(4, Count(html, "<tr"));
			Assert.Equal(8, Count(html, "<td"));
			CaretAt(htn, "c");
			Assert.Equal(0, Level(htn));
			Assert.True(htn.HtsCommand(hc.HTM_TBL_INSERT_ROW));
			Assert.True(htn.HtsCommand(hc.HTM_TBL_APPEND_ROW));
			html = Save(htn);
			Assert.Equal(6, Count(html, "<tr"));
			Assert.Equal(12, Count(html, "<td"));
			Assert.Matches("(?s)<tr>(\\s*<td[^>]*>\\s*<div[^>]*>(<span[^>]*>)?&nbsp;(</span>)?</div>\\s*</td>){2}</tr>\\s*<tr>\\s*<td[^>]*>\\s*<div[^>]*><span[^>]*>c<", html);
			CaretAt(htn, "c");
			Assert.True(htn.HtsCommand(hc.HTM_TBL_INSERT_COL));      // four outer rows get a cell each
			Assert.True(htn.HtsCommand(hc.HTM_TBL_APPEND_COL));
			Assert.Equal(20, Count(Save(htn), "<td"));
			CaretAt(htn, "c");
			Assert.True(htn.HtsCommand(hc.HTM_TBL_DELETE_COL));      // a and c go, x and y stay
			html = Save(htn);
			Assert.Equal(16, Count(html, "<td"));
			Assert.DoesNotMatch(">[ac]<", html);
			Assert.Matches(">x<", html);
			CaretAt(htn, "d");
			Assert.True(htn.HtsCommand(hc.HTM_TBL_DELETE_ROW));
			html = Save(htn);
			Assert.Equal(13, Count(html, "<td"));
			Assert.DoesNotMatch(">d<", html);
		});
	}
}
