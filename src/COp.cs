using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CalvoTia.HT.Tests")]

namespace CalvoTia.HT
{
	/// <summary>
	/// Base of the parts (edit, inp, outp, misc, mnu, scr, img, init): the Win32 shapes and calls
	/// they use, written in managed code so that they also run under Mono, and the colour helpers.
	/// </summary>
	internal class COp : CFct
	{
		internal COp(Htn Htn) : base(Htn)
		{
		}

		internal struct RECT
		{
			internal int left;
			internal int top;
			internal int right;
			internal int bottom;
		}

		internal struct MSG
		{
			internal IntPtr hwnd;
			internal int message;
			internal IntPtr wParam;
			internal IntPtr lParam;
			internal int time;
			internal Point pt;
		}

		/// <summary>
		/// The window calls the parts make, done on this process's Windows Forms windows, whose
		/// handles map back through Control.FromHandle. A form has no window class here, so
		/// FindWindow finds the open form whose Name is the class name; GetWindow with 5 (GW_CHILD)
		/// gives its first child control, and SendMessage does 177, 194 and 183 (select, replace the
		/// selection, scroll to the caret) on a text box. So OurPrintf writes to an open form named
		/// DBWin and sends nothing when there is none. A memory DC is the handle of a small bitmap's
		/// Graphics, which Graphics.FromHdc accepts for measuring text.
		/// </summary>
		internal static class Win32
		{
			static Dictionary<IntPtr, Graphics> dcs = new Dictionary<IntPtr, Graphics>();

			internal static bool MessageBeep(int type)
			{
				System.Media.SystemSounds.Beep.Play();
				return true;
			}
			internal static IntPtr FindWindow(string ClassName, string WindowName)
			{
				foreach (Form f in Application.OpenForms)
					if (f.Name == ClassName && (WindowName == null || f.Text == WindowName))
						return f.Handle;
				return IntPtr.Zero;
			}
			internal static IntPtr GetWindow(IntPtr hWnd, int cmd)
			{
				Control c = Control.FromHandle(hWnd);
				if (cmd != 5 || c == null || c.Controls.Count == 0)
					return IntPtr.Zero;
				return c.Controls[0].Handle;
			}
			internal static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
			{
				TextBoxBase t = Control.FromHandle(hWnd) as TextBoxBase;
				if (t != null && msg == 177)
				{
					int start = Math.Min((int)wParam, t.TextLength);
					t.Select(start, Math.Min((int)lParam, t.TextLength) - start);
				}
				else if (t != null && msg == 183)
					t.ScrollToCaret();
				return IntPtr.Zero;
			}
			internal static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam)
			{
				TextBoxBase t = Control.FromHandle(hWnd) as TextBoxBase;
				if (t != null && msg == 194)
					t.SelectedText = lParam;
				return IntPtr.Zero;
			}
			internal static IntPtr CreateCompatibleDC(IntPtr hdc)
			{
				Graphics g = Graphics.FromImage(new Bitmap(1, 1));
				IntPtr dc = g.GetHdc();
				dcs[dc] = g;
				return dc;
			}
			internal static bool DeleteDC(IntPtr hdc)
			{
				Graphics g;
				if (!dcs.TryGetValue(hdc, out g)) return false;
				dcs.Remove(hdc);
				g.ReleaseHdc(hdc);
				g.Dispose();
				return true;
			}
		}

		/// <summary>
		/// Drops the pending messages in the range. The message queue belongs to Windows Forms here,
		/// so the pending input is handled and none is left to report.
		/// </summary>
		internal static bool PeekMessage(out MSG msg, IntPtr hWnd, int min, int max, int remove)
		{
			msg = new MSG();
			Application.DoEvents();
			return false;
		}

		internal static int HIWORD(int x)
		{
			return (x >> 16) & 0xFFFF;
		}

		/// <summary>
		/// A COLORREF holds red in the low byte and blue in bits 16-23.
		/// </summary>
		internal static Color ToColor(int ColorRef)
		{
			return ColorTranslator.FromWin32(ColorRef);
		}
		internal static int ToColorRef(Color color)
		{
			return ColorTranslator.ToWin32(color);
		}

		/// <summary>
		/// Compares the red, green and blue values only, so a named colour equals the same RGB value.
		/// </summary>
		internal static bool IsSameColor(Color color1, Color color2)
		{
			return color1.R == color2.R && color1.G == color2.G && color1.B == color2.B;
		}
	}
}
