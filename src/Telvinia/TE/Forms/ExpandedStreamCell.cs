/*
 * Edits the content attached to one grid row. The title, type and description editors write back
 * into the row's "title", "datatype" and "description" cells. The binary content is held in memory
 * and shown either as a picture or through a Show Content button. The grid drives the control
 * through UpdateCell, which loads a row and fetches its content when the row changes, and through
 * ValidateInput, which commits pending edits. Open and Delete replace the in-memory stream and set
 * a changed flag. That content is stored through the context information only after the user
 * confirms, either in ValidateInput or when UpdateCell moves to another row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Diagnostics;

using Telvinia.Data;
using Telvinia.Globalization;
using Telvinia.TE.Components;

namespace Telvinia.TE.Forms
{
	public class ExpandedStreamCell : ExpandControl
	{
		/// <summary>
		/// Row currently shown. UpdateCell sets it and CheckStreamChanged compares against it to
		/// detect a move to another row. While it is null, the text handlers do nothing.
		/// </summary>
		DataGridViewRow m_row;
		/// <summary>
		/// Cell last passed to UpdateCell; ValidateInput does nothing while this is null.
		/// </summary>
		DataGridViewCell m_cell;
		/// <summary>
		/// Set by Open and Delete. Cleared when the content is stored, when the user declines to
		/// store it, or when a new row's content is loaded.
		/// </summary>
		bool m_streamchanged;
		/// <summary>
		/// In-memory content; null means there is none. It is kept as a field because an image
		/// decoded by Image.FromStream reads from its stream for the image's lifetime.
		/// </summary>
		MemoryStream m_stream;

		Label lblTitle = new Label();
		TextBox txtTitle = new TextBox();
		TextBox txtType = new TextBox();
		Label lblType = new Label();
		Label lblDescription = new Label();
		RichTextBox rtbDescription = new RichTextBox();

		GroupBox grpStream = new GroupBox();
		Button btnDelete = new Button();
		PictureBox pbxPicture = new PictureBox();
		Button btnOpen = new Button();
		Button btnShowContent = new Button();
		/// <summary>
		/// Scrolling host for the picture box. RenderStream swaps it with btnShowContent inside
		/// grpStream.
		/// </summary>
		Panel pnlscroll = new Panel();

		/// <summary>
		/// Source and store for row content. UpdateCell skips fetching content while this is null.
		/// </summary>
		IContextInformation m_ctxtinfo;

		public ExpandedStreamCell()
		{
			Initialize();
		}

		/// <summary>
		/// Locks the editors and the Open and Delete buttons, and also disables the description
		/// box. Show Content is left untouched, so content can still be viewed.
		/// </summary>
		public override bool ReadOnly
		{
			get { return txtTitle.ReadOnly; }
			set
			{
				txtTitle.ReadOnly = value;
				txtType.ReadOnly = value;
				rtbDescription.ReadOnly = value;
				rtbDescription.Enabled = !value;
				btnOpen.Enabled = !value;
				btnDelete.Enabled = !value;
			}
		}

		public IContextInformation ContextInformation
		{
			get { return m_ctxtinfo; }
			set { m_ctxtinfo = value; }
		}

		/// <summary>
		/// Builds the layout by hand. btnShowContent is configured here but not added to any
		/// container; RenderStream decides whether it or the scroll panel sits in grpStream.
		/// </summary>
		private void Initialize()
		{
			this.SuspendLayout();

			lblTitle.Location = new Point(3, 6);
			lblTitle.Name = "lblTitle";
			lblTitle.TabIndex = 0;
			lblTitle.Text = "Title:";

			txtTitle.Location = new Point(6, 22);
			txtTitle.Name = "txtTitle";
			txtTitle.Size = new Size(268, 20);
			txtTitle.TabIndex = 1;
			txtTitle.MaxLength = 255;
			// Wired to both Validated and Leave. The handler compares before writing, so the
			// second call on the same focus change writes nothing.
			txtTitle.Validated += new EventHandler(HandleTitleValidated);
			txtTitle.Leave += new EventHandler(HandleTitleValidated);


			lblType.Location = new Point(3, 45);
			lblType.AutoSize = true;
			lblType.Name = "lblType";
			lblType.TabIndex = 2;
			lblType.Text = "Type:";

			txtType.Location = new Point(6, 61);
			txtType.MaxLength = 10;
			txtType.Name = "txtType";
			txtType.Size = new Size(268, 20);
			txtType.TabIndex = 3;
			txtType.MaxLength = 255;
			txtType.Validated += new EventHandler(HandleTypeValidated);
			txtType.Leave += new EventHandler(HandleTypeValidated);


			lblDescription.Location = new Point(3, 84);
			lblDescription.Name = "lblDescription";
			lblDescription.TabIndex = 4;
			lblDescription.Text = "Description:";

			rtbDescription.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left);
			rtbDescription.Location = new Point(6, 100);
			rtbDescription.Name = "rtbDescription";
			rtbDescription.Size = new Size(268, 89);
			rtbDescription.TabIndex = 5;
			rtbDescription.Text = "";
			rtbDescription.Validated += new EventHandler(HandleDescriptionValidated);
			rtbDescription.Leave += new EventHandler(HandleDescriptionValidated);

			grpStream.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
			grpStream.Controls.Add(this.pnlscroll);

			btnShowContent.Location = new Point(12, 30);
			btnShowContent.Text = "Show Content";
			btnShowContent.Name = "btnShowContent";
			btnShowContent.Size = new Size(100, 23);
			btnShowContent.Click += new EventHandler(HandleShowContentClick);

			grpStream.Location = new Point(280, 6);
			grpStream.MinimumSize = new Size(178, 157);
			grpStream.Name = "grpStream";
			grpStream.Size = new Size(178, 157);
			grpStream.TabIndex = 6;
			grpStream.Text = "Stream";

			this.pnlscroll.Location = new System.Drawing.Point(6, 15);
			// Filling the group box lets a picture larger than the group scroll inside it.
			this.pnlscroll.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlscroll.Size = new System.Drawing.Size(166, 132);
			this.pnlscroll.AutoScroll = true;
			this.pnlscroll.Controls.Add(this.pbxPicture);

			pbxPicture.Name = "pbxPicture";
			pbxPicture.Location = new Point(0, 0);

			btnOpen.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			btnOpen.Location = new Point(287, 167);
			btnOpen.Name = "btnOpen";
			btnOpen.Size = new Size(80, 23);
			btnOpen.TabIndex = 1;
			btnOpen.Text = "Open";
			btnOpen.Click += new EventHandler(HandleButtonOpenClick);

			btnDelete.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			btnDelete.Location = new Point(377, 167);
			btnDelete.Name = "btnDelete";
			btnDelete.Size = new Size(80, 23);
			btnDelete.TabIndex = 2;
			btnDelete.Text = "Delete";
			btnDelete.Click += new EventHandler(HandleButtonDeleteClick);

			this.Size = new Size(461, 192);
			this.MinimumSize = new Size(300, 192);
			this.Controls.Add(this.grpStream);
			this.Controls.Add(this.rtbDescription);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.txtType);
			this.Controls.Add(this.txtTitle);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnOpen);

			this.Name = "ExpandedStreamCell";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		
		/// <summary>
		/// Shows non-image content by writing it to a temporary file and letting the shell open it.
		/// The path from TempFile.CreateFile is renamed to carry txtType as its extension, e.g.
		/// tmp123 with type "pdf" becomes tmp123.pdf, so the program is chosen by extension.
		/// </summary>
		private void HandleShowContentClick(Object sender, EventArgs e)
		{
			string filename = null;
			FileStream file = null;
			try
			{
				string tempfn = TempFile.CreateFile();
				filename = String.Format(@"{0}.{1}", tempfn, txtType.Text);
				File.Move(tempfn, filename);

				file = new FileStream(filename, FileMode.Open);
				// m_stream is rewound first because a previous click leaves its position at the
				// end; the whole content is then copied in one read.
				byte[] data = new byte[m_stream.Length];
				m_stream.Seek(0, SeekOrigin.Begin);
				m_stream.Read(data, 0, (int)m_stream.Length);

				file.Write(data, 0, data.Length);
				file.Flush();
				file.Close();

				// Types reported by ContentStream.IsUnsafeType are not launched; the user is only
				// told where the file was written.
				if (!ContentStream.IsUnsafeType(txtType.Text))
				{
					Process p = new Process();
					p.StartInfo.FileName = filename;
					p.EnableRaisingEvents = true;
					p.Start();
				}
				else
				{
					TEMessageBox.ShowInfo("ContextInformation.UnsafeType", filename);
				}


			}
			catch (Exception ex)
			{
				TEMessageBox.ShowError("error.GenericError", ex);
			}
			finally
			{
				if (file != null)
					file.Close();
			}
		}


		#region Everything else

		/// <summary>
		/// Rebuilds the text from Lines so that every line ends with Environment.NewLine, then
		/// drops the final separator. For example, lines "a" and "b" give "a", NewLine, "b",
		/// NewLine and then "a", NewLine, "b". The cell is written only when the result differs
		/// from its current value.
		/// </summary>
		private void HandleDescriptionValidated(object sender, EventArgs e)
		{
			if (m_row == null)
				return;

			string[] descriptionlines = rtbDescription.Lines;
			StringBuilder sb = new StringBuilder();
			foreach (string line in descriptionlines)
			{
				sb.Append(line);
				sb.AppendLine();
			}
			string description = sb.ToString();
			// No lines yields an empty string, which has no separator to remove.
			if (description.Length != 0)
			{
				description = description.Remove(description.Length - Environment.NewLine.Length, Environment.NewLine.Length);
			}

			if (m_row.Cells["description"].Value.ToString() == description)
				return;

			m_row.Cells["description"].Value = description;
		}

		/// <summary>
		/// Copies the type text into the datatype cell unless it already matches; does nothing
		/// before a row is shown.
		/// </summary>
		private void HandleTypeValidated(object sender, EventArgs e)
		{
			if (m_row == null)
				return;

			if (m_row.Cells["datatype"].Value.ToString() == txtType.Text)
				return;

			m_row.Cells["datatype"].Value = txtType.Text;
		}

		/// <summary>
		/// Same pattern as the type handler, for the title cell.
		/// </summary>
		private void HandleTitleValidated(object sender, EventArgs e)
		{
			if (m_row == null)
				return;

			if (m_row.Cells["title"].Value.ToString() == txtTitle.Text)
				return;

			m_row.Cells["title"].Value = txtTitle.Text;
		}

		/// <summary>
		/// Loads the chosen file fully into a new MemoryStream. FileShare.ReadWrite lets a file
		/// that another program holds open for writing still be read.
		/// </summary>
		private void HandleButtonOpenClick(object sender, EventArgs e)
		{
			OpenFileDialog open = new OpenFileDialog();
			if (open.ShowDialog() != DialogResult.OK)
				return;

			string filename = open.FileName;
			Stream inStream = null;
			try
			{
				inStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				byte[] inData = new byte[inStream.Length];
				inStream.Read(inData, 0, (int)inStream.Length);

				m_stream = new MemoryStream(inData);

				inStream.Close();
				inStream = null;

				// The type is the extension without its dot, so report.docx gives docx. An
				// existing title is kept and only an empty one takes the file name. The handlers
				// are called directly so the row gets both values at once.
				txtType.Text = System.IO.Path.GetExtension(filename).TrimStart(new char[] { '.' });
				HandleTypeValidated(txtType, EventArgs.Empty);
				if (txtTitle.Text.Length == 0)
					txtTitle.Text = System.IO.Path.GetFileName(filename);
				HandleTitleValidated(txtTitle, EventArgs.Empty);

				// Marks the content as pending; it is stored only after the user confirms in
				// ValidateInput or when the row changes.
				m_streamchanged = true;
				RenderStream();
			}
			catch (Exception ex)
			{
				TEMessageBox.ShowError("error.GenericError", ex);
			}
			finally
			{
				if (inStream != null)
					inStream.Close();
			}
		}

		/// <summary>
		/// Clears the content after a yes/no confirmation. Like Open, the deletion stays pending
		/// until it is stored.
		/// </summary>
		private void HandleButtonDeleteClick(object sender, EventArgs e)
		{
			DialogResult res = TEMessageBox.ShowYesNo("info.Delete", "ExpandedStreamCell.DeleteStream");

			if (res != DialogResult.Yes) return;

			m_stream = null;

			m_streamchanged = true;
			RenderStream();
		}

		/// <summary>
		/// Chooses the display. No content or an empty stream shows the picture box's ErrorImage in
		/// the scroll panel. A type rejected by ContentStream.IsImage shows btnShowContent instead.
		/// Image content is decoded into the picture box.
		/// </summary>
		private void RenderStream()
		{
			if (m_stream == null || m_stream == Stream.Null || m_stream.Length == 0)
			{
				this.pbxPicture.Image = this.pbxPicture.ErrorImage;
				this.pbxPicture.Size = this.pbxPicture.Image.Size;
				if (grpStream.Controls.Contains(btnShowContent))
					grpStream.Controls.Remove(btnShowContent);
				if (!grpStream.Controls.Contains(pnlscroll))
					grpStream.Controls.Add(pnlscroll);
				return;
			}

			// Does this content-type have an image
			if (!ContentStream.IsImage(this.txtType.Text))
			{
				if (grpStream.Controls.Contains(pnlscroll))
					grpStream.Controls.Remove(pnlscroll);
				if (!grpStream.Controls.Contains(btnShowContent))
					grpStream.Controls.Add(btnShowContent);
				return;
			}

			try
			{
				// The picture box takes the image's size so the AutoScroll panel can scroll it.
				// Undecodable data raises ArgumentException and falls back to ErrorImage.
				pbxPicture.Image = Image.FromStream(m_stream, false, false);
				pbxPicture.Size = this.pbxPicture.Image.Size;
			}
			catch (ArgumentException)
			{
				pbxPicture.Image = this.pbxPicture.ErrorImage;
				pbxPicture.Size = this.pbxPicture.Image.Size;
			}
			finally
			{
				// Both image outcomes end with the scroll panel in place, undoing a previous
				// non-image layout.
				if (grpStream.Controls.Contains(btnShowContent))
					grpStream.Controls.Remove(btnShowContent);
				if (!grpStream.Controls.Contains(pnlscroll))
					grpStream.Controls.Add(pnlscroll);
			}
		}

		/// <summary>
		/// Called from UpdateCell before m_row is replaced, so a pending stream is stored against
		/// the row being left. Moving to another cell in the same row keeps the change pending.
		/// Leaving the row or passing null asks the user; answering No clears the flag and leaves
		/// m_stream untouched.
		/// </summary>
		private void CheckStreamChanged(DataGridViewCell cell)
		{
			if (cell == m_cell || !m_streamchanged)
				return;

			if (cell == null || cell.OwningRow != m_row)
			{
				DialogResult ask = TEMessageBox.ShowYesNo(String.Empty, "ExpandedStreamCell.ChangeStream");
				if (ask == DialogResult.No)
				{
					m_streamchanged = false;
					return;
				}

				m_streamchanged = false;
				// The row's id cell must hold an int. Title and description come from the editors,
				// not from the row.
				ContentStream content = new ContentStream(txtType.Text, m_stream, (int)m_row.Cells["id"].Value, txtTitle.Text, rtbDescription.Text);
				m_ctxtinfo.StoreContent(content);
			}
		}

		/// <summary>
		/// Commits the editor. A pending stream is stored with its metadata after confirmation;
		/// otherwise the three text handlers run so the row holds the current text. If the user
		/// declines to store, the text handlers are not run either.
		/// </summary>
		public override void ValidateInput()
		{
			if (m_cell == null)
				return;

			if (m_streamchanged)
			{
				DialogResult ask = TEMessageBox.ShowYesNo(String.Empty, "ExpandedStreamCell.ChangeStream");
				if (ask == DialogResult.No)
				{
					m_streamchanged = false;
					return;
				}

				m_streamchanged = false;
				ContentStream content = new ContentStream(txtType.Text, m_stream, (int)m_row.Cells["id"].Value, txtTitle.Text, rtbDescription.Text);
				m_ctxtinfo.StoreContent(content);
			}
			else
			{
				HandleDescriptionValidated(rtbDescription, EventArgs.Empty);
				HandleTitleValidated(txtTitle, EventArgs.Empty);
				HandleTypeValidated(txtType, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Shows the given cell's row. A null cell clears the editors and drops any content without
		/// storing it, after CheckStreamChanged has had its chance. In that case m_row and m_cell
		/// keep their last values.
		/// </summary>
		public override void UpdateCell(DataGridViewCell cell)
		{
			CheckStreamChanged(cell);

			if (cell == null)
			{
				this.txtTitle.Text = null;
				this.txtType.Text = null;
				this.rtbDescription.Text = "";
				this.pbxPicture.Image = null;
				this.pbxPicture.Size = new Size(1, 1);
				m_stream = null;
				m_streamchanged = false;
				return;
			}

			m_cell = cell;

			// Content is fetched and rendered only when the row changes; the text fields are
			// refreshed on every call.
			bool getcontent = (this.m_row == cell.OwningRow) ? false : true;
			m_row = cell.OwningRow;

			this.txtTitle.Text = m_row.Cells["title"].Value.ToString();
			this.txtType.Text = m_row.Cells["datatype"].Value.ToString();
			this.rtbDescription.Text = m_row.Cells["description"].Value.ToString();
			if (getcontent)
			{
				// The _hascontent cell must hold a bool, and content is fetched by the row's int
				// id. A returned stream that is not a MemoryStream leaves m_stream null.
				if (m_ctxtinfo != null && (bool)m_row.Cells["_hascontent"].Value == true)
				{
					m_stream = m_ctxtinfo.GetContent((int)m_row.Cells["id"].Value).Stream as MemoryStream;
					m_streamchanged = false;
					RenderStream();
				}
				else
				{
					m_stream = null;
					m_streamchanged = false;
					RenderStream();
				}
			}
		}
		#endregion
	}
}
