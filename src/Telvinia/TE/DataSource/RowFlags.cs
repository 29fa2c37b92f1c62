namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Bits of the customflags column of a text and culture that the program sets itself; bit 0 is the flag
    /// the "import" bulk operations set and clear (BareFlagImport), bits 1-5 are the user's flags.
    /// </summary>
    [System.Flags]
    public enum RowFlags : long
    {
        None = 0,
        TRANSLATION_CHANGED = 1
    }
}
