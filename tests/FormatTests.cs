/*
 * Tests paragraph and character formatting through Htn. Each test loads a small document, places
 * the caret or a selection with the Ed helpers, and applies a change by a direct Hts call,
 * HtsCommand or a menu click. Results are checked with HtsGetParaAttrib, HtsMenuSelect or regular
 * expressions over the saved HTML. Rejected arguments must return false and leave the saved output
 * unchanged. MenuTests checks which items of the BuildMenu menu are enabled and checked as the
 * caret moves, using Ed.Item so that each top menu's popup handler runs first.
 */
using System.Drawing;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

public class FormatTests
{
	const string Six = "<p>One</p><p>Two</p><p>Three</p><p>Four</p><p>Five</p><p>Six</p>";

	/// <summary>
	/// Compares header level, list type, list level and misc type of the paragraph at the caret;
	/// the aux output is read but not compared.
	/// </summary>
	internal static void Attrib(Htn h, int hdr, int list, int level, int misc)
	{
		Assert.True(h.HtsGetParaAttrib(out int hd, out int lt, out int ll, out int aux, out int mt));
		Assert.Equal((hdr, list, level, misc), (hd, lt, ll, mt));
	}

	[Fact]
	public void ParagraphTypes()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn(Six);
			// Column 1 puts the caret inside the first word.
			Ed.Caret(htn, 0, 1);
			Assert.True(htn.HtsSetHeader(2, true));
			Attrib(htn, 2, 0, 0, 0);
			Ed.Select(htn, 1, 0, 2, 2);                          // two paragraphs at once
			// List type 2 at level 1 saves as an unordered list, and both selected paragraphs end
			// up in one ul.
			Assert.True(htn.HtsSetList(2, 1, 0, true));
			Attrib(htn, 0, 2, 1, 0);
			Ed.Caret(htn, 3, 1);
			// List type 1 through HtsSetListEx saves as the ol around Four.
			Assert.True(htn.HtsSetListEx(1, 1, 0, 1, true));
			Ed.Caret(htn, 4, 1);
			// Misc type 4 saves as pre, and type 1 set on the next paragraph saves as blockquote.
			Assert.True(htn.HtsSetMiscParaType(4, true));
			Attrib(htn, 0, 0, 0, 4);
			Ed.Caret(htn, 5, 1);
			Assert.True(htn.HtsSetMiscParaType(1, true));
			string html = Ui.Save(htn);
			Assert.True(Ui.Has(html, "<h2>.*One.*</h2>"), html);
			Assert.True(Ui.Has(html, "<ul[^>]*>\\s*<li>.*Two.*</li>\\s*<li>.*Three.*</li>\\s*</ul>"), html);
			Assert.True(Ui.Has(html, "<ol[^>]*>\\s*<li[^>]*>.*Four.*</li>\\s*</ol>"), html);
			Assert.True(Ui.Has(html, "<pre>.*Five.*</pre>"), html);
			Assert.True(Ui.Has(html, "<blockquote>.*Six.*</blockquote>"), html);

