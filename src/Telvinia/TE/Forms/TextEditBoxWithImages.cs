namespace Telvinia.TE.Forms
{
}
