/*
 * Wraps a TextArea, hosted in an AreaControl that fills the control, and forwards nearly every
 * property and command to it. The read-only flag, selection and session formats live on the
 * IDocument the TextArea holds, so replacing the document through Document or Parse replaces that
 * state too. Parse and GetData convert between strings and documents through the exchangeable
 * Parser. Caret moves in the TextArea are relayed as CaretChanged, and standard clipboard window
 * messages go to the same TextArea commands that Cut, Copy and Paste use. Spelling suggestions are
 * inserted into a menu and applied back at the selection start or the caret.
 */
namespace Telvinia.TE.Forms
{
	using System.Collections.Generic;
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;
	using Telvinia.Data.RalroRix;
	using Telvinia.TE.Components;
	using Telvinia.Data;
	using Telvinia.Data.SpellCheck;
	
	/// <summary>
	/// This control is a TextBox displaying the content of an TEDocument.
	/// This control provides various functionality such as accepting
	/// different key inputs as well as inds for interactively editing
	/// a given text.
	/// See also Get- and Set- Document functions of this control to get
	/// known of how to setup the control.
	/// See various MSDN documentations about standard user-controls to
	/// get known of how to use this unit.
	/// </summary>
	[ToolboxBitmap(typeof(TETextBox), "xmltextbox.bmp")]
	[System.ComponentModel.ToolboxItem(true)]
	public class TETextBox : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Standard Win32 window style bits that CreateParams adds to draw the border chosen by
		/// BorderStyle.
		/// </summary>
		private const int WS_BORDER       = 0x00800000;
	    private const int WS_EX_CLIENTEDGE =         512;
		
		/// <summary>
		/// Standard Win32 clipboard message identifiers handled in WndProc.
		/// </summary>
		private const int WM_CUT          =         768;
		private const int WM_COPY         =         769;
		private const int WM_PASTE        =         770;
		private const int WM_CLEAR        =         771;
		private const int WM_KEYUP        =         257;
		
		/// <summary>
		/// Hosts the TextArea; every forwarding member reaches the editor through its _TextArea, so
		/// it must exist before any of them is used.
		/// </summary>
		internal AreaControl _areacontrol;
		
		/// <summary>
		/// Holds the last value given to NoScrolling, so scrolling is toggled only when the value
		/// actually changes.
		/// </summary>
		private bool _noscrolling = false;
		
		private LengthInfo m_lengthinfo;
		
		private TEContentType _contenttype;
		
		private System.Drawing.SolidBrush _selectionbackcolor = null;
		
		/// <summary>
		/// Fired, when the caret position changed.
		/// </summary>
		public event System.EventHandler CaretChanged;
		
		/// <summary>
		/// Fired, when the selection changed.
		/// </summary>
		public event System.EventHandler SelectionChanged;
		
		/// <summary>
		/// The parser for translating a given xml-data (that is a string) into a
		/// xml-document object for properly displaying it in the textbox.
		/// </summary>
		private TextParserBase _parser = new TextParser();
		
		/// <summary>
		/// Backing field for SessionDocFormats; Parse copies it onto every newly built document.
		/// </summary>
		protected Telvinia.Data.RalroRix.IDocumentCallbacks _SessionDocFormats;
		
