/*
 * Declares a delegate that maps a grid row index to an object key.
 */
namespace Telvinia.TE.Forms
{
    public delegate object GridRowKeyGetter(int row);
}
