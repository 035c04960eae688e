using System.IO;
using CalvoTia.HT;
using Xunit;

// Paths with '/' as this system writes them: where a job splits one, and where it joins one.
public class PathTests
{
	[Fact]
	public void SplitPaths()
	{
		string dir = Ui.Dir(), docs = Path.Combine(dir, "docs"), cur = Path.Combine(dir, "cur.htm");
		string sky = LinkPictureTests.Png(dir, "sky.png"), url = Ui.Serve("<p>served</p>");
		Directory.CreateDirectory(docs);
		File.WriteAllText(Path.Combine(docs, "longname.rtf"), @"{\rtf1 text\par}");
		File.WriteAllText(cur, "<p><a href=\"cur.htm#end\">go</a></p><p><a name=\"end\">end</a></p>");
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			htn.tern.ReadTerFile(Path.Combine(docs, "longname.rtf"));
			htn.tern.TerInsertPictureFile(sky, true, 0, true);
			Assert.True(htn.HtsRtfToHtml(""));                       // the picture goes beside the document
			Assert.Contains("src=\"" + Path.Combine(docs, "long_1.JPG") + "\"", Ui.Save(htn));
			Assert.True(File.Exists(Path.Combine(docs, "long_1.JPG")));

			var t = new UserTern();
			htn = Ui.NewHtn(null, t);
			Assert.True(htn.HtsRead(0, cur, null, null));
			Assert.True(htn.HtsGetCurPath(out string path) && path == dir);
			string got = "";
			htn.InternalLink += (s, n) => got += "internal " + n;
			htn.Link += (s, n) => got += "link " + n;
			Assert.True(htn.HtsSetReadOnly(true));
			t.ClickLine(0);
			Assert.Equal("internal cur.htm#end", got);
			Assert.True(htn.HtsSetReadOnly(false));
			Assert.True(htn.HtsInsertPicture(sky, 0, false, false, true) > 0);
			htn.HtsSetFlags(true, 4);
			Assert.Contains("src=\"sky.png\"", Ui.Save(htn));

			Htn web = Ui.NewHtn();
			Assert.True(web.HtsRead(0, url + "page.htm", null, null));
			Assert.True(web.HtsRead(0, cur, null, null));            // from the disk, not the server
			Assert.Contains(">go<", Ui.Save(web));
		});
	}

	[Fact]
	public void JoinPaths()
	{
		string dir = Ui.Dir(), dl = Path.Combine(dir, "dl"), url = Ui.Serve("<p>served <img src=\"p.png\"></p>");
		LinkPictureTests.Png(dir, "shell.png");
		Directory.CreateDirectory(dl);
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			htn.ProjectFolder = dir;
			int pict = 0;
			htn.PictId += (s, p) => pict = p;
			Assert.True(htn.HtsRead(1, null, "<p><img src=\"shell.png\"></p>", null));
			Assert.True(pict > 0);
			Assert.True(htn.HtsRead(0, url + "page.htm", null, null));   // its picture lands in the project folder
			Assert.NotEmpty(Directory.GetFiles(dir, "hts_tmp*.png"));
			Assert.True(htn.misc.MakeHttpPath("https://h", "a.htm", out string joined) && joined == "https://h/a.htm");   // a bare https host
			try {
				Assert.True(htn.HtsSetDownloadDir(dl));
				Assert.True(htn.HtsInternetGet(url + "a.htm", Path.Combine(dir, "a.htm"), true));
				Assert.Single(Directory.GetFiles(dl, "HTS_*.tmp"));
			}
			finally { htn.HtsSetDownloadDir(""); }
		});
	}
}
