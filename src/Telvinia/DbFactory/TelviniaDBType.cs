namespace Telvinia.DbFactory
{
    /// <summary>
    /// Kinds of databases on a server, told apart by their name prefix (trans_, term_, tm_).
    /// </summary>
    public enum TelviniaDBType
    {
        All,
        Translation,
        Terminology,
        TranslationMemory
    }
}
