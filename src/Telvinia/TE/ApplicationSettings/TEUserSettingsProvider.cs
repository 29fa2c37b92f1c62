/*
 * Reads and writes the settings as one XML file in the roaming application data folder, laid out
 * as /settings/<section>/setting[@name]/value, where the section is the group name, optionally
 * followed by a dot and the settings key. GetPropertyValues parses the whole file on each call and
 * returns, for each property, the stored text, the default, or an object it builds itself for
 * string lists, string dictionaries and memory streams. SetPropertyValues reloads the file,
 * updates only dirty values and rewrites the file only when something changed, so the sections of
 * other keys are kept.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
namespace Telvinia.TE.ApplicationSettings
{
	/// <summary>
	/// Loads/saves a Settings object as XML in a file in the user's application data folder
	/// </summary>
	public class TEUserSettingsProvider : SettingsProvider
	{
		private string m_settingsfilename;

		/// <summary>
		/// Default contructor assigns the path of the settings file to m_settingsfilename.
		/// </summary>
		public TEUserSettingsProvider()
		{
			// Combines the roaming application data folder with a fixed vendor and product
			// subfolder. SetPropertyValues creates that folder when it first saves.
			m_settingsfilename = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				Path.Combine("TELVINIA GmbH", "TELVINIA Translation Editor 3", "user.config"));
		}

		/// <summary>
		/// Initializes the provider with a default name if none is given.
		/// </summary>
		public override void Initialize(string name, NameValueCollection config)
		{
			// ProviderBase.Initialize rejects a null or empty name, so a fallback name is
			// supplied.
			if (string.IsNullOrEmpty(name))
			{
				name = "TEUserSettingsProvider";
			}
			base.Initialize(name, config);
		}

		/// <summary>
		/// Returns the collection of settings property values
		/// </summary>
		public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection properties)
		{
			SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();

			// Example: group 'TEUserSettings' with key 'main' gives the section
			// 'TEUserSettings.main', and with no key just 'TEUserSettings'.
			string section = (string)context["GroupName"];
			if (!string.IsNullOrEmpty((string)context["SettingsKey"]))
			{
				section = string.Format("{0}.{1}", section, (string)context["SettingsKey"]);
			}

			// Confirm that the file exists
			XmlDocument doc = new XmlDocument();
			// A missing file, or one that is not well-formed, leaves the document empty, so every
			// lookup below misses and each property falls back to its default.
			if (File.Exists(m_settingsfilename))
			{
				try
				{
					doc.Load(m_settingsfilename);
				}
				catch (XmlException)
				{
					doc = new XmlDocument();
				}
			}

			XmlElement tempXml = doc.CreateElement("temp");

			foreach (SettingsProperty prop in properties)
			{
				SettingsPropertyValue val = new SettingsPropertyValue(prop);

				// Look for the setting that matches our SettingsProperty setting
				XmlNode setting = doc.SelectSingleNode(string.Format("/settings/{0}/setting[@name='{1}']", section, prop.Name));
				if (setting != null)
				{
					if (prop.SerializeAs == SettingsSerializeAs.ProviderSpecific)
					{
						// The property type decides the layout: lists and dictionaries are rebuilt
						// from their item children, and the stream from the raw markup of value.
						// Setting Deserialized marks the object as final, so the framework does
						// not try to parse text for it.
						if (prop.PropertyType == typeof(List<string>)) //  SearchHistory / ReplaceHistory
						{
							List<string> value = new List<string>();
							XmlNode list = setting.SelectSingleNode("value");
							foreach (XmlNode childNode in list.ChildNodes)
							{
								if (childNode.Name == "item")
								{
									value.Add(childNode.InnerText);
								}
							}
							val.Deserialized = true;
							val.PropertyValue = value;
						}
						else if (prop.PropertyType == typeof(Dictionary<string, string>)) // Servers / Server Passwords
						{
							Dictionary<string, string> value = new Dictionary<string, string>();
							foreach (XmlNode childNode in setting.SelectSingleNode("value").ChildNodes)
							{
								if (childNode.Name == "item")
								{
									string serverDisplayName = childNode.SelectSingleNode("key").InnerText;
									string serverPassword = childNode.SelectSingleNode("value").InnerText;
									// Add throws on a repeated key, so a file with two items that
									// share a key fails to load.
									value.Add(serverDisplayName, serverPassword);
								}
							}
							val.Deserialized = true;
							val.PropertyValue = value;
						}
						else if (prop.PropertyType == typeof(MemoryStream)) // DockingLayout
						{
							string mmStreamXmlAsString = setting.SelectSingleNode("value").InnerXml;

							if (string.IsNullOrEmpty(mmStreamXmlAsString))
							{
								val.PropertyValue = null;
							}
							else
							{
								// The inner markup is turned back into UTF-8 bytes, the same
								// encoding SetPropertyValues used to embed it, so the layout
								// round-trips.
								MemoryStream mmStream = new MemoryStream(Encoding.UTF8.GetBytes(mmStreamXmlAsString));
								val.Deserialized = true;
								val.PropertyValue = mmStream;
							}
						}
					}
					else
					{
						string serializedValue = "";
						foreach (XmlNode node in setting.ChildNodes)
						{
							if (node.Name == "value")
							{
								serializedValue = node.InnerXml;
							}
						}
						if (prop.SerializeAs == SettingsSerializeAs.String)
						{
							// Example: the stored 'a &lt; b' is parsed into the helper element and
							// read back as the text 'a < b'. Xml-serialized values skip this step
							// and are passed on as markup.
							tempXml.InnerXml = serializedValue;
							serializedValue = tempXml.InnerText;
						}
						val.SerializedValue = serializedValue;
					}
				}
				else
				{
					if (prop.DefaultValue != null)
					{
						val.SerializedValue = prop.DefaultValue;
					}
					else
					{
						val.PropertyValue = null;
					}
				}
				// Freshly loaded values start clean, so they are not written back until they
				// change.
				val.IsDirty = false;
				values.Add(val);
			}
			return values;
		}

		/// <summary>
		/// Saves the collection of PropertyValue objects if they are IsDirty.
		/// </summary>
		public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection propertyvalues)
		{
			// Get the GroupName
			string section = (string)context["GroupName"];
			if (!string.IsNullOrEmpty((string)context["SettingsKey"]))
			{
				section = string.Format("{0}.{1}", section, (string)context["SettingsKey"]);
			}

			// Load our XML document
			XmlDocument doc = new XmlDocument();
			bool fileIsEmpty = false;
			if (File.Exists(m_settingsfilename))
			{
				try
				{
					doc.Load(m_settingsfilename);
				}
				catch (XmlException ex)
				{
					// A file that is not well-formed is treated like a missing one: the document
					// is rebuilt from scratch, and if anything is saved, the old contents are
					// replaced by the values written now.
					fileIsEmpty = true;
				}
			}
			else
			{
				fileIsEmpty = true;
			}

			if (fileIsEmpty)
			{
				doc = new XmlDocument();
				doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
			}

			// temp Element for escaping
			XmlElement tempXml = doc.CreateElement("temp");

			// Set Settings XmlElement
			XmlNode settingsXml = doc.SelectSingleNode("/settings");
			if (settingsXml == null)
			{
				settingsXml = doc.AppendChild(doc.CreateElement("settings"));
			}

			// Set Section
			XmlNode sectionXml = settingsXml.SelectSingleNode(section);
			if (sectionXml == null)
			{
				sectionXml = settingsXml.AppendChild(doc.CreateElement(section));
			}

			// Set when at least one value is written, so an unchanged file is not rewritten.
			bool dirty = false;
			foreach (SettingsPropertyValue val in propertyvalues)
			{
				// Only save those that need saving.
				if (val.IsDirty)
				{

					// Find the existing element
					XmlNode settingXml = sectionXml.SelectSingleNode(string.Format("setting[@name='{0}']", val.Name));

					// If it doesn't exist, create it.
					if (settingXml == null)
					{
						settingXml = sectionXml.AppendChild(doc.CreateElement("setting"));
						settingXml.Attributes.Append(doc.CreateAttribute("name")).Value = val.Name;
						// serializeAs is recorded only when the element is first created, and
						// loading never reads it back.
						settingXml.Attributes.Append(doc.CreateAttribute("serializeAs")).Value = val.Property.SerializeAs.ToString();
					}

					// Find the value element if it exists.
					XmlNode valueXml = settingXml.SelectSingleNode("value");

					// If it doesn't exist, create it.
					if (valueXml == null)
					{
						valueXml = settingXml.AppendChild(doc.CreateElement("value"));
					}

					if (val.Property.SerializeAs == SettingsSerializeAs.ProviderSpecific)
					{
						if (val.PropertyValue is List<string>) // SearchHistory / ReplaceHistory
						{
							// The old items are cleared first, so the list is replaced rather than
							// appended to. The continue skips the shared dirty assignment below,
							// which has already been made here.
							valueXml.RemoveAll();
							foreach (string str in (List<string>)val.PropertyValue)
							{
								XmlNode newValueXml = valueXml.AppendChild(doc.CreateElement("item"));
								newValueXml.InnerText = str;
							}
							dirty = true;
							continue;
						}
						if (val.PropertyValue is Dictionary<string, string>) // Servers / Server Passwords
						{
							valueXml.RemoveAll();
							foreach (KeyValuePair<string, string> serverEntry in (Dictionary<string, string>)val.PropertyValue)
							{
								XmlNode xn = valueXml.AppendChild(doc.CreateElement("item"));
								xn.AppendChild(doc.CreateElement("key")).InnerText = serverEntry.Key;
								xn.AppendChild(doc.CreateElement("value")).InnerText = serverEntry.Value;
							}
							dirty = true;
							continue;
						}
						if (val.PropertyValue is MemoryStream) // DockingLayout
						{
							MemoryStream ms = (MemoryStream)val.PropertyValue;
							string mmStreamXmlAsString = Encoding.UTF8.GetString(ms.ToArray());
							// The stream's bytes must form a well-formed UTF-8 XML fragment,
							// because they are inserted as markup. A null value matches none of
							// these branches and leaves the old value element unchanged.
							valueXml.InnerXml = mmStreamXmlAsString;
						}
					}
					else
					{
						string serializedValue = (string)val.SerializedValue ?? string.Empty;
						if (val.Property.SerializeAs == SettingsSerializeAs.String)
						{
							// Assigning the value as text and reading it back as markup escapes
							// it, so 'a < b' is stored as 'a &lt; b'.
							tempXml.InnerText = serializedValue;
							serializedValue = tempXml.InnerXml;
						}
						valueXml.InnerXml = serializedValue;
					}
					dirty = true;
				}
			}
			// Save to file
			if (dirty)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(m_settingsfilename));
				doc.Save(m_settingsfilename);
			}
		}

		public override string ApplicationName
		{
			// Returns the name of the assembly that contains this provider; any name assigned
			// through the setter is ignored.
			get { return Assembly.GetExecutingAssembly().GetName().Name; }
			set { }
		}
	}
}
