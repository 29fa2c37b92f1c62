using System;

namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// Thrown by the database data sources when the server refuses the current user access to a
    /// database (PostgreSQL SQLSTATE 42501, insufficient privilege); the cause is the inner exception.
    /// </summary>
    public class AccessDeniedException : Exception
    {
        public AccessDeniedException(Exception inner)
            : base("Access to the database denied", inner)
        {
        }
    }
}
