namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Names of project database tables shared by the database data sources.
    /// </summary>
    public static class Definitions
    {
        public const string TABLE_CONTEXTINFORMATION = "tbl_contextinformation";
    }
}
