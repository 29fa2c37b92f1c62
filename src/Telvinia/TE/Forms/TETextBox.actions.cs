/*
 * Implements caret-movement key actions for TETextBox. Each Run clears the selection, moves the
 * TextArea caret, and returns true when it handled the key or false when the caret is already at
 * the limit in that direction. Horizontal moves store the caret's new screen point in
 * _TmpCaretPosition. Vertical and page moves hit-test from that stored point and then replace only
 * its Y, so repeated up and down presses keep the original X even across shorter lines. Word moves
 * treat inline images as one-column stops, shifting columns by the number of images to index into
 * _LineCache and back again.
 */
using Telvinia.Data;

namespace Telvinia.TE.Forms
{
	class CaretStepLeft : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;
			area.ResetSelection();

			// Within the line, _PrevColumn supplies the target column. At column 0 the caret wraps
			// to the end of the previous line, and at the very start of the document nothing
			// moves.
			if (area.Caret.Column > 0)
			{
				area.Caret.Column = area._PrevColumn();
				area._TmpCaretPosition = area.Caret.ScreenPosition;
				return true;
			}
			else if (area.Caret.Line - 1 >= 0)
			{
				area.Caret.Position = new System.Drawing.Point(area.Document.GetLineLength(area.Caret.Line - 1), area.Caret.Line - 1);
				area._TmpCaretPosition = area.Caret.ScreenPosition;
				return true;
			}
			else
				return false;
		}
	}

	class CaretWordLeft : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;

			// Works on a separate position object, so the real caret is set only once the target
			// is known.
			IPosition caret_position = PositionFactory.Create(area.Caret.Line, area.Caret.Column);
			int colLength = 0;
			IPosition[] imgPos = null;
			bool imgBreak = false;
			int imgModifier = 0;
			int oldcol = 0;

			area.ResetSelection();
			if (area.Caret.Line == 0 && area.Caret.Column == 0)
				return false;

			//Go to previous line before searching for letter limit - i.e. if located at beginning of line, move caret to end of previous
			if (caret_position.Column == 0)
			{
				caret_position.Line--;
				caret_position.Column = area.Document.GetLineLength(caret_position.Line);
			}

			colLength = area.Document.GetLineLength(caret_position.Line);


			// An image directly left of the caret is stepped over by one column and ends the move.
			// Every other image left of the caret is counted in imgModifier, which converts
			// document columns into _LineCache text columns.
			imgPos = area.Document.GetImagePositions(caret_position.Line);
			System.Array.Reverse(imgPos);//Necesary for caret to the left. De principio a fin falla

			foreach (var p in imgPos)
			{
				if (p.Column == caret_position.Column - 1)
				{
					caret_position.Column--;
					imgBreak = true;
				}
				else
					if (p.Column < caret_position.Column)
					imgModifier++;
			}
			if (imgBreak)
			{
				area.Caret.Position = new System.Drawing.Point(caret_position.Column, caret_position.Line);
				area._TmpCaretPosition = area.Caret.ScreenPosition;
				return true;
			}


			oldcol = caret_position.Column;//Saved for img correction

			// Column 0 can only be reached here by wrapping onto an empty previous line, so there
			// is no break to look for and the caret lands there.
			if (caret_position.Column != 0)
				caret_position.Column = Drawing.Text.USPWrappers.UniscribeGetPrevBreak(area._LineCache[caret_position.Line], caret_position.Column - imgModifier);
			else
			{
				area.Caret.Position = new System.Drawing.Point(caret_position.Column, caret_position.Line);
				area._TmpCaretPosition = area.Caret.ScreenPosition;
				return true;

			}
			//Adelanto dentro de los zones invÃ¡lidos                   
			caret_position.Column += imgModifier;

			//Check letter position correction
			//Cuidado, modificamos pero no comprobamos en columna vÃ¡lida. Puede ser 1 menos
			foreach (var p in imgPos)
			{
				if (p.Column < oldcol
					&& p.Column >= caret_position.Column)
					caret_position.Column--;
			}

			area.Caret.Position = new System.Drawing.Point(caret_position.Column, caret_position.Line);
			area._TmpCaretPosition = area.Caret.ScreenPosition;

			return true;
		}
	}

	class CaretStepRight : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;

			area.ResetSelection();

			if (area.Caret.Column < area.Document.GetLineLength(area.Caret.Line))
			{
				area.Caret.Column = area._NextColumn();
				area._TmpCaretPosition = area.Caret.ScreenPosition;
				return true;
			}
			else
				if (area.Multiline && area.Caret.Line < area.Document.LineCount - 1)
				{
					area.Caret.Position = new System.Drawing.Point(0, area.Caret.Line + 1);
					area._TmpCaretPosition = area.Caret.ScreenPosition;
					return true;
				}
				else
					return false;
		}
	}

	class CaretWordRight : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;
			IPosition caret_position = PositionFactory.Create(area.Caret.Line, area.Caret.Column);
			int colLength = area.Document.GetLineLength(caret_position.Line);
			int imgModifier = 0;
			int oldcol = 0;
			IPosition[] imgPos = null;
			bool imgBreak = false;

			area.ResetSelection();
			// Returns false only at the end of the last line. At the end of any other line the
			// caret first wraps to column 0 of the next line.
			if (caret_position.Line == area.Document.LineCount - 1 && caret_position.Column == colLength)
				return false;


			//Go to next line before searching for letter limit - i.e. if located at end of line, move caret to begginning of next
			if (caret_position.Column == colLength)
			{
				caret_position.Line++;
				caret_position.Column = 0;
				colLength = area.Document.GetLineLength(caret_position.Line);
			}

			// An image exactly at the caret is stepped over and ends the move. Images left of the
			// caret are counted to map columns into _LineCache text columns.
			imgPos = area.Document.GetImagePositions(caret_position.Line);

			foreach (var p in imgPos)
			{
				if (p.Column == caret_position.Column)
				{
					caret_position.Column++;
					imgBreak = true;
				}
				else
					if (p.Column < caret_position.Column)
					imgModifier++;
			}
			if (imgBreak)
			{
				area.Caret.Position = new System.Drawing.Point(caret_position.Column, caret_position.Line);
				area._TmpCaretPosition = area.Caret.ScreenPosition;
				return true;
			}

			oldcol = caret_position.Column;

			caret_position.Column = Drawing.Text.USPWrappers.UniscribeGetNextBreak(area._LineCache[caret_position.Line], caret_position.Column - imgModifier);

			//Adelanto dentro de los zones invÃ¡lidos            
			caret_position.Column += imgModifier;


			//Check letter position correction
			//Cuidado, modificamos pero no comprobamos en columna vÃ¡lida. Puede ser 1 menos
			foreach (var p in imgPos)
			{
				if (p.Column > oldcol
					&& p.Column < caret_position.Column)
					caret_position.Column++;
			}

			area.Caret.Position = new System.Drawing.Point(caret_position.Column, caret_position.Line);
			area._TmpCaretPosition = area.Caret.ScreenPosition;

			return true;
		}
	}

	class CaretStepUp : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;

			area.ResetSelection();

			if (area.Caret.Line > 0)
			{
				// Starts from the remembered point rather than the caret and moves up by the
				// height of the target line. A hit-test result of -1 is clamped to column 0.
				System.Drawing.Point pt = area._TmpCaretPosition;
				IPosition psit = PositionFactory.Create(area.Caret.Line - 1, area.Caret.Column);

				pt.Y -= area.GetAbsLineSize(psit.Line).Height;

				psit.Column = area.GetPositionFromPoint(pt).Column;
				if (psit.Column == -1)
					psit.Column = 0;
				area.Caret.Position = new System.Drawing.Point(psit.Column, psit.Line);
				area._TmpCaretPosition = new System.Drawing.Point(area._TmpCaretPosition.X, area.Caret.ScreenPosition.Y);
				return true;
			}
			else
				return false;
		}
	}

	class CaretStepDown : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;

			area.ResetSelection();

			if (area.Multiline && area.Caret.Line < area.Document.LineCount - 1)
			{
				System.Drawing.Point pt = area._TmpCaretPosition;
				IPosition psit = PositionFactory.Create(area.Caret.Line + 1, area.Caret.Column);

				// Moves down by the height of the current line, whereas the upward move subtracts
				// the height of the line above.
				pt.Y += area.GetAbsLineSize(area.Caret.Line).Height;

				psit.Column = area.GetPositionFromPoint(pt).Column;
				if (psit.Column == -1)
					psit.Column = 0;

				area.Caret.Position = new System.Drawing.Point(psit.Column, psit.Line);
				area._TmpCaretPosition = new System.Drawing.Point(area._TmpCaretPosition.X, area.Caret.ScreenPosition.Y);
				return true;
			}
			else
				return false;
		}
	}

	class CaretPageDown : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;

			area.ResetSelection();
			if (!area.Multiline)
				return false;

			System.Drawing.Point pt = area._TmpCaretPosition;
			IPosition psit = null;

			// One page is the TextArea's Bounds height. When the hit test returns EmptyPosition,
			// the caret goes to the start of the last line.
			pt.Y += area.Bounds.Height;

			psit = area.GetPositionFromPoint(pt);
			if (psit.Equals(EmptyPosition.Instance))
				area.Caret.Position = new System.Drawing.Point(0, area.Document.LineCount - 1);
			else
				area.Caret.Position = new System.Drawing.Point(psit.Column, psit.Line);

			area._TmpCaretPosition = new System.Drawing.Point(area._TmpCaretPosition.X, area.Caret.ScreenPosition.Y);
			return true;
		}
	}

	class CaretPageUp : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;
			IPosition psit = null;
			area.ResetSelection();

			System.Drawing.Point pt = area._TmpCaretPosition;

			pt.Y -= area.Bounds.Height;

			// An EmptyPosition result sends the caret to the document start.
			psit = area.GetPositionFromPoint(pt);
			if (psit.Equals(EmptyPosition.Instance))
				area.Caret.Position = new System.Drawing.Point(0, 0);
			else
				area.Caret.Position = new System.Drawing.Point(psit.Column, psit.Line);

			area._TmpCaretPosition = new System.Drawing.Point(area._TmpCaretPosition.X, area.Caret.ScreenPosition.Y);
			return true;
		}
	}

	class CaretLineStart : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;

			area.ResetSelection();

			// Always reports the key as handled, even when the caret is already at column 0.
			if (area.Caret.Column != 0)
				area.Caret.Column = 0;

			area._TmpCaretPosition = area.Caret.ScreenPosition;

			return true;
		}
	}

	class CaretLineEnd : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;

			int lineLen = area.Document.GetLineLength(area.Caret.Line);
			area.ResetSelection();

			// An empty line reports false because the caret is already at its only column.
			if (lineLen == 0)
				return false;

			if (area.Caret.Column != lineLen)
				area.Caret.Column = lineLen;


			area._TmpCaretPosition = area.Caret.ScreenPosition;
			return true;
		}
	}

	class CaretDocStart : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;

			area.ResetSelection();

			area.Caret.Position = new System.Drawing.Point(0, 0);

			// The remembered point is set to the padding offset directly rather than read back
			// from the caret.
			area._TmpCaretPosition = new System.Drawing.Point(area.Padding, area.Padding);

			return true;
		}
	}

	class CaretDocEnd : AbstractKeyAction
	{
		public override bool Run(TETextBox textbox)
		{
			var area = textbox.TextArea;

			// lastcol is taken from the document's last line before the single-line case pins the
			// line to 0.
			int lastline = area.Document.LineCount - 1;
			int lastcol = area.Document.GetLineLength(lastline);

			if (!area.Multiline)
				lastline = 0;

			area.ResetSelection();

			area.Caret.Position = new System.Drawing.Point(lastcol, lastline);

			area._TmpCaretPosition = area.Caret.ScreenPosition;


			return true;
		}
	}
}
