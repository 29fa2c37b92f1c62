namespace Rtf
{
    internal class DocumentFormat
    {
    }
}
