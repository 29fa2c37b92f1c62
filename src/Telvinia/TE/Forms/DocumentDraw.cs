/*
 * Lays out and paints lines of an IDocument through Uniscribe, with inline images, per-range
 * formats, spell-check markers and terminology match lines. CreateAttrs cuts a line's text into
 * UniscribeAttr runs from the line's formats and image columns. PaintLine and PaintSpellCheckLine
 * pass those runs to Uniscribe.Analyse, then walk the resulting runs, painting the images that
 * belong before each run and then the run itself, while moving the caller's Point by ref.
 * GetTextSize and GetDocumentSize repeat the analysis only to measure, and PaintDocument creates
 * one Uniscribe context, paints line after line downward and frees the context at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Telvinia.Drawing.Text;
using Telvinia.Data.RalroRix;
using Telvinia.Data;
using Telvinia.Drawing.GDI;
using Telvinia.TE.Forms.Properties;
using Telvinia.TE.Components;

namespace Telvinia.TE.Forms
{
	public sealed class DocumentDraw {

		private static Pen[] upperLinePens;

		/// <summary>
		/// The static constructor builds the pen table once, before the class is first used.
		/// </summary>
		static DocumentDraw() {
			setPens();
		}

		/// <summary>
		/// Fills ten pens: index 9 is green and the others keep full red while green rises as 0xFF
		/// * i*10 / 100, so index 5 gets 127.
		/// </summary>
		private static void setPens() {
			upperLinePens = new Pen[10];
			for (int i=0;i<10;i++) {
				int iPerc = i * 10;
				if (i == 9)
					upperLinePens[i] = new Pen(new SolidBrush(Color.Green));
				else
					upperLinePens[i] = new Pen(new SolidBrush(Color.FromArgb(0xFF ,0xFF * iPerc / 100,0x00)));
			}
		}

		/// <summary>
		/// Returns consecutive runs covering text from index 0. A run closes when the index crosses
		/// into or out of the current format's range, or when an image sits at that index. Each run
		/// gets the default colors and font unless it is the formatted range. Example: 10
		/// characters and one format with Start 3 and Length 4 give [0,3) default, [3,7) with the
		/// format's colors and font, and [7,10) default from the tail step.
		/// </summary>
		private static UniscribeAttr[] CreateAttrs(Graphics g, Font font, IDocument doc,
			string text, FormatInformation[] formats, IPosition[] images, bool selected) {
			// zerlege in runs anhand formatierung und images
			int imagepos = 0;
			int formatpos = 0;
			// pos is where the open run begins and runpos is how many characters it has collected
			// so far.
			int pos = 0;
			int runpos = 0;
			int runlen = text.Length;
			int formatCount = formats.Length;
			int imagecount = images.Length;
			bool emit = false;
			bool formatstarted = false;
			bool format_in_formatrange= false;
			bool lastSplitter = false;
			bool image_in_pos = false;
			UniscribeAttr attr;
			FormatInformation formatinfo = null;
			List<UniscribeAttr> attrs = new List<UniscribeAttr>();
			for (int i=0;i<runlen;i++) {
				// Once all formats are passed, formatinfo is null and format_in_formatrange keeps
				// its last value.
				if (formatpos < formatCount) 
					formatinfo = formats[formatpos]; 
				else 
					formatinfo = null;
				if (formatinfo != null) {
					// formatstarted marks the run being collected as the formatted one. It is set
					// for a format at index 0 or for one that begins exactly where the previous
					// format ended.
					if (i == 0 && formatinfo.Start == 0)
						formatstarted = true;
					format_in_formatrange = i >= formatinfo.Start && i < formatinfo.Start + formatinfo.Length;
					if (formatpos > 0) {
						int lastpos = formats[formatpos - 1].Start + formats[formatpos - 1].Length;
						if (formatinfo.Start == lastpos)
							formatstarted = true;
					}
					// The index just past the format's end moves formatpos on, so the next
					// iteration tests the following format; in the example, i = 7 moves past the
					// only format.
					if (i == formatinfo.Start + formatinfo.Length)
						formatpos++;
				}
				if (imagepos < imagecount) {
					IPosition position = images[imagepos];
					bool sequence = false;
					// Image columns count each earlier image as one column, so Column - imagepos
					// gives the text index; a second image at Column 5 stands before text index 4.
					image_in_pos = (position.Column - imagepos) == i;
					// sequenz bilden bzw ignorieren
					while (imagepos > 0 && (imagepos < imagecount && position.Column-1 == images[imagepos-1].Column)) {
						position = images[imagepos];
						imagepos++;
						if (!image_in_pos)
							i--;
						sequence = true;
					}
					// The loop above advances imagepos over images whose Column directly follows
					// the previous image's, stepping i back for each one when the current image is
					// not at i; runpos then steps back once for the whole sequence.
					if (sequence)
						runpos--;
					// letztes sequenzbild marken
					if (image_in_pos) {
						// An image at index 0 emits nothing yet, but it marks the next run as a
						// splitter.
						if (i == 0) {
							lastSplitter = true;
							image_in_pos = false;
						}
						imagepos++;
					}
				}
				// formatstarted and format_in_formatrange disagree at the first index inside a
				// format and at the first index after it, and that closes the run. runpos != 0
				// stops an empty run at index 0. Otherwise only an image at this index closes the
				// run.
				if (formatstarted != format_in_formatrange) 
					emit = runpos != 0;
				else
					emit = image_in_pos;
				if (emit) {
					attr = GetDefaultAttr(g, font, doc);
					attr.start = pos;
					attr.length = runpos;
					attr.selected = selected;
					attr.splitter = lastSplitter;
					// Colors and font come from formatinfo only for the formatted run, or for the
					// run at pos 0 when the format begins at 0.
					if (formatstarted || (formatinfo != null && formatinfo.Start == 0 && pos == 0)) {
						attr.bgcolor = GDIHelpers.GetRBGFromColor(formatinfo.BgColor);
						attr.fgcolor = GDIHelpers.GetRBGFromColor(formatinfo.FgColor);
						formatinfo.Font.ToLogFont(attr.font, g);
					}
					attrs.Add(attr);
					pos += runpos;
					runpos = 0;
					// State carries into the next run: formatstarted tells whether that run starts
					// inside a format, and lastSplitter whether an image came just before it.
					formatstarted = format_in_formatrange;
					lastSplitter = image_in_pos;
					image_in_pos = false;
					emit = false;
				}
				// Counts index i into the run that is now open, so the run emitted at i = 7 in the
				// example has length 4 (indices 3 to 6).
				runpos++;
			}
			// letztes selten
			if (pos != runlen) {
				// The tail run goes from pos to the end of the text and takes formats[formatpos]'s
				// colors and font if a format is still pending.
				attr = GetDefaultAttr(g, font, doc);
				attr.start = pos;
				attr.length = runlen-pos;
				attr.selected = selected;
				attr.splitter = lastSplitter;
				if (formatpos < formatCount) {
					formatinfo = formats[formatpos];
					attr.bgcolor = GDIHelpers.GetRBGFromColor(formatinfo.BgColor);
					attr.fgcolor = GDIHelpers.GetRBGFromColor(formatinfo.FgColor);
					formatinfo.Font.ToLogFont(attr.font, g);
				}
				attrs.Add(attr);
			}
			return attrs.ToArray();
		}

		/// <summary>
		/// Uses the document default format's colors. The font comes from the font argument when it
		/// is non-null, otherwise from the default format, so callers passing null render in the
		/// document font.
		/// </summary>
		private static UniscribeAttr GetDefaultAttr(Graphics g, Font font, IDocument doc) {
			FormatInformation defformt = doc.DefaultFormat;
			UniscribeAttr res = TextHelpers.GetDefaultAttr();
			res.bgcolor = GDIHelpers.GetRBGFromColor(defformt.BgColor);
			res.fgcolor = GDIHelpers.GetRBGFromColor(defformt.FgColor);
			if (font != null)
				font.ToLogFont(res.font, g);
			else
				defformt.Font.ToLogFont(res.font, g);
			return res;
		}

		/// <summary>
		/// Returns the x just past the image. An image lying wholly left or right of the clip is
		/// not drawn, but x still advances by its measured width; otherwise the advance is the
		/// width DrawGDI reports.
		/// </summary>
		private static int PaintImage(Graphics g, Rectangle clip, Point p, IDocument doc, ImageInfo image, bool selected) {
			if (p.X > clip.Right || p.X + image.Size.Width < clip.Left)
				return p.X + image.Size.Width;
			Size sz = image.Image.Image.DrawGDI(g, p.X, p.Y, clip);
			return p.X + sz.Width;
		}

		/// <summary>
		/// gibt die hoehe einer zeile zurueck
		/// </summary>
		public static int PaintLine(IntPtr context, Graphics g, Rectangle clip, int right, ref Point p, int padding,
			IDocument doc, int line, bool isrtl, bool selected) {
			// A null font makes the full overload take the line height and the run fonts from the
			// document's default format.
			return PaintLine(context, g, null, clip, right, ref p, padding, doc, line, isrtl, selected);
		}

		/// <summary>
		/// Layout record for one image: Column is its place in the line, Size its measured size,
		/// XOffset the x where it was painted, InRTL the direction of the run it was painted in,
		/// and Drawn is set by PaintSpellCheckLine when it paints the image.
		/// </summary>
		public class ImageInfo {
			public ImageEntry Image;
			public Size Size;
			public int Column;
			public int XOffset;
			public bool InRTL;
			public bool Drawn;

			public ImageInfo(ImageEntry image, Size size, int column, int xoffset, bool inrtl) {
				Image = image;
				Size = size;
				Column = column;
				XOffset = xoffset;
				InRTL = inrtl;
				Drawn = false;
			}

			/// <summary>
			/// Creates an empty record with no image, zero size and column, and Drawn false.
			/// </summary>
			public ImageInfo()
				: this(null, Size.Empty, 0, 0, false) {
			}
		}

		/// <summary>
		/// Paints one line from p, moves p.X along it and returns the line height. When the line
		/// has text, p.Y moves down by padding only, so the caller adds the returned height itself.
		/// </summary>
		public static int PaintLine(IntPtr context, Graphics g, Font font, Rectangle clip, int right, ref Point p, int padding,
				IDocument doc, int line, bool isrtl, bool selected) {
			IntPtr res;
			int rundesc = 0;
			int imgpos = 0;
			int startcol = 0;
			int offset = 0;
			UniscribeAttr[] attrs;
			IPosition[] positions;
			string text;
			bool inrtl = false;
			Rectangle _clip = clip;
			Size size = new Size(0, 0);
			// get informations
			List<ImageInfo> infos = new List<ImageInfo>();
			// Builds one ImageInfo per image position in the same order, so infos[imgpos] pairs
			// with positions[imgpos] below; GetImages(pos, 1)[0] takes the first image at that
			// position.
			text = doc.GetTextMasked(line);
			positions = doc.GetImagePositions(line);
			foreach (IPosition pos in positions) {
				ImageInfo info = new ImageInfo();
				info.Column = pos.Column;
				info.Image = doc.GetImages(pos, 1)[0];
				info.Size = info.Image.Image.GetSize(g);
				infos.Add(info);
			}
			// This is the height an empty line returns: font height plus padding.
			if (font != null)
				size.Height = font.Height + padding;
			else
				size.Height = doc.DefaultFormat.Font.Height + padding;

			if (text != null && text.Length > 0) {
				// CreateAttrs must read positions before the run loop sets its entries to null.
				attrs = CreateAttrs(g, font, doc, text, doc.GetFormats(line), positions, selected);
				res = Uniscribe.Analyse(context, g, text, attrs, isrtl);
				// Width grows by each image plus padding on both sides, and height rises to the
				// tallest image. _clip.Height rises the same way and is the height each run is
				// drawn with.
				size = Uniscribe.GetSize(g, res);
				size.Height += padding;
				_clip.Height = size.Height;
				foreach (ImageInfo image in infos) {
					_clip.Height = Math.Max(image.Size.Height, _clip.Height);
					size.Width += image.Size.Width + 2 * padding;
					size.Height = Math.Max(size.Height, image.Size.Height);
				}
				
				// A right-to-left line is right-aligned: x starts at right minus the full width
				// minus 2*padding.
				if (isrtl)
					p.X = right - size.Width - 2 * padding;
				else
					p.X += padding;
				p.Y += padding;
				rundesc = 0;
				// startcol is the first column of run rundesc; the loop ends when
				// UniscribeGetRunPosition returns -1.
				while (startcol != -1) {
					// get text positions
					startcol = USPWrappers.UniscribeGetRunPosition(res, rundesc);
					if (startcol == -1)
						break;
					inrtl = USPWrappers.UniscribeIsRTLScriptAt(res, startcol);
					// gather running images
					for (imgpos = 0; imgpos < positions.Length; imgpos++) {
						if (positions[imgpos] != null) {
							// Column - imgpos becomes a text index, clamped to the last character
							// so an image at the line end maps to the last run. An image is
							// painted before this run when its run came earlier, or, in a
							// left-to-right run, when it sits exactly at the run's first column.
							// In a right-to-left run it is painted when it lies in this or an
							// earlier run beyond the start column.
							offset = USPWrappers.UniscribeGetRunForColumn(res, Math.Min(positions[imgpos].Column - imgpos, text.Length - 1));
							if (offset < rundesc
								|| (!inrtl && offset == rundesc && positions[imgpos].Column - imgpos == startcol)) {
								ImageInfo info = infos[imgpos];
								info.InRTL = inrtl;
								info.XOffset = p.X;
								p.X = PaintImage(g, clip, p, doc, info, selected);
								// Nulling the entry marks the image as done, so later runs and the
								// trailing loop skip it.
								positions[imgpos] = null;
							} else if (inrtl && offset <= rundesc && positions[imgpos].Column - imgpos > startcol) {
								ImageInfo info = infos[imgpos];
								info.InRTL = inrtl;
								info.XOffset = p.X;
								p.X = PaintImage(g, clip, p, doc, info, selected);
								positions[imgpos] = null;
							}
						}
					}
					// testen auf ende
					if (p.X >= _clip.Right) {
						Uniscribe.FreeAnalysis(res);
						return size.Height;
					}
					Uniscribe.DrawRun(g, clip, ref p, _clip.Height, res, rundesc);
					rundesc++;
				}
				Uniscribe.FreeAnalysis(res);
			}
			// Paints the images no run claimed, or every image when the line has no text, after
			// the text until the clip edge is reached.
			for (imgpos = 0; imgpos < positions.Length; imgpos++) {
				if (p.X >= _clip.Right)
					break;
				if (positions[imgpos] != null) {
					ImageInfo info = infos[imgpos];
					size.Height = Math.Max(size.Height, info.Size.Height);
					p.X = PaintImage(g, clip, p, doc, info, selected);
				}
			}
			return size.Height;
		}

		/// <summary>
		/// A segment from start to stop plus the color value paintLines uses for it.
		/// </summary>
		public class _line
		{
			public Point start;
			public Point stop;
			/// <summary>
			/// indicates the value of the color indication for this line,
			/// -1 means not used, 0 -> black, 50 -> red, 100 -> green
			/// </summary>
			public int col_indication;

			public _line()
			{
				col_indication = -1;
				stop = start = Point.Empty;
			}

			public _line(int newColInd, Point newStart, Point newStop)
			{
				col_indication = newColInd;
				start = newStart;
				stop = newStop;
			}
		}

		/// <summary>
		/// Draws each segment whose col_indication is 0 or more with its own brush and pen,
		/// disposed after use. Above 99 it is green. Below that, full red is mixed with green =
		/// max(0, 2c-100)*255/100: 0 to 50 give pure red, 75 gives 127 and 99 gives 249.
		/// </summary>
		public static void paintLines(Graphics g, IEnumerable<_line> lines)
		{
			foreach (var itm in lines)
			{
				if (itm.col_indication >= 0)
					using (var brush = new SolidBrush(itm.col_indication > 99 ? Color.Green : Color.FromArgb(0xFF, (Math.Max(0, itm.col_indication * 2 - 100) * 255 / 100), 0x00)))
					using (var pen = new Pen(brush))
						g.DrawLines(pen,
							new Point[] { itm.start, itm.stop });
			}
		}

		// this Function is a help for
		// terminological lookup
		// it indicates the matches in one line
		// while painting the text
		// -- Attention
		// -- it makes only sence in the context
		// -- of terminological lookup
		public static void paintTermMarkings(Graphics g, int line, TerminologyDocumentMatches matchlist, List<DocumentDraw.ImageInfo> images,
			IntPtr analysis, IDocument doc, int startPosX, int startPositionY, int linescrollYshift,
			int padding)
		{
			// Collects colored segments for every match on this line and draws them together at
			// the end. Each match is placed by its text offset in the Uniscribe analysis and
			// widened by the widths of the images that precede it or fall inside it.
			int xpos, xleadingWSShift, xtrailingWSShift;
			Rectangle posRect = new Rectangle();
			List<_line> lines = new List<_line>(5);


			if (matchlist == null || matchlist.Count == 0)
				return;
	    
			// The marker band is 5 pixels high and starts one pixel above startPositionY.
			posRect.Y = startPositionY - 1;
			posRect.Height = 2*2 + 1;
			
			posRect.X = startPosX + padding;
	    
			int imgsize = 0;
			int iterator = 0;
			int leadingSpaceSize = 0;
			int wordSize = 0;
			int trailingSpaceSize= 0;
			// for correct calculation of images
	    
			foreach (KeyValuePair<int, TerminologyWordMatches> mEntry in matchlist)
			{
				// only draw one line - the one which
				// is in our focus
				// the other lines are drawn
				// on a line per line base (like
				// with the spell checker
				if (mEntry.Value.LineNumber == line)
				{
					// imgsize takes in the previous match's trailingSpaceSize before the three
					// sizes are reset to zero.
					imgsize += trailingSpaceSize;
					leadingSpaceSize = wordSize = trailingSpaceSize = 0;
					if (images != null)
					{
						// iterator only moves forward, so each image is counted into at most one
						// size, for the first match whose range reaches its column.
						while (iterator < images.Count && images[iterator].Column <= mEntry.Value.offset)
						{
							// Each image counts its width plus padding on both sides, the same
							// spacing PaintLine gives images.
							leadingSpaceSize += images[iterator++].Size.Width + 2 * padding;
						}
					}
					if (images != null)
					{
						while (iterator < images.Count && images[iterator].Column <= mEntry.Value.offset + mEntry.Value.word.Length)
						{
							wordSize += images[iterator++].Size.Width + 2 * padding;
						}
					}
				    if (images != null)
					{
						while (iterator < images.Count && images[iterator].Column <= mEntry.Value.offset + mEntry.Value.word.Length +
							mEntry.Value.trailingWS.Length)
						{
							trailingSpaceSize += images[iterator++].Size.Width + 2 * padding;
						}
					}
					// calculate values to shift all dependent values
					// appropriate
					wordSize += leadingSpaceSize;
					// With wordSize already including leadingSpaceSize, trailingSpaceSize now
					// includes the word too, and all three then add imgsize. Example: leading 10,
					// word 0, trailing 5 and imgsize 0 become 10, 10 and 15.
					trailingSpaceSize += wordSize;
					leadingSpaceSize += imgsize;
					wordSize += imgsize;
					trailingSpaceSize += imgsize;


					// The word is measured with the document's default font, whatever its run
					// format is.
					Size textSize = Telvinia.Drawing.Text.GDI.GetTextSize(g, doc.DefaultFormat.Font, mEntry.Value.word);
					xpos = textSize.Width;

					// update sizes

					int uscript_shift = USPWrappers.UniscribeGetOffset(analysis, mEntry.Value.offset, false);
					// uscript_shift is the x of the match's first character in the analysis.
					// posRect then starts one pixel left of it and spans the word width plus one.
					posRect.Width = xpos;
					posRect.X += uscript_shift - 1;
					posRect.Width += 1;

					// A one-pixel-wide tick at the word's right edge, moved right by wordSize,
					// running from the top to the bottom of the band.
					if (mEntry.Value.trailingPercent > -1)
						lines.Add(new _line(mEntry.Value.trailingPercent,
							new Point(posRect.Right + wordSize-1, posRect.Top),
							new Point(posRect.Right + wordSize, posRect.Bottom)));

					// A tick at the left edge, moved right by leadingSpaceSize and drawn from
					// bottom to top.
					if (mEntry.Value.leadingPercent > -1)
					{
						var lin = new _line();
						lin.col_indication = mEntry.Value.leadingPercent;
						lin.stop = new Point(posRect.Left + leadingSpaceSize + 1,
							posRect.Top);
						lin.start = new Point(posRect.Left + leadingSpaceSize, posRect.Bottom);
						lines.Add(lin);
					}
					// A line along the band's top across the whole word.
					if (mEntry.Value.linePercent > -1)
					{
						var lin = new _line();
						lin.col_indication = mEntry.Value.linePercent;
						lin.stop = new Point(posRect.Right - 1 + wordSize, posRect.Top);
						lin.start = new Point(posRect.Left + 1 + leadingSpaceSize, posRect.Top);
						lines.Add(lin);
					}

					// A top line running left from the word's start over the width of the leading
					// whitespace plus the prefix.
					if (mEntry.Value.WSLeadPercent > -1)
					{
						Size leadSize = Telvinia.Drawing.Text.GDI.GetTextSize(g, doc.DefaultFormat.Font, mEntry.Value.leadingWS + 
							mEntry.Value.prefix);
						xleadingWSShift = leadSize.Width;
						var lin = new _line();
						lin.col_indication = mEntry.Value.WSLeadPercent;
						lin.stop = new Point(
							posRect.Left + imgsize - xleadingWSShift - 1, 
							posRect.Top);
						lin.start = new Point(posRect.Left + leadingSpaceSize + 1, posRect.Top);
						lines.Add(lin);
					}
					// A top line from the word's right edge, running right over trailingSpaceSize
					// and the width of the suffix plus the trailing whitespace.
					if (mEntry.Value.WSTrailPercent > -1)
					{
						xtrailingWSShift = Telvinia.Drawing.Text.GDI.GetTextSize(g, doc.DefaultFormat.Font, mEntry.Value.suffix +
							mEntry.Value.trailingWS).Width;
						lines.Add(new _line(mEntry.Value.WSTrailPercent,
							new Point(posRect.Right + wordSize - 1, posRect.Top),
							new Point(posRect.Right + trailingSpaceSize - 1 + xtrailingWSShift, posRect.Top)));
					}
					// go back to start position to calculate
					// next position
					posRect.X -= uscript_shift;
					// Together with subtracting uscript_shift, adding 1 undoes the earlier -1, so
					// X returns to startPosX + padding for the next match; from 10 with a shift of
					// 40, X goes to 49 and back to 10.
					posRect.X += 1;
				}
			}
			// draw all lines
			paintLines(g, lines);
		}

		/// <summary>
		/// is used to paint a line with spell check markings
		/// in it</summary>
		/// <param name="isrtl">has to be set with retrospect
		/// to the given line. So it is rtl or ltr dependent</param>
		public static int PaintSpellCheckLine(IntPtr context, Graphics g, Rectangle clip, int right, ref Point p, int padding,
			IDocument doc, int line, bool isrtl, bool selected, List<WordEntry> wordlist, TerminologyDocumentMatches termMatchList)
		{
			// Paints run by run like PaintLine, always with the default format's font, plus a
			// spell-check marker under each wordlist entry and optional terminology lines. shift_x
			// starts at padding and grows by each painted image's width, and XOffset is stored as
			// p.X - shift_x.
			IntPtr res = IntPtr.Zero;
			int rundesc = 0, col = 0, imgpos = 0, offset = 0, shift_x = padding;
			int runlen = 0;                                          
			UniscribeAttr[] attrs;
			IPosition[] positions;
			string text;
			bool inrtl = false;
			Rectangle _clip = clip;
			Size size = new Size(0, 0);
			List<ImageInfo> infos = new List<ImageInfo>();
			int wordLen = 0;
			Rectangle hint_rect = new Rectangle();
			// The marker rectangle is as tall as the spell-check image.
			hint_rect.Height = Properties.Resources.ImageSpellCheck.Height;
			// get informations
			text = doc.GetTextMasked(line);
			positions = doc.GetImagePositions(line);
			foreach (IPosition pos in positions)
			{
				ImageInfo info = new ImageInfo();
				info.Column = pos.Column;
				info.Image = doc.GetImages(pos, 1)[0];
				info.Size = info.Image.Image.GetSize(g);
				infos.Add(info);
			}
			// An empty line returns the font height without padding.
			size.Height = doc.DefaultFormat.Font.Height;
			
			if (text != null && text.Length > 0)
			{
				attrs = CreateAttrs(g, doc.DefaultFormat.Font, doc, text, doc.GetFormats(line), positions, selected);
				res = Uniscribe.Analyse(context, g, text, attrs, isrtl);
				size = Uniscribe.GetSize(g, res);
				size.Height += padding;
				_clip.Height = size.Height;
				// The marker row sits at the bottom of the text rows; it is set before images
				// raise size.Height and before p.Y moves.
				hint_rect.Y = p.Y + size.Height - padding;
				foreach (ImageInfo image in infos)
				{
					_clip.Height = Math.Max(image.Size.Height, _clip.Height);
					size.Width += image.Size.Width + 2 * padding;
					size.Height = Math.Max(size.Height, image.Size.Height);
				}

				if (isrtl)
					p.X = right - size.Width - 2 * padding;
				else
					p.X += padding;
				p.Y += padding;
				while (col != -1)
				{
					// get line positions
					col = USPWrappers.UniscribeGetRunPosition(res, rundesc);
					// runlen is run rundesc's length, used to pick the wordlist entries whose
					// offset lies in [col, col+runlen).
					runlen = USPWrappers.UniscribeGetRunLength(res, rundesc,rundesc+1);
					List<WordEntry> line_words = new List<WordEntry>(0);
					if (wordlist != null)
						line_words.AddRange(wordlist.FindAll
							(word => word.offset >= col && word.offset < col + runlen));
					
					if (col == -1)
						break;
					inrtl = USPWrappers.UniscribeIsRTLScriptAt(res, col);
					// gather running images
					for (imgpos = 0; imgpos < positions.Length; imgpos++)
					{
						if (positions[imgpos] != null)
						{
							offset = USPWrappers.UniscribeGetRunForColumn(res, Math.Min(positions[imgpos].Column - imgpos, text.Length - 1));
							if (offset < rundesc
								|| (!inrtl && offset == rundesc && positions[imgpos].Column - imgpos == col))
							{
								ImageInfo info = infos[imgpos];
								info.InRTL = inrtl;
								info.XOffset = p.X - shift_x;
								info.Drawn = true;
								shift_x += info.Size.Width;
								p.X = PaintImage(g, clip, p, doc, info, selected);
								positions[imgpos] = null;
							}
							else if (inrtl && offset <= rundesc && positions[imgpos].Column - imgpos > col)
							{
								ImageInfo info = infos[imgpos];
								info.InRTL = inrtl;
								info.XOffset = p.X - shift_x;
								info.Drawn = true;
								shift_x += info.Size.Width;
								p.X = PaintImage(g, clip, p, doc, info, selected);
								positions[imgpos] = null;
							}
						}
					}
					// achtung auf ende
					if (p.X >= _clip.Right)
						break;
					// At the clip edge the loop above is left instead of returning, so the
					// trailing image loop, which then stops at once, and the final FreeAnalysis
					// still run.
					Uniscribe.DrawRun(g, clip, ref p, _clip.Height, res, rundesc);

					foreach (WordEntry word in line_words)
					{
						// offset is the word's x in the analysis. X adds the clip's left and
						// shift_x, or for a right-to-left line starts from the text's
						// right-aligned origin less one more padding. In a right-to-left run the
						// marker moves left by the word's width.
						wordLen = Telvinia.Drawing.Text.GDI.GetTextSize(g, doc.DefaultFormat.Font, word.word).Width;
						offset = USPWrappers.UniscribeGetOffset(res, word.offset, false);
						hint_rect.Width = wordLen;
						if (!isrtl)
							hint_rect.X = _clip.X + offset + shift_x;
						else
							hint_rect.X = right - size.Width - 3 * padding + offset + shift_x;
						if (inrtl)
							hint_rect.X -= wordLen;
						// Cuts off the part left of clip.X: X = -4 with clip.X 0 and width 30
						// becomes X 0 and width 26.
						int diff = clip.X - hint_rect.X;
						if (diff > 0)
						{
							hint_rect.Width -= diff;
							hint_rect.X = clip.X;
						}
						// The image is drawn at its own size and cropped to hint_rect, so a marker
						// is never wider than the image.
						g.DrawImageUnscaledAndClipped(Properties.Resources.ImageSpellCheck, hint_rect);
					}
					// The terminology lines are then painted after each run, with the whole match
					// list each time, at the current p.Y and with padding 0.
					rundesc++;

					// paint sub line containing
					// term markings
					if (termMatchList != null)
						paintTermMarkings(g, line, termMatchList, infos, res,
							doc, _clip.X + padding, p.Y, 0, 0 );
					
				}
			}
			// Trailing images also get XOffset and Drawn, and shift_x keeps growing as in the run
			// loop.
			for (imgpos = 0; imgpos < positions.Length; imgpos++)
			{
				if (p.X >= _clip.Right)
					break;
				if (positions[imgpos] != null)
				{
					ImageInfo info = infos[imgpos];
					info.XOffset = p.X - shift_x;
					shift_x += info.Size.Width;
					info.Drawn = true;
					size.Height = Math.Max(size.Height, info.Size.Height);
					p.X = PaintImage(g, clip, p, doc, info, selected);
				}
			}
			// One FreeAnalysis serves every path out of the run loop.
			Uniscribe.FreeAnalysis(res);
			return size.Height;
		}

		/// <summary>
		/// gibt die breite der darzustellenden zeilen zurueck
		/// </summary>
		public static Size GetTextSize(IntPtr context, Graphics g, Font font, string simpletext, bool isrtl) {
			IDocument doc;
			TextParser parser = new TextParser();
			doc = parser.ParseData(simpletext);
			Size res = new Size(0, 0);
			UniscribeAttr[] attrs;
			ImageEntry[] images;
			IntPtr analyse;

			for (int l = 0; l < doc.LineCount; l++) {
				Size sz;
				string text = doc.GetTextMasked(l);
				if (text != null && text.Length > 0) {
					attrs = CreateAttrs(g, font, doc, text, doc.GetFormats(l), doc.GetImagePositions(l), false);
					analyse = Uniscribe.Analyse(context, g, text, attrs, isrtl);
					sz = Uniscribe.GetSize(g, analyse);
					Uniscribe.FreeAnalysis(analyse);
				} else {
					// An empty line has zero width and the default font's height.
					sz = new Size(0, doc.DefaultFormat.Font.Height);
				}
				images = doc.GetImages(l);
				foreach (ImageEntry img in images) {
					Size isize = img.Image.GetSize(g);
					sz.Width += isize.Width;
					sz.Height = Math.Max(sz.Height, isize.Height);
				}
				res.Width = Math.Max(sz.Width, res.Width);
				res.Height += sz.Height + 2;
			}
			return res;
		}

		/// <summary>
		/// gibt die breite der darzustellenden zeilen zurueck
		/// </summary>
		public static Size GetDocumentSize(IntPtr context, Graphics g, Font font,
			IDocument doc, bool isrtl) {
			// Measures the given document the same way as GetTextSize, but takes the text from
			// GetLine rather than GetTextMasked.
			string text;
			UniscribeAttr[] attrs;
			ImageEntry[] images;
			IntPtr analyse;

			Size res = new Size(0, 0);
			for (int l = 0; l < doc.LineCount; l++) {
				Size sz;
				text = doc.GetLine(l);
				if (text != null && text.Length > 0) {
					attrs = CreateAttrs(g, font, doc, text, doc.GetFormats(l), doc.GetImagePositions(l), false);
					analyse = Uniscribe.Analyse(context, g, text, attrs, isrtl);
					sz = Uniscribe.GetSize(g, analyse);
					Uniscribe.FreeAnalysis(analyse);
				} else {
					sz = new Size(0, doc.DefaultFormat.Font.Height);
				}
				images = doc.GetImages(l);
				foreach (ImageEntry img in images) {
					Size isize = img.Image.GetSize(g);
					sz.Width += isize.Width;
					sz.Height = Math.Max(sz.Height, isize.Height);
				}
				res.Width = Math.Max(sz.Width, res.Width);
				res.Height += sz.Height + 2;
			}
			return res;
		}

		/// <summary>
		/// malt ein dokument im gdi auf eine Graphics
		/// </summary>
		public static void PaintDocument(IDocument doc, Graphics g, Rectangle rect,Font font) {
			// One Uniscribe context serves all lines and is freed after the loop. Lines are
			// painted left-to-right, unselected and with padding 0; each returned height moves p
			// down, and painting stops once p.Y reaches rect.Bottom.
			IntPtr context = Uniscribe.CreateContext();
			Point p = rect.Location;
			LogFont plf = new LogFont();
			font.ToLogFont(plf, g);

			for (int l = 0; l < doc.LineCount; l++) {
				int descent;
				descent = PaintLine(context, g, font, rect, rect.Right, ref p, 0, doc, l, false, false);
				p.Y += descent;
				// Lines after the first start at rect.X + 2, while the first starts at rect.X.
				p.X = rect.X + 2;
				if (p.Y >= rect.Bottom)
					break;
			}
			Uniscribe.FreeContext(context);
		}

		/// <summary>
		/// gibt die kompletten formatinformationen eines nicht formatieren textes zurueck
		/// </summary>
		public static Dictionary<int, FormatInformation[]> GetCompleteTextFormats(IDocument doc, Font font) {
			// Fills the gaps between a line's formats with clones of the default format carrying
			// font, so each array covers [0, length) without holes. Length 10 with one format at 3
			// of length 4 yields [0,3) default, [3,7) and [7,10) default.
			int start, end;
			List<FormatInformation> rundesc = new List<FormatInformation>();
			FormatInformation[] formatinfo;
			FormatInformation newinfo;
			Dictionary<int, FormatInformation[]> res = new Dictionary<int, FormatInformation[]>();
			for (int l = 0; l < doc.LineCount; l++) {
				start = 0;
				end = doc.GetLine(l).Length;
				formatinfo = doc.GetFormats(l);
				rundesc.Clear();
				// mit dokument arbeiten
				foreach (FormatInformation info in formatinfo) {
					// A gap is found by comparing each Start with the end of the previous range;
					// start then moves to the end of this format.
					if (info.Start > start) {
						newinfo = (FormatInformation)doc.DefaultFormat.Clone();
						newinfo.Start = start;
						newinfo.Length = info.Start - start;
						newinfo.Font = font;
						rundesc.Add(newinfo);
					}
					rundesc.Add(info);
					start = info.Start + info.Length;
				}
				if (start < end) {
					newinfo = (FormatInformation)doc.DefaultFormat.Clone();
					newinfo.Start = start;
					newinfo.Length = end - start;
					newinfo.Font = font;
					rundesc.Add(newinfo);
				}
				// ToArray copies the list, so clearing rundesc for the next line leaves the stored
				// arrays unchanged; the key is the line index.
				res.Add(l, rundesc.ToArray());
			}
			return res;
		}
	}
}
