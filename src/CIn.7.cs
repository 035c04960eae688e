using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CalvoTia.HT
{
	using ClsHtmlGroup = hc.ClsHtmlGroup;
	using ClsHtsStyle = hc.ClsHtsStyle;
	using ClsHtml = hc.ClsHtml;

	internal partial class CIn : COp
	{

		/// <summary>
		/// Parses one inline style string into a new ClsHtsStyle. Each recognised property stores
		/// its value and sets a bit in PropUsed or Prop2Used, so callers can tell a set value from
		/// a default. It always returns true.
		/// </summary>
		internal bool GetStyleProps(ClsHtml html, string pProp, int PropLen, out ClsHtsStyle pStyle)
		{
			bool DoNothing = false;
			int i;

			bool decodeError = false;

			pStyle = new ClsHtsStyle( );

			// get substring with exact propBoundaries.
			pProp = pProp.Substring(0, PropLen);

			if( ExtractSpanStyleAttrib( pProp, "font-family", out e.TempString ) )
			{
				int family_len = e.TempString.Length;
				for( i = 0; i < family_len; i++ )
					if( e.TempString[i] == ',' ) break;
				// Only the first family before a comma is kept, and it is cut to at most 33
				// characters. For example, "Arial, sans-serif" becomes "Arial".
				if( i > 33 ) i = 33;
				e.TempString = e.TempString.Substring( 0, i );
				pStyle.TypeFace = e.TempString;
				pStyle.PropUsed |= 128;
			}

			if( ExtractSpanStyleAttrib( pProp, "font-style", out e.TempString ) )
				if( OurCmp( e.TempString, "italic" ) || OurCmp( e.TempString, "oblique" ) )
				{
					pStyle.FontStyles |= 4;
					pStyle.PropUsed |= 8;
				}

			if( ExtractSpanStyleAttrib( pProp, "font-weight", out e.TempString ) )
				if( OurCmp( e.TempString, "bold" ) ||
					OurCmp( e.TempString, "bolder" ) ||
					OurCmp( e.TempString, "600" ) ||
					OurCmp( e.TempString, "700" ) ||
					OurCmp( e.TempString, "800" ) ||
					OurCmp( e.TempString, "900" ) )
				{
					pStyle.FontStyles |= 2;
					pStyle.PropUsed |= 32;
				}

			if( ExtractSpanStyleAttrib( pProp, "font-size", out e.TempString ) )
			{

				//Scaling factors below conform to CSS Spec.
				int basesize = hc.FontSize[3] - 1;
				// The base size is one below hc.FontSize[3], times 20 to get twips. Each named
				// step divides or multiplies it by 1.25. For a base of 240 twips, "large" gives
				// 300 and "x-small" gives 153.
				basesize = basesize * 20;//	basesize is in twips
				double scalefactor = 1.25;

				if( OurCmp( e.TempString, "xx-small" ) )
				{
					pStyle.TwipsSize = (int)( basesize / scalefactor / scalefactor / scalefactor );
					pStyle.PropUsed |= 64;
				}
				else if( OurCmp( e.TempString, "x-small" ) )
				{
					pStyle.TwipsSize = (int)( basesize / scalefactor / scalefactor );
					pStyle.PropUsed |= 64;
				}
				else if( OurCmp( e.TempString, "small" ) )
				{
					pStyle.TwipsSize = (int)( basesize / scalefactor );
					pStyle.PropUsed |= 64;
				}
				else if( OurCmp( e.TempString, "medium" ) )
				{
					pStyle.TwipsSize = basesize;
					pStyle.PropUsed |= 64;
				}
				else if( OurCmp( e.TempString, "large" ) )
				{
					pStyle.TwipsSize = (int)( basesize * scalefactor );
					pStyle.PropUsed |= 64;
				}
				else if( OurCmp( e.TempString, "x-large" ) )
				{
					pStyle.TwipsSize = (int)( basesize * scalefactor * scalefactor );
					pStyle.PropUsed |= 64;
				}
				else if( OurCmp( e.TempString, "xx-large" ) )
				{
					pStyle.TwipsSize = (int)( basesize * scalefactor * scalefactor * scalefactor );
					pStyle.PropUsed |= 64;
				}
				else
				{
					int info_len = e.TempString.Length;
					// Units are tested by their last two characters. A bare number or an unknown
					// unit leaves TwipsSize and the size bit unset.
					if( info_len - 2 >= 0 && OurCmp( e.TempString.Substring( info_len - 2 ), "pt" ) )	//style uses points
					{
						e.TempString = e.TempString.Substring(0, info_len - 2);
						pStyle.TwipsSize = ToInt(e.TempString) * 20;
						pStyle.PropUsed |= 64;
					}
					else
					if( info_len - 2 >= 0 && OurCmp( e.TempString.Substring( info_len - 2), "px" ) )	//style uses pixels
					{
						e.TempString = e.TempString.Substring(0, info_len - 2);
						int pixels = ToInt(e.TempString);
						pStyle.TwipsSize = ScrToTwipsY(pixels);
						pStyle.PropUsed |= 64;
					}
					else
					if( info_len - 1 >= 0 && OurCmp( e.TempString.Substring( info_len - 1 ), "%" ) )	//style uses percentage
					{
						e.TempString = e.TempString.Substring(0, info_len - 1);
						int percent = ToInt(e.TempString);
						// A negative TwipsSize stands for a percentage, so 150% is stored as -150.
						// Code that reads TwipsSize has to treat negative values as percentages.
						pStyle.TwipsSize = -percent;			//% handled at the SetFont stage
						pStyle.PropUsed |= 64;
					}
				}
			}

			if( ExtractSpanStyleAttrib( pProp, "letter-spacing", out e.TempString ) )
			{
				e.TempString = e.TempString.Trim( );
				int ls_len = e.TempString.Length;
				int style_font_size = 0;
				if( ls_len - 2 >= 0 && OurCmp( e.TempString.Substring( ls_len - 2 ), "pt" ) )	//style uses points
				{
					e.TempString = e.TempString.Substring( 0, ls_len - 2 );
					pStyle.expand = ToInt( e.TempString ) * 20;
					pStyle.PropUsed |= 134217728;
				}
				else
				if( ls_len - 2 >= 0 && OurCmp( e.TempString.Substring( ls_len - 2 ), "px" ) )	//style uses pixels
				{
					e.TempString = e.TempString.Substring( 0, ls_len - 2 );
					int pixels = ToInt( e.TempString );
					pStyle.expand = this.ScrToTwipsY( pixels );
					pStyle.PropUsed |= 134217728;
				}
				else
				if( ls_len - 2 >= 0 && OurCmp( e.TempString.Substring( ls_len - 2 ), "em" ) )	//style uses em
				{
					e.TempString = e.TempString.Substring( 0, ls_len - 2 );
					double multipler = ToDouble( e.TempString );
					// An em spacing uses this style's own font size when font-size was set, which
					// happens earlier in this method. A percentage size (negative) is taken of the
					// first document font, which is used too when no size was set. With 1.5em and
					// 12pt this gives 240 * 1.5 = 360 twips.
					if( True( pStyle.PropUsed & 64 ) && pStyle.TwipsSize >= 0 )
						style_font_size = pStyle.TwipsSize;
					else
						style_font_size = e.HtsFont[0].PointSize * 20;//	must pre-calculate 20x for twips
					if( True( pStyle.PropUsed & 64 ) && pStyle.TwipsSize < 0 )
						style_font_size = style_font_size * -pStyle.TwipsSize / 100;
					pStyle.expand = (int)( style_font_size * multipler );
					pStyle.PropUsed |= 134217728;
				}
			}

			if( ExtractSpanStyleAttrib( pProp, "font-variant", out e.TempString ) )
				if( OurCmp( e.TempString, "small-caps" ) )
				{
					pStyle.FontStyles |= 131072;
					pStyle.PropUsed |= 16;
				}

			if( ExtractSpanStyleAttrib( pProp, "text-decoration", out e.TempString ) )
			{
				// StartsWith makes this check case-sensitive. Only the first keyword is tested, so
				// "underline line-through" sets underline only.
				if( e.TempString.StartsWith( "underline" ) )
				{
					pStyle.FontStyles |= 1;
					pStyle.PropUsed |= 1024;
				}
				if( e.TempString.StartsWith( "line-through" ) )
				{
					pStyle.FontStyles |= 8;
					pStyle.PropUsed |= 2048;
				}
			}

			if( ExtractSpanStyleAttrib( pProp, "visibility", out e.TempString ) )
				if( OurCmp( e.TempString, "hidden" ) )
				{
					pStyle.FontStyles |= 64;
					pStyle.PropUsed |= 16777216;	//visibility
				}


			if( ExtractSpanStyleAttrib( pProp, "margin", out e.TempString ) )
			{
				int MarginVal = SizeToTwips(e.TempString, true, true, ref decodeError);
				if(decodeError)
				{
					// When SizeToTwips sets decodeError, the value comes back as a negated
					// percentage. It is applied to the window width in pixels and then converted
					// to twips. For example, -10 with a width of 800 gives 80 pixels.
					MarginVal = (html.WinWidth * -MarginVal / 100);
					MarginVal = ScrToTwipsX(MarginVal);
				}

				//set lower bound for margin values
				if( MarginVal == 0 )
					MarginVal = 1;

				pStyle.SpaceAfter = pStyle.SpaceBefore = pStyle.RightIndent = pStyle.LeftIndent = MarginVal;
				// This sets the left, right, top and bottom margin bits together (1 | 2 | 1048576
				// | 2097152).
				pStyle.PropUsed |= 3145731;
			}

			// The per-side margins are read after the shorthand, so each one overrides the
			// shorthand value for its side.
			if( ExtractSpanStyleAttrib( pProp, "margin-left", out e.TempString ) )
			{
				int MarginVal = SizeToTwips( e.TempString, true, true, ref decodeError );
				if( decodeError )
				{
					MarginVal = ( html.WinWidth * -MarginVal / 100 );
					MarginVal = ScrToTwipsX( MarginVal );
				}
				pStyle.LeftIndent = MarginVal;
				pStyle.PropUsed |= 1;
			}

			if( ExtractSpanStyleAttrib( pProp, "margin-right", out e.TempString ) )
			{
				int MarginVal = SizeToTwips( e.TempString, true, true, ref decodeError );
				if( decodeError )
				{
					MarginVal = ( html.WinWidth * -MarginVal / 100 );
					MarginVal = ScrToTwipsX( MarginVal );
				}
				pStyle.RightIndent = MarginVal;
				pStyle.PropUsed |= 2;
			}

			if( ExtractSpanStyleAttrib( pProp, "margin-top", out e.TempString ) )
			{
				int MarginVal = SizeToTwips( e.TempString, true, true, ref decodeError );
				if( decodeError )
				{
					MarginVal = ( html.WinWidth * -MarginVal / 100 );
					MarginVal = ScrToTwipsX( MarginVal );
				}
				pStyle.SpaceBefore = MarginVal;
				pStyle.PropUsed |= 1048576;
			}

			if( ExtractSpanStyleAttrib( pProp, "margin-bottom", out e.TempString ) )
			{
				int MarginVal = SizeToTwips( e.TempString, true, true, ref decodeError );
				if( decodeError )
				{
					MarginVal = ( html.WinWidth * -MarginVal / 100 );
					MarginVal = ScrToTwipsX( MarginVal );
				}
				pStyle.SpaceAfter = MarginVal;
				pStyle.PropUsed |= 2097152;
			}

			if( ExtractSpanStyleAttrib( pProp, "color", out e.TempString ) )
			{
				pStyle.color = ExtractColor( e.TempString );
				pStyle.PropUsed |= 256;

			}

			if( ExtractSpanStyleAttrib( pProp, "background", out e.TempString ) )
			{

				if( strcmpi( e.TempString, "transparent" ) != 0 )
				{
					pStyle.BkColor = ExtractColor( e.TempString );
					if( IsSameColor( pStyle.BkColor, TE.tc.CLR_WHITE ) )
						pStyle.BkColor = TE.tc.CLR_WHITE_FORCE;
					pStyle.PropUsed |= 512;
				}

			}

			// background-color is read after background, so it wins when both are present.
			if( ExtractSpanStyleAttrib( pProp, "background-color", out e.TempString ) && strcmpi( e.TempString, "transparent" ) != 0 )
			{
				pStyle.BkColor = ExtractColor( e.TempString );
				if( IsSameColor( pStyle.BkColor, TE.tc.CLR_WHITE ) )
					pStyle.BkColor = TE.tc.CLR_WHITE_FORCE;
				pStyle.PropUsed |= 512;
			}

			if( ExtractSpanStyleAttrib( pProp, "vertical-align", out e.TempString ) )
			{
				// valign is reset to 0 even when the keyword is not recognised. super and sub
				// leave valign at 0 and set font style bits instead.
				pStyle.valign = 0;
				if( OurCmp( e.TempString, "baseline" ) )
				{
					pStyle.valign = 4;
					pStyle.PropUsed |= 4096;
				}
				else
				if( OurCmp( e.TempString, "top" ) )
				{
					pStyle.valign = 1;
					pStyle.PropUsed |= 4096;
				}
				else
				if( OurCmp( e.TempString, "bottom" ) )
				{
					pStyle.valign = 2;
					pStyle.PropUsed |= 4096;
				}
				else
				if( OurCmp( e.TempString, "middle" ) )
				{
					pStyle.valign = 3;
					pStyle.PropUsed |= 4096;
				}
				else
				if( OurCmp( e.TempString, "super" ) )
				{
					pStyle.FontStyles |= 16;
					pStyle.PropUsed |= 8192;
				}
				else
				if( OurCmp( e.TempString, "sub" ) )
				{
					pStyle.FontStyles |= 32;
					pStyle.PropUsed |= 16384;
				}
			}

			if( ExtractSpanStyleAttrib( pProp, "text-transform", out e.TempString ) )
				if( OurCmp( e.TempString, "capitalize" ) || OurCmp( e.TempString, "uppercase" ) )
				{
					pStyle.FontStyles |= 65536;
					pStyle.PropUsed |= 32768;
				}

			if( ExtractSpanStyleAttrib( pProp, "text-align", out e.TempString ) )
			{
				if( OurCmp( e.TempString, "right" ) )
					pStyle.ParaFlags |= 2;
				else
				if( OurCmp( e.TempString, "center" ) )
					pStyle.ParaFlags |= 1;
				else
				if( OurCmp( e.TempString, "justify" ) )
					pStyle.ParaFlags |= 2048;
				else
					pStyle.ParaFlags |= 1024;
				pStyle.PropUsed |= 65536;
			}

			if( ExtractSpanStyleAttrib( pProp, "text-indent", out e.TempString ) )
			{
				int MarginVal = SizeToTwips( e.TempString, true, true, ref decodeError );
				if( decodeError )
				{
					MarginVal = ( html.WinWidth * -MarginVal / 100 );
					MarginVal = ScrToTwipsX( MarginVal );
				}
				pStyle.InitIndent = MarginVal;
				pStyle.PropUsed |= 4;
			}

			//
			if( ExtractSpanStyleAttrib( pProp, "width", out e.TempString ) )
			{
				// Width, height and padding ignore the percentage signal. A percentage comes
				// through as SizeToTwips returned it.
				pStyle.width = SizeToTwips( e.TempString, true, true, ref DoNothing );
				pStyle.PropUsed |= 131072;
			}

			if( ExtractSpanStyleAttrib( pProp, "height", out e.TempString ) )
			{
				pStyle.height = SizeToTwips( e.TempString, true, true, ref DoNothing );
				pStyle.PropUsed |= 262144;
			}

			//new property - padding-left
			if( ExtractSpanStyleAttrib( pProp, "padding-left", out e.TempString ) )
			{
				pStyle.PaddingLeft = SizeToTwips( e.TempString, true, true, ref DoNothing );
				pStyle.Prop2Used |= 256;
			}

			//new property - padding-right
			if( ExtractSpanStyleAttrib( pProp, "padding-right", out e.TempString ) )
			{
				pStyle.PaddingRight = SizeToTwips( e.TempString, true, true, ref DoNothing );
				pStyle.Prop2Used |= 512;
			}

			//new property - padding-top
			if( ExtractSpanStyleAttrib( pProp, "padding-top", out e.TempString ) )
			{
				pStyle.PaddingTop = SizeToTwips( e.TempString, true, true, ref DoNothing );
				pStyle.Prop2Used |= 1024;
			}

			//new property - padding-bottom
			if( ExtractSpanStyleAttrib( pProp, "padding-bottom", out e.TempString ) )
			{
				pStyle.PaddingBot = SizeToTwips( e.TempString, true, true, ref DoNothing );
				pStyle.Prop2Used |= 2048;
			}

			bool WidthUsed = false, ColorUsed = false;
			int Width = 0;
			System.Drawing.Color Color;

			// if every border properties are set (all sides)
			// e.g.: style = "border: 1px solid red;"
			if( ExtractSpanStyleAttrib( pProp, "border", out e.TempString ) )
			{
				string buffer = e.TempString;
				GetStyBorder( html, buffer, out WidthUsed, out Width, out ColorUsed, out Color );


				//set all side to the same width + color
				if( WidthUsed && Width > 0)
				{
					pStyle.BorderWidth = Width;
					pStyle.PropUsed |= 4194304;
				}
				else
					pStyle.Prop2Used |= 4096;	//set border to none with override other values


				if( ColorUsed )
				{
					pStyle.BorderColor = Color;
					pStyle.PropUsed |= 8388608;
				}
			}

			// top border
			if( ExtractSpanStyleAttrib( pProp, "border-top", out e.TempString ) )
			{
				string buffer = e.TempString;
				GetStyBorder( html, buffer, out WidthUsed, out Width, out ColorUsed, out Color );

				//
				if( WidthUsed )
				{
					pStyle.BrdrTopWidth = Width;
					pStyle.Prop2Used |= 1;
				}

				if( ColorUsed )
				{
					pStyle.BrdrTopColor = Color;
					pStyle.Prop2Used |= 2;
				}
			}

			// bottom border
			if (ExtractSpanStyleAttrib( pProp, "border-bottom", out e.TempString ) )
			{
				string buffer = e.TempString;
				GetStyBorder( html, buffer, out WidthUsed, out Width, out ColorUsed, out Color );

				//
				if( WidthUsed )
				{
					pStyle.BrdrBotWidth = Width;
					pStyle.Prop2Used |= 4;
				}

				if( ColorUsed )
				{
					pStyle.BrdrBotColor = Color;
					pStyle.Prop2Used |= 8;
				}
			}

			// left border
			if (ExtractSpanStyleAttrib( pProp, "border-left", out e.TempString ) )
			{
				string buffer = e.TempString;
				GetStyBorder( html, buffer, out WidthUsed, out Width, out ColorUsed, out Color );

				//
				if( WidthUsed )
				{
					pStyle.BrdrLeftWidth = Width;
					pStyle.Prop2Used |= 16;
				}

				if( ColorUsed )
				{
					pStyle.BrdrLeftColor = Color;
					pStyle.Prop2Used |= 32;
				}
			}

			// right border
			if( ExtractSpanStyleAttrib( pProp, "border-right", out e.TempString ) )
			{
				string buffer = e.TempString;
				GetStyBorder( html, buffer, out WidthUsed, out Width, out ColorUsed, out Color );

				//
				if( WidthUsed )
				{
					pStyle.BrdrRightWidth = Width;
					pStyle.Prop2Used |= 64;
				}

				if( ColorUsed )
				{
					pStyle.BrdrRightColor = Color;
					pStyle.Prop2Used |= 128;
				}
			}

			// now parse border styles e.g.: style = "border-style :dotted dashed solid double"
			if(ExtractSpanStyleAttrib(pProp, "border-style", out e.TempString))
			{
				int n = 0;
				// 85 is the four side-width bits: top 1, bottom 4, left 16, right 64. Their state
				// is saved here and then cleared. After that, a side only keeps its border if
				// border-style says it is drawn.
				bool b1 = True(pStyle.PropUsed & 4194304); //apply border set in the previous stage
				bool b2 = True(pStyle.Prop2Used & 85);

				// reset border flag
				hc.ResetUintFlag( ref pStyle.PropUsed, 4194304 );
				hc.ResetUintFlag( ref pStyle.Prop2Used, 85 );

				// all border are set only border properties are *not* set
				if( b1 && !b2 )
				{
					pStyle.BrdrRightWidth = pStyle.BrdrLeftWidth = pStyle.BrdrBotWidth = pStyle.BrdrTopWidth = pStyle.BorderWidth;
					pStyle.BrdrRightColor = pStyle.BrdrLeftColor = pStyle.BrdrBotColor = pStyle.BrdrTopColor = pStyle.BorderColor;
					b2 = true;
				}

				// The value is split on single spaces. Doubled spaces produce empty entries, which
				// change the count and are tested as styles.
				string[] ar = e.TempString.Split( ' ' );

				n = ar.Length;

				if( n == 1 )
				{
					// With one value, the saved flags come back only if the style draws a border.
					// Otherwise every border stays cleared.
					if( BorderSet( html, ar[0] ) )
					{
						if( b1 )
							pStyle.PropUsed |= 4194304;
						if( b2 )
							pStyle.Prop2Used |= 85;
					}
				}
				else if(n == 2)
				{
					if(BorderSet(html, ar[0])) pStyle.Prop2Used |= 5;	//top and bottom
					if(BorderSet(html, ar[1])) pStyle.Prop2Used |= 80;	//left and right
				}
				else if(n == 3)
				{
					if(BorderSet(html, ar[0])) pStyle.Prop2Used |= 1;	//top
					if(BorderSet(html, ar[1])) pStyle.Prop2Used |= 80;	//left and right
					if(BorderSet(html, ar[2])) pStyle.Prop2Used |= 4;	//bottom
				}
				else if(n == 4)
				{
					if(BorderSet(html, ar[0])) pStyle.Prop2Used |= 1;	//top
					if(BorderSet(html, ar[1])) pStyle.Prop2Used |= 64;	//right
					if(BorderSet(html, ar[2])) pStyle.Prop2Used |= 4;	//bottom
					if(BorderSet(html, ar[3])) pStyle.Prop2Used |= 16;	//left
				}
			}

			//
			if( ExtractSpanStyleAttrib( pProp, "page-break-before", out e.TempString ) )
				if( e.TempString.StartsWith( "always" ) )
					pStyle.PropUsed |= 33554432;

			if( ExtractSpanStyleAttrib( pProp, "page-break-after", out e.TempString ) )
				if( e.TempString.StartsWith( "always" ) )
					pStyle.PropUsed |= 67108864;

			return true;
		}

		/// <summary>
		/// Returns false for none, hidden and dotted, so a dotted border is treated as not drawn.
		/// Any other word, including an unknown one, counts as drawn.
		/// </summary>
		internal bool BorderSet(ClsHtml html, string str)
		{
			if(
				strcmpi(str, "none") == 0	||
				strcmpi(str, "hidden") == 0	||
				strcmpi(str, "dotted") == 0
			)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Scans a border shorthand word by word. Words starting with a digit or '.', and thin,
		/// medium and thick, are widths. "none" clears the width. Any other word is tried as a
		/// colour. The colour defaults to black and the method always returns true.
		/// </summary>
		internal bool GetStyBorder( ClsHtml html, string StyleStr, out bool WidthUsed, out int pWidth, out bool ColorUsed, out System.Drawing.Color pColor )
		{
			int i, n;
			bool gotNum, gotColor, gotNone = false;

			WidthUsed = ColorUsed = false;
			pWidth = 0;
			pColor = hc.CLR_BLACK;
			string pStr = StyleStr;

			string[] buffer;

			buffer = pStr.Split( ' ' );

			n = buffer.Length;

			//
			if(n == 0)
				return true;

			//
			for(i=0; i<n; i++)
			{
				// Splitting on single spaces leaves empty entries between doubled spaces. They are
				// skipped here.
				if( buffer[i] == null || buffer[i].Length == 0 )
				{
					continue;
				}

				gotNum = false;

				if(buffer[i][0] >= '0' && buffer[i][0] <= '9')
					gotNum = true;
				else
				if(buffer[i][0] == '.')
					gotNum = true;
				else
				if(strcmpi(buffer[i], "thin") == 0)
					gotNum = true;
				else
				if(strcmpi(buffer[i], "medium") == 0)
					gotNum = true;
				else
				if(strcmpi(buffer[i], "thick") == 0)
					gotNum = true;

				//
				if(gotNum)
				{
					// Once "none" has been seen, any later width is ignored, whichever order the
					// words come in.
					if(!gotNone)
					{
						WidthUsed = true;
						pWidth = GetStyBorderWidth(html, buffer[i]);
					}
				}
				else
				if(strcmpi(buffer[i], "none") == 0)
				{
					// hack: destroy previous result
					gotNone = true;
					WidthUsed = false;
					pWidth = 0;
				}
				else
				{
					System.Drawing.Color clr = ExtractColor2(buffer[i], out gotColor);
					if(gotColor)
					{
						ColorUsed = true;
						pColor = clr;
					}
				}
			}
			return true;
		}

		internal int GetStyBorderWidth(ClsHtml html, string width)
		{
			bool DoNothing = false;

			// The keyword widths are fixed twip values, 20, 30 and 40. Anything else goes to
			// SizeToTwips, and its percentage signal is dropped.
			if(strcmpi(width, "thin") == 0)
				return 20;	//about 1 points

			else if(strcmpi(width, "medium") == 0)
				return 30;	//about 1.5 points

			else if(strcmpi(width, "thick") == 0)
				return 40;	//about 2 points

			else
				return SizeToTwips(width, true, true, ref DoNothing);
		}

		/// <summary>
		/// Appends style text to e.pStyleBuf, creating the buffer on first use. Null or empty text
		/// changes nothing.
		/// </summary>
		internal bool BuildStyleBuf(ClsHtml html, string pStyText)
		{
			int n;

			//
			if(pStyText == null || (n = pStyText.Length) == 0)
				return true;

			//
			if(e.pStyleBuf == null)
				e.pStyleBuf = "";

			//
			e.pStyleBuf += pStyText;

			return true;
		}


		/// <summary>
		/// Reads the next word or tag from the input into html.CurWord and WordLen. A word ends at
		/// a space, a tag start or an entity start. It returns false at end of input when no
		/// partial word is pending. It also returns false when tag handling fails.
		/// </summary>
		internal bool GetHtmlWord(ClsHtml html)	//'html' is our class
		{
			char ch = '\0', prech = '\0';
			int MAXBUF = 300;
			char[] CurWord = new char[MAXBUF + 1];
			string tempstr;
			int i, j, k, RmvSpace, savePos, SpaceReady;
			bool gotNewLine = false;
			bool IsReady, skipInitSpace;
			bool InscribeMode = false;
			int GrpLevel;
			ClsHtmlGroup[] group;


			bool processingInput = false;


			IsReady = html.IsControlWord;
			skipInitSpace = html.LineBreak;

			if(html.OutBufLen > 0)
				skipInitSpace = false;


			while(true)
			{
				if( html.eof == true )
					return false;

				//
				html.SubEntry = html.GroupEnd = html.GroupBegin = false;
				html.IsControlWord = false;
				html.NewCharSet = e.DocWinCharSet;

				GrpLevel = html.GroupLevel;
				group = html.group;


				html.CurWord = html.CtrlArgs = "";
				html.WordLen = 0;
				i = 0;



				while( GetHtmlChar( html ) == true)
				{

					//
					if(i + 20 > MAXBUF)
					{
						MAXBUF += 100;
						CurWord = ReAlloc(CurWord, MAXBUF);
					}

					//
					prech = ch;
					ch = html.CurChar;

					//Control chars are ignored, except LF and CR; a tab is a space
					if( ch == '\t' )
						ch = ' ';
					if( ch < ' ' && ch != '\n' && ch != '\r' )
						continue;

					//
					if(ch == '<')
					{
						if(i == 0)
						{

							//HTML element recognised by the '<' plus a valid char code,
							//which indicates valid element name or '/' or '!' or '?'
							//NOTE: '!' used by HTML comments '<!--' or predocument marker '<!doctype'.
							//NOTE: '?' used by xml header doc marker '<?xml'.
							if(GetHtmlChar(html))
							{
								//Seperate tag declarations have whitespace between them.
								while(html.CurChar == '\r' || html.CurChar == '\n')
									if(!GetHtmlChar(html))
										break;

								PushHtmlChar(html);

								if(
									html.CurChar == '/' 
									|| html.CurChar == '!' 
									|| True( html.flags & 12 )
									|| ( html.CurChar >= 'a' && html.CurChar <= 'z' )
									|| ( html.CurChar >= 'A' && html.CurChar <= 'Z' )
									|| html.CurChar == '?' )
								{

									//Start/End Tag

									bool script_or_style_end_tag = true;
									//If inside script or style blocks, only process their end-tags.
									if( True( html.flags & 12 ) )
									{
										string collectEnd = "";
										string expectEnd = True( html.flags & 4 ) ? "/script" : "/style";
										int exlen = expectEnd.Length;
										int u;
										for( u = 0; u < exlen; u++ )
										{
											if(!GetHtmlChar(html))
												break;
											collectEnd += html.CurChar;
										}

										//Give the collected chars back, last one first.
										while( u > 0 )
										{
											u--;
											html.CurChar = collectEnd[u];
											PushHtmlChar( html );
										}

										if( string.Compare( collectEnd, expectEnd, true ) != 0 )
											script_or_style_end_tag = false;
									}

									if( script_or_style_end_tag == true )
									{

										//Disposition the tag right here.
										//If the tag is nothing, go on reading chars.
										bool b = ExtractHtmlControl( html, null );
										if( b == false )
											return false;

										// A tag that yields no word, such as a comment, does not
										// end the call. Reading resumes with the next word.
										if( html.WordLen  == 0 )
											continue;


										return true; //we are done here, but we have a valid next word to return
									}

								}

							}

						}
						else
						{
							//if the char is not an element marker then we are already into a valid word.
							//Force the word to close
							PushHtmlChar(html);

							// In a script or style block a '<' closes the current partial word at
							// once. Outside those blocks it leaves the loop and goes through the
							// tail checks.
							if( True( html.flags & 12 ) && i > 0 )//we are in a script or style block
								return true;

							break;// exit the character build loop               
						}
					}


					//Inside script or style blocks '&' and ';' are literal chars.
					if(!True(html.flags & 12))
					if( ch == '&')
					{
						if(i == 0)
						{
							//start of a special char definition (user or standard)
							InscribeMode = true;
						}
						else
						{
							//start of a special char definition - close the word first
							PushHtmlChar(html);
							break;							//Always break - we need to close the word
						}
					}
					else
						if (ch == ';')
					{
						// With InscribeMode on, the ';' is stored and ends the word, so an entity
						// such as "&amp;" arrives as one word for decoding below.
						if(InscribeMode)
						{
							CurWord[i++] = ch;		//store it now
							break;
						}
					}


					if(True(html.flags & 4))//inscript
					{
						// Script text is copied straight into CurWord and returned one line at a
						// time.
						html.CurWord += new string( ch, 1 ); i++;
						if( ch == '\n' )
							return true;
					}
					else
					if(True(html.flags & 8))//instyle
					{
						html.CurWord += new string( ch, 1 ); i++;
						if(ch == '\n')
						{
							// In style text, a CR before the LF is removed and the line ends with
							// a single space, so style text joins into one line.
							if(i-1 > 0 && html.CurWord[i-2] == '\r')
							{
								i -=2;
								html.CurWord = html.CurWord.Substring( 0, i );
							}
							html.CurWord += ' ';
							i++;
							return true;
						}
					}
					else
					{
						if( ch == '\r' || ch == '\n' )
						{
							gotNewLine = true;

							if( html.CurForm >= 0 && html.CurField >= 0 )
							{
								hc.ClsField field = e.InField[html.CurField];
								if( field.type == 4 )	//textarea
									processingInput = true;
							}

							// In preformatted text each line break becomes an "ssprebr" control. A
							// break that comes right after a line break already issued is dropped
							// once.
							if( group[GrpLevel].InPreFormat )
							{
								if( ch == '\r' )
									continue;

								//Only issue a pre-linebreak control if one did not just occur.
								if (skipInitSpace)
								{
									html.LineBreak = skipInitSpace = false;
									continue;
								}

								if (i == 0)
									return ExtractHtmlControl(html, "ssprebr");

								PushHtmlChar(html);
								break;
							}
							else
							{
								if (!processingInput)
								{
									if( i == 0 && !html.NonSpaceTextWritten)
										continue; //kill prepending initial spaces on line

									if (prech == ' ')
										continue; //kill all spaces after first in sequence

									//mark a collapsible space
									ch = (char)21;
									html.DelDblSpace = true;
								}
							}
						}
						/* converts tab to space */ 
						if (ch == '\t')
							ch = ' ';

						//remaining control chars become spaces, except line breaks inside a textarea
						if (ch <= 26)
							if(!gotNewLine || !processingInput)
								ch = ' ';

						#region | UTF-8 extended chars
						// In UTF-8 input, bytes 192 to 255 start a multibyte sequence, which
						// ReadUTF8 turns into one character (above 0xFFFF, a surrogate pair's first).
						if (html.IsUTF8 == true && ch >= 192 && ch <= 255)
							CurWord[i] = ReadUTF8(html, ch);
						else
						#endregion
							CurWord[i] = ch;

						i++;
						skipInitSpace = false;

						// write word first
						if (ch == ' ' && !processingInput)
							break;
					}
				}

				//end of document reached without a partial word
				if( html.eof == true )
				{
					if( i == 0 )
						return false;
				}


				CurWord[i] = '\0';

				if(gotNewLine)
					IsReady = false;

				// check tail..
				if (i == 1 && CurWord[i - 1] == ' ' && !group[GrpLevel].InPreFormat && !True(e.HtsFlags & 256)	)
				{
					int lelen = html.PrevWord.Length;
					if (!IsReady && lelen > 0 && html.PrevWord[lelen - 1] == ' ')
					{
						continue;	//kill a space that follows a space
					}

					if (html.OutBufLen != 0 || (!html.ParaEnded && !html.LineBreak))
					{
						break;
					}
				}
				else
				{
					break;
				}
			}

			// Alloc storage
			char[] Result = new char[i + 1];

			// This copies CurWord into Result, decoding entities and collapsing char 21. RmvSpace
			// is the write index and k is the read index.
			for (k = RmvSpace  = 0; k < i; k++, RmvSpace++)
			{
				if (CurWord[k] == '&')
				{
					for (j = k + 1; j < i; j++)
						if (CurWord[j] == ';')
							break;

					if (j < i) // if found end of user symbol - therefore have new text-char
					{
						savePos = 0;
						SpaceReady = 0;

						char[] symbol = new char[j + 1];

						// Collapsible-space markers inside an entity name are left out, but
						// SpaceReady still counts them, so the read index skips the whole span.
						for (int m = k+1; m < j; m++, SpaceReady++)
						{
							if(CurWord[m] == (char)21)
								continue;

							symbol[savePos] = CurWord[m];
							savePos++;
						}


						tempstr = new string( symbol, 0, savePos );

						// is it a non-numbered spc-char?
						if (OurCmp(tempstr, "amp")) //composite char '& a m p ;'
							Result[RmvSpace] = '&';

						else if (OurCmp(tempstr, "lt")) //composite char '& l t ;'
							Result[RmvSpace] = '<';

						else if (OurCmp(tempstr, "gt")) //composite char '& g t ;'
							Result[RmvSpace] = '>';

						else if (OurCmp(tempstr, "quot")) //composite char '& q u o t ;'
							Result[RmvSpace] = '"';

						else if (OurCmp(tempstr, "nbsp")) //composite char '& n b s p ;'
							Result[RmvSpace] = '\u000E';		//Invisible whitespace char

						else if (SpecWordToAnsi(html, tempstr, RmvSpace, ref Result))
							html.NewCharSet = 0; //'0' represents undefined codepage

						// numeric datum required
						else if (tempstr.Length > 0 && tempstr[0] == '#')
						{
							e.TempString = tempstr.Substring(1);
							// Numeric entities are read as decimal by ToInt, or as hex after an x.
							// Codes below 32 become a space, except CR and LF inside a textarea.
							char test = (char) ((e.TempString.Length > 0 && (e.TempString[0] == 'x' || e.TempString[0] == 'X')) ? HexStrToDec(e.TempString.Substring(1), e.TempString.Length - 1) : ToInt(e.TempString));

							//numeric CR/LF is kept only inside a textarea
							processingInput = false;

							if(test == (char)10 || test == (char)13)
							{

								if( html.CurForm >= 0 && html.CurField >= 0 )
								{
									hc.ClsField field = e.InField[html.CurField];
									if( field.type == 4 )	//textarea
										processingInput = true;
								}

								if(processingInput == false)
									test = (char) 32;
							}

							else if (test < (char) 32)
								test = (char) 32;


							// Code 160 maps to the same invisible space char 14 that "nbsp" uses.
							if (test == (char) 160) //non-breaking space
								Result[RmvSpace] = '\u000E';
							else
								Result[RmvSpace] = test;


							html.NewCharSet = 0;
						}
						else
						{
							// unknown symbol - the ampersand is kept as text
							Result[RmvSpace] = CurWord[k];
							// For an unknown entity only the '&' is copied. The name and ';' that
							// follow are then copied as ordinary text.
							continue;
						}

						// This skips the entity name and its ';', so one entity becomes one output
						// character.
						k = k + SpaceReady + 1;
					}
					else
						// get normal text the ampersand is just printed up..
						Result[RmvSpace] = CurWord[k];
				}
				else
				{
					char test = CurWord[k];

					//kill multiples of spaces
					if (test == (char) 21)
					{
						if (RmvSpace == 0 || Result[RmvSpace - 1] == ' ')
						{
							// A collapsible space at the start, or after a space, is dropped. The
							// decrement cancels the loop's increment so the write index stays in
							// place.
							RmvSpace--;
							continue;
						}
						test = (char)' '; //translate to white
					}


					// A soft hyphen, code 173, is stored as char 6.
					if (test == (char)173)	//soft-hyphen
						test = '\u0006';

					Result[RmvSpace] = test;
				}
			}


			html.CurWord = new string( Result, 0, RmvSpace );
			html.WordLen = RmvSpace;
			// PrevWord feeds the check that drops a space following a space on the next call.
			html.PrevWord = html.CurWord;

			return true;
		}


		/// <summary>
		/// Decodes entities and collapses char 21 in a form value, the same way the word decoder
		/// above does. Here every numeric code below 32, CR and LF included, becomes a space.
		/// </summary>
		internal bool XlateInputValue(ClsHtml html, ref string text)
		{
			int m, i, j;

			string CurWord = text;
			m = CurWord.Length;
			int RmvSpace;
			char[] Result = new char[m + 1];


			for(i=0, RmvSpace=0; i < m; i++, RmvSpace++)
			{
				if(CurWord[i] == '&')
				{
					for(j=i+1; j < m; j++)
						if(CurWord[j] == ';')
							break;

					if(j < m)
					{
						int savePos = 0, spaceReady = 0;
						char[] symbol = new char[j + 1];

						for(int u = i+1; u < j; u++, spaceReady++)
						{
							if(CurWord[u] == (char)21)
								continue; 

							symbol[savePos] = CurWord[u];
							savePos++;
						}

						string tempstr = new string( symbol, 0, savePos );

						
						if(OurCmp(tempstr, "amp"))
							Result[RmvSpace] = '&';
						else if(OurCmp(tempstr, "lt"))
							Result[RmvSpace] = '<';
						else if(OurCmp(tempstr, "gt"))
							Result[RmvSpace] = '>';
						else if(OurCmp(tempstr, "quot"))
							Result[RmvSpace] = '"';
						else if(OurCmp(tempstr, "nbsp"))
							Result[RmvSpace] = '\u000E';		//Invisible whitespace char

						else
						if(SpecWordToAnsi(html, tempstr, RmvSpace, ref Result))
							html.NewCharSet = 0;
						else
						if(tempstr.Length > 0 && tempstr[0] == '#')
						{
							e.TempString = tempstr.Substring(1);
							char test = (char) ((e.TempString.Length > 0 && (e.TempString[0] == 'x' || e.TempString[0] == 'X')) ? HexStrToDec(e.TempString.Substring(1), e.TempString.Length - 1) : ToInt(e.TempString));

							if(test < (char) 32)
								test = (char) 32;

							if(test == (char) 160) //non-breaking space
								Result[RmvSpace] = '\u000E';
							else
								Result[RmvSpace] = test;

							html.NewCharSet = 0;
						}
						else
						{
							Result[RmvSpace] = CurWord[i];
							continue;
						}
						i = i + spaceReady + 1;
					}
					else
						Result[RmvSpace] = CurWord[i];
				}
				else
				{
					char test = CurWord[i];

					//kill multiples of spaces
					if(test == (char) 21)
					{
						if(RmvSpace == 0 || Result[RmvSpace - 1] == ' ')
						{
							RmvSpace--;
							continue;
						}
						test = (char)' '; //translate to white
					}

					if (test == (char)173)	//soft-hyphen
						test = '\u0006';

					Result[RmvSpace] = test;
				}
			}

			text = new string( Result, 0, RmvSpace );
			return true;
		}

		/// <summary>
		/// Looks SpecWord up in the named-character table with an exact, case-sensitive comparison.
		/// On a match it writes the mapped value at CurWord[idx].
		/// </summary>
		internal bool SpecWordToAnsi(ClsHtml html, string SpecWord, int idx, ref char[] CurWord)
		{
			for(int i = 0; i < hc.TotalSpcWords; i++)
			{
				if( hc.SpcWord[i] == SpecWord )
				{
					CurWord[idx] = (char) hc.SpcVal[i];
					return true;
				}
			}

			return false;
		}
	}
}
