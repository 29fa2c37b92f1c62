/*
 * Reads and writes a text file line by line, decoding and encoding by hand in the encoding given
 * by the byte order mark found when the file is opened. ReadLine skips the mark when it starts at
 * position 0, and ReadCSVLine joins physical lines until the quotes balance. GetSeparator guesses
 * the CSV separator from those logical lines. WriteLine writes the mark when it is at position 0
 * and ends each line with CR LF in the file's encoding.
 */
using System;
using System.IO;
using System.Text;

namespace Telvinia.IO.Stream
{
	public class FileReaderWriter : FileStream
	{
		private FileEncoding m_encoding = FileEncoding.Other;
		private bool m_isreadonly = false;
		private bool m_isempty = false;

		/// <summary>
		/// Opens an existing file and lets others read it, then reads up to four bytes to find a
		/// mark. A file that holds only a mark counts as empty. The position is reset to 0 at the
		/// end.
		/// </summary>
		public FileReaderWriter(string filename, bool isreadonly) : base(filename, FileMode.Open, isreadonly?FileAccess.Read:FileAccess.ReadWrite, FileShare.Read)
		{
			m_isreadonly = isreadonly;
			
			int c1 = ReadByte();
			int c2 = ReadByte();
			int c3 = ReadByte();
			if (c1 == -1)
			{
				m_isempty = true;
				m_encoding = FileEncoding.Other;
			}
			else if (c1 == 0xFF && c2 == 0xFE)
			{
				m_encoding = FileEncoding.UCS2LittleEndian;
				if (c3 == -1)
				{
					m_isempty = true;
				}
			}
			else if (c1 == 0xFE && c2 == 0xFF)
			{
				m_encoding = FileEncoding.UCS2BigEndian;
				if (c3 == -1)
				{
					m_isempty = true;
				}
			}
			else if (c1 == 0xEF && c2 == 0xBB && c3 == 0xBF)
			{
				m_encoding = FileEncoding.UTF8;
				// The UTF-8 mark is three bytes long, so a fourth read shows whether anything
				// follows it.
				if (ReadByte() == -1)
				{
					m_isempty = true;
				}
			}
			else 
			{
				m_encoding = FileEncoding.Other;
			}
			Seek(0, SeekOrigin.Begin);
		}
		
		public bool IsEmpty { get {return m_isempty;} }
		public FileEncoding FileEncoding
		{ get {return m_encoding;}}