			// Selects from One to Six so that a single HtsParaNormal clears every type set above.
			Ed.Select(htn, 0, 0, 5, 2);
			Assert.True(htn.HtsParaNormal(true));
			Assert.DoesNotMatch("<h2|<ul|<ol|<pre|<blockquote", Ui.Save(htn));
			Attrib(htn, 0, 0, 0, 0);
			Ed.Caret(htn, 0, 1);
			// List type 5 with third argument 1 gives dt and with 2 gives dd, both inside one dl.
			// Misc type 2 then saves as address.
			Assert.True(htn.HtsSetList(5, 1, 1, true));
			Ed.Caret(htn, 1, 1);
			Assert.True(htn.HtsSetList(5, 1, 2, true));
			Ed.Caret(htn, 2, 1);
			Assert.True(htn.HtsSetMiscParaType(2, true));
			Assert.True(Ui.Has(Ui.Save(htn), "<dl[^>]*>\\s*<dt>.*One.*<dd>.*Two.*</dl>\\s*<address>.*Three.*</address>"));
		});
	}

	[Fact]
	public void ParagraphRules()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn(Six);
			Ed.Caret(htn, 0, 1);
			string before = Ui.Save(htn);
			// Each call below is refused: header 9 or -1, list type 3, list level 8, third
			// argument 3 with list type 5, and misc type 7.
			Assert.False(htn.HtsSetHeader(9, true));
			Assert.False(htn.HtsSetHeader(-1, true));
			Assert.False(htn.HtsSetList(3, 1, 0, true));
			Assert.False(htn.HtsSetList(2, 8, 0, true));
			Assert.False(htn.HtsSetList(5, 1, 3, true));
			Assert.False(htn.HtsSetMiscParaType(7, true));
			// Comparing the whole save shows that the refused calls left the document unchanged.
			Assert.Equal(before, Ui.Save(htn));
			Attrib(htn, 0, 0, 0, 0);

			Assert.True(htn.HtsMenuSelect(hc.HTM_PARA_SPACE));     // plain paragraphs are spaced
			// The command turns the spacing off, so the menu check becomes false, and
			// HtsSetParaSpace(true) turns it back on.
			Assert.True(htn.HtsCommand(hc.HTM_PARA_SPACE));
			Assert.False(htn.HtsMenuSelect(hc.HTM_PARA_SPACE));
			Assert.True(htn.HtsSetParaSpace(true, true));
			Assert.True(htn.HtsMenuSelect(hc.HTM_PARA_SPACE));
			Assert.True(htn.HtsSetHeader(3, true));
			Assert.False(htn.HtsSetParaSpace(false, true));        // not a plain paragraph

			Ed.Caret(htn, 1, 1);
			// List type 1 at level 3 is reported as such. The level-2 command then changes it, and
			// the save nests two ol elements around Two.
			Assert.True(htn.HtsSetList(1, 3, 0, true));
			Attrib(htn, 0, 1, 3, 0);
			Assert.True(htn.HtsCommand(hc.HTM_LIST_LVL2));
			Attrib(htn, 0, 1, 2, 0);
			Assert.True(Ui.Has(Ui.Save(htn), "<ol[^>]*>\\s*<ol[^>]*>\\s*<li[^>]*>.*Two.*</li>\\s*</ol>\\s*</ol>"));
		});
	}

	// A heading or pre paragraph made normal looks as one read as <p>; its own styles stay.
	[Fact]
	public void NormalTakesTheNormalFont()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn("<h1>Bread <i>rye</i></h1><h6>Cheese</h6><pre>Walnuts</pre><h7>Olives</h7>");
			Ed.Caret(htn, 3, 1);
			Assert.True(htn.HtsSetHeader(0, true));
			Ed.Select(htn, 0, 0, 2, 2);
			Assert.True(htn.HtsParaNormal(true));
			// The whole save must equal that of the same text read as plain paragraphs, so the
			// italic inside Bread has to survive.
			Assert.Equal(Ui.Save(Ui.NewHtn("<p>Bread <i>rye</i></p><p>Cheese</p><p>Walnuts</p><p>Olives</p>")), Ui.Save(htn));
		});
	}

	[Fact]
	public void CharacterStylesAndAlignment()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn("<p>Hello world</p><p>Two</p>");
			Ed.Select(htn, 0, 6, 0, 11);
			// Five style commands over "world", columns 6 to 11. The save nests the tags in its
			// own order (b, i, u, strike, sup), not the order they were applied.
			foreach (int id in new[] { hc.HTM_BOLD, hc.HTM_ITALIC, hc.HTM_ULINE, hc.HTM_SUPSCR, hc.HTM_STRIKE })
				Assert.True(htn.HtsCommand(id));
			Assert.Contains("Hello <b><i><u><strike><sup>world</sup></strike></u></i></b>", Ui.Save(htn));
			Ed.Caret(htn, 0, 8);
			// The menu checks read the styles at the caret inside the styled word.
			Assert.True(htn.HtsMenuSelect(hc.HTM_BOLD) && htn.HtsMenuSelect(hc.HTM_SUPSCR));
			Ed.Select(htn, 0, 6, 0, 11);
			Assert.True(htn.HtsCommand(hc.HTM_SUBSCR));               // sub replaces sup
			Assert.Contains("<sub>world</sub>", Ui.Save(htn));
			Assert.DoesNotContain("<sup>", Ui.Save(htn));
			// Character normal removes all of the styles just applied to the selection.
			Assert.True(htn.HtsCommand(hc.HTM_CHAR_NORMAL));
			Assert.DoesNotMatch("<b>|<i>|<u>|<strike>|<sub>", Ui.Save(htn));
			Ed.Caret(htn, 0, 8);
			Assert.False(htn.HtsMenuSelect(hc.HTM_BOLD));

			Ed.Caret(htn, 1, 1);
			// A paragraph with no alignment reports left. After centring only center is checked,
			// and setting left again drops the align attribute.
			Assert.True(htn.HtsMenuSelect(hc.HTM_LEFT));
			Assert.True(htn.HtsCommand(hc.HTM_CENTER));
			Assert.True(htn.HtsMenuSelect(hc.HTM_CENTER));
			Assert.False(htn.HtsMenuSelect(hc.HTM_LEFT));
			Assert.True(Ui.Has(Ui.Save(htn), "<p align=\"center\"[^>]*>\\s*<span[^>]*>Two"));
			Assert.True(htn.HtsCommand(hc.HTM_LEFT));
			Assert.True(htn.HtsMenuSelect(hc.HTM_LEFT));
			Assert.DoesNotContain("align=", Ui.Save(htn));
		});
	}

	[Fact]
	public void FontSizeAndColor()
	{
		// Captures what the third font-size dialog shows when it opens.
		string shown = null;
		Ui.Run(() => {
			var t = new UserTern();
			Htn htn = Ui.NewHtn("<p>aa bb cc dd ee</p>", t);
			Ed.Select(htn, 0, 0, 0, 2);
			// Sets absolute size 5 on aa; the later words get relative sizes.
			Assert.True(htn.HtsSetFontSize(5, false, true));
			Ed.Select(htn, 0, 3, 0, 5);
			Assert.True(htn.HtsSetFontSize(1, true, true));
			Ed.Select(htn, 0, 6, 0, 8);
			Assert.True(htn.HtsSetFontSize(7, true, true));          // 3+7 is kept at 7
			Ed.Select(htn, 0, 9, 0, 11);
			Assert.True(htn.HtsSetFontSize(-7, true, true));         // kept at 1
			Ed.Select(htn, 0, 12, 0, 14);
			Assert.True(htn.HtsSetFontSize(0, true, true));          // the dialog: relative -1
			string html = Ui.Save(htn);
			// Relative sizes count from 3. +7 is kept at 7 and written as +4; -7 is kept at 1 and
			// written as -2; the dialog's -1 stays -1.
			Assert.True(Ui.Has(html, "<font size=\"5\">\\s*<span[^>]*>aa</span>\\s*</font>"), html);
			Assert.True(Ui.Has(html, "<font size=\"\\+1\">\\s*<span[^>]*>bb</span>\\s*</font>"), html);
			Assert.True(Ui.Has(html, "<font size=\"\\+4\">\\s*<span[^>]*>cc</span>\\s*</font>"), html);
			Assert.True(Ui.Has(html, "<font size=\"-2\">\\s*<span[^>]*>dd</span>\\s*</font>"), html);
			Assert.True(Ui.Has(html, "<font size=\"-1\">\\s*<span[^>]*>ee</span>\\s*</font>"), html);
			Ed.Caret(htn, 0, 1);
			// At the caret, aa reports 5 and not relative, while bb reports 4 (3+1) with the
			// relative flag set.
			Assert.Equal(5, htn.HtsGetFontSize(out bool relative));
			Assert.False(relative);
			Ed.Caret(htn, 0, 4);
			Assert.Equal(4, htn.HtsGetFontSize(out relative));
			Assert.True(relative);

			Ed.Select(htn, 0, 0, 0, 2);
			Assert.True(htn.HtsSetFontSize(0, true, true));          // the dialog: relative 0 changes nothing
			Assert.Equal(html, Ui.Save(htn));
			Ed.Select(htn, 0, 12, 0, 14);
			Assert.True(htn.HtsSetFontSize(0, true, true));          // the dialog shows -1, OK unchanged
			// The dialog opened on ee shows its current relative size of -1.
			Assert.Equal("-1 True", shown);
			Assert.Equal(html, Ui.Save(htn));
			Assert.False(htn.HtsSetFontSize(0, true, true));         // the dialog cancelled

			Ed.Caret(htn, 0, 14);                                    // no selection: the typing font
			Assert.True(htn.HtsSetFontSize(6, false, true));
			t.Type("X");
			Assert.True(Ui.Has(Ui.Save(htn), "<font size=\"6\">\\s*<span[^>]*>X</span>\\s*</font>"));

			htn.tern.GetTerFields(out tc.StrTerField f);
			f.HilightType = 1;                                       // a line selection
			htn.tern.SetTerFields(f);
			// A size change is refused while the selection is a line selection (HilightType 1),
			// unlike the character selections (type 2) that Ed.Select makes.
			Assert.False(htn.HtsSetFontSize(2, false, true));

			// A table with 12 twice is rejected.
			Assert.False(Htn.HtsSetFontSizeTbl(8, 10, 12, 12, 18, 24, 36));
			// The size table is set on the class, not the instance, so finally restores the usual
			// entries even if an assertion fails.
			try {
				Assert.True(Htn.HtsSetFontSizeTbl(8, 10, 12, 14, 20, 24, 36));
				Ed.Select(htn, 0, 3, 0, 5);
				Assert.True(htn.HtsSetFontSize(5, false, true));
				// With the changed table, size 5 uses its fifth entry, 20, written as
				// font-size:20pt.
				Assert.True(Ui.Has(Ui.Save(htn), "<font size=\"5\">\\s*<span style=\"font-size:20pt\">bb"));
			} finally {
				Htn.HtsSetFontSizeTbl(8, 10, 12, 14, 18, 24, 36);
			}

			// The new text colour is written on the body tag, here red as #ff0000.
			Assert.True(htn.HtsSetNewTextColor(Color.Red));
			Assert.Contains("<body text=\"#ff0000\"", Ui.Save(htn));

			Ed.Caret(htn, 0, 0);
			Assert.True(htn.HtsInsertPicture(LinkPictureTests.Png(Ui.Dir(), "p.png"), 0, false, false, true) > 0);
			Ed.Caret(htn, 0, 0);                                     // the typing font is the picture's
			// The call must still succeed when the typing font comes from the picture just
			// inserted.
			Assert.True(htn.HtsSetFontSize(6, false, true));
		}, Ui.Dialog<htsdlg_font_size>(d => {
			Ui.Find<TextBox>(d, "size").Text = "-1";
			Ui.Find<CheckBox>(d, "relative").Checked = true;
		}), Ui.Dialog<htsdlg_font_size>(d => {
			Ui.Find<TextBox>(d, "size").Text = "0";
			Ui.Find<CheckBox>(d, "relative").Checked = true;
		}), Ui.Dialog<htsdlg_font_size>(d => shown = Ui.Find<TextBox>(d, "size").Text + " " + Ui.Find<CheckBox>(d, "relative").Checked), f => {
			// The fourth font-size dialog is cancelled: the handler accepts only font-size dialogs
			// and clicks Cancel, so HtsSetFontSize returns false.
			if (!(f is htsdlg_font_size)) return false;
			Ui.Click(f, "Cancel");
			return true;
		});
	}
}

