namespace Telvinia.Rtf
{
}
