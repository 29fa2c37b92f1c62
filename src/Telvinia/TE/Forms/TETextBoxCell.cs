using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Telvinia.Data.RalroRix;
using Telvinia.TE.Components;
using Telvinia.Drawing.Text;

namespace Telvinia.TE.Forms
{
	public class TETextBoxCell : DataGridViewCell
	{
		static Dictionary<Color, SolidBrush> _brushes = new Dictionary<Color, SolidBrush>();
		static Type _valuetype = typeof(string);
		static Type _controltype = typeof(TETextBoxEditingControl);

		TerminologyDocumentMatches _termMatchList;
		public TerminologyDocumentMatches termMatchList
		{
			get { return _termMatchList; }
			set { _termMatchList = value; }
		}

		private IntPtr context = Uniscribe.CreateContext();
		private byte state = 0x00;
		private int maxinputlength = -1;
		private bool multiline = true;
		private bool isrtl = false;
		private bool _readonly = false;

		/// <summary>
		/// Constructs a new TETextBoxCell with @readonly = false.
		/// </summary>
		public TETextBoxCell()
		{
			// _readonly is false by default.
		}

		/// <summary>
		/// Constructs a new TETextBoxCell with specified @readonly.
		/// </summary>
		public TETextBoxCell(bool readonly_)
		{
			_readonly = readonly_;
		}

		/// <summary>
		/// Gets or sets the max input length.
		/// </summary>
		public int MaxInputLength
		{
			get { return maxinputlength; }
			set { maxinputlength = Math.Max(-1, value); }
		}

		/// <summary>
		/// Gets or sets if it is multiline cell or not.
		/// </summary>
		public bool Multiline
		{
			get { return multiline; }
			set { multiline = value; }
		}

		/// <summary>
		/// Gets the type of the formatted value associated with the cell.
		/// </summary>
		public override Type FormattedValueType { get { return _valuetype; } }

		/// <summary>
		/// Gets or sets the type of the cell's value: a string where its column gives none, so an edit of a
		/// context window's cell can be committed.
		/// </summary>
		public override Type ValueType { get { return base.ValueType ?? _valuetype; } set { base.ValueType = value; } }

		/// <summary>
		/// Gets the type of the cell's hosted editing control.
		/// </summary>
		public override Type EditType { get { return _controltype; } }

		/// <summary>
		/// Gets the default value to be used when a new row is created.
		/// </summary>
		public override object DefaultNewRowValue { get { return ""; } }

		/// <summary>
		/// Gets or sets the read-only state of the cell.
		/// </summary>
		public override bool ReadOnly { get { return false; } set { _readonly = value; } }