public class MenuTests
{
	[Fact]
	public void MenuEnablesAndChecks()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn("<p>One</p><p>Two words</p>");
			// Ed.Item runs each top menu's popup handler before Enabled and Checked are read, so
			// the states match the caret at that moment.
			MainMenu menu = htn.BuildMenu();
			Ed.Caret(htn, 0, 1);
			// Clicking Header 2 has the same effect as HtsSetHeader(2), as the Attrib check shows.
			Ed.Item(htn, menu, "&Paragraph", "&Header", "Header 2").PerformClick();
			FormatTests.Attrib(htn, 2, 0, 0, 0);
			MenuItem h2 = Ed.Item(htn, menu, "&Paragraph", "&Header", "Header 2");
			Assert.True(h2.Checked && h2.Enabled);
			Assert.False(Ed.Item(htn, menu, "&Paragraph", "&Header", "Header 1").Checked);
			Assert.False(Ed.Item(htn, menu, "&Paragraph", "&Normal").Checked);
			Assert.True(Ed.Item(htn, menu, "&View", "&Editor").Checked);
			Assert.False(Ed.Item(htn, menu, "&Style", "Font Si&ze...").Enabled);   // needs a selection
			Assert.False(Ed.Item(htn, menu, "&Edit", "&Cut").Enabled);
			Assert.False(Ed.Item(htn, menu, "&View", "&Fonts...").Enabled);       // edit mode
			Assert.False(Ed.Item(htn, menu, "&Table", "Insert Row").Enabled);     // not in a table
			Assert.False(Ed.Item(htn, menu, "&Edit", "&Set Form Id...").Enabled); // not a form paragraph

