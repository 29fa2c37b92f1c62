namespace Rtf
{
}
