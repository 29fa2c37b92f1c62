using System;
using System.Collections.Generic;

namespace Telvinia.Data.RalroRix
{
	/// <summary>
	/// Undo and redo history of one document. A queued action belongs to the action before
	/// it (a drag-move: remove, then queued merge), so both are undone and redone together.
	/// </summary>
	/// <remarks>Not serialized: a document gets a new, empty one when it comes off the clipboard.</remarks>
	public class UndoStack
	{
		private IDocument _document;
		private List<UndoAction> _undo = new List<UndoAction>();
		private List<UndoAction> _redo = new List<UndoAction>();
		private bool _acceptchanges = true;

		public UndoStack(IDocument document)
		{
			_document = document;
		}

		/// <summary>
		/// While false, pushed actions are dropped (the undo actions themselves and the parsers
		/// switch it off).
		/// </summary>
		public bool AcceptChanges
		{
			get { return _acceptchanges; }
			set { _acceptchanges = value; }
		}

		public bool CanUndo
		{
			get { return _undo.Count > 0; }
		}

		public bool CanRedo
		{
			get { return _redo.Count > 0; }
		}

		public void Push(UndoAction action)
		{
			if(!_acceptchanges || action == null) return;
			_undo.Add(action);
			_redo.Clear();
		}

		public void Clear()
		{
			_undo.Clear();
			_redo.Clear();
		}

		/// <summary>
		/// Undoes the last action (with the ones queued to it); returns where the caret goes, or
		/// null when there is nothing to undo.
		/// </summary>
		public IPosition Undo()
		{
			IPosition pos = null;
			while(_undo.Count > 0)
			{
				UndoAction action = _undo[_undo.Count - 1];
				_undo.RemoveAt(_undo.Count - 1);
				pos = action.Undo(_document);
				_redo.Add(action);
				if(!action.IsQueued) break;
			}
			return pos;
		}

		/// <summary>
		/// Redoes the last undone action (with the ones queued to it); returns where the caret
		/// goes, or null when there is nothing to redo.
		/// </summary>
		public IPosition Redo()
		{
			IPosition pos = null;
			while(_redo.Count > 0)
			{
				UndoAction action = _redo[_redo.Count - 1];
				_redo.RemoveAt(_redo.Count - 1);
				pos = action.Redo(_document);
				_undo.Add(action);
				if(_redo.Count == 0 || !_redo[_redo.Count - 1].IsQueued) break;
			}
			return pos;
		}
	}
}
