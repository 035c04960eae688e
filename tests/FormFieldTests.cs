/*
 * Tests HTML form support in Htn from end to end. Pages with forms are read with HtsRead, and
 * fields are read back through HtsGetFormInfo and HtsGetFieldData. The WinForms controls that the
 * editor places on its Tern are then driven directly, and the Ui.Save output is checked for the
 * written form markup. Each test body runs inside Ui.Run, and the Ui.Box and Ui.Dialog arguments
 * after it answer the prompts and dialogs the body raises. Ctl finds controls by type and
 * position, so the assertions rely on the field controls appearing in document order.
 */
using System.Linq;
using System.Windows.Forms;
using CalvoTia.HT;
using Xunit;

public class FormFieldTests
{
	/// <summary>
	/// Returns the i-th child control of type T on the editor, counting only controls of that type.
	/// ElementAt throws when fewer than i+1 exist, which fails the test.
	/// </summary>
	static T Ctl<T>(Htn htn, int i = 0) where T : Control
	{
		return htn.tern.Controls.OfType<T>().ElementAt(i);
	}

	[Fact]
	public void FormSubmit()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			// Mode 1 reads the HTML from the string argument; the lifecycle tests use mode 0 with
			// a file name instead.
			Assert.True(htn.HtsRead(1, null, "<form action=\"/s\" method=\"post\"><input name=\"q\" value=\"abc\"><input type=\"submit\"></form>", null));
			// The result is the field count of form 0: the text input and the submit button make
			// 2. The method is reported upper-case although the page writes it lower-case.
			Assert.Equal(2, htn.HtsGetFormInfo(0, out string action, out string method));
			Assert.Equal("/s POST", action + " " + method);
			// Field 0 is the text input, whose type result is 0; its name and value come back
			// through the out arguments.
			Assert.Equal(0, htn.HtsGetFieldData(0, 0, out string name, out int i, out string text));
			Assert.Equal("q abc", name + " " + text);
			int sent = -1;
			// The Form event passes the index of the submitted form, so sent stays -1 unless the
			// button click raises the event.
			htn.Form += (s, f) => sent = f;
			htn.tern.Refresh();
			Ctl<Button>(htn).PerformClick();
			Assert.Equal(0, sent);
			// Out-of-range field and form indexes both return -1 rather than throwing.
			Assert.Equal(-1, htn.HtsGetFieldData(0, 7, out name, out i, out text));
			Assert.Equal(-1, htn.HtsGetFormInfo(3, out action, out method));
		});
	}

	/// <summary>
	/// One field of each kind in a single form with no method attribute, which is reported as GET
	/// below. The select marks its second option, which has no value attribute.
	/// </summary>
	internal const string Page = "<form action=\"/f\"><p>" +
		"<input name=\"t\" value=\"one\" size=\"10\"><input type=\"password\" name=\"pw\" value=\"pp\">" +
		"<textarea name=\"ta\" rows=\"3\" cols=\"20\">area</textarea>" +
		"<input type=\"radio\" name=\"r\" value=\"a\" checked><input type=\"radio\" name=\"r\" value=\"b\">" +
		"<input type=\"checkbox\" name=\"c\" value=\"yes\">" +
		"<select name=\"s\"><option value=\"1\">One</option><option selected>Two</option><option value=\"3\">Three</option></select>" +
		"<input type=\"submit\" value=\"Go\"><input type=\"reset\"></p></form>";

	// Each field type becomes its control, reads back through HtsGetFieldData and is written again.
	[Fact]
	public void FieldTypesRadioResetAndSave()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(1, null, Page, null));
			htn.tern.Refresh();
			// Nine fields: text, password, textarea, two radios, checkbox, select, submit and
			// reset.
			Assert.Equal(9, htn.HtsGetFormInfo(0, out string action, out string method));
			Assert.Equal("/f GET", action + " " + method);
			// Formats a field as its type result, name, index value and text. For a radio the
			// middle number is 1 when it is checked, so "1 r 1 a" is the checked button.
			string Field(int n) { int t = htn.HtsGetFieldData(0, n, out string name, out int i, out string text); return t + " " + name + " " + i + " " + text; }
			Assert.Equal("0 t 0 one", Field(0));
			Assert.Equal("7 pw 0 pp", Field(1));
			Assert.Equal("4 ta 0 area", Field(2));
			Assert.Equal("1 r 1 a", Field(3));
			Assert.Equal("1 r 0 b", Field(4));
			Assert.Equal("5 c 0 yes", Field(5));
			// The selected option has no value attribute, so its display text Two is reported.
			Assert.Equal("9 s 0 Two", Field(6));
			// The submit input has no name, so the name part is empty and the text is its caption
			// Go.
			Assert.Equal("2  0 Go", Field(7));
			// The reset button, field 8, reports type 3; its other outputs are not checked.
			Assert.Equal(3, htn.HtsGetFieldData(0, 8, out string n8, out int i8, out string t8));
			// Pads an empty string with the password box's mask character. It equals eight
			// asterisks only if the mask is '*'.
			Assert.Equal("********", "".PadLeft(8, Ctl<TextBox>(htn, 1).PasswordChar));
			Assert.True(Ctl<TextBox>(htn, 2).Multiline);

			// These changes go through the controls alone, with no Htn call, yet must appear in
			// the field data and the saved HTML below.
			Ctl<TextBox>(htn).Text = "typed";
			// Clicking the second radio clears the first, so the group keeps one checked button.
			Ctl<RadioButton>(htn, 1).PerformClick();
			Assert.False(Ctl<RadioButton>(htn, 0).Checked);
			Ctl<CheckBox>(htn).Checked = true;
			Ctl<ComboBox>(htn).SelectedIndex = 2;
			Assert.Equal("0 t 0 typed", Field(0));
			Assert.Equal("1 r 1 b", Field(4));
			// Combo index 2 is the option with value 3, so the value is reported rather than the
			// text Three.
			Assert.Equal("9 s 0 3", Field(6));
			string html = Ui.Save(htn);
			// The writer puts method before action and writes it lower-case.
			Assert.Contains("<form method=\"get\" action=\"/f\">", html);
			Assert.Contains("<input name=\"t\" type=\"text\" size=\"10\" value=\"typed\"", html);
			Assert.Contains("<input name=\"pw\" type=\"password\"", html);
			Assert.Matches("<textarea name=\"ta\" rows=\"3\" cols=\"20\">\\s*area\\s*</textarea>", html);
			Assert.Contains("<input name=\"r\" type=\"radio\" value=\"b\" checked=\"checked\"", html);
			Assert.Contains("<input name=\"c\" type=\"checkbox\" value=\"yes\" checked=\"checked\"", html);
			// The selected attribute moves to the third option and is dropped from Two.
			Assert.Matches("<select name=\"s\" size=\"1\">\\s*<option value=\"1\">One</option>\\s*<option>Two</option>\\s*<option selected=\"selected\" value=\"3\">Three</option>", html);
			Assert.Contains("type=\"submit\" value=\"Go\"", html);
			Assert.Contains("type=\"reset\"", html);

			// A second document checks escaping: entities in textarea text and option captions
			// must come back out as the same entities.
			Htn more = Ui.NewHtn("<form action=\"/g\"><input type=\"hidden\" name=\"h\" value=\"v\"><p><textarea name=\"n\">a &lt;b&gt; &amp; c</textarea>"
				+ "<select name=\"m\"><option>Fish &amp; Chips</option><option>&lt;none&gt;</option></select></p></form>");
			string saved = Ui.Save(more);
			Assert.Contains("<input name=\"h\" type=\"hidden\" value=\"v\"", saved);  // the hidden field is field 0
			Assert.Matches(">\\s*a &lt;b&gt; &amp; c\\s*</textarea>", saved);
			Assert.Matches(">Fish &amp; Chips</option>\\s*<option>&lt;none&gt;</option>", saved);

			// The second button is the reset input. Pressing it returns the fields checked below
			// to the values loaded from Page, undoing the control changes above.
			Ctl<Button>(htn, 1).PerformClick();
			Assert.Equal("0 t 0 one", Field(0));
			Assert.Equal("1 r 1 a", Field(3));
			Assert.Equal("1 r 0 b", Field(4));
			Assert.Equal("5 c 0 yes", Field(5));
			Assert.Equal("9 s 0 Two", Field(6));
		});
	}

	[Fact]
	public void AuthoringFieldsAndSelectItems()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			// With no form in the document, the insert returns 0 and sets LastError to 13. The
			// Ui.Box answer passed to Ui.Run dismisses the message this raises.
			Assert.Equal(0, htn.HtsInsertTextField("q", 0, 20, 40, 1, "hi", true));
			Assert.Equal(13, htn.LastError);
			// Makes the current paragraph a form paragraph, which the HTM_PARA_FORM menu check
			// then confirms.
			Assert.True(htn.HtsSetForm(true, true));
			Assert.True(htn.HtsMenuSelect(hc.HTM_PARA_FORM));
			// Returns the id given as the third argument, 1 here; the fresh document below gets 0.
			Assert.Equal(1, htn.HtsEditFormId(true, 0, 1, "/cgi/find", false));
			Assert.True(htn.HtsInsertTextField("q", 0, 20, 40, 1, "hi", true) > 0);
			Assert.Equal("hi", Ctl<TextBox>(htn).Text);
			Assert.True(htn.HtsInsertButtonField("go", 2, false, "Find", true) > 0);
			// A multiple-selection field with 3 rows becomes a ListBox, and the returned id is
			// used to add and delete its items.
			int sel = htn.HtsInsertSelectField("s", true, 3, true);
			Assert.True(sel > 0);
			Assert.True(htn.HtsAddSelectionItem(sel, "A", "a", false, false));
			// B is the only item added with the fourth argument true, and it is the one
			// HtsDelSelectionItem removes below.
			Assert.True(htn.HtsAddSelectionItem(sel, "B", null, true, false));
			Assert.True(htn.HtsAddSelectionItem(sel, "C", "c", false, false));
			Assert.Equal(3, Ctl<ListBox>(htn).Items.Count);
			Assert.True(htn.HtsDelSelectionItem(sel));
			Assert.Equal(new[] { "A", "C" }, Ctl<ListBox>(htn).Items.Cast<string>());
			// An unknown select id is rejected.
			Assert.False(htn.HtsDelSelectionItem(999));
			Assert.True(htn.HtsSetFormId(1));
			string html = Ui.Save(htn);
			Assert.Contains("<form method=\"post\" action=\"/cgi/find\">", html);
			Assert.Contains("<input name=\"q\" type=\"text\" size=\"20\" maxlength=\"40\" value=\"hi\"", html);
			Assert.Contains("<input name=\"go\" type=\"submit\" value=\"Find\"", html);
			Assert.Matches("<select name=\"s\" multiple=\"multiple\" size=\"3\">\\s*<option value=\"a\">A</option>\\s*<option value=\"c\">C</option>\\s*</select>", html);

			Htn fresh = Ui.NewHtn();                                  // the first form of a document
			Assert.True(fresh.HtsSetForm(true, true));
			// The first form of a new document gets id 0, and it saves with method get while form
			// 1 above saved as post.
			Assert.Equal(0, fresh.HtsEditFormId(true, 0, 0, "/contact", false));
			Assert.True(fresh.HtsInsertTextField("n", 0, 20, 40, 1, "", true) > 0);
			Assert.Contains("<form method=\"get\" action=\"/contact\">", Ui.Save(fresh));
		}, Ui.Box("Must be positioned in a Form", "OK"));
	}

	[Fact]
	public void FormDialogs()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			// Each command opens a dialog that the Ui.Dialog handlers below fill in. The saved
			// HTML then shows the values those handlers set.
			Assert.True(htn.HtsCommand(hc.HTM_PARA_FORM));
			Assert.True(htn.HtsCommand(hc.HTM_INSERT_TEXT_FIELD));
			Assert.True(htn.HtsCommand(hc.HTM_INSERT_BUTTON_FIELD));
			Assert.True(htn.HtsCommand(hc.HTM_EDIT_FORM_ID));
			Assert.True(htn.HtsCommand(hc.HTM_SET_FORM_ID));
			string html = Ui.Save(htn);
			Assert.Contains("<form method=\"post\" action=\"/go\">", html);
			// List index 1 in the text-field dialog's type list gives password, and the cols box
			// gives the size.
			Assert.Contains("<input name=\"who\" type=\"password\" size=\"12\"", html);
			// List index 1 in the button-field dialog's type list gives a checkbox, which is
			// checked through the dialog's check box.
			Assert.Contains("<input name=\"ok\" type=\"checkbox\" checked=\"checked\"", html);
		}, Ui.Dialog<htsdlg_text_field>(d => {
			Ui.Find<ListBox>(d, "type").SelectedIndex = 1;
			Ui.Find<TextBox>(d, "name").Text = "who";
			Ui.Find<TextBox>(d, "cols").Text = "12";
		}), Ui.Dialog<htsdlg_button_field>(d => {
			Ui.Find<ListBox>(d, "type").SelectedIndex = 1;
			Ui.Find<TextBox>(d, "name").Text = "ok";
			Ui.Find<CheckBox>(d, "checked").Checked = true;
		}), Ui.Dialog<htsdlg_form_list>(d => Ui.Find<ListBox>(d, "form").SelectedIndex = 1),
		Ui.Dialog<htsdlg_form_edit>(d => { Ui.Find<TextBox>(d, "action").Text = "/go"; Ui.Find<RadioButton>(d, "post").Checked = true; }),
		Ui.Dialog<htsdlg_set_form>(d => Ui.Find<ListBox>(d, "form").SelectedIndex = 1));
	}
}
