using Telvinia.Data;

namespace Telvinia.TE.Forms
{
	/// <summary>
	/// Stellt eine Aktion dar, die beim Ereignis eines der angegebenen Tasten 
	/// ausgeführt wird. Als Ereignis wird hierbei das Drücken der jeweiligen
	/// Tasten verstanden.
	/// </summary>
	/// <remarks>Typische Beispiele hierfür können spezielle Shortcuts sein.
	/// </remarks>
	internal abstract class AbstractKeyAction : IKeyAction
	{
		private System.Windows.Forms.Keys[]	 	_keys = null;
		
		public System.Windows.Forms.Keys[]	Keys
		{
			get 
			{
				return _keys;
			}
			set 
			{
				this._keys = value;
			}
		}

		public abstract bool Run(Telvinia.TE.Forms.TETextBox textbox);
	}
}