		/// <summary>
		/// Gets the read-only state of the cell. True if either this.ReadOnly or owning columns .ReadOnly 
		/// flags is true, false otherwise. 
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				if (this.DataGridView != null)
					return _readonly || this.DataGridView.ReadOnly;
				else
					return _readonly;
			}
		}

		/// <summary>
		/// Gets or sets if the cell supports right-to-left format.
		/// </summary>
		public bool RTLEnabled { get { return isrtl; } set { isrtl = value; } }

		#region Events.

		/// <summary>
		/// Callback for when document in cell contents changes
		/// </summary>
		void _DocumentChanged(object sender, DocumentEventArgs e)
		{
			var control = this.DataGridView.EditingControl as TETextBoxEditingControl;
			control.EditingControlValueChanged = true;
		}

		/// <summary>
		/// Callback for when document in cell contents formatting changes
		/// </summary>
		void _FormatChanged(object sender, FormatEventArgs e)
		{
			var control = this.DataGridView.EditingControl as TETextBoxEditingControl;
			control.EditingControlValueChanged = true;
		}

		public override bool KeyEntersEditMode(KeyEventArgs e)
		{
			bool key1 = (char.IsLetterOrDigit((char)e.KeyCode) && // Char and digit keys...
				((e.KeyCode < Keys.F1 || e.KeyCode > Keys.F24)) // But not F-keys...
				|| (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.Divide) // ... numeric keypad keys...
				|| ((e.KeyCode >= Keys.Oem1
				&& e.KeyCode <= Keys.OemBackslash))) // ... >Oem1<->OemBackslash< keys
				|| (e.KeyCode == Keys.Space && !e.Shift); // and space without shift)... 
			bool key2 = (!e.Alt && !e.Control); // and not with Alt or Control flags
			bool key3 = base.KeyEntersEditMode(e);
			return (key1 && key2) || key3;
		}
		#endregion

		/// <summary>
		/// Cleans up unmanaged realm.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (context != IntPtr.Zero)
				Uniscribe.FreeContext(context);
			context = IntPtr.Zero;
		}

		/// <summary>
		/// Calculates the minimum bounding box required to display the given cell content of a
		/// TE cell given the specified graphics surface.
		/// </summary>
		protected override Rectangle GetContentBounds(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex)
		{
			if (cellStyle == null) throw new ArgumentNullException("cellStyle");
			if (this.DataGridView == null || rowIndex < 0 || OwningColumn == null) return Rectangle.Empty;
			TextParserBase parser = new TextParser();
			if (((TETextBoxColumn)OwningColumn).UseContentType)
				parser = TextParserFactory.GetParser(DataGridView["contenttype", rowIndex].Value.ToString());
			parser.DefaultFont = cellStyle.Font;
			Rectangle coord = new Rectangle(0, 0, 0, 0);
			IDocument document = parser.ParseData(GetValue(rowIndex).ToString());
			coord.Size = DocumentDraw.GetDocumentSize(context, graphics, cellStyle.Font, document, isrtl);
			coord.Width += 8; // Padding is currently 4 pixels, so we make room here
			coord.Height += 8; // Padding is currently 4 pixels, so we make room here
			return coord;
		}

		/// <summary>
		/// Calculates and returns the optimal width and height of a TE cell.
		/// </summary>
		protected override Size GetPreferredSize(
			Graphics graphics,
			DataGridViewCellStyle cellStyle,
			int rowIndex,
			Size constraintSize)
		{
			return GetContentBounds(graphics, cellStyle, rowIndex).Size;
		}

		/// <summary>
		/// Prepares the currently selected cell for editing.
		/// </summary>
		public override void InitializeEditingControl(
			int rowIndex,
			object initialFormattedValue,
			DataGridViewCellStyle dataGridViewCellStyle)
		{
			base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
			var control = this.DataGridView.EditingControl as TETextBoxEditingControl;
			control.EditingControlDataGridView = this.DataGridView; // Mono's grid does not hand itself to the editor
			control.Visible = true; // hidden again when editing ends (DetachEditingControl)
			var column = OwningColumn as TETextBoxColumn;
			TEContentType contenttype = TEContentType.ParseContentType(TEContentTypes.None);

			if (column.UseContentType)
				contenttype = TEContentType.ParseContentType(DataGridView["contenttype", rowIndex].Value);

			control.ContentType = contenttype;
			control.Font = dataGridViewCellStyle.Font;
			control.BackColor = (this._readonly == false) ? dataGridViewCellStyle.BackColor : SystemColors.Control;
			control.Parser = TextParserFactory.GetParser(contenttype);
			control.Parser.DefaultFont = control.Font;
			control.Parser.DefaultBackColor = control.BackColor;
			control.Parser.DefaultForeColor = control.ForeColor;
			control.SelectionBackgroundColor = new SolidBrush(dataGridViewCellStyle.SelectionBackColor);
			control.ReadOnly = this._readonly;
			control.RightToLeft = (this.isrtl) ? RightToLeft.Yes : RightToLeft.No;
			control.Size = GetSize(rowIndex);
			control.SpellCheck = column.SpellCheck;
			control.Parse(initialFormattedValue.ToString());

			if (this.maxinputlength != -1)
				control.MaximumLength = this.maxinputlength;

			control.Multiline = this.multiline;

			// Hook up document edit events
			control.Document.DocumentChanged += this._DocumentChanged;
			control.Document.FormatChanged += this._FormatChanged;

			// Length checking
			if (column.LengthCheck)
				if ((column.LengthInfo != null) && DataGridView["LengthRef", rowIndex].Value is string && (
					column.LengthInfo.ContainsKey((string)DataGridView["LengthRef", rowIndex].Value)))
					control.LengthInfo = column.LengthInfo[(string)DataGridView["LengthRef", rowIndex].Value];
		}

		/// <summary>
		/// Delatches the current editing control.
		/// </summary>
		public override void DetachEditingControl()
		{
			var control = this.DataGridView.EditingControl as TETextBoxEditingControl;
			control.Document.DocumentChanged -= this._DocumentChanged;
			control.Document.FormatChanged -= this._FormatChanged;
			control.Visible = false; // Mono's grid leaves the editor placed on the cell drawn after editing
			base.DetachEditingControl();
		}

		/// <summary>
		/// Positions the editing panel within a TE cell that is hosted in a @DataGridView control.
		/// </summary>
		public override void PositionEditingControl(
			bool setLocation,
			bool setSize,
			Rectangle cellBounds,
			Rectangle cellClip,
			DataGridViewCellStyle cellStyle,
			bool singleVerticalBorderAdded,
			bool singleHorizontalBorderAdded,
			bool isFirstDisplayedColumn,
			bool isFirstDisplayedRow)
		{
			// Positions the editing panel.
			Rectangle coord;
			try {
				coord = base.PositionEditingPanel(cellBounds, cellClip, cellStyle,
					singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
			} catch (NotImplementedException) {
				// Mono's grid has no editing panel: the editing control is placed on the cell itself.
				base.PositionEditingControl(setLocation, setSize, cellBounds, cellClip, cellStyle,
					singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
				return;
			}

			// Adjusts the panel with the cell borders.
			coord.Offset(BorderWidths(this.DataGridView.AdvancedCellBorderStyle).Location);

			// Locates the editing control inside the panel, by specifying the location 0,0 and
			// a size equal to the panel size.
			this.DataGridView.EditingControl.Location = new Point(0, 0);
			this.DataGridView.EditingControl.Size = new Size(coord.Width, coord.Height);
		}

		/// <summary>
		/// Creates and returns an exact copy of the current TE cell.
		/// </summary>
		public override object Clone()
		{
			TETextBoxCell cell = (TETextBoxCell)base.Clone();
			cell._readonly = this._readonly;
			cell.ValueType = ValueType;
			cell.ErrorText = ErrorText;
			cell.ToolTipText = ToolTipText;
			cell.Tag = Tag;
			cell.RTLEnabled = RTLEnabled;
			cell.MaxInputLength = this.maxinputlength;
			cell.Multiline = this.Multiline;
			return cell;
		}

		/// <summary>
		/// Paints a cell in its edit mode within the associated @DataGridView control.
		/// </summary>
		protected override void Paint(
			Graphics graphics,
			Rectangle clipBounds,
			Rectangle cellBounds,
			int rowIndex,
			DataGridViewElementStates cellState,
			object value,
			object formattedValue,
			string errorText,
			DataGridViewCellStyle cellStyle,
			DataGridViewAdvancedBorderStyle advancedBorderStyle,
			DataGridViewPaintParts paintParts)
		{
			if (cellStyle == null) throw new ArgumentNullException("cellStyle");

			TETextBoxColumn column = OwningColumn as TETextBoxColumn;
			bool isSelected;
			Color backColor;
			Rectangle errorBoundsInternal, positionRect;

			// Handle if a text box was previously rendered in the same place
			if (this.DataGridView.EditingControl != null && this.DataGridView.EditingControl.Visible && this.DataGridView.CurrentCellAddress.X == ColumnIndex
				&& this.DataGridView.CurrentCellAddress.Y == RowIndex)
			{
				this.DataGridView.EditingControl.Refresh();
				this.PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
				return;
			}

			isSelected = false;
			errorBoundsInternal = BorderWidths(advancedBorderStyle);
			positionRect = cellBounds;
			positionRect.Offset(errorBoundsInternal.X, errorBoundsInternal.Y);
			positionRect.Width -= errorBoundsInternal.Width;
			positionRect.Height -= errorBoundsInternal.Height;

			this.PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);

			// If selected, Forecolor and backcolor are .SelectionForeColor and .SelectionBackColor
			if ((cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected)
			{
				backColor = cellStyle.SelectionBackColor;
				Color foreColor = cellStyle.SelectionForeColor;
				isSelected = true;
			}
			else
			{
				backColor = cellStyle.BackColor;
				Color foreColor = cellStyle.ForeColor;
			}

			// Clear content
			if (!_brushes.ContainsKey(backColor))
				_brushes.Add(backColor, new SolidBrush(backColor));
			graphics.FillRectangle(_brushes[backColor], positionRect);

			// Invalidated cell is set as current one on RH edit started.
			if (this.DataGridView.CurrentCellAddress.X == ColumnIndex)
				if (this.DataGridView.CurrentCellAddress.Y == rowIndex)
					ControlPaint.DrawFocusRectangle(graphics, positionRect, Color.Empty, backColor);

			// Sometimes DGV requests cells outside of bounds (not sure why), so this will prevent
			// it from crashing.
			if (rowIndex < 0)
				return;

			TextParserBase parser = new TextParser();
			if ((column != null) && (column.UseContentType))
			{
				if (DataGridView["contenttype", rowIndex] == null)
				{
					formattedValue = "[missing contenttype]" + formattedValue.ToString();
				}
				else
				{
					/* Reading this.DataGridView["contenttype", rowIndex] occasionally fails,
					 * so it is retried a few times before giving up.
					 */
					int dgvTries = 0;
					bool dgvFail = true;
					while ((dgvTries <= 25) && (dgvFail == true))
					{
						try
						{
							// A hack-catch to really refresh the DGV!
							DataGridViewRow refresh = (DataGridViewRow)this.DataGridView.Rows[rowIndex].Clone();

							// The actually important getting of the current column we need:
							object columnValue = this.DataGridView["contenttype", rowIndex].Value;
							string parseType = columnValue == null ? "" : (string)columnValue;
							parser = TextParserFactory.GetParser(parseType);
							dgvFail = false;

						}
						catch (System.InvalidCastException)
						{
							System.Threading.Thread.Sleep(1);

						}
						finally
						{
							dgvTries++;
						}
					}
				}
			}

			// Set the parser type and font.
			parser.DefaultFont = cellStyle.Font;
			parser.DefaultBackColor = cellStyle.BackColor;
			parser.DefaultForeColor = cellStyle.ForeColor;
			IDocument document = parser.ParseData(formattedValue.ToString());

			// Pass the session document formats on to the document in this cell.
			if (this.DataGridView is SpellCheckDataGridView)
			{
				document.SessionDocumentFormat = (this.DataGridView as SpellCheckDataGridView).SessionDocFormats;
			}

			List<List<Data.WordEntry>> entry = null;
			Point textPositionRect = positionRect.Location;

			TerminologyDocumentMatches matches = null;
			if (this.DataGridView is SpellCheckDataGridView
				&& this.DataGridView.Name.Equals("dgvTranslation")
				&& (this.DataGridView as SpellCheckDataGridView).getTermList != null)
			{
				matches = (this.DataGridView as SpellCheckDataGridView).getTermList(rowIndex, ColumnIndex) as TerminologyDocumentMatches;
			}

			if (column != null)
			{
				if (column.SpellCheck != null)
				{
					if (column.SpellCheck.Columns.Contains(column))
					{
						entry = column.SpellCheck.GetEntry(rowIndex, ColumnIndex);
					}
				}
			}

			// This line makes sure that the entries are for the right content. Manually editing a cell
			// can cause this to fail. Rechecking them solves this problem.
			if (entry != null)
			{
				if (document.LineCount != entry.Count)
				{
					(this.DataGridView as SpellCheckDataGridView).SpellCheck.CheckCell(rowIndex, ColumnIndex, null);
					entry = column.SpellCheck.GetEntry(rowIndex, ColumnIndex);
				}
			}

			if ((entry != null) && (entry.Count > 0))
			{
				for (int i = 0; i < document.LineCount && i < entry.Count; i++)
				{
					textPositionRect.Y += DocumentDraw.PaintSpellCheckLine(
						context, graphics, positionRect, cellBounds.Right, ref textPositionRect,
						2, document, i, isrtl, isSelected, entry[i], matches);
					textPositionRect.X = positionRect.X;

					if (textPositionRect.Y >= positionRect.Bottom)
					{
						break;
					}
				}
			}
			else
			{
				for (int i = 0; i < document.LineCount; i++)
				{
					textPositionRect.Y += DocumentDraw.PaintSpellCheckLine(
						context, graphics, positionRect, cellBounds.Right,
						ref textPositionRect, 2, document, i, isrtl, isSelected, null, matches);
					textPositionRect.X = positionRect.X;

					if (textPositionRect.Y >= positionRect.Bottom)
					{
						break;
					}
				}
			}

			// Length checking
			if (column != null)
				if (column.LengthCheck)
				{
					string key = (string)column.DataGridView["LengthRef", rowIndex].Value;
					if (!String.IsNullOrEmpty(key))
						if (column.LengthInfo.ContainsKey(key))
						{
							int max = column.LengthInfo[key].MaxWidth;
							if (max > 0)
								graphics.DrawLine(Pens.Green, cellBounds.Left + max, cellBounds.Top, cellBounds.Left + max, cellBounds.Bottom);
						}
				}

			if (this.DataGridView.ShowCellErrors && (paintParts & DataGridViewPaintParts.ErrorIcon)
				== DataGridViewPaintParts.ErrorIcon)
			{
				PaintErrorIcon(graphics, clipBounds, cellBounds, errorText);
			}
		}

		/// <summary>
		/// Callback for mouse click over cell
		/// </summary>
		protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
		{
			if (this.DataGridView == null)
				return;

			var current = this.DataGridView.CurrentCellAddress;
			if (current.X == e.ColumnIndex && current.Y == e.RowIndex
				&& e.Button == MouseButtons.Left)
			{
				// Don't "double click" on first selected cell click
				if ((state & 0x01) != 0)
				{
					state &= 0xFE;
				}

				else
				{
					if (this.DataGridView.EditMode != DataGridViewEditMode.EditProgrammatically)
						this.DataGridView.BeginEdit(false);
				}
			}
		}

		/// <summary>
		/// Callback for when mouse enters the cell
		/// </summary>
		protected override void OnEnter(int rowIndex, bool throughMouseClick)
		{
			if (this.DataGridView != null)
			{
				if (throughMouseClick)
				{
					state |= 0x01;
				}
			}
		}

		/// <summary>
		/// Callback for when mouse cursor leaves the cell
		/// </summary>
		protected override void OnLeave(int rowIndex, bool throughMouseClick)
		{
			if (this.DataGridView != null)
			{
				state &= 0xFE;
			}
		}
	}
}
