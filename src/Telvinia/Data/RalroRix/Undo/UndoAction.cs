/*
 * Undo records for document edits. Each class keeps enough of one change to reverse and replay it.
 * Its Undo and Redo apply that change to the given document and return where the caret should go,
 * or null for format changes. Every method sets document.UndoStack.AcceptChanges to false around
 * its edit and back to true afterwards, so the replayed Remove, Insert, Merge or format call runs
 * while the stack is told not to accept changes. Positions handed to the constructors are stored
 * through PositionFactory.Create rather than as passed.
 */
using System.Collections.Generic;

namespace Telvinia.Data.RalroRix.Undo {
	/// <summary>
	/// Reverses a text insertion by removing the range _start to _end, and replays it by inserting
	/// _text at _start. Undo returns _start and Redo returns _end, so the caret lands before or
	/// after the text.
	/// </summary>
	internal class UndoInsertText : UndoAction {
		#region Fields

		IPosition _start;
		IPosition _end;
		string _text;

		#endregion

		#region Constructors

		public UndoInsertText(IPosition start, IPosition end, string text, bool queued)
			: base(queued) {
			this._start = PositionFactory.Create(start);
			this._end = PositionFactory.Create(end);
			this._text = text;
		}

		#endregion

		#region Methods

		public override IPosition Undo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.Remove(this._start, this._end);
			document.UndoStack.AcceptChanges = true;
			return this._start;
		}

		public override IPosition Redo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.Insert(this._start, this._text);
			document.UndoStack.AcceptChanges = true;
			return this._end;
		}

		#endregion Methods
	}

	/// <summary>
	/// Same as UndoInsertText, but Redo puts the stored image back at _start instead of text.
	/// </summary>
	internal class UndoInsertImage : UndoAction {
		#region Fields

		IPosition _start;
		IPosition _end;
		IImage _image;

		#endregion

		#region Constructors

		public UndoInsertImage(IPosition start, IPosition end, IImage image, bool queued)
			: base(queued) {
			this._start = PositionFactory.Create(start);
			this._end = PositionFactory.Create(end);
			this._image = image;
		}

		#endregion

		#region Methods

		public override IPosition Undo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.Remove(this._start, this._end);
			document.UndoStack.AcceptChanges = true;
			return this._start;
		}

		public override IPosition Redo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.Insert(this._start, this._image);
			document.UndoStack.AcceptChanges = true;
			return this._end;
		}

		#endregion Methods
	}

	internal class UndoInsertNewLine : UndoAction {
		#region Fields

		int _line;
		int _column;

		#endregion

		#region Constructors

		public UndoInsertNewLine(int line, int column, bool queued)
			: base(queued) {
			this._line = line;
			this._column = column;
		}

		#endregion

		#region Methods

		public override IPosition Undo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.ConcatLines(this._line, this._line + 1);
			document.UndoStack.AcceptChanges = true;
			return PositionFactory.Create(this._line, this._column);
		}

		public override IPosition Redo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.InsertNewLine(this._line, this._column);
			document.UndoStack.AcceptChanges = true;
			return PositionFactory.Create(this._line + 1, 0);
		}

		#endregion Methods
	}

	/// <summary>
	/// Mirror of UndoInsertNewLine for two lines that were joined. Undo splits _line again at
	/// _column, and Redo joins it with the next line. Both return (_line, _column), the join point.
	/// </summary>
	internal class UndoConcatLine : UndoAction {
		#region Fields

		int _line;
		int _column;

		#endregion

		#region Constructors

		public UndoConcatLine(int line, int column, bool queued)
			: base(queued) {
			this._line = line;
			this._column = column;
		}

		#endregion

		#region Methods

		public override IPosition Undo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.InsertNewLine(this._line, this._column);
			document.UndoStack.AcceptChanges = true;
			return PositionFactory.Create(this._line, this._column);
		}

		public override IPosition Redo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.ConcatLines(this._line, this._line + 1);
			document.UndoStack.AcceptChanges = true;
			return PositionFactory.Create(this._line, this._column);
		}

		#endregion Methods
	}

	/// <summary>
	/// Reverses a merge of another document, _doc, into this one at _start. Undo removes the merged
	/// range and then rejoins the recorded split segments with MergeSegments, in that order. Redo
	/// merges _doc at _start again and returns _end.
	/// </summary>
	internal class UndoMerge : UndoAction {
		#region Fields

		IPosition _start;
		IPosition _end;
		IDocument _doc;
		List<GeneralSelection[]> _splitsegs;

		#endregion

		#region Constructors

		public UndoMerge(IPosition start, IPosition end, IDocument doc, List<GeneralSelection[]> splitsegs, bool queued)
			: base(queued) {
			this._doc = doc;
			this._start = PositionFactory.Create(start);
			this._end = PositionFactory.Create(end);
			this._splitsegs = splitsegs;
		}

		#endregion

		#region Methods

		public override IPosition Undo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.Remove(this._start, this._end);
			document.MergeSegments(this._splitsegs);
			document.UndoStack.AcceptChanges = true;

			return this._start;
		}

		public override IPosition Redo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.Merge(this._doc, this._start, false);
			document.UndoStack.AcceptChanges = true;

			return this._end;
		}

		#endregion Methods
	}

	/// <summary>
	/// _doc holds what was removed. Undo merges it back in at _start and returns _end, and Redo
	/// removes _start to _end again and returns _start.
	/// </summary>
	internal class UndoRemove : UndoAction {
		#region Fields

		IPosition _start;
		IPosition _end;
		IDocument _doc;

		#endregion

		#region Constructors

		public UndoRemove(IPosition start, IPosition end, IDocument doc, bool queued)
			: base(queued) {
			this._doc = doc;
			this._start = PositionFactory.Create(start);
			this._end = PositionFactory.Create(end);
		}

		#endregion

		#region Methods

		public override IPosition Undo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.Merge(this._doc, this._start, false);
			document.UndoStack.AcceptChanges = true;

			return this._end;
		}

		public override IPosition Redo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.Remove(this._start, this._end);
			document.UndoStack.AcceptChanges = true;

			return this._start;
		}

		#endregion Methods
	}

	/// <summary>
	/// Records a format applied to one segment. It stores a new selection built from the segment's
	/// start, length and ID, and a clone of fmt, not the passed objects. Undo removes the format
	/// from that segment and Redo inserts it again; neither moves the caret, so both return null.
	/// </summary>
	internal class UndoInsertFormat : UndoAction {
		#region Fields

		GeneralSelection _seg;
		FormatInformation _fmt;

		#endregion

		#region Constructors

		public UndoInsertFormat(GeneralSelection lineseg, FormatInformation fmt, bool queued)
			: base(queued) {
			this._seg = SelectionFactory.CreateFromOffsetAndLength(lineseg.Start, lineseg.Length, lineseg.ID);
			this._fmt = (FormatInformation)fmt.Clone();
		}

		#endregion

		#region Methods

		public override IPosition Undo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.RemoveFormat(this._seg);
			document.UndoStack.AcceptChanges = true;
			return null;
		}

		public override IPosition Redo(IDocument document) {
			document.UndoStack.AcceptChanges = false;
			document.InsertFormat(this._seg, this._fmt);
			document.UndoStack.AcceptChanges = true;
			return null;
		}

		#endregion Methods
	}
}