		private int CountChar(string line, char c)
		{
			int count = 0;
			foreach(char ch in line)
			{
				if (ch == c)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Each quote toggles the quoted state, so separators inside a quoted field are not
		/// counted. For example, a,"b,c",d counts two commas.
		/// </summary>
		private int CountNonQuotedChars(string line, char c)
		{
			int count = 0;
			bool isquoted = false;
			foreach(char ch in line)
			{
				if (ch == '"') { isquoted = ! isquoted; }
				else if (ch == c && ! isquoted)
				{ 
					count++;
				}
			}
			return count;
		}

		private byte[] Preamble
		{
			get
			{
				switch (m_encoding)
				{
					case FileEncoding.UCS2LittleEndian: return new byte[] { 0xFF, 0xFE };
					case FileEncoding.UCS2BigEndian: return new byte[] { 0xFE, 0xFF };
					case FileEncoding.UTF8: return new byte[] { 0xEF, 0xBB, 0xBF };
					default: return new byte[0];
				}
			}
		}

		/// <summary>
		/// Reads one code unit or byte at a time, up to and including a line feed. It returns null
		/// only when the end is reached with nothing read, so a last line without a line feed is
		/// still returned.
		/// </summary>
		public string ReadLine()
		{
			bool isatend = false;
			int c1 = 0, c2 = 0;
			StringBuilder b = new StringBuilder();

			// the byte order mark is not part of the first line
			if (Position == 0)
				Seek(Preamble.Length, SeekOrigin.Begin);

			if (m_encoding == FileEncoding.UCS2LittleEndian)
			{
				while(c1 != 0x0A || c2 != 0x00)
				{
					c1 = ReadByte();
					c2 = ReadByte();
					if (c1 == -1 || c2 == -1) { isatend = true; break; }
					// The low byte comes first, so 41 00 gives 'A'. A lone trailing byte ends the
					// loop and is not added.
					b.Append(Convert.ToChar(c1 + c2*256));
				}
			}
			else if (m_encoding == FileEncoding.UCS2BigEndian) 
			{
				while(c1 != 0x00 || c2 != 0x0A)
				{
					c1 = ReadByte();
					c2 = ReadByte();
					if (c1 == -1 || c2 == -1) { isatend = true; break; }
					b.Append(Convert.ToChar(c1*256 + c2));
				}
			}
			else if (m_encoding == FileEncoding.UTF8)
			{
				// The bytes are collected and decoded together, so a multi-byte UTF-8 character is
				// not split.
				MemoryStream bytes = new MemoryStream();
				while(c1 != 0x0A)
				{
					c1 = ReadByte();
					if (c1 == -1) { isatend = true; break; }
					bytes.WriteByte((byte)c1);
				}
				b.Append(Encoding.UTF8.GetString(bytes.ToArray()));
			}
			else
			{
				while(c1 != 0x0A)
				{
					c1 = ReadByte();
					if (c1 == -1) { isatend = true; break; }			
					b.Append(Convert.ToChar(c1));
				}
			}
			if (b.Length == 0 && isatend) 
			{ 
				return null;
			}
			// Removes all trailing CR and LF characters, so a blank line gives "" rather than
			// null.
			return b.ToString().TrimEnd("\r\n".ToCharArray());
		}
	    public string ReadCSVLine()
		{
			return ReadCSVLine(false);
		}

	    /// <summary>
	    /// An odd number of quotes means a quoted field goes on to the next line. Following lines
	    /// are appended, joined again with CR LF, until the count is even: a,"b then c",d gives
	    /// a,"b CR LF c",d. Reaching the end of the file first throws an IOException.
	    /// </summary>
	    public string ReadCSVLine(bool ignore_quotes)
		{
			StringBuilder b = new StringBuilder(); 
			// We have to respect quotes, i.e. we need to read the file until
			// there is an even number of quotes or the end of file (i.e. broken file)
			int quote_count = 0;
			string temp = ReadLine();

			if (temp == null) { return null; }
			
			b = b.Append(temp);

			if (ignore_quotes) { return b.ToString(); }
			
			quote_count = CountChar(b.ToString(), '"');

			while (quote_count % 2 != 0)
			{
				temp = this.ReadLine();
				if (temp == null) 
				{ 
					throw new IOException("CSV Format is broken. Reading aborted.");
				}
				quote_count += CountChar(temp, '"');
				b = b.Append("\r\n" + temp);
			}

			return b.ToString();
		}
		/// <summary>
		/// Counts unquoted semicolons and commas in up to 500 logical lines from the start,
		/// skipping the first three. A tie, including when no lines are counted, gives ';'. The
		/// position is left after the last line read.
		/// </summary>
		public char GetSeparator()
		{
			int comma = 0;
			int semicolon = 0;
			int linecount = 0;
			string s = null;

			Seek(0,SeekOrigin.Begin);
			while (linecount < 500)
			{ 
				s = ReadCSVLine(false);
				if (s == null) { break; }

				// add characters (ignoring the header)
				if (linecount >= 3)
				{
					semicolon += CountNonQuotedChars(s, ';');
					comma += CountNonQuotedChars(s, ',');
				}
				linecount++;
			}
			return semicolon >= comma ? ';' : ',';
		}
		
		public void WriteLine(string text)
		{
			if (m_isreadonly) { throw new InvalidOperationException("File is readonly"); }
			// one byte a character: a line with a character above 255 fails before any of it is written
			if (m_encoding == FileEncoding.Other)
				foreach (char c in text) Convert.ToByte(c);

			// a file written from its start gets the byte order mark of its encoding
			if (Position == 0)
				Write(Preamble, 0, Preamble.Length);
			// UTF-8 text is written in one block, and the loop below writes nothing for it.
			if (m_encoding == FileEncoding.UTF8)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				Write(bytes, 0, bytes.Length);
			}

			foreach(char c in text)
			{
				byte a, b;
				if (m_encoding == FileEncoding.UCS2LittleEndian) 
				{
					// Low byte then high byte: 'é' (U+00E9) gives E9 00.
					a = Convert.ToByte(c&0xFF);
					b = Convert.ToByte(c/256);
					WriteByte(a);
					WriteByte(b);
				}
				else if (m_encoding == FileEncoding.UCS2BigEndian)
				{
					a = Convert.ToByte(c/256);
					b = Convert.ToByte(c&0xFF);
					WriteByte(a);
					WriteByte(b);
				}
				else if (m_encoding != FileEncoding.UTF8)
				{
					WriteByte(Convert.ToByte(c));
				}
			}
			// CR LF is written in the same width and byte order as the text.
			if (m_encoding == FileEncoding.UCS2LittleEndian)
			{
				WriteByte(0x0D); WriteByte(0x00); WriteByte(0x0A); WriteByte(0x00);
			}
			else if (m_encoding == FileEncoding.UCS2BigEndian)
			{
				WriteByte(0x00); WriteByte(0x0D); WriteByte(0x00); WriteByte(0x0A);
			}
			else
			{
				WriteByte(0x0D); WriteByte(0x0A);
			}
			m_isempty = false;
		}		
	}
}
