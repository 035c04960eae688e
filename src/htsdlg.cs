using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.HT
{
	/// <summary>
	/// Common frame of the htsdlg_* dialogs. They are shown only through CMisc.CallDialogBox and
	/// exchange data only through the e.Dlg* fields: the constructor shows the in-values and the
	/// OK button writes the out-values. A dialog whose answer is e.DlgResult sets it to -1 at the
	/// start and again on Cancel, so anything but OK gives -1. Controls are laid out in rows: a
	/// label on the left and the field on the right.
	/// </summary>
	internal abstract class htsdlg_base : Form
	{
		protected Htn e;
		protected Button ok, cancel;
		protected int NextY = 12;			// top of the next row
		bool ResultDlg;

		protected const int LabelX = 12, FieldX = 120, FieldW = 200, RowH = 28;

		protected htsdlg_base(Htn Htn, string title, bool ResultDlg)
		{
			e = Htn;
			this.ResultDlg = ResultDlg;
			if(ResultDlg) e.DlgResult = -1;

			Text = title;
			Name = GetType().Name;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			// Centred on the editor in OnLoad when there is one, else on the screen.
			StartPosition = e.tern != null ? FormStartPosition.Manual : FormStartPosition.CenterScreen;
		}

		protected override void OnLoad(EventArgs ev)
		{
			base.OnLoad(ev);
			if(e.tern != null && e.misc != null){
				e.misc.CenterDlgBox(this);
			}
		}

		/// <summary>
		/// Writes the out-values to the e.Dlg* fields. Called by the OK button.
		/// </summary>
		protected abstract void SaveValues();

		protected Label AddLabel(string text, int x, int y, int w)
		{
			Label l = new Label();
			l.Text = text;
			l.Location = new Point(x, y + 3);
			l.Size = new Size(w, 18);
			Controls.Add(l);
			return l;
		}

		/// <summary>
		/// A labelled text box. A positive width makes room for a button to its right.
		/// </summary>
		protected TextBox AddText(string name, string label, string value, int width)
		{
			AddLabel(label, LabelX, NextY, FieldX - LabelX - 4);
			TextBox t = new TextBox();
			t.Name = name;
			t.Location = new Point(FieldX, NextY);
			t.Size = new Size(width > 0 ? width : FieldW, 20);
			t.Text = value == null ? "" : value;
			Controls.Add(t);
			NextY += RowH;
			return t;
		}

		protected TextBox AddText(string name, string label, string value)
		{
			return AddText(name, label, value, 0);
		}

		protected TextBox AddText(string name, string label, int value)
		{
			return AddText(name, label, value.ToString(), 60);
		}

		/// <summary>
		/// A small button at the right end of the row above, beside a text box made narrower.
		/// </summary>
		protected Button AddRowButton(string name, string text, EventHandler click)
		{
			Button b = new Button();
			b.Name = name;
			b.Text = text;
			b.Location = new Point(FieldX + FieldW - 70, NextY - RowH - 1);
			b.Size = new Size(70, 23);
			b.Click += click;
			Controls.Add(b);
			return b;
		}

		protected CheckBox AddCheck(string name, string text, bool value)
		{
			CheckBox c = new CheckBox();
			c.Name = name;
			c.Text = text;
			c.Location = new Point(FieldX, NextY);
			c.Size = new Size(FieldW, 22);
			c.Checked = value;
			Controls.Add(c);
			NextY += RowH - 4;
			return c;
		}

		protected RadioButton AddRadio(string name, string text, bool value)
		{
			RadioButton r = new RadioButton();
			r.Name = name;
			r.Text = text;
			r.Location = new Point(FieldX, NextY);
			r.Size = new Size(FieldW, 22);
			r.Checked = value;
			Controls.Add(r);
			NextY += RowH - 4;
			return r;
		}

		/// <summary>
		/// A list of name/value items (hc.ClsBox, filled through CMisc.StuffListBox). With no
		/// label the list takes the whole width. A list given OnDouble closes with OK on a
		/// double click.
		/// </summary>
		protected ListBox AddList(string name, string label, int height, bool OnDouble)
		{
			ListBox b = new ListBox();
			b.Name = name;
			b.IntegralHeight = false;
			if(label == null){
				b.Location = new Point(LabelX, NextY);
				b.Size = new Size(FieldX + FieldW - LabelX, height);
			}
			else{
				AddLabel(label, LabelX, NextY, FieldX - LabelX - 4);
				b.Location = new Point(FieldX, NextY);
				b.Size = new Size(FieldW, height);
			}
			if(OnDouble)
				b.DoubleClick += new EventHandler(ListDoubleClick);
			Controls.Add(b);
			NextY += height + 8;
			return b;
		}

		protected void AddItem(ListBox box, string text, int val)
		{
			e.misc.StuffListBox(this, box, text, val);
		}

		/// <summary>
		/// Selects the item holding val, or the first item when no item holds it.
		/// </summary>
		protected void SelectValue(ListBox box, int val)
		{
			for(int i = 0; i < box.Items.Count; i++)
				if(((hc.ClsBox)box.Items[i]).value == val){
					box.SelectedIndex = i;
					return;
				}
			if(box.Items.Count > 0)
				box.SelectedIndex = 0;
		}

		protected int ListValue(ListBox box, int def)
		{
			hc.ClsBox item = box.SelectedItem as hc.ClsBox;
			return item == null ? def : item.value;
		}

		protected int ToInt(TextBox t)
		{
			return e.misc.ToInt(t);
		}

		/// <summary>
		/// Adds OK and Cancel below the last row and sizes the dialog to fit.
		/// </summary>
		protected void AddButtons()
		{
			int y = NextY + 4;

			ok = new Button();
			ok.Name = "ok";
			ok.Text = "OK";
			ok.Location = new Point(FieldX + FieldW - 156, y);
			ok.Size = new Size(75, 23);
			ok.Click += new EventHandler(OkClick);
			Controls.Add(ok);

			cancel = new Button();
			cancel.Name = "cancel";
			cancel.Text = "Cancel";
			cancel.Location = new Point(FieldX + FieldW - 75, y);
			cancel.Size = new Size(75, 23);
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Click += new EventHandler(CancelClick);
			Controls.Add(cancel);

			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(FieldX + FieldW + 12, y + 23 + 12);
		}

		void OkClick(object sender, EventArgs ev)
		{
			SaveValues();
			DialogResult = DialogResult.OK;
		}

		void CancelClick(object sender, EventArgs ev)
		{
			if(ResultDlg) e.DlgResult = -1;
			DialogResult = DialogResult.Cancel;
		}

		void ListDoubleClick(object sender, EventArgs ev)
		{
			if(((ListBox)sender).SelectedIndex >= 0)
				ok.PerformClick();
		}

		/// <summary>
		/// The list text of form i: its number, name, method and action.
		/// </summary>
		protected string FormText(int i)
		{
			hc.ClsForm f = e.form != null && i < e.form.Length ? e.form[i] : null;
			string s = "Form " + i.ToString();

			if(f == null)
				return s;
			if(f.name != null && f.name.Length > 0)
				s += " (" + f.name + ")";
			s += f.method == hc.METHOD_POST ? ": POST " : ": GET ";
			if(f.action != null)
				s += f.action;
			return s;
		}

		/// <summary>
		/// Browses for a picture file and puts its name in the given text box.
		/// </summary>
		protected void BrowsePicture(TextBox t)
		{
			using(OpenFileDialog dlg = new OpenFileDialog()){
				dlg.Title = "Picture File";
				dlg.Filter = "Pictures (*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.wmf;*.emf)|"
					+ "*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.wmf;*.emf|All Files (*.*)|*.*";
				dlg.FileName = t.Text;
				dlg.CheckFileExists = true;
				if(dlg.ShowDialog(this) == DialogResult.OK)
					t.Text = dlg.FileName;
			}
		}
	}

	/// <summary>
	/// HtsSetFontSize. In/out: DlgInt1 = size (1 to 7, or -7 to 7 when relative), DlgInt2 =
	/// relative (0/1).
	/// </summary>
	internal class htsdlg_font_size : htsdlg_base
	{
		TextBox size;
		CheckBox relative;

		internal htsdlg_font_size(Htn e) : base(e, "Font Size", false)
		{
			size = AddText("size", "Size (1 to 7):", e.DlgInt1);
			relative = AddCheck("relative", "Relative (-7 to 7)", e.DlgInt2 != 0);
			AddButtons();
		}

		protected override void SaveValues()
		{
			e.DlgInt1 = ToInt(size);
			e.DlgInt2 = relative.Checked ? 1 : 0;
		}
	}

	/// <summary>
	/// HtsInsertPicture. In: DlgString1 = file, DlgInt3 = image form field (0/1). Out:
	/// DlgString1 = file, DlgInt1 = IsMap (0/1), DlgInt2 = align (0 bottom, 1 middle, 2 top, 3
	/// left, 4 right).
	/// </summary>
	internal class htsdlg_picture : htsdlg_base
	{
		TextBox file;
		ListBox align;
		CheckBox ismap;

		internal htsdlg_picture(Htn e) : base(e, e.DlgInt3 != 0 ? "Insert Image Field" : "Insert Picture", false)
		{
			file = AddText("file", "Picture file:", e.DlgString1, FieldW - 74);
			AddRowButton("browse", "Browse...", new EventHandler(BrowseClick));
			align = AddList("align", "Alignment:", 80, false);
			AddItem(align, "Bottom", 0);
			AddItem(align, "Middle", 1);
			AddItem(align, "Top", 2);
			AddItem(align, "Left", 3);
			AddItem(align, "Right", 4);
			SelectValue(align, 0);
			ismap = AddCheck("ismap", "Image map (ISMAP)", false);
			ismap.Enabled = e.DlgInt3 == 0;		// an image field has no map
			AddButtons();
		}

		void BrowseClick(object sender, EventArgs ev)
		{
			BrowsePicture(file);
		}

		protected override void SaveValues()
		{
			e.DlgString1 = file.Text.Trim();
			e.DlgInt1 = ismap.Enabled && ismap.Checked ? 1 : 0;
			e.DlgInt2 = ListValue(align, 0);
		}
	}

	/// <summary>
	/// HtsEditRule. In/out: DlgInt1 = width (percent), DlgInt2 = thickness (points), DlgInt3 =
	/// align (1024 left, 1 centre, 2 right).
	/// </summary>
	internal class htsdlg_rule : htsdlg_base
	{
		TextBox width, thickness;
		ListBox align;

		internal htsdlg_rule(Htn e) : base(e, "Horizontal Rule", false)
		{
			width = AddText("width", "Width (%):", e.DlgInt1);
			thickness = AddText("thickness", "Thickness (pt):", e.DlgInt2);
			align = AddList("align", "Alignment:", 50, false);
			AddItem(align, "Left", 1024);
			AddItem(align, "Center", 1);
			AddItem(align, "Right", 2);
			SelectValue(align, e.DlgInt3);
			AddButtons();
		}

		protected override void SaveValues()
		{
			e.DlgInt1 = ToInt(width);
			e.DlgInt2 = ToInt(thickness);
			e.DlgInt3 = ListValue(align, 1024);
		}
	}

	/// <summary>
	/// HtsInsertLink. In/out: DlgString1 = link text, DlgString2 = link picture (used when the
	/// text is empty), DlgString3 = href, DlgString4 = name. Out: DlgInt1 = IsMap (0/1).
	/// </summary>
	internal class htsdlg_link : htsdlg_base
	{
		TextBox text, picture, href, name;
		CheckBox ismap;

		internal htsdlg_link(Htn e) : base(e, "Insert Link", false)
		{
			text = AddText("text", "Link text:", e.DlgString1);
			picture = AddText("picture", "Or picture:", e.DlgString2, FieldW - 74);
			AddRowButton("browse", "Browse...", new EventHandler(BrowseClick));
			href = AddText("href", "Address (href):", e.DlgString3);
			name = AddText("name", "Name:", e.DlgString4);
			ismap = AddCheck("ismap", "Image map (ISMAP)", false);
			AddButtons();
		}

		void BrowseClick(object sender, EventArgs ev)
		{
			BrowsePicture(picture);
		}

		protected override void SaveValues()
		{
			e.DlgInt1 = ismap.Checked ? 1 : 0;
			e.DlgString1 = text.Text;
			e.DlgString2 = picture.Text.Trim();
			e.DlgString3 = href.Text.Trim();
			e.DlgString4 = name.Text.Trim();
		}
	}

	/// <summary>
	/// HtsUpdateLinkEx. In/out: DlgString3 = href, DlgString4 = name, DlgString5 = target.
	/// </summary>
	internal class htsdlg_link_data : htsdlg_base
	{
		TextBox href, name, target;

		internal htsdlg_link_data(Htn e) : base(e, "Edit Link", false)
		{
			href = AddText("href", "Address (href):", e.DlgString3);
			name = AddText("name", "Name:", e.DlgString4);
			target = AddText("target", "Target frame:", e.DlgString5);
			AddButtons();
		}

		protected override void SaveValues()
		{
			e.DlgString3 = href.Text.Trim();
			e.DlgString4 = name.Text.Trim();
			e.DlgString5 = target.Text.Trim();
		}
	}

	/// <summary>
	/// HtsInsertSelectField. In/out: DlgInt1 = multiple choice (0/1), DlgInt2 = visible lines,
	/// DlgString1 = name. The caller keeps the lines within 1 to 20.
	/// </summary>
	internal class htsdlg_select_field : htsdlg_base
	{
		TextBox name, lines;
		CheckBox multiple;

		internal htsdlg_select_field(Htn e) : base(e, "Selection Field", false)
		{
			name = AddText("name", "Name:", e.DlgString1);
			lines = AddText("lines", "Visible lines:", e.DlgInt2);
			multiple = AddCheck("multiple", "Multiple choice", e.DlgInt1 != 0);
			AddButtons();
		}

		protected override void SaveValues()
		{
			e.DlgInt1 = multiple.Checked ? 1 : 0;
			e.DlgInt2 = ToInt(lines);
			e.DlgString1 = name.Text.Trim();
		}
	}

	/// <summary>
	/// HtsInsertButtonField. In/out: DlgInt1 = type (hc.FTYPE_*; -1 in gives the first one),
	/// DlgInt2 = checked (0/1), DlgString1 = name, DlgString2 = value.
	/// </summary>
	internal class htsdlg_button_field : htsdlg_base
	{
		ListBox type;
		TextBox name, value;
		CheckBox check;

		internal htsdlg_button_field(Htn e) : base(e, "Button Field", false)
		{
			type = AddList("type", "Type:", 66, false);
			AddItem(type, "Radio button", hc.FTYPE_RADIO);
			AddItem(type, "Check box", hc.FTYPE_CHECKBOX);
			AddItem(type, "Submit button", hc.FTYPE_SUBMIT);
			AddItem(type, "Reset button", hc.FTYPE_RESET);
			name = AddText("name", "Name:", e.DlgString1);
			value = AddText("value", "Value:", e.DlgString2);
			check = AddCheck("checked", "Initially checked", e.DlgInt2 != 0);
			type.SelectedIndexChanged += new EventHandler(TypeChanged);
			SelectValue(type, e.DlgInt1);
			AddButtons();
		}

		// Only radio buttons and check boxes can start checked.
		void TypeChanged(object sender, EventArgs ev)
		{
			int t = ListValue(type, -1);
			check.Enabled = t == hc.FTYPE_RADIO || t == hc.FTYPE_CHECKBOX;
		}

		protected override void SaveValues()
		{
			e.DlgInt1 = ListValue(type, hc.FTYPE_RADIO);
			e.DlgInt2 = check.Checked ? 1 : 0;
			e.DlgString1 = name.Text.Trim();
			e.DlgString2 = value.Text;
		}
	}

	/// <summary>
	/// HtsInsertTextField. In/out: DlgInt1 = type (hc.FTYPE_TEXT, PASSWORD, TEXTAREA or HIDDEN;
	/// -1 in gives text), DlgInt2 = columns, DlgInt3 = max length, DlgInt4 = rows, DlgString1 =
	/// name. The caller inserts nothing for under 1 column or a text area under 2 rows, so OK
	/// raises those to the minimum.
	/// </summary>
	internal class htsdlg_text_field : htsdlg_base
	{
		ListBox type;
		TextBox name, cols, max, rows;

		internal htsdlg_text_field(Htn e) : base(e, "Text Field", false)
		{
			type = AddList("type", "Type:", 66, false);
			AddItem(type, "Text", hc.FTYPE_TEXT);
			AddItem(type, "Password", hc.FTYPE_PASSWORD);
			AddItem(type, "Text area", hc.FTYPE_TEXTAREA);
			AddItem(type, "Hidden", hc.FTYPE_HIDDEN);
			name = AddText("name", "Name:", e.DlgString1);
			cols = AddText("cols", "Columns:", e.DlgInt2);
			max = AddText("max", "Max length:", e.DlgInt3);
			rows = AddText("rows", "Rows:", e.DlgInt4);
			type.SelectedIndexChanged += new EventHandler(TypeChanged);
			SelectValue(type, e.DlgInt1);
			AddButtons();
		}

		// Only a text area has rows.
		void TypeChanged(object sender, EventArgs ev)
		{
			rows.Enabled = ListValue(type, -1) == hc.FTYPE_TEXTAREA;
		}

		protected override void SaveValues()
		{
			e.DlgInt1 = ListValue(type, hc.FTYPE_TEXT);
			e.DlgInt2 = ToInt(cols);
			e.DlgInt3 = ToInt(max);
			e.DlgInt4 = ToInt(rows);
			e.DlgString1 = name.Text.Trim();
		}
	}

	/// <summary>
	/// HtsSetFormId. In: DlgInt1 = current form id. Out: DlgResult = chosen form id, -1 on
	/// cancel.
	/// </summary>
	internal class htsdlg_set_form : htsdlg_base
	{
		ListBox form;

		internal htsdlg_set_form(Htn e) : base(e, "Set Form", true)
		{
			AddLabel("Form for the current fields:", LabelX, NextY, FieldX + FieldW - LabelX);
			NextY += 24;
			form = AddList("form", null, 120, true);
			for(int i = 0; i < e.TotalForms; i++)
				AddItem(form, FormText(i), i);
			SelectValue(form, e.DlgInt1);
			AddButtons();
		}

		protected override void SaveValues()
		{
			e.DlgResult = ListValue(form, -1);
		}
	}

	/// <summary>
	/// HtsEditFormId. Out: DlgResult = form index to edit, e.TotalForms for a new form, -1 on
	/// cancel.
	/// </summary>
	internal class htsdlg_form_list : htsdlg_base
	{
		ListBox form;

		internal htsdlg_form_list(Htn e) : base(e, "Select Form", true)
		{
			AddLabel("Form to edit:", LabelX, NextY, FieldX + FieldW - LabelX);
			NextY += 24;
			form = AddList("form", null, 120, true);
			for(int i = 0; i < e.TotalForms; i++)
				AddItem(form, FormText(i), i);
			AddItem(form, "(New form)", e.TotalForms);
			SelectValue(form, 0);
			AddButtons();
		}

		protected override void SaveValues()
		{
			e.DlgResult = ListValue(form, -1);
		}
	}

	/// <summary>
	/// HtsEditFormId. In: DlgInt1 = form index (e.TotalForms or more for a new form). Out:
	/// DlgInt2 = method (hc.METHOD_POST or METHOD_GET), DlgString1 = action.
	/// </summary>
	internal class htsdlg_form_edit : htsdlg_base
	{
		TextBox action;
		RadioButton get, post;

		internal htsdlg_form_edit(Htn e) : base(e, "Form", false)
		{
			int id = e.DlgInt1;
			hc.ClsForm f = null;

			if(id >= 0 && id < e.TotalForms && e.form != null && id < e.form.Length)
				f = e.form[id];
			Text = f != null ? "Edit Form " + id.ToString() : "New Form";

			action = AddText("action", "Action (URL):", f != null ? f.action : "");
			AddLabel("Method:", LabelX, NextY, FieldX - LabelX - 4);
			get = AddRadio("get", "GET", f == null || f.method != hc.METHOD_POST);
			post = AddRadio("post", "POST", f != null && f.method == hc.METHOD_POST);
			AddButtons();
		}

		protected override void SaveValues()
		{
			e.DlgInt2 = post.Checked ? hc.METHOD_POST : hc.METHOD_GET;
			e.DlgString1 = action.Text.Trim();
		}
	}

	/// <summary>
	/// HtsAddSelectionItem. In/out: DlgInt1 = selected (0/1), DlgInt2 = insert at the selected
	/// item (0 appends), DlgString1 = item text, DlgString2 = value.
	/// </summary>
	internal class htsdlg_add_sel_item : htsdlg_base
	{
		TextBox text, value;
		CheckBox selected, insert;

		internal htsdlg_add_sel_item(Htn e) : base(e, "Add Selection Item", false)
		{
			text = AddText("text", "Item text:", e.DlgString1);
			value = AddText("value", "Value:", e.DlgString2);
			selected = AddCheck("selected", "Selected", e.DlgInt1 != 0);
			insert = AddCheck("insert", "Insert at the current item", e.DlgInt2 != 0);
			AddButtons();
		}

		protected override void SaveValues()
		{
			e.DlgInt1 = selected.Checked ? 1 : 0;
			e.DlgInt2 = insert.Checked ? 1 : 0;
			e.DlgString1 = text.Text;
			e.DlgString2 = value.Text;
		}
	}

	/// <summary>
	/// HtsSetFontDlg. Out: DlgResult = font slot (hc.FONT_TEXT to FONT_TOTAL-1), -1 on cancel.
	/// The names come from hc.FontDesc.
	/// </summary>
	internal class htsdlg_select_font_ele : htsdlg_base
	{
		ListBox font;

		internal htsdlg_select_font_ele(Htn e) : base(e, "Select Element Font", true)
		{
			AddLabel("Element whose font to set:", LabelX, NextY, FieldX + FieldW - LabelX);
			NextY += 24;
			font = AddList("font", null, 200, true);
			for(int i = 0; i < hc.FONT_TOTAL; i++)
				AddItem(font, hc.FontDesc[i], i);
			SelectValue(font, hc.FONT_TEXT);
			AddButtons();
		}

		protected override void SaveValues()
		{
			e.DlgResult = ListValue(font, -1);
		}
	}

	/// <summary>
	/// HtsSetLinkInfoDlg. In: e.LinkStyle, e.LinkColor. Out: DlgInt1 = link style (1 underline,
	/// 2 bold, 4 italic, 8 strikeout; other bits of e.LinkStyle are kept), DlgColor1 = link
	/// colour, picked through CMisc.DlgEditColor.
	/// </summary>
	internal class htsdlg_select_link_attrib : htsdlg_base
	{
		CheckBox bold, italic, underline, strike;
		Panel color;
		Color LinkColor;

		internal htsdlg_select_link_attrib(Htn e) : base(e, "Link Appearance", false)
		{
			int style = e.LinkStyle;

			bold = AddCheck("bold", "Bold", (style & 2) != 0);
			italic = AddCheck("italic", "Italic", (style & 4) != 0);
			underline = AddCheck("underline", "Underline", (style & 1) != 0);
			strike = AddCheck("strike", "Strikeout", (style & 8) != 0);
			NextY += 4;

			AddLabel("Color:", LabelX, NextY, FieldX - LabelX - 4);
			LinkColor = e.LinkColor;
			color = new Panel();
			color.Name = "color";
			color.BorderStyle = BorderStyle.FixedSingle;
			color.Location = new Point(FieldX, NextY);
			color.Size = new Size(40, 23);
			color.BackColor = LinkColor;
			Controls.Add(color);
			NextY += RowH;
			AddRowButton("pick", "Color...", new EventHandler(PickClick));
			AddButtons();
		}

		void PickClick(object sender, EventArgs ev)
		{
			Color c = e.misc.DlgEditColor(this, LinkColor, true);
			if(!e.DlgCancel){
				LinkColor = c;
				color.BackColor = c;
			}
		}

		protected override void SaveValues()
		{
			int style = e.LinkStyle & ~15;

			if(underline.Checked) style |= 1;
			if(bold.Checked) style |= 2;
			if(italic.Checked) style |= 4;
			if(strike.Checked) style |= 8;
			e.DlgInt1 = style;
			e.DlgColor1 = LinkColor;
		}
	}
}