			Ed.Select(htn, 1, 0, 1, 3);
			Assert.True(Ed.Item(htn, menu, "&Style", "Font Si&ze...").Enabled);
			Assert.True(Ed.Item(htn, menu, "&Edit", "&Cut").Enabled);
			Assert.True(Ed.Item(htn, menu, "&Edit", "Copy").Enabled);
			Ed.Item(htn, menu, "&Edit", "Copy").PerformClick();
			// Copy places the selected text on the system clipboard.
			Assert.Equal("Two", Clipboard.GetText());
			Ed.Item(htn, menu, "&Edit", "&Cut").PerformClick();
			Assert.Contains("One\u0015 words\u0015", Ed.Text(htn));
			Assert.False(Ed.Item(htn, menu, "&Edit", "Copy").Enabled);

			Assert.False(Ed.Item(htn, menu, "&View", "&Paragraph &Marker").Checked);
			// The two view toggles also set ShowParaMark and ShowHiddenText, as read back through
			// the field snapshot.
			Ed.Item(htn, menu, "&View", "&Paragraph &Marker").PerformClick();
			Ed.Item(htn, menu, "&View", "&Hidden Text").PerformClick();
			Assert.True(Ed.Item(htn, menu, "&View", "&Paragraph &Marker").Checked);
			Assert.True(Ed.Item(htn, menu, "&View", "&Hidden Text").Checked);
			htn.tern.GetTerFields(out tc.StrTerField f);
			Assert.True(f.ShowParaMark && f.ShowHiddenText);

