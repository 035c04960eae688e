using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Runs every test body on one Windows Forms thread, as a host program would, and plays the user
// for the boxes and dialogs that open meanwhile: the "Evaluation Message" box gets its OK pressed,
// and a test's own answers handle the other forms.
static class Ui
{
	static Form host;
	static readonly List<Func<Form, bool>> answers = new List<Func<Form, bool>>();
	internal static int EvalBoxes;

	// Started on first use, not in a static constructor: the UI thread reads this class's fields.
	static void Start()
	{
		var ready = new ManualResetEvent(false);
		var t = new Thread(() =>
		{
			host = new Form { ShowInTaskbar = false, Opacity = 0 };
			host.Load += (s, e) => { ready.Set(); host.Hide(); };
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) => Answer();
			timer.Start();
			Application.Run(host);
		});
		t.SetApartmentState(ApartmentState.STA);
		t.IsBackground = true;
		t.Start();
		ready.WaitOne();
	}

	// What a user does with each open form: OK on the evaluation box, else the first answer that
	// takes the form.
	static void Answer()
	{
		foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) {
			if (f == host || !f.Visible) continue;
			if (f.Text == "Evaluation Message") {
				EvalBoxes++;
				Click(f, "OK");
				continue;
			}
			for (int i = 0; i < answers.Count; i++)
				if (answers[i](f)) { answers.RemoveAt(i); break; }
		}
	}

	/// <summary>
	/// Runs body on the UI thread; answer handles one form that opens meanwhile.
	/// </summary>
	internal static void Run(Action body, params Func<Form, bool>[] answer)
	{
		Exception error = null;
		if (host == null) Start();
		host.Invoke((Action)(() =>
		{
			answers.Clear();
			answers.AddRange(answer);
			try { body(); } catch (Exception ex) { error = ex; }
		}));
		if (error != null) throw new Exception(error.Message, error);
	}

	/// <summary>
	/// Presses the button whose text (without the accelerator mark) is text.
	/// </summary>
	internal static void Click(Control form, string text)
	{
		Button b = All(form).OfType<Button>().First(x => x.Text.Replace("&", "") == text);
		b.PerformClick();
	}

	internal static IEnumerable<Control> All(Control c)
	{
		foreach (Control x in c.Controls) {
			yield return x;
			foreach (Control y in All(x)) yield return y;
		}
	}

	/// <summary>
	/// An answer for a message box whose text contains text: presses button. Mono's box paints its
	/// text, which it keeps in a field.
	/// </summary>
	internal static Func<Form, bool> Box(string text, string button)
	{
		return f => {
			var fi = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			if (fi == null || !((string)fi.GetValue(f)).Contains(text)) return false;
			Click(f, button);
			return true;
		};
	}

	/// <summary>
	/// An answer for the dialog of type T: fill sets its controls, then OK is pressed.
	/// </summary>
	internal static Func<Form, bool> Dialog<T>(Action<T> fill) where T : Form
	{
		return f => {
			if (!(f is T)) return false;
			fill((T)f);
			((Button)f.Controls.Find("ok", true)[0]).PerformClick();
			return true;
		};
	}

	/// <summary>
	/// The document saved as HTML to a string.
	/// </summary>
	internal static string Save(Htn htn)
	{
		Xunit.Assert.True(htn.HtsSave(1, null, out string html));
		return html;
	}

	internal static bool Has(string html, string pattern)
	{
		return System.Text.RegularExpressions.Regex.IsMatch(html, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
	}

	internal static T Find<T>(Form f, string name) where T : Control
	{
		return (T)f.Controls.Find(name, true)[0];
	}

	/// <summary>
	/// A new editor (tern, else the add-on's own) with the add-on on it, inside a shown window,
	/// holding html when it is given.
	/// </summary>
	internal static Htn NewHtn(string html = null, Tern tern = null)
	{
		Form f = new Form { Width = 640, Height = 480, ShowInTaskbar = false };
		tern = tern ?? Htn.HtnTern();
		tern.Dock = DockStyle.Fill;
		f.Controls.Add(tern);
		f.Show();
		var h = new Htn(tern);
		if (html != null) Xunit.Assert.True(h.HtsRead(1, null, html, null));
		return h;
	}

	internal static int Served;

	/// <summary>
	/// A web server on the loopback address that answers every request with page (with status 404
	/// for /missing) and counts the requests in Served. Returns its address, ending in '/'.
	/// </summary>
	internal static string Serve(string page)
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
		l.Stop();
		var server = new HttpListener();
		server.Prefixes.Add(url);
		server.Start();
		new Thread(() => {
			while (true) {
				HttpListenerContext c = server.GetContext();
				Interlocked.Increment(ref Served);
				byte[] b = System.Text.Encoding.ASCII.GetBytes(page);
				if (c.Request.Url.AbsolutePath == "/missing") c.Response.StatusCode = 404;
				c.Response.OutputStream.Write(b, 0, b.Length);
				c.Response.Close();
			}
		}) { IsBackground = true }.Start();
		return url;
	}

	internal static string Dir()
	{
		string d = Path.Combine(Path.GetTempPath(), "htn" + Guid.NewGuid().ToString("N").Substring(0, 8));
		Directory.CreateDirectory(d);
		return d;
	}
}