		/// <summary>
		/// Constructor of the class. Creates an empty XmlTextBox.
		/// </summary>
		public TETextBox()
		{
			// Container and selectable styles let the control take focus and host the area
			// control; ResizeRedraw repaints it on every resize.
			SetStyle(ControlStyles.ContainerControl, true);
			SetStyle(ControlStyles.Selectable, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			
			// The area control has to be created before the caret subscription below, because
			// TextArea is read from it.
			_areacontrol = new AreaControl(this);
			_areacontrol.Dock = DockStyle.Fill;
			
			Controls.Add(_areacontrol);
			
			// Caret moves inside the TextArea are relayed to subscribers of this control as
			// CaretChanged.
			TextArea.Caret.PositionChanged += new System.EventHandler(_CaretPositionChanged);
		}
		
		/// <summary>
		/// Initializes a new TETextBox, whereby the Document attribute is set to doc.
		/// </summary>
		/// <param name="doc"></param>
		public TETextBox(IDocument doc, IDocumentCallbacks con) : this()
		{
			// Document is assigned first because the SessionDocFormats setter writes the formats
			// onto the current document.
			Document = doc;
			SessionDocFormats = con;
		}
      
      public virtual Telvinia.Data.RalroRix.IDocumentCallbacks SessionDocFormats
      {
         get {
            return _SessionDocFormats;
         }
         set {
            // Stores the formats and also pushes them onto the current document, so a document
            // must already be bound.
            Document.SessionDocumentFormat = _SessionDocFormats = value;
         }
      }
		
		public TEContentType ContentType
		{
			get { return _contenttype; }
			set { _contenttype = value; }
		}
		
		public LengthInfo LengthInfo
		{
			get { return m_lengthinfo; }
			set { m_lengthinfo = value; }
		}
		
		public override ContextMenuStrip ContextMenuStrip
		{
			// The menu is stored on the TextArea rather than on this control.
			get { return TextArea.ContextMenuStrip; }
			set { TextArea.ContextMenuStrip = value; }
		}
		
		/// <summary>
		/// Gets or sets the maximum input length for the XmlTextBox.
		/// </summary>
		[Description("Gets or sets the maximum input length for the XmlTextBox.")]
		[DefaultValue(100000)]
		public int MaximumLength
		{
			get { return TextArea.MaximumLength; }
			set { TextArea.MaximumLength = value; }
		}
		
		/// <remarks> 
		///	Assigns an TEDocument to this XmlTextBox. Any changes done to the
		///	XmlTextBox are executed on this document.
		///	Sending the document twice to the control may result in
		///	unpredictable result.
		///	</remarks>
		/// <summary>
		///	Gets or sets the xml document to which this ui ctrl gets bound-to.
		/// </summary>
		[Browsable(false)]
		public IDocument Document
		{
			get { return TextArea.Document; }
			set
			{
				TextArea.Document = value;
			}
		}
		
		/// <summary>
		/// Gets the text selection from the textbox.
		/// </summary>
		[Browsable(false)]
		public IDocument Selection
		{
			get
			{
				// Returns null when nothing is selected, otherwise the document GetSelection
				// builds for the range from selection start to end.
				return !Document.HasSelected ? null : Document.GetSelection( Document.SelectionStart, Document.SelectionEnd );
			}
		}
		
      [Browsable(false)]
      public bool NoScrolling
      {
         get {
            return _noscrolling;
         }
         set {
            // EnableScrolling takes the inverse of NoScrolling and is called only on a real
            // change.
            if (value != _noscrolling)
               _areacontrol.EnableScrolling(!value);
				
            _noscrolling = value;
         }
      }
		
		/// <summary>
		/// Gets or sets a value determining whether the multiline mode is on or off.
		/// </summary>
		[DefaultValue(true)]
		[Description("Gets or sets the multiline support.")]
		public bool Multiline
		{
			get { return TextArea.Multiline; }
			set { TextArea.Multiline = value; }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether deletion and creation
		/// of xml-nodes of type image is prohibited.
		/// </summary>
		[DefaultValue(false)]
		[Description("Indicates, whether the deletion or addition of images should be prohibited.")]
		public bool KeepImages
		{
			get {return TextArea.KeepImages;}
			set {TextArea.KeepImages = value;}
		}

		/// <summary>
		/// Gets or sets the ReadOnly flag for the Document.
		/// </summary>
		[Description("Gets or sets the ReadOnly flag for the Document.")]
		[DefaultValue(false)]
		public bool ReadOnly
		{
			// The flag lives on the document, so it is lost when a new document is assigned unless
			// it is carried over, as Parse does.
			get {return Document.ReadOnly;}
			set {Document.ReadOnly = value;}
		}
		
		/// <summary>
		/// Gets or sets the parser for converting strings to xml-documents
		/// and vice versa.
		/// </summary>
		[Browsable(false)]
		public TextParserBase Parser
		{
			get
			{
				return _parser;
			}
			set
			{
				_parser = value;
				// The parser's default font is set from the control's current Font whenever a
				// parser is assigned.
				_parser.DefaultFont = Font;
			}
		}

		/// <summary>
		/// Gets or sets the spacing to place between the lines of the textbox.
		/// </summary>
		[DefaultValue(0)]
		[Description("Gets or sets the spacing to place between the lines of the textbox.")]
		public int LineSpacing
		{
			get {return TextArea.LineSpacing;}
			set {TextArea.LineSpacing = value;}
		}
		
		/// <summary>
		/// Gets or sets the padding between the borders and the content.
		/// </summary>
		[Description("Gets or sets the padding between the borders and the content.")]
		[DefaultValue(2)]
		public int Padding {
			get {return TextArea.Padding;}
			set {TextArea.Padding=value;}
		}
		
		/// <summary>
		/// Gets or sets the current position of the cursor.
		/// </summary>
		[Browsable(false)]
		public IPosition CaretPosition
		{
			get
			{
				// Builds a new position from the caret's line and column each time it is read.
				return Telvinia.Data.PositionFactory.Create(TextArea.Caret.Line, TextArea.Caret.Column);
			}
			set
			{
				TextArea.Caret.Position = new System.Drawing.Point(value.Column, value.Line);
			}
		}
		
		/// <summary>
		/// Gets or sets the DocSpellCheck instance to use within this control.
		/// </summary>
		[Browsable(false)]
		public DocSpellCheck SpellCheck
		{
			get { return TextArea.SpellCheck; }
			set { TextArea.SpellCheck = value; }
		}
		
		/// <summary>
		/// returns true, if the text area has the focus
		/// </summary>
		public override bool Focused
		{
			get {return TextArea.Focused;}
		}

		/// <summary>
		/// Gets the active textarea.
		/// This is a shortcut for the property _areacontrol._TextArea
		/// </summary>
		public TextArea TextArea
		{
			get
			{
				return _areacontrol._TextArea;
			}
		}
		
		/// <summary>
		/// Gets or sets the background color that is to use for drawing the selection
		/// or null if no selection background needs to be drawn.
		/// </summary>
		public SolidBrush SelectionBackgroundColor
		{
			get { return _selectionbackcolor; }
			set { _selectionbackcolor = value; }
		}
		
		/// <summary>
		/// Sets the xml-content of the document. The xml-document has to be well
		/// formed and also must conform the template found in TEDocument.XmlTemplate
		/// </summary>
		public void Parse(string data)
		{
			IDocument doc;
			
			// Null data yields a new document from the factory instead of a parsed one.
			if (data != null)
				doc = Parser.ParseData(data);
		   else
            doc = DocumentFactory.Create((TEContentTypes)(-1));
         
         // Session formats and the control's font and colors are copied onto the new document
         // before it is bound, so it is displayed with them from the start.
         doc.SessionDocumentFormat = SessionDocFormats;
			doc.DefaultFormat.Font = Font;
         doc.DefaultFormat.FgColor = ForeColor;
         doc.DefaultFormat.BgColor = BackColor;
         
			// The read-only state belongs to the old document and would be lost when that document
			// is replaced, so it is saved and restored.
			var old_ro = Document.ReadOnly;
			
			Document = doc;
			
			Document.ReadOnly = old_ro;
		}
		
		/// <summary>
		/// Gets the xml-data of the content of this xmltextbox.
		/// </summary>
		/// <returns>The string, representing the content of this node.</returns>
		public string GetData()
		{
			return Parser.GetData(Document);
		}
		
		/// <summary>
		/// Cuts the current selection and copies it to the clipboard.
		/// </summary>
		public void Cut()
		{
			TextArea.Cut();
		}
		
		/// <summary>
		/// Copies the current selection to the clipboard.
		/// </summary>
		public void Copy()
		{
			TextArea.Copy();
		}
		
		/// <summary>
		/// Copies the text from the clipboard to the current position in the document.
		/// If the queued flag is set, does not directly execute the paste by sending
		/// the proper window message to this control, but puts it into the message
		/// queue for later execution. This solves a problem that happens on WinXP,
		/// that a modeless dialog does not get owned properly when executing a paste
		/// within the dialog's code.
		/// </summary>
		public void Paste(bool queued)
		{
			TextArea.Paste(queued);
		}
		
		/// <summary>
		/// Undo the last change in the document. Affects only this control 
		/// and not all XmlTextBoxes
		/// that are bound to the same xml-document!
		/// </summary>
		public IPosition Undo()
		{
			return TextArea.Undo();
		}
		
		/// <summary>
		/// Redo the last change in the document. Affects only this control 
		/// and not all XmlTextBoxes
		/// that are bound to the same xml-document!
		/// </summary>
		public IPosition Redo()
		{
			return TextArea.Redo();
		}
		
		/// <summary>
		/// Sets a new key action for the given key combination.
		/// </summary>
		public void SetKeyAction(Keys keys, IKeyAction action)
		{
			// Indexer assignment replaces any action already bound to the same key combination.
			TextArea.KeyActions[keys] = action;
		}
		
		/// <summary>
		/// Removes a key action from the action hash table.
		/// </summary>
		public void RemoveKeyAction(Keys keys)
		{
			// Removing a key combination that has no action does nothing.
			if (TextArea.KeyActions.ContainsKey(keys))
				TextArea.KeyActions.Remove(keys);
		}
		
		/// <summary>
		/// Selects the text from the start char position to the end char position.
		/// </summary>
		public void Select(IPosition start, IPosition end)
		{
			TextArea.Select(start, end);
			
			//Normalize the caret position:
			IPosition sel = Document.SelectionEnd;
			
			// The caret is moved to the selection end, whichever order start and end were given
			// in, converting line and column to Point(column, line).
			TextArea.Caret.Position = new Point(sel.Column, sel.Line);
			
			//Make sure the cached temporary caret position get read from
			//the caret itself:
			TextArea._TmpCaretPosition = TextArea.Caret.ScreenPosition;
		}
		
		/// <summary>
		/// Removes the selection.
		/// </summary>
		public void ResetSelection()
		{
			Document.ResetSelection();
			// Dropping the selection also moves the caret back to the document start.
			CaretPosition = PositionFactory.Create(0, 0);
		}
		
		/// <summary>
		/// Selects the whole content in the textbox.
		/// </summary>
		public void SelectAll()
		{
			int sel_line = 0, sel_column = 0;
			
			if (TextArea.Multiline)
			{
				sel_line = TextArea.Document.LineCount - 1;
			}
			
			sel_column = TextArea.Document.GetLineLength(sel_line);
			
			//Ensure that the caret is visible:
			TextArea.Caret.Position = new Point(sel_column, sel_line);
			
			TextArea.Select( PositionFactory.Create(0,0), PositionFactory.Create(sel_line, sel_column) );
			
			//Make sure the cached temporary caret position get read from
			//the caret itself:
			TextArea._TmpCaretPosition = TextArea.Caret.ScreenPosition;
		}

		/// <summary>
		/// Clears the content of the textbox.
		/// </summary>
		public void Clear()
		{
			// Nothing is cleared in read-only mode.
			if (Document.ReadOnly) return;
			
			Document.Clear();
			
			// The line cache is emptied and reseeded with a single IntPtr.Zero entry, and the
			// cached caret screen position is reset to the origin, so data kept for the old
			// content is not reused.
			TextArea._LineCache.Clear();
			TextArea._LineCache.Add(IntPtr.Zero);
			
			TextArea._TmpCaretPosition = new Point(0, 0);
		}
		
		public void PaintOnGraphics(Graphics g, Rectangle clip, int x, int y)
		{
			// Draws the document onto any caller-supplied Graphics at offset x, y, limited by the
			// clip rectangle.
			TextArea._PaintDocument(g, clip, x, y);
		}
		
		public Size GetContentSize()
		{
			// Returns the size the TextArea reports for its whole content.
			return TextArea.GetAbsoluteSize();
		}
		
		public int AddSpellCheckEntries(ToolStrip menu, out string word)
		{
			// Returns -1 when no suggestion list is found, otherwise the number of items inserted.
			int i = -1;
			ToolStripMenuItem m;
			List<string> suggestions;
			
			// Looks up the word at the selection start if there is a selection, else at the caret;
			// the click handler uses the same rule.
			if (TextArea.Document.HasSelected)
				suggestions = TextArea._GetSpellEntriesAt(
					TextArea.Document.SelectionStart, out word);
			else
				suggestions = TextArea._GetSpellEntriesAt(CaretPosition, out word);
			
			if (suggestions != null)
			{
				// Suggestions go to the top of the menu in order; three suggestions take indexes
				// 0, 1 and 2 and the method returns 3, and an empty list returns 0.
				i = 0;
				foreach (string t in suggestions)
				{
					m = new ToolStripMenuItem( t );
					m.Click += new System.EventHandler(_SpellingButtonClick);
					
					menu.Items.Insert(i, m);
					i++;
				}
			}
			
			return i;
		}
		
		#region functions triggering events
		protected virtual void OnCaretChanged(System.EventArgs e)
		{
			// The null check skips raising the event when there are no subscribers.
			if (null != CaretChanged)
				CaretChanged(this, e);
		}
		
		protected internal virtual void OnSelectionChanged(System.EventArgs e)
		{
			// The null check skips raising the event when there are no subscribers.
			if (null != SelectionChanged)
				SelectionChanged(this, e);
		}
		#endregion
		
		private void _SpellingButtonClick(object sender, System.EventArgs e)
		{
			// Senders that are not menu items are ignored; a menu item's text is the replacement
			// word.
			if (sender as ToolStripMenuItem == null)
			      return;
			
			string corrected = (sender as ToolStripMenuItem).Text;
			
			// Corrects at the same position AddSpellCheckEntries used to build the suggestions.
			if (TextArea.Document.HasSelected)
			      TextArea._CorrectWordAt(TextArea.Document.SelectionStart, corrected);
			else
			      TextArea._CorrectWordAt(CaretPosition, corrected);
		}
		
		private void _CaretPositionChanged(object sender, System.EventArgs e)
		{
			OnCaretChanged(e);
		}
		
		public void CheckSpelling()
		{
			// Runs the TextArea's spelling check over the current document.
			TextArea._CheckSpelling();
		}
		
		public override System.Windows.Forms.ContextMenu ContextMenu
		{
			// The older ContextMenu is also stored on the TextArea, just like ContextMenuStrip.
			get {return TextArea.ContextMenu;}
			set {TextArea.ContextMenu = value;}
		}
		
		protected override System.Drawing.Size DefaultSize
		{
			get
			{
				// Default size used when the control is first placed, 100 by 96 pixels.
				return new System.Drawing.Size(100, 96);
			}
		}
		
		protected override System.Windows.Forms.CreateParams CreateParams
		{
			get
			{
				CreateParams cp=base.CreateParams;
				
				// BorderStyle.None adds no style bit, so the window gets no border.
				switch (BorderStyle)
				{
					case System.Windows.Forms.BorderStyle.Fixed3D:
						cp.ExStyle |= WS_EX_CLIENTEDGE;
						break;
					
					case System.Windows.Forms.BorderStyle.FixedSingle:
						cp.Style |= WS_BORDER;
						break;
				}
				
				return cp;
			}
		}
		
		protected override void WndProc(ref Message m)
		{
			// Clipboard messages run the same TextArea commands as the public methods, with paste
			// run immediately rather than queued, and WM_CLEAR removes the selection.
			switch (m.Msg)
			{
				case WM_CUT:
					TextArea.Cut();
					break;
				
				case WM_COPY:
					TextArea.Copy();
					break;
				
				case WM_PASTE:
					TextArea.Paste(false);
					break;
				
				case WM_CLEAR:
					TextArea.RemoveSelection();
					break;
			}
			
			// Every message, handled or not, still goes on to the base handler.
			base.WndProc(ref m);
		}
	}
}
