/*
 * A two-state status for translation-memory searches and the event handler signature that reports
 * it.
 */
using Telvinia.Data;
using System.Windows.Forms;
using Telvinia.TE.DataSource;

namespace TranslationEditor3
{
	public enum SearchStateTM
	{
		None = 0,
		Find,
	}
	
	public delegate void TMSearchStateEventHandler(object sender, SearchStateTM state);
}
