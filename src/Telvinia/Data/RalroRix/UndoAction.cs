using Telvinia.Drawing.Text;
using Telvinia.TE.Components;

namespace Telvinia.Data.RalroRix
{
	/// <summary>Man erstellt aus einer Aktion eine Undo-Aktion besonderer Art, 
	/// deshalb hat jede Undo-Aktion einen Link zur Aktion, aus der sie entstand.
	/// </summary>
    /// <remarks>NO SERIALIZATION (because of Only used in Document)</remarks>
	public abstract class UndoAction
	{
		#region Construction
		
		public UndoAction()
		{
			_queued = false;
		}

		public UndoAction(bool queued)
		{
			_queued = queued;
		}

		#endregion Construction
  
		private bool _queued;

		public bool IsQueued
		{
			get { return _queued; }
		}
		#region Public Functionality

		abstract public IPosition Undo(IDocument document);
		abstract public IPosition Redo(IDocument document);

		#endregion Public Functionality

    }

}
