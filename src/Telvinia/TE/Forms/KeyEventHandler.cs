/*
 * Declares a delegate that takes a single character and returns a bool.
 */
namespace Telvinia.TE.Forms
{
    public delegate bool KeyEventHandler(char ch);
}
