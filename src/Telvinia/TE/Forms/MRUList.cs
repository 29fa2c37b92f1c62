/*
 * Keeps a most-recently-used list of strings in a menu item's drop-down and persists it under
 * HKEY_CURRENT_USER, in an MRU subkey below the given path. The constructor loads the saved
 * entries, keeping only those the validate delegate accepts. Add moves an existing entry to the
 * front or inserts a new one there, and can save the list. Clicks on entries are forwarded through
 * MRUItemClicked with the menu item as sender. The list and the drop-down items are kept in the
 * same order, so an index in one is the index in the other.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using Microsoft.Win32;


namespace Telvinia.TE.Forms
{
	public class MRUList
	{
		public delegate bool ValidMRUItemDelegate(object item);

		public MRUList(Form owner, string path, ToolStripMenuItem mruitem, int capacity, ValidMRUItemDelegate validate)
		{
			this.owner = owner;
			this.mruitem = mruitem;
			// Capacity doubles as the maximum number of entries.
			this.list.Capacity = capacity;
			// Either form of path ends in the MRU subkey: Software\App and Software\App\ both give
			// Software\App\MRU.
			if (path.EndsWith("\\"))
			{
				this.path = path + MRUList.REG_SUBKEY;
			}
			else
			{
				this.path = path + "\\MRU";
			}

			this.validate = validate;

			LoadList();
		}

		private void LoadList()
		{
			try
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey(this.path);
				if (key == null)
					return;

				string[] names = key.GetValueNames();

				String name;
				int loaded = 0;
				// Sorting by length and then ordinally puts Entry2 before Entry10. Walking from
				// the last name and inserting each at the front leaves Entry0, the most recent, on
				// top.
				Array.Sort(names, (a, b) => a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b));

				for (int i = names.Length - 1; i >= 0; i--)
				{
					if (names[i].StartsWith(REG_KEYWORD))
					{
						name = (string)key.GetValue(names[i], "");
						if (name.Length > 0 && validate(name))
						{
							Add(name, false);
							loaded++;
						}

						if (loaded >= this.list.Capacity)
							break;
					}
				}

				key.Close();

				if (loaded == 0)
					this.mruitem.Enabled = false;
			}
			catch (Exception)
			{ }
		}

		private void SaveList()
		{
			try
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey(this.path, true);
				if (key == null)
				{
					key = Registry.CurrentUser.CreateSubKey(this.path);
					if (key == null)
						return;
				}

				// Entry0 is written for the front of the list, matching the order LoadList
				// restores.
				for (int i = 0; i < this.list.Count; i++)
				{
					string name = this.list[i];
					key.SetValue(string.Format("{0}{1}", REG_KEYWORD, i), name, RegistryValueKind.String);
				}
				key.Close();
			}
			catch (Exception)
			{ }
		}

		private void OnMRUItemClicked(object sender, EventArgs e)
		{
			if (this.MRUItemClicked != null)
				this.MRUItemClicked(sender, e);
		}

		public void Add(string name, bool savelist)
		{
			// An existing entry is removed and re-added so it moves to the top without a
			// duplicate. Returning at once leaves the loop before the changed list is enumerated
			// again.
			foreach (string entry in this.list)
			{
				if (entry == name)
				{
					int index = this.list.IndexOf(entry);
					this.list.Remove(entry);
					this.mruitem.DropDownItems.RemoveAt(index);
					Add(entry, false);
					if (savelist)
						SaveList();
					return;
				}
			}

			this.mruitem.Enabled = true;

			// When the list is full, the oldest entry, at the end, is dropped.
			if (this.list.Count >= this.list.Capacity)
			{
				int index = this.list.Count - 1;
				this.list.Remove(this.list[index]);
				this.mruitem.DropDownItems.RemoveAt(index);
			}

			ToolStripMenuItem item = new ToolStripMenuItem(name);
			this.list.Insert(0, name);
			this.mruitem.DropDownItems.Insert(0, item);
			item.Click += new EventHandler(this.OnMRUItemClicked);

			if (savelist)
				SaveList();
		}

		private const string REG_KEYWORD = "Entry";
		private const string REG_SUBKEY = "MRU";

		private Form owner;
		private ToolStripMenuItem mruitem;
		private string path;
		private ValidMRUItemDelegate validate;
		public event EventHandler MRUItemClicked;

		List<string> list = new List<string>();
	}
}
