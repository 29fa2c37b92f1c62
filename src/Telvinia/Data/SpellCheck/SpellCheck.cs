using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Telvinia.Data.SpellCheck {
	/// <summary>
	/// Provides word suggestions for incorrectly spelled words.
	/// </summary>
	public class SpellCheck : IDisposable {
		private bool m_loading = false;
		private bool m_haschanged = false;
		private IntPtr m_context;
		private List<string> m_ownwords = new List<string>();
		private Encoding m_encoding;
		
		/// <summary>
		/// Raised whenever a word is added.
		/// </summary>
		public event EventHandler WordAdded;
		
		/// <summary>
		/// Raised whenever a word is ignored.
		/// </summary>
		public event EventHandler WordIgnored;

		/// <summary>
		/// Constructs a new instance of <code>SpellCheck</code> using the specified dictionary and affix file.
		/// </summary>
		public SpellCheck(string dictfile, string afffile) {
			m_context = HunspellWrappers.hunspell_initialize(afffile, dictfile);
			
			// Determine encoding
			string cp = Marshal.PtrToStringAnsi(HunspellWrappers.hunspell_get_dic_encoding(m_context)).ToLowerInvariant();
			
			if (cp == "microsoft-cp1251") {
				cp = "windows-1251";
			}
			else if (cp == "iscii-devanagari") {
				cp = "x-iscii-de";
			}
			if (cp.StartsWith("iso") && !cp.StartsWith("iso-")) {
				cp = cp.Replace("iso", "iso-");
			}
			if (cp == "tis620-2533") {
				cp = "iso-8859-11";
			}
			
			try {
				m_encoding = Encoding.GetEncoding(cp);
			} catch (ArgumentException) {
				m_encoding = Encoding.UTF8;
			}
		}
		
		public Encoding Encoding {
			get {
				return m_encoding;
			}
		}
		
		/// <summary>
		/// Checks whether any word has been added to the personal dictionary.
		/// </summary>
		public bool HasChanged {
			get {
				return m_haschanged;
			}
		}

		// Words go to and come from hunspell as bytes in the dictionary's encoding (a string
		// marshalled as LPStr would be recoded: ANSI on Windows, UTF-8 on Mono).
		private byte[] ConvertFromUnicode(string text)
		{
			return m_encoding.GetBytes(text + "\0");
		}

		private string ConvertToUnicode(IntPtr text)
		{
			List<byte> bytes = new List<byte>();
			byte b;
			for (int i = 0; (b = Marshal.ReadByte(text, i)) != 0; i++)
				bytes.Add(b);

			if (bytes.Count == 0)
				return "";

			string unicode = m_encoding.GetString(bytes.ToArray());
			if (unicode.Length > 0 && unicode[unicode.Length - 1] == '\0')
				unicode = unicode.Substring(0, unicode.Length - 1);

			return unicode;
		}
		
		/// <summary>
		/// Checks wheteher the specified word is spelled correctly.
		/// </summary>
		public bool Check(string s) {
			return HunspellWrappers.hunspell_spell(m_context, this.ConvertFromUnicode(s));
		}

		/// <summary>
		/// Returns a list of possible replacements for the specified word.
		/// </summary>
		public System.Collections.Generic.List<string> Suggest(string s) {
			IntPtr ptr = IntPtr.Zero, itr = IntPtr.Zero;
			System.Collections.Generic.List<string> suggestions = new System.Collections.Generic.List<string>();

			int len = 0;

			len = HunspellWrappers.hunspell_suggest(this.m_context, this.ConvertFromUnicode(s), out ptr);

			for (int i = 0; i < len; i++) {
				itr = Marshal.ReadIntPtr(ptr, i * Marshal.SizeOf(typeof(IntPtr)));
				suggestions.Add(this.ConvertToUnicode(itr));
			}

			HunspellWrappers.hunspell_suggest_free(this.m_context, ptr, len);

			return suggestions;
		}
		

		/// <summary>
		/// Given a mispelled word, the stem function will try to find its root.
		/// </summary>
		public System.Collections.Generic.List<string> Stem(string s) {
			IntPtr ptr, itr;
			System.Collections.Generic.List<string> stems = new System.Collections.Generic.List<string>();

			int len = 0;

			len = HunspellWrappers.hunspell_stem(m_context, this.ConvertFromUnicode(s), out ptr);

			for (int i = 0; i < len; i++) {
				itr = Marshal.ReadIntPtr(ptr, i * Marshal.SizeOf(typeof(IntPtr)));
				stems.Add(this.ConvertToUnicode(itr));
			}

			HunspellWrappers.hunspell_suggest_free(this.m_context, ptr, len);

			return stems;
		}

		/// <summary>
		/// Adds the specified word, and saves it into the personal dictionary.
		/// </summary>
		/// <param name="s">Word to add to dictionary.</param>
		public void Add(string s) {
			// prevent duplicate entries from going onto the list
			if (m_ownwords.Contains(s))
				return;
				
			HunspellWrappers.hunspell_add(m_context, ConvertFromUnicode(s));
			m_ownwords.Add(s);
			if (!m_loading) {
				m_haschanged = true;
				OnWordAdded(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Add the specified word to the dictionary, but do not save it.
		/// </summary>
		/// <param name="s">Word to ignore.</param>
		public void Ignore(string s) {
			HunspellWrappers.hunspell_add(m_context, ConvertFromUnicode(s));
			OnWordIgnored(EventArgs.Empty);
		}

		/// <summary>
		/// Saves the personal dictionary.
		/// </summary>
		public void SaveOwn(string file) {
			System.IO.StreamWriter w = new System.IO.StreamWriter(file);
			foreach (string s in m_ownwords) {
				w.WriteLine(s);
			}
			w.Flush();
			w.Close();
		}

		/// <summary>
		/// Loads the personal dictionary.
		/// </summary>
		public void LoadOwn(string file) {
			m_loading = true;
			try {
				StreamReader r = new StreamReader(file);
				string s;
				while ((s = r.ReadLine()) != null) {
					Add(s);
				}
				r.Close();
			} finally {
				m_loading = false;
			}				
		}

		/// <summary>
		/// Raises the <code>WordAdded</code> event.
		/// </summary>
		protected virtual void OnWordAdded(EventArgs e) {
			if (WordAdded != null)
				WordAdded(this, e);
		}
		
		/// <summary>
		/// Raises the <code>WordIgnored</code> event.
		/// </summary>
		protected virtual void OnWordIgnored(EventArgs e) {
			if (WordIgnored != null) 
				WordIgnored(this, e);
		}

		/// <summary>
		/// Destroys the unmanaged hunspell context.
		/// </summary>
		public void Dispose() {
			HunspellWrappers.hunspell_uninitialize(m_context);
		}
	}

	internal sealed class HunspellWrappers {
		[DllImport("libhunspell.dll")]
		public static extern IntPtr hunspell_initialize([MarshalAs(UnmanagedType.LPStr)] string afffile, [MarshalAs(UnmanagedType.LPStr)] string dictfile);
		[DllImport("libhunspell.dll")]
		public static extern void hunspell_uninitialize(IntPtr context);
		[DllImport("libhunspell.dll")]
		public static extern bool hunspell_spell(IntPtr context, byte[] word);
		[DllImport("libhunspell.dll")]
		public static extern int hunspell_suggest(IntPtr context, byte[] word, out IntPtr suggs);
		[DllImport("libhunspell.dll")]
		public static extern int hunspell_analyze(IntPtr context, byte[] word, out IntPtr suggs);
		[DllImport("libhunspell.dll")]
		public static extern int hunspell_stem(IntPtr context, byte[] word, out IntPtr suggs);
		[DllImport("libhunspell.dll")]
		public static extern void hunspell_suggest_free(IntPtr context, IntPtr suggs, int len);
		[DllImport("libhunspell.dll")]
		public static extern int hunspell_add(IntPtr context, byte[] word);
		[DllImport("libhunspell.dll")]
		public static extern IntPtr hunspell_get_dic_encoding(IntPtr context);
	}
}