			Ed.Caret(htn, 1, 0);
			Assert.True(htn.HtsInsertRule(true));                  // a rule line before "words"
			Ed.Caret(htn, 1, 0);
			// With the caret on the rule, the style and header items are disabled and the rule and
			// form-table edits are enabled. One line down, Bold is enabled again and the rule edit
			// is disabled.
			Assert.True(htn.HtsMenuEnable(hc.HTM_EDIT_RULE));
			Assert.False(Ed.Item(htn, menu, "&Style", "&Bold").Enabled);
			Assert.False(Ed.Item(htn, menu, "&Paragraph", "&Header", "Header 1").Enabled);
			Assert.True(Ed.Item(htn, menu, "&Edit", "&Horizontal Rule...").Enabled);
			Assert.True(Ed.Item(htn, menu, "&Edit", "&Form Table...").Enabled);
			Ed.Caret(htn, 2, 0);
			Assert.False(Ed.Item(htn, menu, "&Edit", "&Horizontal Rule...").Enabled);
			Assert.True(Ed.Item(htn, menu, "&Style", "&Bold").Enabled);

			htn.HtsSetFlags(true, 64);                             // no prompt on the switch
			// In viewer mode every item under the four editing menus is disabled, except
			// separators and submenu parents.
			Ed.Item(htn, menu, "&View", "&Viewer").PerformClick();
			Assert.True(Ed.Item(htn, menu, "&View", "&Viewer").Checked);
			Assert.True(Ed.Item(htn, menu, "&View", "&Fonts...").Enabled);
			foreach (var top in new[] { "&Insert", "&Style", "&Paragraph", "&Table" })
				foreach (MenuItem m in Ed.Item(htn, menu, top).MenuItems)
					Assert.True(m.Text == "-" || m.MenuItems.Count > 0 || !m.Enabled, m.Text);
			Assert.False(Ed.Item(htn, menu, "&Edit", "&Cut").Enabled);
			// Paragraph commands are refused in viewer mode.
			Assert.False(htn.HtsCommand(hc.HTM_BLOCKQUOTE));
			Assert.False(htn.HtsCommand(hc.HTM_ADDRESS));
		});
	}

}
