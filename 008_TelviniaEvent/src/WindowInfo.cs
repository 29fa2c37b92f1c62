namespace Telvinia.Event
{
    public enum WindowInfo
    {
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
    }//Enum
}
