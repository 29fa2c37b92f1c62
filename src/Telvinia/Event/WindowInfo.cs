/*
 * Message kinds that a Subject broadcasts with Notify, which observers branch on in Update.
 * Members up to AfterCloseTranslationMemory get consecutive values. Each member after them is an
 * alias holding an earlier member's value, so an observer cannot tell an alias from its target.
 */
namespace Telvinia.Event
{
    public enum WindowInfo
    {
        /// <summary>
        /// DataChanged is first and has no initializer, so it is 0 and also default(WindowInfo).
        /// Each later member counts up by one, so inserting a member here renumbers all that
        /// follow.
        /// </summary>
        DataChanged,

        SessionDatasourceChanged,
        SessionDatasourceTerminologyChanged,
        SessionDatasourceTranslationMemoryChanged,
        
        DatasourceSettingsChanged,

        GlobalSettingsChanged,
        
        CloseSession,

        WorkerStart,
        WorkerEnd,
        Exit,

        StopEdit,

        RecordChanged,

        CellChanged,
        ViewChanged,
        RequestCell,

        ResetCell,
        RestoreCell,
        Filtered,
        Sorted,

        WindowFocus,

        DataRequest,
        Invalidate,

        InsertText,
        ReplaceText,

        InfoMessage,
        RowInserted,
        StatusbarEditContextChange,

        /// <summary>
        /// None is not zero, so an unset WindowInfo field holds DataChanged rather than None.
        /// </summary>
        None,
        ActivateWindow,
        SwitchIMEForColumn,
        DataSourceClosed,
        CancelEdit,
        StopAutoTranslation,
        EditorCursor,
        UpdateMenu,
        UpdateRedoUndoTextBoxes,
        SetRowCount,
        SetTextFilterState,
        ExecuteBgWorker,
        ClearWorker,
        CheckSaved,
        PrintMessage,
        TerminologyChanged,
        ContentChanged,
        TranslationImported,
        TranslationEA,
        EntryAdded,
        SearchContent,
        ShowWindow,
        ContextInfoValueModified,
        ContextInfoRefreshContent,
        AbortRequest,
        AddRequest,
        StoreCursor,
        RestoreCursor,
        SrcCultureChanged,
        FontChanged,
        Update,
        CurrentCell,
        Selected,
        Opened,
        ProjectUpdate,
        SaveAsFinished,
        AfterCreateTranslationDatabase,
        AfterOpenTerminology,
        AfterOpenTranslationMemory,
        AfterCloseTranslationMemory,

        // Names the windows use for the same messages as above.
        // A window was activated; data[0] is the Window.
        ActiveWindowChanged = ActivateWindow,
        /// <summary>
        /// Because these share one value, a switch can hold only one case label among
        /// ActivateWindow and its aliases; adding a second does not compile.
        /// </summary>
        SelectedWindowChanged = ActivateWindow,
        FocusedWindowChanged = ActivateWindow,
        WindowActivate = ActivateWindow,
        WindowVisible = ActivateWindow,
        OpenTranslationWindow = ActivateWindow,
        ReActivatingModule = ActivateWindow,
        // The current cell of a grid changed; data[0] is its address, data[1] the DataGridViewCell.
        SelectionChanged = SwitchIMEForColumn,
        /// <summary>
        /// An observer handling SwitchIMEForColumn also receives every message sent under these
        /// names.
        /// </summary>
        CurrentCellChanged = SwitchIMEForColumn,
        ActiveCellChanged = SwitchIMEForColumn,
        CurrentStringChanged = SwitchIMEForColumn,
        CurrentTranslationCellAddressChanged = SwitchIMEForColumn,
        FilterList = SwitchIMEForColumn,
        TerminologySelectionChanged = SwitchIMEForColumn,
        EditControlPresentCellContent = SwitchIMEForColumn,
        // A data source was opened.
        DataSourceOpened = SessionDatasourceChanged,
        /// <summary>
        /// ToString on this value may return any name that shares it, not necessarily the one the
        /// sender wrote.
        /// </summary>
        AfterOpenDataSource = SessionDatasourceChanged,
        DataSourceLoaded = SessionDatasourceChanged,
        ProjectOpen = SessionDatasourceChanged,
        NewSession = SessionDatasourceChanged,
        Created = SessionDatasourceChanged,
        WindowProps = SessionDatasourceChanged,
        // Others.
        RemoveBgWorker = ClearWorker,
        /// <summary>
        /// CommitContentChanges equals CancelEdit, so the value alone does not show whether an edit
        /// was committed or cancelled.
        /// </summary>
        CommitContentChanges = CancelEdit,
        RecordCountChanged = SetRowCount,
        MainFormMessage = PrintMessage,
        Terminologies = TerminologyChanged,
    }//Enum
}
