using System;
using System.Windows.Forms;

namespace Telvinia.TE.Components.Search
{
    public interface ISearchWin
    {
        #region Public Properties

        Button CloseBtn { get; }
        Button FindBtn { get; }
        Button ReplaceBtn { get; }
        Button ReplaceAllBtn { get; }
        ComboBox cbFind { get; }
        ComboBox cbReplace { get; }
        ComboBox cboColumns { get; }

        Searchsettings Settings { get; set; }
        Searchsettings.SearchTypEnum SearchType { get; }
        SearchExtraSettings Opts { get; }

        /// <summary>
        /// Gets whether the 'Invert search'-option is checked
        /// </summary>
        bool Invert { get; }
        /// <summary>
        /// Gets whether the dialog is collapsed
        /// </summary>
        bool Collapsed { get; }
        /// <summary>
        /// Gets whether the search is to be done down (false is up)
        /// </summary>
        bool SearchDown { get; }
        string SearchString { get; }
        string ReplaceString { get; }

        ISearchEngine Engine { get; }
        #endregion Public Properties

        #region Events

        event EventHandler SizeChanged;

        #endregion Events

        /// <summary>
        /// Gets whether the find state is valid
        /// </summary>
        bool ValidFindState { get; }

        /// <summary>
        /// Gets whether the replace state is valid
        /// </summary>
        bool ValidReplaceState { get; }

        /// <summary>
        /// Return true if search changed during costrans run. Prevent hotkeys for "replace" and "replace all" in this case.
        /// </summary>
        bool SearchChanged { get; set; }

    }
}
