/*
 * Grid column whose cells are TETextBoxCell. Cell-level settings such as read-only, maximum
 * length, multiline and right-to-left are read from and written to the cell template. Length
 * checking, length info, spell checking and the content-type flag are held only on the column
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace Telvinia.TE.Forms
{
	public class TETextBoxColumn : DataGridViewColumn
	{
		private GridSpellCheck m_spellcheck;
		private bool m_lengthcheck;
		private Dictionary<string, LengthInfo> m_lengthinfo;

		public TETextBoxColumn() : base(new TETextBoxCell(false))
		{
			this.SortMode = DataGridViewColumnSortMode.Automatic;
		}

		public TETextBoxColumn(string column) : base(new TETextBoxCell(false))
		{
			this.Name = column;
			this.SortMode = DataGridViewColumnSortMode.Automatic;
		}

		/// <summary>
		/// True unless the four-argument constructor sets it; nothing else changes it.
		/// </summary>
		bool m_usecontenttype = true;
		public TETextBoxColumn(string column, string header, bool readonly_, bool usecontenttype)
			: base(new TETextBoxCell(readonly_))
		{
			this.Name = column;
			this.HeaderText = header;
			this.SortMode = DataGridViewColumnSortMode.Automatic;
			m_usecontenttype = usecontenttype;
		}

		public bool UseContentType
		{
			get { return m_usecontenttype; }
		}

		/// <summary>
		/// Reads and writes the template's flag rather than state kept on the column.
		/// </summary>
		public override bool ReadOnly
		{
			get { return this.CellTemplate.ReadOnly; }
			set { this.CellTemplate.ReadOnly = value; }
		}

		/// <summary>
		/// Any value that is not a TETextBoxCell, null included, throws InvalidCastException. This
		/// keeps the casts in the properties below valid.
		/// </summary>
		public override DataGridViewCell CellTemplate
		{
			get
			{
				return base.CellTemplate;
			}
			set
			{
				if (value != null)
				{
					if (value is TETextBoxCell)
					{
						base.CellTemplate = value;
						return;
					}
				}

				throw new InvalidCastException("must be a TETextBoxCell");
			}
		}

		public int MaxInputLength
		{
			get
			{
				return ((TETextBoxCell)this.CellTemplate).MaxInputLength;
			}
			set { ((TETextBoxCell)this.CellTemplate).MaxInputLength = value; }
		}

		public bool Multiline
		{
			get { return ((TETextBoxCell)this.CellTemplate).Multiline; }
			set { ((TETextBoxCell)this.CellTemplate).Multiline = value; }
		}

		public bool LengthCheck
		{
			get { return m_lengthcheck; }
			set { m_lengthcheck = value; }
		}

		public Dictionary<string, LengthInfo> LengthInfo
		{
			get { return m_lengthinfo; }
			set { m_lengthinfo = value; }
		}

		public bool RTLEnabled
		{
			get { return ((TETextBoxCell)this.CellTemplate).RTLEnabled; }
			set { ((TETextBoxCell)this.CellTemplate).RTLEnabled = value; }
		}

		public GridSpellCheck SpellCheck
		{
			get { return m_spellcheck; }
			set { m_spellcheck = value; }
		}
	}
}
