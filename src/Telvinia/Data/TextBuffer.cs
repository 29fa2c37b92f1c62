namespace Telvinia.Data {
	using System;

	[Serializable()]
	public class TextBuffer:ICloneable {
		public TextBuffer() {
		}

		private char[] _buffer=string.Empty.ToCharArray();
		private int _length=string.Empty.Length;

		#region Properties

		/// <summary>
		/// Gets or sets the text of the buffer
		/// </summary>
		public string Text {
			get {
				return new string(_buffer);
			}
			set {
				if(value==null) value=string.Empty;
				_buffer=value.ToCharArray();
				_length=_buffer.Length;

				onTextChanged(null, null);
			}
		}

		/// <summary>
		/// Gets the length of the text
		/// </summary>
		public int Length {
			get {
				return _length;
			}
		}

		#endregion Properties

		/// <summary>
		/// Inserts a string at the specified position
		/// </summary>
		public void Insert(int pos,string text) {
			if(text==null || text.Length==0) return;
			
			char[] buf=new char[_buffer.Length+text.Length];
			if(pos!=0) {
				Array.Copy(_buffer,0,buf,0,pos);
			}
			Array.Copy(text.ToCharArray(),0,buf,pos,text.Length);
			Array.Copy(_buffer,pos,buf,pos+text.Length,_buffer.Length-pos);

			_buffer=buf;
			_length=buf.Length;

			onTextChanged(null, null);
		}

		/// <summary>
		/// Removes a given amount of characters at the specified position
		/// </summary>
		/// <param name="pos">the position at which the first character is starting to be removed </param>
		/// <param name="length">the length of the amount of characters to be removed</param>
		public void Remove(int pos,int length) {
			if(length==0) return;

			char[] buf=new char[_buffer.Length-length];
			if(pos!=0) {
				Array.Copy(_buffer,0,buf,0,pos);
			}
			Array.Copy(_buffer,pos+length,buf,pos,_buffer.Length-pos-length);

			_buffer=buf;
			_length = buf.Length;

			onTextChanged(null, null);
		}

		/// <summary>
		/// Replaces the character at the specified position
		/// </summary>
		public void Replace(int pos,char ch) {
			_buffer[pos]=ch;
			onTextChanged(null, null);
		}

		/// <summary>
		/// Gets the text of a given range
		/// </summary>
		/// <param name="pos">the start positon</param>
		/// <param name="length">the length of the range</param>
		/// <returns>the text of the specific range</returns>
		public string GetText(int pos,int length) {
			if(length==0) return "";

			/*if the length requested is too long, return the available*/
			if(pos+length>_length) length=_length-pos;

			return new string(_buffer,pos,length);
		}

		/// <summary>
		/// Gets the text of the buffer
		/// </summary>
		public override string ToString() {
			return Text;
		}

		#region ICloneable Members

		public object Clone() {
			TextBuffer newb=new TextBuffer();
			newb._length=this._length;

			newb._buffer=new char[this._buffer.Length];
			this._buffer.CopyTo(newb._buffer,0);

			return newb;
		}

		#endregion

		#region Events
		/// <summary>
		/// Will be raised when the text changes
		/// </summary>
		public event EventHandler TextChanged;

		protected void onTextChanged(object sender = null, EventArgs args = null) {
			if(TextChanged!=null) TextChanged(sender ?? this, args);
		}
		#endregion
	}
}
