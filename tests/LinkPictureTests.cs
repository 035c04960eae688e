using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CalvoTia.HT;
using Xunit;

public class LinkPictureTests
{
	internal static string Png(string dir, string name)
	{
		string file = Path.Combine(dir, name);
		using (var b = new Bitmap(20, 10)) {
			using (var g = Graphics.FromImage(b)) g.Clear(Color.Red);
			b.Save(file, ImageFormat.Png);
		}
		return file;
	}

	[Fact]
	public void LinkInsertGetUpdate()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsInsertLink("Home", null, "index.htm", null, false, true));
			Assert.Matches("<a href=\"index.htm\">(<[^>]*>)*Home(<[^>]*>)*</a>", Ui.Save(htn));
			htn.tern.SetTerCursorPos(0, 1, false);
			Assert.True(htn.HtsGetLinkData(out string href, out string name));
			Assert.Equal("index.htm", href);
			Assert.True(htn.HtsUpdateLinkEx("b.htm", null, "main", true));
			Assert.True(htn.HtsGetLinkDataEx(out href, out name, out string target));
			Assert.Equal("b.htm", href);
			Assert.Equal("main", target);
			Assert.Contains("href=\"b.htm\" target=\"main\"", Ui.Save(htn));
			Assert.True(htn.HtsUpdateLinkEx(null, "start", "side", true));
			Assert.Contains("<a name=\"start\" target=\"side\">", Ui.Save(htn));
		});
	}

	[Fact]
	public void PictureInsertSaveRead()
	{
		Ui.Run(() => {
			string dir = Ui.Dir(), page = Path.Combine(dir, "page.htm");
			Png(dir, "a.png");
			File.WriteAllText(page, "<p>x</p>");
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(0, page, null, null));
			int fired = 0;
			htn.Picture += (object s, ref string f) => { fired++; return 0; };
			int pict = htn.HtsInsertPicture("a.png", 0, false, false, true);
			Assert.True(pict > 0);
			Assert.Equal(1, fired);
			Assert.True(htn.HtsSave(0, page, out string html));
			Assert.Contains("<img src=\"a.png\" width=\"20\" height=\"10\" border=\"0\" alt=\"graphic\"", File.ReadAllText(page));

			Htn two = Ui.NewHtn();
			int id = 0;
			two.PictId += (s, p) => id = p;
			Assert.True(two.HtsRead(0, page, null, null));
			Assert.True(id > 0);
		});
	}

	// Pictures without a link name get the names SetPictFileName makes, saved where those names point.
	[Fact]
	public void PictureFileNamesAndSrcFlags()
	{
		string cwd = Directory.GetCurrentDirectory();
		try {
			Ui.Run(() => {
				string dir = Ui.Dir(), png = Png(dir, "a.png");
				Directory.SetCurrentDirectory(dir);
				Htn htn = Ui.NewHtn();
				htn.tern.TerInsertPictureFile(png, false, 0, true);
				Assert.True(htn.HtsSaveFromTer(true, Path.Combine(dir, "page.htm"), out string html, null));
				Assert.True(File.Exists(Path.Combine(dir, "page_1.JPG")));
				Assert.Contains("src=\"" + Path.Combine(dir, "page_1.JPG") + "\"", File.ReadAllText(Path.Combine(dir, "page.htm")));

				htn = Ui.NewHtn();
				htn.tern.TerInsertPictureFile(png, false, 0, true);
				htn.PictureNamePrefix = "pic";
				htn.SrcTagFolder = "imgs";
				string saved = null;
				htn.SavePicture += (object s, ref string f) => saved = f;
				Assert.Contains("src=\"imgs/pic1.JPG\"", Ui.Save(htn));
				Assert.Equal("imgs/pic1.JPG", saved);
				Assert.True(File.Exists(Path.Combine(dir, "pic1.JPG")));

				htn = Ui.NewHtn();
				htn.tern.TerInsertPictureFile(png, false, 0, true);
				Assert.True(htn.HtsSetPictFileBase("b"));
				htn.SrcTagFolder = "imgs";
				htn.HtsSetFlags(true, 4);
				htn.HtsSetFlags2(true, 0x800);
				Assert.Contains("src=\"b1.BMP\"", Ui.Save(htn));
				Assert.True(File.Exists(Path.Combine(dir, "b1.BMP")));
				htn.SavePicture += (object s, ref string f) => f = "x.png";
				Assert.Contains("src=\"x.png\"", Ui.Save(htn));
			});
		}
		finally { Directory.SetCurrentDirectory(cwd); }
	}

	[Fact]
	public void PictureBackgroundReplaceAndMistakes()
	{
		Ui.Run(() => {
			string dir = Ui.Dir(), png = Png(dir, "a.png");
			using (var b = new Bitmap(40, 30)) b.Save(Path.Combine(dir, "big.png"), ImageFormat.Png);
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsSetBkPict(png));
			Assert.Contains("background=\"" + png + "\"", Ui.Save(htn));
			Assert.True(htn.HtsSetBkPict(""));
			Assert.DoesNotContain("background", Ui.Save(htn));

			int pict = 0;
			htn.PictId += (s, p) => pict = p;
			Assert.True(htn.HtsRead(1, null, "<p><img src=\"" + png + "\" width=\"30\" height=\"15\"></p>", null));
			Assert.True(htn.HtsSetPicture(pict, 0, Path.Combine(dir, "big.png")));
			Assert.Contains("<img src=\"" + png + "\" width=\"30\" height=\"15\"", Ui.Save(htn));
			Assert.False(htn.HtsSetPicture(pict, 0, Path.Combine(dir, "none.png")));
			Assert.NotEqual(pict, htn.HtsInsertPicture(png, 0, false, false, true));   // a new picture
			Assert.Equal(2, Regex.Matches(Ui.Save(htn), "<img ").Count);
			Assert.False(htn.HtsSetPicture(999, 0, png));
			Assert.Equal(0, htn.HtsInsertPicture(Path.Combine(dir, "none.png"), 0, false, false, true));
			Assert.Equal(12, htn.LastError);
		}, Ui.Box("Invalid Picture File", "OK"));
	}

	[Fact]
	public void PictureDialogAndMenu()
	{
		string png = null;
		Ui.Run(() => {
			png = Png(Ui.Dir(), "a.png");
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsCommand(hc.HTM_INSERT_PICT));
			Assert.Matches("<img src=\"" + png + "\"[^>]*align=\"middle\"", Ui.Save(htn));
		}, Ui.Dialog<htsdlg_picture>(d => { Ui.Find<TextBox>(d, "file").Text = png; Ui.Find<ListBox>(d, "align").SelectedIndex = 1; }));
	}

	[Fact]
	public void RuleInsertEdit()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			htn.tern.TerInsertText("text", 0, -1, false);
			Assert.False(htn.HtsEditRule(50, 2, 2, true));
			htn.tern.SetTerCursorPos(0, 0, false);
			Assert.True(htn.HtsInsertRule(true));
			Assert.Matches("<hr/?>", Ui.Save(htn));
			htn.tern.SetTerCursorPos(0, 0, false);
			Assert.True(htn.HtsEditRule(50, 2, 2, true));
			Assert.Matches("<hr size=\"2pt\" width=\"50%\" align=\"right\"", Ui.Save(htn));
			Assert.True(htn.HtsEditRule(500, 90, 1, true));
			Assert.Matches("<hr size=\"50pt\" width=\"100%\" align=\"center\"", Ui.Save(htn));
		});
	}

	[Fact]
	public void RuleMenusAndDialog()
	{
		string shown = null;
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsCommand(hc.HTM_INSERT_RULE));
			htn.tern.SetTerCursorPos(0, 0, false);
			Assert.True(htn.HtsMenuEnable(hc.HTM_EDIT_RULE));
			Assert.True(htn.HtsCommand(hc.HTM_EDIT_RULE));
			Assert.Equal("100", shown);
			Assert.Matches("<hr size=\"3pt\" width=\"40%\" align=\"left\"", Ui.Save(htn));
		}, Ui.Dialog<htsdlg_rule>(d => {
			shown = Ui.Find<TextBox>(d, "width").Text;
			Ui.Find<TextBox>(d, "width").Text = "40";
			Ui.Find<TextBox>(d, "thickness").Text = "3";
		}));
	}

	[Fact]
	public void LinkDialogsAndMenus()
	{
		string png = null;
		Ui.Run(() => {
			png = Png(Ui.Dir(), "a.png");
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsMenuEnable(hc.HTM_INSERT_LINK));
			Assert.True(htn.HtsCommand(hc.HTM_INSERT_LINK));
			Assert.Matches("<a href=\"p.htm\" name=\"n\">(<[^>]*>)*Go(<[^>]*>)*</a>", Ui.Save(htn));
			htn.tern.SetTerCursorPos(0, 1, false);
			Assert.True(htn.HtsMenuEnable(hc.HTM_EDIT_LINK));
			Assert.False(htn.HtsMenuEnable(hc.HTM_INSERT_LINK));
			Assert.False(htn.HtsInsertLink("x", null, "y.htm", null, false, true));
			Assert.True(htn.HtsCommand(hc.HTM_EDIT_LINK));
			Assert.True(htn.HtsGetLinkDataEx(out string href, out string name, out string target));
			Assert.Equal("q.htm|n|top", href + "|" + name + "|" + target);

			htn.tern.SetTerCursorPos(0, 2, false);
			htn.tern.TerInsertText("\r\n", 0, -1, false);
			Assert.True(htn.HtsInsertLink(null, png, "big.htm", null, false, true));
			Assert.Matches("<a href=\"big.htm\"><img src=\"" + png + "\"", Ui.Save(htn));
			htn.tern.SetTerCursorPos(1, 0, false);
			Assert.True(htn.HtsUpdateLink("c.htm", null, true));
			Assert.Matches("<a href=\"c.htm\"><img ", Ui.Save(htn));
		}, Ui.Dialog<htsdlg_link>(d => { Ui.Find<TextBox>(d, "text").Text = "Go"; Ui.Find<TextBox>(d, "href").Text = "p.htm"; Ui.Find<TextBox>(d, "name").Text = "n"; }),
		   Ui.Dialog<htsdlg_link_data>(d => {
			   Assert.Equal("p.htm", Ui.Find<TextBox>(d, "href").Text);
			   Ui.Find<TextBox>(d, "href").Text = "q.htm";
			   Ui.Find<TextBox>(d, "target").Text = "top";
		   }));
	}
}
