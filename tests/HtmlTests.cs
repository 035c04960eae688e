using System.Text.RegularExpressions;
using CalvoTia.HT;
using Xunit;

public class HtmlTests
{
	[Fact]
	public void ReadThenSave()
	{
		Ui.Run(() => {
			Htn htn = Ui.NewHtn();
			Assert.True(htn.HtsRead(1, null, "<h1>Title</h1><p>Hello <b>bold</b></p>", null));
			Assert.True(htn.HtsSave(1, null, out string html));
			Assert.Matches(new Regex("<h1[^>]*>((?!</h1>).)*Title((?!</h1>).)*</h1>", RegexOptions.IgnoreCase | RegexOptions.Singleline), html);
			Assert.Matches(new Regex("<b>((?!</b>).)*bold((?!</b>).)*</b>", RegexOptions.IgnoreCase | RegexOptions.Singleline), html);
		});
	}
}
