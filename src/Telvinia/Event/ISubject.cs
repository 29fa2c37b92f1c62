/*
 * Registers observers and broadcasts a WindowInfo message with payload objects to them.
 */
namespace Telvinia.Event
{
    public interface ISubject
    {
        void Add(IObserver ob);
        void Remove(IObserver ob);
        void Notify(WindowInfo type, params object[] data);
    }//interface
}
