/*
 * Loads an INI-style text file into the inherited section dictionaries when the object is built,
 * and writes every section back to the same file on Save. Parsing is line by line: a line starting
 * with "[" opens a section, or reopens one already seen, and later "key=value" lines fill the
 * current section. A read-only instance still loads the file but ignores Save.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Telvinia.Data
{
	public class IniObjectFile : IniObject
	{
		string m_filename;
		bool m_isreadonly;
		public string Filename
		{
			get { return m_filename; }
		}// [string Filename]
		
		public IniObjectFile(string filename, bool isreadonly)
		{
			m_isreadonly = isreadonly;
			m_filename = filename;
			// A missing file is not an error; the sections stay as the base class set them up, and
			// a later Save creates the file.
			if(!File.Exists(filename)) return;
			
			StreamReader sr = new StreamReader(filename);
			Dictionary<string, string> section = null;
			String line;
			while((line = sr.ReadLine()) != null) {
				
				if(line.Length==0) continue;
				if(line.StartsWith("[")) {
					// Every bracket in the line is removed, not only the outer pair, so "[a]b]"
					// names the section "ab".
					String sectionName = line.Replace("[","").Replace("]","");
					if(!m_sections.ContainsKey(sectionName))
						m_sections.Add(sectionName, new Dictionary<string,string>());
					section = m_sections[sectionName];
				} else {
					// Lines before the first header, and lines with no '=' or with '=' as their
					// first character, are dropped.
					if(section!=null && line.IndexOf('=')>0) {
						// The split happens at the first '=' only, so "k=a=b" stores "a=b" under
						// "k". A repeated key overwrites the earlier value.
						String[] split = line.Split(new char[] {'='},2);
						section[split[0]]=split[1];
					}
				}
			}
			sr.Close();
			
		}// [constructor IniObjectFile]
		
		private void Save(String filename, bool quoted)
		{
			StreamWriter sw = null;
			
			try {
				sw = new StreamWriter(filename);
				
				Dictionary<string,string> d;
				string ast;
				
				if(quoted)
					ast = "{0}=\"{1}\"";
				else
					ast = "{0}={1}";
				foreach(string key in Sections.Keys)
				{
					sw.WriteLine("[{0}]", key);
					d = Sections[key];
					foreach(string subkey in d.Keys)
					{
						// a value read in quotes is written quoted once, not wrapped again
						sw.WriteLine(ast, subkey, GetSectionValue(key, subkey, quoted, null));
					}// foreach
				}// foreach sections
				
				sw.Flush();
				sw.Close();
			} catch(Exception) {
				// The writer is closed before rethrowing so the file handle is released. The
				// partly written file is left as it is.
				if(sw!=null) sw.Close();
				throw;
			}
			
		}// [void Save]
		
		public override void Save(bool quoted)
		{
			if(m_isreadonly) return;
			Save(m_filename, quoted);
		}// [void Save]
		
	}// [class IniObjectFile]
}
