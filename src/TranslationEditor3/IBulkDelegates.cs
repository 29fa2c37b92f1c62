/*
 * Contracts for bulk actions offered as menu items. IBulkDelegate supplies placement, text and
 * progress keys, an image, license dependencies and an optional dialog. It takes its callback
 * source through the settable WinTrans property and runs through Start. The filter variant adds a
 * FilterBits value with an IFilter. The operation variant adds revision description and
 * confirmation texts.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Telvinia.AutoTranslation;
using Telvinia.Data;
using Telvinia.TE.DataSource;
using PJLControls;

namespace TranslationEditor3
{
	public interface IBulkDelegate
	{
		bool IsApplicable { get; }
		int InsertionIndex { get; }
		string MenuTextKey { get; }
		string MenuItemName { get; }
		string ProgressKey { get; }
		Image MenuImage { get; }
		bool[] LicenseDep { get; }
		IBulkDelegateCallbackSource WinTrans { get; set; }
		Form Dialog { get; }
		void Start();
	}

	public interface IBulkFilterDelegate : IBulkDelegate
	{
		FilterBits bit { get; }
		IFilter Delegate { get; }
	}

	public interface IBulkOpDelegate : IBulkDelegate
	{
		string AutoRevisionDescriptionPre { get; }
		string AutoRevisionDescriptionPost { get; }

		string ConfirmDialogText { get; }
		string ConfirmDialogHeader { get; }
	}

	public interface IBulkDelegateCallbackSource
	{
		BulkDelegateCallBacks Callback { get; }
	}

}
