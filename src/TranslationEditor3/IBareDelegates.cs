/*
 * Per-row contract: rowDel receives a DataRow, its index and the callback source, while
 * IBareOpDelegate adds a Changed flag.
 */
using System.Data;
using System.Windows.Forms;

namespace TranslationEditor3
{
	public interface IBareDelegate
	{
		bool ErrorOccured { get; }

		void rowDel(DataRow row, int index, IBulkDelegateCallbackSource paraCB);
	}

	public interface IBareOpDelegate : IBareDelegate
	{
		bool Changed { get; } 
	}
}
