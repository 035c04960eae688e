using System.IO;
using System.Text.RegularExpressions;
using CalvoTia.HT;
using Xunit;

public class RtfTests
{
	const string Rtf = @"{\rtf1\ansi{\fonttbl{\f0 Times New Roman;}}{\colortbl;\red255\green0\blue0;}{\fs48 Big}\par Normal \b bold\b0  caf\'e9 \{x\}\par"
		+ @"{\pntext\'b7\tab}{\*\pn\pnlvlblt\pnindent0{\pntxtb\'b7}}\li720\fi-360 item\par}";

	static string Write(string text)
	{
		string file = Path.Combine(Ui.Dir(), "doc.rtf");
		File.WriteAllText(file, text);
		return file;
	}

	[Fact]
	public void Convert()
	{
		string file = Write(Rtf);
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.tern.ReadTerFile(file));
			htn.HtsSetFlags(true, hc.HFLAG_NO_DIV);
			Assert.True(htn.HtsRtfToHtml(""));
			Assert.False(htn.HtsModified());
			Assert.True(htn.HtsSave(1, null, out string html));
			Assert.True(Ui.Has(html, "<h1>.*Big.*</h1>\\s*<p[^>]*>.*Normal <b>bold</b>\\s*caf&eacute; {x}.*</p>\\s*<ul[^>]*>\\s*<li[^>]*>.*item.*</li>\\s*</ul>"), html);
		});
	}

	[Fact]
	public void OpenRtfThroughDialog()
	{
		string file = Write(Rtf);
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsCommand(hc.HTM_OPEN));
			Assert.Equal(file, htn.HtsGetFileName());
			Assert.True(htn.HtsSave(1, null, out string html));
			// the RTF filter converts with flag 1: no heading detection
			Assert.DoesNotMatch("<h[1-7]", html);
			Assert.True(Ui.Has(html, "Big.*Normal <b>bold</b>.*<li[^>]*>.*item"), html);
		}, ReadWriteTests.FileDialog(file, 2));
	}

	// Heading levels follow HtsFont's sizes (24 h1, 18 h2, 14 h3 by default); flag 1 turns them
	// off. A bullet paragraph is a list item.
	[Fact]
	public void HeadingRule()
	{
		string file = Write(@"{\rtf1{\fs48 A}\par{\fs36 B}\par{\fs28 C}\par{\fs26 D}\par{\fs24 E}\par}");
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			htn.tern.ReadTerFile(file);
			htn.HtsRtfToHtmlEx("", 0);
			htn.HtsSave(1, null, out string html);
			Assert.True(Ui.Has(html, "<h1>.*A.*</h1>\\s*<h2>.*B.*</h2>\\s*<h3>.*C.*</h3>\\s*<h4>.*D.*</h4>"), html);
			Assert.DoesNotMatch("<h[1-7]>[^\\n]*E", html);
			htn.tern.ReadTerFile(file);
			htn.HtsRtfToHtmlEx("", 1);
			htn.HtsSave(1, null, out html);
			Assert.DoesNotMatch("<h[1-7]", html);
		});
	}

	[Fact]
	public void Reformat()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			htn.HtsRead(1, null, "<h2>Head</h2><p>Some <i>text</i></p><blockquote>quote</blockquote><p>end</p>", null);
			htn.HtsSave(1, null, out string before);
			Assert.True(htn.HtsReformat());
			htn.HtsSave(1, null, out string after);
			Assert.Equal(Regex.Replace(before, "[0-9.]+mm", "mm"), Regex.Replace(after, "[0-9.]+mm", "mm"));
			Assert.True(htn.HtsCommand(hc.HTM_REFORMAT));
			htn.HtsSave(1, null, out after);
			Assert.True(Ui.Has(after, "<h2>.*Head.*</h2>\\s*<p[^>]*>.*Some.*<i>text</i>"), after);
		});
	}

	// A document that was not read as HTML is saved as RTF, and keeps its name.
	[Fact]
	public void SaveAsRtf()
	{
		string file = Write(Rtf), outFile = Path.Combine(Ui.Dir(), "out.rtf");
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			htn.tern.ReadTerFile(file);
			string name = htn.HtsGetFileName();
			Assert.True(htn.HtsSave(0, outFile, out _));
			Assert.StartsWith(@"{\rtf1", File.ReadAllText(outFile));
			Assert.Equal(name, htn.HtsGetFileName());
		});
	}
}
