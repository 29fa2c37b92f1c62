/*
 * Declares an empty internal RTF class with no members.
 */
namespace Telvinia.Rtf
{
    internal class DocumentFormat
    {
    }
}
