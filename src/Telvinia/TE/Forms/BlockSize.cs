/*
 * Holds a line index together with a mutable Size; the size stays Size.Empty until the constructor
 * assigns it.
 */
using System.Drawing;

namespace Telvinia.TE.Forms
{
	class BlockSize
	{
		public BlockSize(int line, Size s)
		{
			_line = line;
			_size = s;
		}

		public int Line
		{
			get { return _line; }
			set { _line = value; }
		}

		public Size Size
		{
			get { return _size; }
			set { _size = value; }
		}

		private int _line;
		Size _size = Size.Empty;
	}
}
