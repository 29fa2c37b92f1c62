/*
 * Measures text in a fixed TrueType font for the FontCalc base. Every size is computed through
 * DocumentDraw with a Uniscribe context shared by all instances, and every text is accepted as
 * valid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Telvinia.Drawing.Text;

namespace Telvinia.TE.Forms
{
	public class FontCalcTTF : FontCalc
	{
		public Font Font
		{
			get { return m_font; }
		}

		/// <summary>
		/// Created once when the class is first used; nothing here releases it.
		/// </summary>
		private static IntPtr m_unicontext = Uniscribe.CreateContext();

		private Font m_font;

		public FontCalcTTF(string id, string fontname, float fontsize)
			: base(id)
		{
			string actualfontname = fontname;
			FontStyle style = FontStyle.Regular;

			// Two family names are replaced by one other family, and the second name also turns on
			// bold.
			if (fontname == "Univers 57 Condensed")
			{
				actualfontname = "Frutiger CE 45 Light";
			}
			else if (fontname == "Univers 67 Condensed Bold")
			{
				actualfontname = "Frutiger CE 45 Light";
				style = FontStyle.Bold;
			}

			FontFamily font = new FontFamily(actualfontname);
			m_font = new Font(font, fontsize, style, GraphicsUnit.Point);
		}

		public override bool IsValid(string text)
		{
			return true;
		}

		public override Size CalcSize(string text)
		{
			// A throwaway control supplies a Graphics for each measurement.
			using (Control c = new Control())
			using (Graphics g = c.CreateGraphics())
			{
				return DocumentDraw.GetTextSize(m_unicontext, g, m_font, text, false);
			}
		}
	}
}
