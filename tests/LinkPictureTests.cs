using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using CalvoTia.HT;
using Xunit;

public class LinkPictureTests
{
	static string Png(string dir, string name)
	{
		string file = Path.Combine(dir, name);
		using (var b = new Bitmap(20, 10)) {
			using (var g = Graphics.FromImage(b)) g.Clear(Color.Red);
			b.Save(file, ImageFormat.Png);
		}
		return file;
	}

	static string Html(Htn htn)
	{
		Assert.True(htn.HtsSave(1, null, out string html));
		return html;
	}

	[Fact]
	public void LinkInsertGetUpdate()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsInsertLink("Home", null, "index.htm", null, false, true));
			Assert.Matches("<a href=\"index.htm\">(<[^>]*>)*Home(<[^>]*>)*</a>", Html(htn));
			htn.tern.SetTerCursorPos(0, 1, false);
			Assert.True(htn.HtsGetLinkData(out string href, out string name));
			Assert.Equal("index.htm", href);
			Assert.True(htn.HtsUpdateLinkEx("b.htm", null, "main", true));
			Assert.True(htn.HtsGetLinkDataEx(out href, out name, out string target));
			Assert.Equal("b.htm", href);
			Assert.Equal("main", target);
			Assert.Contains("href=\"b.htm\" target=\"main\"", Html(htn));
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
}
